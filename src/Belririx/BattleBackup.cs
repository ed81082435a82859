/*
 * Plain data classes with public fields. battleBackup gathers the state of a battle in progress
 * (stage, current HP, energy, enemy HP, story and event flags) along with counters for the result
 * screen. blindRewordsData pairs a stage id with a list of string-to-int reward maps.
 */
using System.Collections.Generic;

namespace belririx
{
    public class battleBackup
    {
        public int id;

        public string friend;

        public string startApiData;

        public int battleStage;

        public int nowHp;

        public int nowEnergy;

        public int enemyHp;

        public int lastStory;

        public int lastSelectStory;

        public Dictionary<string, bool> eventEnable;

        public bool chapterEnable;

        public string oldSub;

        //バトルリザルトを制作するために保有しているデータ
        public int TurnNumber;

        public int AttackToBossCount;

        public int FourStanceChainCount;

        public int KizunaAttackDamage;

        public int StanceChainCount;

        public int maxEnemyDamage;

        public int BattleClearGp;

        /// <summary>
        /// Starts empty, so items can be added without a null check; PerfectGP has no initializer
        /// and stays null until assigned.
        /// </summary>
        public List<HosyuItem> BattleHosyu = new List<HosyuItem>();

        public int InitialEventPoint;

        public int[] PerfectGP;
    }

    public class blindRewordsData
    {
        //過去報酬確認用
        public string stage_uuid;
        public List<Dictionary<string, int>> blind_rewards = new List<Dictionary<string, int>>();
    }
}
