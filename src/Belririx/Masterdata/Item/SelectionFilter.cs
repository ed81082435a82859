/*
 * Wraps selection filter records and caches the parsed table on the first Get or All. It turns the
 * stored character and item ids into the referenced master objects. Those references are resolved
 * on every read of the property, and nothing about them is cached here.
 */
using Json = LitJson.JsonMapper;
using System.Linq;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Item;

namespace Belririx.Masterdata.Item
{
    public class SelectionFilter
    {
        private SelectionFilterJson json;

        private SelectionFilter(SelectionFilterJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<SelectionFilterTag> Id {
            get { return global::Util.TaggedInt32<SelectionFilterTag>.Make(json.id); }
        }

        public Belririx.Masterdata.Character.Character Character {
            // Resolved on each read by passing the stored id to Character.Get, so the result comes
            // from that table rather than from this record.
            get { return Belririx.Masterdata.Character.Character.Get(global::Util.TaggedInt32<CharacterTag>.Make(json.character)); }
        }

        public string FilterName {
            get { return json.filter_name; }
        }

        public Belririx.Masterdata.Item.Item Item {
            // Uses the same lookup pattern against the Item table. Item.Get loads that table on
            // first use and throws KeyNotFoundException when the item id is missing.
            get { return Belririx.Masterdata.Item.Item.Get(global::Util.TaggedInt32<ItemTag>.Make(json.item)); }
        }

        public int Quantity {
            get { return json.quantity; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Item/SelectionFilter");
            var works = Json.ToObject<SelectionFilterJson[]>(json);
            staticArray = works.Select((x) => new SelectionFilter(x)).ToArray();
            // Ids must be unique or ToDictionary throws.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static SelectionFilter Get(global::Util.TaggedInt32<SelectionFilterTag> id)
        {
            Load();
            // Throws KeyNotFoundException when no filter has the given id.
            return staticDict[id.Get()];
        }

        public static SelectionFilter[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public SelectionFilter Clone()
        {
            return new SelectionFilter(Json.ToObject<SelectionFilterJson>(Json.ToJson(json)));
        }

        private static SelectionFilter[] staticArray;
        private static System.Collections.Generic.Dictionary<int, SelectionFilter> staticDict;
    }
}
