/*
 * Wraps each parsed bromide reward record in a read-only object and caches the whole table in
 * static fields. Get and All both call Load first, so the resource is read and parsed once. After
 * that, every lookup reads the same array and id dictionary.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Item
{
    public class BromideReward
    {
        private BromideRewardJson json;

        private BromideReward(BromideRewardJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<BromideRewardTag> Id {
            get { return global::Util.TaggedInt32<BromideRewardTag>.Make(json.id); }
        }

        public int MaxAct {
            get { return json.max_act; }
        }

        public int ActReduceTime {
            get { return json.act_reduce_time; }
        }

        public int MaxGokigenPoint {
            get { return json.max_gokigen_point; }
        }

        public int MaxCost {
            get { return json.max_cost; }
        }

        public int LoverUp {
            get { return json.lover_up; }
        }

        private static void Load()
        {
            // A non-null array means the table is already built, so later calls skip reading and
            // parsing.
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Item/BromideReward");
            var works = Json.ToObject<BromideRewardJson[]>(json);
            staticArray = works.Select((x) => new BromideReward(x)).ToArray();
            // Keys are each record's Id.Get(), and two records with the same id make ToDictionary
            // throw.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static BromideReward Get(global::Util.TaggedInt32<BromideRewardTag> id)
        {
            Load();
            // An id that is not in the table throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static BromideReward[] All()
        {
            Load();
            // Returns the cached array itself, not a copy.
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public BromideReward Clone()
        {
            return new BromideReward(Json.ToObject<BromideRewardJson>(Json.ToJson(json)));
        }

        private static BromideReward[] staticArray;
        private static System.Collections.Generic.Dictionary<int, BromideReward> staticDict;
    }
}
