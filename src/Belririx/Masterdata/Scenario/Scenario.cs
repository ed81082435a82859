/*
 * Wraps rows of the scenario master. They are loaded lazily from a downloaded JSON resource into a
 * static array and a dictionary keyed by id on the first Get or All call. Properties read straight
 * from the parsed row, turning int columns into enums and optional id columns into Chapter,
 * Character or Item lookups made on each read. Two helpers find a scenario by its tag string with
 * a linear scan of All. GetByTag reports a miss to the log and an error dialog and returns null,
 * while GetByTagOptional hands the search to FindFirstOptional.
 */
using System.Linq;
using Util.Extension;

namespace Belririx.Masterdata.Scenario
{
    // シナリオマスタ
    public class Scenario
    {
        /// <summary>
        /// The parsed row is the only instance state; nothing is resolved or cached per instance.
        /// </summary>
        ScenarioJson json;
        Scenario(ScenarioJson json)
        {
            this.json = json;
        }

        /// <summary>シナリオID</summary>
        public Util.TaggedInt32<ScenarioTag> Id
        {
            get { return Util.TaggedInt32<ScenarioTag>.Make(json.id); }
        }

        /// <summary>シナリオタイプ</summary>
        public ScenarioType ScenarioType
        {
            // The cast does not validate the number, so an unknown type value yields an unnamed
            // enum value.
            get { return (ScenarioType)json.scenario_type; }
        }

        /// <summary>シナリオサブタイプ(ユニット用フラグ)</summary>
        public ScenarioSubType? ScenarioSubType
        {
            get
            {
                var value = json.scenario_sub_type;
                // An empty column stays null rather than becoming the enum's zero member.
                return value.HasValue
                    ? (ScenarioSubType?)value.Value
                    : null;
            }
        }

        /// <summary>シナリオタグ</summary>
        public string ScenarioTag
        {
            get { return json.scenario_tag; }
        }

        /// <summary>シナリオ名(管理画面用)</summary>
        public string ScenarioName
        {
            get { return json.scenario_name; }
        }

        /// <summary>章</summary>
        public Belririx.Masterdata.Scenario.Chapter Chapter
        {
            // Inside this getter, Chapter.Get binds to the static method of the Chapter type, not
            // to this property, by C#'s rule for a member named like its type. A null chapter
            // column gives null.
            get { return json.chapter.HasValue ? Chapter.Get(Util.TaggedInt32<ChapterTag>.Make(json.chapter.Value)) : null; }
        }

        /// <summary>キャラクター</summary>
        public Belririx.Masterdata.Character.Character Character
        {
            get { return json.character.HasValue ? Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character.Value)) : null; }
        }

        /// <summary>時間登録</summary>
        public Timezone Timezone
        {
            // Cast without range checking, like the other enum columns.
            get { return (Timezone)json.timezone; }
        }

        /// <summary>プロローグシナリオに表示するフラグ</summary>
        public bool PreDisplay
        {
            get { return json.pre_display; }
        }

        /// <summary>ダイドラタイプ</summary>
        public DaydraType? DaydraType
        {
            get
            {
                var value = json.daydra_type;
                return value.HasValue
                    ? (DaydraType?)value.Value
                    : null;
            }
        }

        /// <summary>ダイドラアイテム掛け合わせサブアイテム</summary>
        public Belririx.Masterdata.Item.Item DaydraSubItem
        {
            // Null when no sub item is set; otherwise the item is looked up through the item
            // master on every read.
            get { return json.daydra_sub_item.HasValue ? Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(json.daydra_sub_item.Value)) : null; }
        }

        /// <summary>ダイドラアイテム掛け合わせ必要個数</summary>
        public int? DaydraItemQuantity
        {
            get { return json.daydra_item_quantity; }
        }

        /// <summary>ダイドラ機嫌レベル条件</summary>
        public int? DaydraGokigenLevel
        {
            get { return json.daydra_gokigen_level; }
        }

        /// <summary>長期休暇コマンド開放期間(月)</summary>
        public int? VacanceNumber
        {
            get { return json.vacance_number; }
        }

        /// <summary>条件書き文</summary>
        public string ConditionTitle
        {
            get { return json.condition_title; }
        }

        static void Load()
        {
            // The array doubles as the loaded flag, so the resource text is read and parsed once
            // per run.
            if (Scenario.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/Scenario");
            var json = LitJson.JsonMapper.ToObject<ScenarioJson[]>(text);
            staticArray = json.Select(x => new Scenario(x)).ToArray();
            // Two rows with the same id make ToDictionary throw ArgumentException during the first
            // load.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static Scenario[] staticArray;
        static System.Collections.Generic.Dictionary<int, Scenario> staticDict;

        public static Scenario Get(Util.TaggedInt32<ScenarioTag> id)
        {
            Load();
            // A missing id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static Scenario[] All()
        {
            Load();
            // The shared cached array is returned, not a copy.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public Scenario Clone()
        {
            // The JSON round trip gives the clone a fresh backing row.
            return new Scenario(LitJson.JsonMapper.ToObject<ScenarioJson>(LitJson.JsonMapper.ToJson(json)));
        }

        #region ユーティリティ

        /// <summary>シナリオタグで検索</summary>
        public static Scenario GetByTag(string tag)
        {
            // Scans every row in file order and takes the first whose tag equals the argument by
            // ordinal, case-sensitive comparison. A null tag matches the first row whose tag
            // column is null.
            var obj = Scenario.All().FirstOrDefault(x => x.ScenarioTag == tag);
            // On a miss the error is logged and also shown in a dialog, with the tag in a smaller
            // rich-text span. Execution then continues and null is returned, so callers must still
            // check the result.
            if (obj == null)
            {
                UnityEngine.Debug.LogError(tag + " not found in scenario master");
                BaseScene.GetBaseScene().ShowErrorDialog(string.Format("シナリオデータが存在しません。\n<size=20>({0})</size>", tag), 119);
            }
            return obj;
        }

        // Optional版
        public static Scenario GetByTagOptional(string tag)
        {
            // Uses the same tag match as GetByTag but leaves the result type and miss handling to
            // FindFirstOptional; no dialog is shown here.
            return All().FindFirstOptional(x => x.ScenarioTag == tag);
        }
        #endregion
    }
}
