/*
 * Holds login bonus campaigns parsed from one JSON resource and cached in a static array and
 * dictionary on the first Get or All. Each campaign links to its LoginBonusType by id, which is
 * resolved through LoginBonusType.Get on every read. Start and end times are returned exactly as
 * parsed.
 */
using Json = LitJson.JsonMapper;
using System.Linq;
using Belririx.Masterdata.Loginbonus_type;

namespace Belririx.Masterdata.Loginbonus
{
    public class Loginbonus
    {
        private LoginbonusJson json;

        private Loginbonus(LoginbonusJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<LoginbonusTag> Id {
            get { return global::Util.TaggedInt32<LoginbonusTag>.Make(json.id); }
        }

        public string Name {
            get { return json.name; }
        }

        public LoginBonusType BonusType {
            // Reading this property loads the bonus type table on first use. It throws
            // KeyNotFoundException if the stored bonus_type id is absent from that table.
            get { return LoginBonusType.Get(global::Util.TaggedInt32<LoginBonusTypeTag>.Make(json.bonus_type)); }
        }

        public System.DateTime StartAt {
            // Nothing here converts time zones or checks that StartAt precedes EndAt.
            get { return json.start_at; }
        }

        public System.DateTime EndAt {
            get { return json.end_at; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Loginbonus/Loginbonus");
            var works = Json.ToObject<LoginbonusJson[]>(json);
            staticArray = works.Select((x) => new Loginbonus(x)).ToArray();
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static Loginbonus Get(global::Util.TaggedInt32<LoginbonusTag> id)
        {
            Load();
            // Throws KeyNotFoundException for an id that has no campaign.
            return staticDict[id.Get()];
        }

        public static Loginbonus[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public Loginbonus Clone()
        {
            return new Loginbonus(Json.ToObject<LoginbonusJson>(Json.ToJson(json)));
        }

        private static Loginbonus[] staticArray;
        private static System.Collections.Generic.Dictionary<int, Loginbonus> staticDict;
    }
}
