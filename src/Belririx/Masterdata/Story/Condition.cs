/*
 * Loads condition rows from a downloaded JSON master into static caches on the first Get or All
 * and exposes each row's type and comparison fields. The compare target, type and value are all
 * strings returned as stored, and none of them is parsed or evaluated here.
 */
using System.Linq;

namespace Belririx.Masterdata.Story
{
    // コンディション
    public class Condition
    {
        ConditionJson json;
        Condition(ConditionJson json)
        {
            this.json = json;
        }

        /// <summary>コンディションID</summary>
        public Util.TaggedInt32<ConditionTag> Id
        {
            get { return Util.TaggedInt32<ConditionTag>.Make(json.id); }
        }

        /// <summary>コンディションタイプ</summary>
        public ConditionType ConditionType
        {
            // Unchecked cast; an unknown number becomes an unnamed ConditionType value.
            get { return (ConditionType)json.condition_type; }
        }

        /// <summary>比較対象</summary>
        public string CompareTarget
        {
            get { return json.compare_target; }
        }

        /// <summary>比較方法</summary>
        public string CompareType
        {
            get { return json.compare_type; }
        }

        /// <summary>比較値</summary>
        public string CompareValue
        {
            get { return json.compare_value; }
        }

        static void Load()
        {
            // The array null-check makes Load run its parse once.
            if (Condition.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Condition");
            var json = LitJson.JsonMapper.ToObject<ConditionJson[]>(text);
            staticArray = json.Select(x => new Condition(x)).ToArray();
            // Two rows with one id make ToDictionary throw.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static Condition[] staticArray;
        static System.Collections.Generic.Dictionary<int, Condition> staticDict;

        public static Condition Get(Util.TaggedInt32<ConditionTag> id)
        {
            Load();
            // Unknown ids throw KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static Condition[] All()
        {
            Load();
            // Returns the shared cached array.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public Condition Clone()
        {
            // The serialize-then-parse round trip yields a clone with its own backing row.
            return new Condition(LitJson.JsonMapper.ToObject<ConditionJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
