/*
 * Wraps an ItemSelectionJson record that pairs a string tag with a resulting item, stored as a
 * master-data item id. The item property looks the id up on read and stores only the id on write.
 * FromJson adopts a record by reference, and Clone copies it through JSON.
 */
using Belririx.Api.Models.Scenario;
using Belririx.Masterdata.Item;
using LitJson;

namespace Belririx.Api.Models.Scenario
{
	public class ItemSelectionJson
	{
	    public string item_tag;
	    public int item_result;
	}

	public class ItemSelectionObject
	{
		private ItemSelectionJson json; // bless C#, don't have to write getter/setter for this
		private ItemSelectionObject () {}

		/// <summary>
		/// item_result is dereferenced, so it must not be null. Only its id is kept.
		/// </summary>
		public ItemSelectionObject (string item_tag, Belririx.Masterdata.Item.Item item_result)
		{
			json = new ItemSelectionJson();
			json.item_tag = item_tag;
			json.item_result = item_result.Id.Get();
		}

		public string ItemTag {
			get {
				return json.item_tag;
			}
			set {
				json.item_tag = value;
			}
		}
		public Belririx.Masterdata.Item.Item ItemResult {
			get {
				// The Item is looked up from the stored id on every read, with no caching.
				return Belririx.Masterdata.Item.Item.Get(Util.TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(json.item_result));
			}
			set {
				json.item_result = value.Id.Get();
			}
		}

		public static ItemSelectionObject FromJson(ItemSelectionJson json){
			ItemSelectionObject item = new ItemSelectionObject ();
			item.json = json;
			return item;
		}

		public ItemSelectionJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public ItemSelectionObject Clone(){
			// A JSON round trip gives the copy a separate record.
			return ItemSelectionObject.FromJson(JsonMapper.ToObject<ItemSelectionJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
