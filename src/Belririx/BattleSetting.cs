/*
 * Holds tunable battle numbers as public fields of a component, so values set on the component in
 * the Unity Inspector replace these defaults. It has no logic, and Start and Update are empty.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Shand;
using belririx;

namespace belririx
{
    public class BattleSetting : MonoBehaviour
    {
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        [Tooltip("ボス攻撃回数のゴキゲンポイント獲得回数")]
        public int GokigenBossKillCount = 8;

        [Tooltip("スタンスチェインのゴキゲンポイント獲得係数")]
        public int GokigenStanceChainRatio = 2;

        [Tooltip("フルボッコ回数のゴキゲンポイント獲得除数")]
        public int GokigenFullbokkoBy = 5;

        [Tooltip("ココロエナジーの初期値(debug)")]
        public int InitialKokoroEnergy = 100;

        [Tooltip("ココロエナジーの最大値")]
        public int KokoroEnergyLimit = 360;

        [Tooltip("フルボッコアタックのダメージ基礎値")]
        public float FullBokkoAttackDamage = 100;

        [Tooltip("フルボッコの台詞スピード")]
        public int FullbokkoSerifSpeed = 100;

        /// <summary>
        /// At the defaults this cost of 120 is one third of KokoroEnergyLimit, 360.
        /// </summary>
        [Tooltip("フルボッコのココロエナジー消費数")]
        public int FullbokkoCost = 120;

        [Tooltip("クリティカル発生率％")]
        public int CriticalBase = 10;

        [Tooltip("Scopedアタックのクリティカル上昇率％")]
        public int ScopedAttackValue = 20;

        public int SpecialAttackZako1 = 300;
        public int SpecialAttackBoss = 600;

        [Tooltip("キズナアタックのダメージ基礎値")]
        public int KizunaAttackDamage = 100;

        /// <summary>
        /// Each of the three stance tables has five entries, indexes 0 to 4, and index 0 holds 0 in
        /// all of them.
        /// </summary>
        [Tooltip("(Attackスタンス効果％)")]
        public int[] AttackStanceEffect = new int[] { 0, 10, 30, 40, 50 };

        [Tooltip("(Energyスタンス効果)")]
        public int[] EnergyStanceEffect = new int[] { 0, 1, 2, 3, 5 };

        [Tooltip("(Healスタンス効果)")]
        public int[] HealStanceEffect = new int[] { 0, 50, 100, 200, 300 };    
    }
}
