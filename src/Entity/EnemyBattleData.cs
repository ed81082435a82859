/*
 * Builds an enemy's battle values by scaling its master data by level and keeps the current hit
 * points writable during a battle, while maximum hit points, defence and attack stay fixed. The
 * scale is a percentage, 100 plus 4 for each level above 1, applied with integer division.
 */
using UnityEngine;
using Masterdata.Enemy;

namespace Entity
{
    /// <summary>
    /// バトル内で扱うキャラクタ情報.
    /// </summary>
    public class EnemyBattleData
    {
        private Enemy Constant;
        private int hitPoint;
        private int hitPointMax;

        private int difence;
        private int attack;

        public ItemAttribute Attribute = ItemAttribute.Fire; // エネミーの属性

        public EnemyBattleData(Enemy ec, ItemAttribute attr, int level)
        {
            // Master values are read from the result of Clone.
            Constant = ec.Clone();
            Attribute = attr;
            // Level 1 gives 100 percent and level 6 gives 120, so a master HitPoint of 250 becomes
            // 300; level 0 gives 96 and truncation drops fractions.
            int magX = 100 + ((level - 1) * 4);
            // Current and maximum hit points are both scaled by level.
            hitPoint = (Constant.HitPoint * magX) / 100;
            hitPointMax = (Constant.MaxHitPoint * magX) / 100;
            difence = (Constant.DefensePower * magX) / 100;
            attack = (Constant.AttackPower * magX) / 100;
        }

        public int HitPoint
        {
            get
            {
                return hitPoint;
            }
            set
            {
                // No clamping: damage or healing can push it below 0 or above HitPointMax.
                hitPoint = value;
            }
        }

        public int HitPointMax
        {
            get
            {
                return hitPointMax;
            }
        }

        public int DefencePower
        {
            get
            {
                return difence;
            }
        }

        public int AttackPower
        {
            get
            {
                return attack;
            }
        }

        public string Name
        {
            get
            {
                return Constant.Name;
            }
        }
    }
}
