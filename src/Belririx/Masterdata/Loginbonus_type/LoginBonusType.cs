/*
 * Caches the login bonus type table, parsed from a single resource the first time Get or All is
 * called. Each type exposes a name and two boolean flags. Loginbonus.BonusType reaches these
 * records through Get, so reading a campaign's type loads this table if it is not loaded yet.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Loginbonus_type
{
    public class LoginBonusType
    {
        private LoginBonusTypeJson json;

        private LoginBonusType(LoginBonusTypeJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<LoginBonusTypeTag> Id {
            get { return global::Util.TaggedInt32<LoginBonusTypeTag>.Make(json.id); }
        }

        public string Name {
            get { return json.name; }
        }

        public bool IsLoop {
            get { return json.is_loop; }
        }

        public bool IsResetNologin {
            get { return json.is_reset_nologin; }
        }

        private static void Load()
        {
            // Nothing resets these fields, so once they are set, later changes to the resource
            // text are not picked up.
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Loginbonus_type/LoginBonusType");
            var works = Json.ToObject<LoginBonusTypeJson[]>(json);
            staticArray = works.Select((x) => new LoginBonusType(x)).ToArray();
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static LoginBonusType Get(global::Util.TaggedInt32<LoginBonusTypeTag> id)
        {
            Load();
            // Unknown ids throw KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static LoginBonusType[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public LoginBonusType Clone()
        {
            // Makes an independent copy through a JSON round trip.
            return new LoginBonusType(Json.ToObject<LoginBonusTypeJson>(Json.ToJson(json)));
        }

        private static LoginBonusType[] staticArray;
        private static System.Collections.Generic.Dictionary<int, LoginBonusType> staticDict;
    }
}
