/*
 * Wraps an item record so callers handle a master-data Item rather than its raw integer id, while
 * the record itself is what LitJson turns into JSON.
 */
using Belririx.Api.Models.Item;
using Belririx.Masterdata.Item;
using Util;
using LitJson;

namespace Belririx.Api.Models.Item
{
	public class ItemObject
	{
		private ItemJson json; // bless C#, don't have to write getter/setter for this
		private ItemObject () {}

		public ItemObject (Belririx.Masterdata.Item.Item item, int quantity)
		{
			json = new ItemJson();
			json.item = item.Id.Get();
			json.quantity = quantity;
		}

		public Belririx.Masterdata.Item.Item Item {
			get {
				// The stored id is resolved through the master-data lookup on every read, so
				// nothing is cached and a changed id shows up on the next read.
				return Belririx.Masterdata.Item.Item.Get(TaggedInt32<ItemTag>.Make(json.item));
			}
			set {
				json.item = value.Id.Get();
			}
		}
		public int Quantity {
			get {
				return json.quantity;
			}
			set {
				json.quantity = value;
			}
		}

		public static ItemObject FromJson(ItemJson json){
			ItemObject item = new ItemObject ();
			item.json = json;
			return item;
		}

		public ItemJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public ItemObject Clone(){
			// Makes an independent copy by writing the record to a JSON string and parsing it
			// back, so changes to the copy don't reach this object.
			return ItemObject.FromJson(JsonMapper.ToObject<ItemJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
