/*
 * Serves the item master table. On the first Get or All, Load reads one text resource, parses it
 * as an array of ItemJson, wraps each record and indexes the records by id. Properties read
 * straight from the wrapped record and convert the integer codes to enums. Strings are left as
 * parsed, so they stay null when their key is absent.
 */
using Json = LitJson.JsonMapper;
using System.Linq;

namespace Belririx.Masterdata.Item
{
    public class Item
    {
        private ItemJson json;

        private Item(ItemJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<ItemTag> Id {
            get { return global::Util.TaggedInt32<ItemTag>.Make(json.id); }
        }

        public string Name {
            get { return json.name; }
        }

        public string Description {
            get { return json.description; }
        }

        public string ImageName {
            get { return json.image_name; }
        }

        public int Rarity {
            get { return json.rarity; }
        }

        public ProductType ProductType {
            // This is a plain C# cast with no check, so a code of 7 yields (ProductType)7 even if
            // no such member is defined. Category and Place below behave the same way.
            get { return (ProductType)json.product_type; }
        }

        public Category Category {
            get { return (Category)json.category; }
        }

        public Place Place {
            get { return (Place)json.place; }
        }

        public int PossessionLimit {
            get { return json.possession_limit; }
        }

        public string Commentary {
            get { return json.commentary; }
        }

        public string Param1 {
            get { return json.param1; }
        }

        public string Param2 {
            get { return json.param2; }
        }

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

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Item/Item");
            var works = Json.ToObject<ItemJson[]>(json);
            staticArray = works.Select((x) => new Item(x)).ToArray();
            // Building the dictionary throws on a repeated id, so ids must be unique across the
            // resource.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static Item Get(global::Util.TaggedInt32<ItemTag> id)
        {
            Load();
            // Fails with KeyNotFoundException for an unknown id, for example when looking up 42
            // and no record has id 42.
            return staticDict[id.Get()];
        }

        public static Item[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public Item Clone()
        {
            // Makes a deep copy through a JSON round trip, detached from the cached table.
            return new Item(Json.ToObject<ItemJson>(Json.ToJson(json)));
        }

        private static Item[] staticArray;
        private static System.Collections.Generic.Dictionary<int, Item> staticDict;
    }
}
