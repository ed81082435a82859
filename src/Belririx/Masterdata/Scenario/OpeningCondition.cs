/*
 * Holds opening-condition rows parsed from a downloaded JSON master and exposes each row's columns
 * as typed properties. The first call to Get or All runs Load, which reads the text once, wraps
 * every parsed row and builds a dictionary keyed by id; later calls reuse those static caches.
 * Reference columns are not cached: each property read resolves them through the target master's
 * Get. Nullable references yield null when the column is absent.
 */
using System.Linq;

namespace Belririx.Masterdata.Scenario
{
    // 開始条件
    public class OpeningCondition
    {
        /// <summary>
        /// The parsed row is the only instance state. Every property reads it directly, so no value
        /// is precomputed at construction.
        /// </summary>
        OpeningConditionJson json;
        OpeningCondition(OpeningConditionJson json)
        {
            this.json = json;
        }

        /// <summary>開始条件ID</summary>
        public Util.TaggedInt32<OpeningConditionTag> Id
        {
            get { return Util.TaggedInt32<OpeningConditionTag>.Make(json.id); }
        }

        /// <summary>シナリオ</summary>
        public Belririx.Masterdata.Scenario.Scenario Scenario
        {
            // Resolved anew on every read through Scenario.Get, which throws KeyNotFoundException
            // if the row names a scenario id missing from the scenario master.
            get { return Belririx.Masterdata.Scenario.Scenario.Get(Util.TaggedInt32<ScenarioTag>.Make(json.scenario)); }
        }

        /// <summary>開始条件タイプ</summary>
        public OpeningConditionType OpeningConditionType
        {
            // The cast does not check the number, so a value outside the enum's members passes
            // through as an unnamed enum value.
            get { return (OpeningConditionType)json.opening_condition_type; }
        }

        /// <summary>アイテム</summary>
        public Belririx.Masterdata.Item.Item Item
        {
            // Returns null when the item column is empty; otherwise the item is looked up again on
            // each read.
            get { return json.item.HasValue ? Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(json.item.Value)) : null; }
        }

        /// <summary>既読シナリオ</summary>
        public Belririx.Masterdata.Scenario.Scenario AlreadyReadScenario
        {
            // Same pattern as Item, but through Scenario.Get, so a present id that the scenario
            // master lacks throws KeyNotFoundException.
            get { return json.already_read_scenario.HasValue ? Belririx.Masterdata.Scenario.Scenario.Get(Util.TaggedInt32<ScenarioTag>.Make(json.already_read_scenario.Value)) : null; }
        }

        /// <summary>プレイヤーフラグ</summary>
        public string PlayerFlag
        {
            get { return json.player_flag; }
        }

        /// <summary>キャラクターフラグ</summary>
        public string CharacterFlag
        {
            get { return json.character_flag; }
        }

        /// <summary>バトル</summary>
        public Belririx.Masterdata.Battle.Battle Battle
        {
            get { return json.battle.HasValue ? Belririx.Masterdata.Battle.Battle.Get(Util.TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make(json.battle.Value)) : null; }
        }

        /// <summary>比較演算子タイプ</summary>
        public OpeningConditionComparerType? ComparerType
        {
            get
            {
                var value = json.comparer_type;
                // Lifts the stored int into the nullable enum, so an empty column stays null
                // instead of becoming a default enum member.
                return value.HasValue
                    ? (OpeningConditionComparerType?)value.Value
                    : null;
            }
        }

        /// <summary>比較値</summary>
        public int? ComparerValue
        {
            get { return json.comparer_value; }
        }

        /// <summary>比較時間</summary>
        public System.DateTime? ComparerDatetime
        {
            get { return json.comparer_datetime; }
        }

        static void Load()
        {
            // The null check on the array is the load guard; once it is set, the resource is never
            // read again.
            if (OpeningCondition.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/OpeningCondition");
            var json = LitJson.JsonMapper.ToObject<OpeningConditionJson[]>(text);
            staticArray = json.Select(x => new OpeningCondition(x)).ToArray();
            // ToDictionary throws ArgumentException if two rows share an id.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static OpeningCondition[] staticArray;
        static System.Collections.Generic.Dictionary<int, OpeningCondition> staticDict;

        public static OpeningCondition Get(Util.TaggedInt32<OpeningConditionTag> id)
        {
            Load();
            // A missing id throws KeyNotFoundException rather than returning null.
            return staticDict[id.Get()];
        }

        public static OpeningCondition[] All()
        {
            Load();
            // Returns the cached array itself, so every caller sees the same instances.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public OpeningCondition Clone()
        {
            // Round-trips the row through JSON text, so the clone gets its own backing object
            // instead of sharing the cached row.
            return new OpeningCondition(LitJson.JsonMapper.ToObject<OpeningConditionJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
