/*
 * Exposes gacha ticket master data as read-only wrappers over parsed JSON records. The records are
 * loaded lazily from one resource into a shared array and an int-keyed dictionary. Callers never
 * construct instances, because the private constructor is used only by Load and Clone. The static
 * Get and All are the entry points.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Item
{
    public class GachaTicket
    {
        private GachaTicketJson json;

        private GachaTicket(GachaTicketJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<GachaTicketTag> Id {
            get { return global::Util.TaggedInt32<GachaTicketTag>.Make(json.id); }
        }

        public string Name {
            get { return json.name; }
        }

        /// <summary>
        /// The five group weights pass through unchanged, and nothing here checks their range or
        /// their total.
        /// </summary>
        public int GachaGroup1Weight {
            get { return json.gacha_group1_weight; }
        }

        public int GachaGroup2Weight {
            get { return json.gacha_group2_weight; }
        }

        public int GachaGroup3Weight {
            get { return json.gacha_group3_weight; }
        }

        public int GachaGroup4Weight {
            get { return json.gacha_group4_weight; }
        }

        public int GachaGroup5Weight {
            get { return json.gacha_group5_weight; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Item/GachaTicket");
            var works = Json.ToObject<GachaTicketJson[]>(json);
            staticArray = works.Select((x) => new GachaTicket(x)).ToArray();
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static GachaTicket Get(global::Util.TaggedInt32<GachaTicketTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        public static GachaTicket[] All()
        {
            Load();
            // Returns the cached array itself, so a caller that overwrites an element changes what
            // every later All caller sees.
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public GachaTicket Clone()
        {
            // Serializing and re-parsing yields a separate record, so the clone shares no record
            // object with the cached instance and is not in the dictionary.
            return new GachaTicket(Json.ToObject<GachaTicketJson>(Json.ToJson(json)));
        }

        private static GachaTicket[] staticArray;
        private static System.Collections.Generic.Dictionary<int, GachaTicket> staticDict;
    }
}
