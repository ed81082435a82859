/*
 * Wraps lovers reward rows from one JSON resource, built into a cached array and id dictionary the
 * first time Get or All runs. Unlike Love2Reward, RewardId here is a string, and there is no level
 * or mail text.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Lovers
{
    public class Lovers
    {
        private LoversJson json;

        private Lovers(LoversJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<LoversTag> Id {
            get { return global::Util.TaggedInt32<LoversTag>.Make(json.id); }
        }

        public string Cid {
            get { return json.cid; }
        }

        public string Title {
            get { return json.title; }
        }

        public string Text {
            get { return json.text; }
        }

        public Belririx.Masterdata.Reward.RewardType? RewardType {
            // Returns null when the row has no reward type. Otherwise the stored int is cast
            // unchecked to RewardType.
            get { var x = json.reward_type; return x.HasValue ? new Belririx.Masterdata.Reward.RewardType?((Belririx.Masterdata.Reward.RewardType)x.Value) : default(Belririx.Masterdata.Reward.RewardType?); }
        }

        public string RewardId {
            // Passed through as text, so a missing key gives null rather than an integer default.
            get { return json.reward_id; }
        }

        public int? RewardValue {
            get { return json.reward_value; }
        }

        public string RewardIcon {
            get { return json.reward_icon; }
        }

        public ReceiveLimitType ReceiveLimitType {
            // Plain cast, so an undefined code still produces an enum value.
            get { return (ReceiveLimitType)json.receive_limit_type; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Lovers/Lovers");
            var works = Json.ToObject<LoversJson[]>(json);
            staticArray = works.Select((x) => new Lovers(x)).ToArray();
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static Lovers Get(global::Util.TaggedInt32<LoversTag> id)
        {
            Load();
            // Throws KeyNotFoundException when the id is absent.
            return staticDict[id.Get()];
        }

        public static Lovers[] All()
        {
            Load();
            // Returns the shared cached array, not a copy.
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public Lovers Clone()
        {
            return new Lovers(Json.ToObject<LoversJson>(Json.ToJson(json)));
        }

        private static Lovers[] staticArray;
        private static System.Collections.Generic.Dictionary<int, Lovers> staticDict;
    }
}
