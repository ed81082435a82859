/*
 * Translates between scene types and the Unity scene names that host them, in both directions.
 * Many types share a host scene, so the two tables are not inverses: toName(SceneType.Nextbattle)
 * yields "Battle3", but SceneTypeDic["Battle3"] yields SceneType.Battle. Only the type-to-name
 * direction has a guarded lookup, through toName; SceneTypeDic is indexed directly by callers.
 */
using Belririx.Masterdata.Scenario;
using System.Collections.Generic;
using UnityEngine;

namespace Belririx
{
    class SceneName
    {
        /// <summary>
        /// Each scene type maps to the scene that hosts it; for example Gacha, Shop, Costume and
        /// Homemenu all load "Home", and Date, Daydra and Interruptevent load "Scenario". Both maps
        /// to the empty string. A type that is missing here goes to toName's error branch.
        /// </summary>
        public static Dictionary<SceneType, string> SceneNameDic = new Dictionary<SceneType, string>
        {
            { SceneType.Both,             "" },
            { SceneType.Home,             "Home" },
            { SceneType.Spiritual,            "Spiritual" },
            { SceneType.Battlesetup,      "Battle3" },
            { SceneType.Himegoto,      "Home" },          // 姫ごと（姫NEW注意モード）
            { SceneType.Battleresult,     "BattleResult" },
            { SceneType.Title,            "Title" },
            { SceneType.Tutorialbattle,   "Battle3" },
            { SceneType.Nextbattle,       "Battle3" },
            { SceneType.Battleclear,      "Battle3" },
            { SceneType.Battle,           "Battle3" },
            { SceneType.Watchanime,       "WatchAnime" },
            { SceneType.Curanboost,       "Home" },
            { SceneType.Gacha,            "Home" },
            { SceneType.Scenario,         "Scenario" },
            { SceneType.Daydra,        "Scenario" },
            { SceneType.Interruptevent,   "Scenario" },
            { SceneType.Shop,             "Home" },
            { SceneType.Date,             "Scenario" },
            { SceneType.Costume,          "Home" },   // 着せ替え
            { SceneType.Clanmenu,         "Home" },   // クランメニュー
            { SceneType.Homemenu,         "Home" },   // ホームメニュー
            { SceneType.ScreenSaver,       "ScreenSaver" },
            { SceneType.HomeStory,         "Home" },
        };

        /// <summary>
        /// Maps a name back to a single type, so a shared name gives one fixed type: "Scenario"
        /// gives Scenario, never Date. Names that are not listed throw KeyNotFoundException when
        /// read with the indexer.
        /// </summary>
        public static Dictionary<string, SceneType> SceneTypeDic = new Dictionary<string, SceneType>
        {
            { "",                     SceneType.Both },
            { "Home",                 SceneType.Home },
            { "HomeStory",            SceneType.HomeStory },
            { "Spiritual",            SceneType.Spiritual },
            { "BattleSetup",          SceneType.Battlesetup },
            { "BattleResult",         SceneType.Battleresult },
            { "Title",                SceneType.Title },
            { "Battle3",              SceneType.Battle },
            { "WatchAnime",           SceneType.Watchanime },
            { "CuranBoost",           SceneType.Curanboost },
            { "Gacha",                SceneType.Gacha },
            { "Scenario",             SceneType.Scenario },
            { "ScreenSaver",          SceneType.ScreenSaver },
        };

        /// <summary>
        /// Returns the mapped scene name. For an unmapped type it logs an error and returns the
        /// empty string, which is also the name for Both, so an empty result can mean either case.
        /// </summary>
        public static string toName(SceneType scene)
        {
            if (!SceneNameDic.ContainsKey(scene))
            {
                Debug.LogError(scene.ToString() + " シーンのシーン名が未定義です");
                return string.Empty;
            }

            return SceneNameDic[scene];
        }
    }
}
