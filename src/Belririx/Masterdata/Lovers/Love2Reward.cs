/*
 * Lists rewards keyed by a string Cid and a Level. Each reward has display text, an optional
 * reward and mail text, and all are loaded from one resource into cached static tables on the
 * first Get or All. Get finds rows only by numeric id, because no index by Cid or Level exists
 * here. The nullable reward fields pass through unchanged, except that the type is converted to
 * the RewardType enum.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Lovers
{
    public class Love2Reward
    {
        private Love2RewardJson json;

        private Love2Reward(Love2RewardJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<Love2RewardTag> Id {
            get { return global::Util.TaggedInt32<Love2RewardTag>.Make(json.id); }
        }

        public string Cid {
            get { return json.cid; }
        }

        public int Level {
            get { return json.level; }
        }

        public string Title {
            get { return json.title; }
        }

        public string Text {
            get { return json.text; }
        }

        public Belririx.Masterdata.Reward.RewardType? RewardType {
            // Keeps null when the row has no reward type and otherwise casts the stored integer,
            // so 2 becomes (RewardType)2.
            get { var x = json.reward_type; return x.HasValue ? new Belririx.Masterdata.Reward.RewardType?((Belririx.Masterdata.Reward.RewardType)x.Value) : default(Belririx.Masterdata.Reward.RewardType?); }
        }

        public int? RewardId {
            get { return json.reward_id; }
        }

        public int? RewardValue {
            get { return json.reward_value; }
        }

        public string RewardIcon {
            get { return json.reward_icon; }
        }

        public Belririx.Masterdata.Mailbox.ReceiveLimitType ReceiveLimitType {
            // Cast without a range check into the Mailbox namespace's ReceiveLimitType.
            get { return (Belririx.Masterdata.Mailbox.ReceiveLimitType)json.receive_limit_type; }
        }

        public string MailTitle {
            get { return json.mail_title; }
        }

        public string MailDescription {
            get { return json.mail_description; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Lovers/Love2Reward");
            var works = Json.ToObject<Love2RewardJson[]>(json);
            staticArray = works.Select((x) => new Love2Reward(x)).ToArray();
            // Duplicate ids make ToDictionary throw.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static Love2Reward Get(global::Util.TaggedInt32<Love2RewardTag> id)
        {
            Load();
            // Throws KeyNotFoundException when no row has the given id.
            return staticDict[id.Get()];
        }

        public static Love2Reward[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public Love2Reward Clone()
        {
            // Round-trips the record through JSON, giving a copy that shares no record object with
            // the cached instance.
            return new Love2Reward(Json.ToObject<Love2RewardJson>(Json.ToJson(json)));
        }

        private static Love2Reward[] staticArray;
        private static System.Collections.Generic.Dictionary<int, Love2Reward> staticDict;
    }
}
