/*
 * Describes per-day login bonus rewards, each tied to a Loginbonus campaign by id and loaded
 * lazily from its own resource into cached static tables. The reward fields are nullable, so a row
 * can carry no reward type, id or value, and the enum conversion keeps that null. Get and All
 * trigger Load, and reading the Loginbonus property triggers the campaign table's load in turn.
 */
using Json = LitJson.JsonMapper;
using System.Linq;
using Belririx.Masterdata.Loginbonus;

namespace Belririx.Masterdata.Loginbonus
{
    public class Reward
    {
        private RewardJson json;

        private Reward(RewardJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<RewardTag> Id {
            get { return global::Util.TaggedInt32<RewardTag>.Make(json.id); }
        }

        public Belririx.Masterdata.Loginbonus.Loginbonus Loginbonus {
            // Resolves through Loginbonus.Get on each read, so an unknown campaign id throws
            // KeyNotFoundException here.
            get { return Belririx.Masterdata.Loginbonus.Loginbonus.Get(global::Util.TaggedInt32<LoginbonusTag>.Make(json.loginbonus)); }
        }

        public int Days {
            get { return json.days; }
        }

        public Belririx.Masterdata.Reward.RewardType? RewardType {
            // Null stays null, and a stored 3 becomes (RewardType)3 without any check that it is a
            // defined member.
            get { var x = json.reward_type; return x.HasValue ? new Belririx.Masterdata.Reward.RewardType?((Belririx.Masterdata.Reward.RewardType)x.Value) : default(Belririx.Masterdata.Reward.RewardType?); }
        }

        public int? RewardId {
            get { return json.reward_id; }
        }

        public int? RewardValue {
            get { return json.reward_value; }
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

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Loginbonus/Reward");
            var works = Json.ToObject<RewardJson[]>(json);
            staticArray = works.Select((x) => new Reward(x)).ToArray();
            // The key is each reward's own id, not its campaign or day, so the rewards for one
            // campaign are found by scanning All rather than through Get.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static Reward Get(global::Util.TaggedInt32<RewardTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        public static Reward[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public Reward Clone()
        {
            return new Reward(Json.ToObject<RewardJson>(Json.ToJson(json)));
        }

        private static Reward[] staticArray;
        private static System.Collections.Generic.Dictionary<int, Reward> staticDict;
    }
}
