/*
 * Wraps two shop records in objects with typed properties: a clan-jewel shop entry, with its
 * period count and last-used date, and a general shop entry. As with the other model wrappers,
 * FromJson adopts a record by reference, ToJson returns that same record, and Clone copies it
 * through JSON text. Masterdata references are stored as integer ids and looked up on each read.
 * Enums are stored as their integer values and cast back without a range check.
 */
using System;
using LitJson;
using Util;

using Belririx.Masterdata.Shop;

namespace Belririx.Api.Models.Shop {
	public class ClanjewelListItemJson {
		
		public int item;
		public int period_get_count;
		public DateTime last_used_date;
		
		public ClanjewelListItemJson() {}
	}
	
	public class ClanjewelListItemObject {
		private ClanjewelListItemJson json;
		private ClanjewelListItemObject() {}
		public ClanjewelListItemObject(Belririx.Masterdata.Shop.ClanjewelShop item, int period_get_count, DateTime last_used_date) {
			json = new ClanjewelListItemJson();
			// Keeps only item.Id, so a null item throws here; Item rebuilds the ClanjewelShop
			// entry from that id on each read.
			json.item = item.Id.Get();
			json.period_get_count = period_get_count;
			json.last_used_date = last_used_date;
		}
		
		public Belririx.Masterdata.Shop.ClanjewelShop Item { 
			// The getter looks the entry up in the ClanjewelShop table each time; the setter keeps
			// only value.Id, so a null value throws.
			get { return Belririx.Masterdata.Shop.ClanjewelShop.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Shop.ClanjewelShopTag>.Make(json.item)); } 
			set { json.item = value.Id.Get(); }
		}
		public int PeriodGetCount { 
			get { return json.period_get_count; } 
			set { json.period_get_count = value; }
		}
		public DateTime LastUsedDate { 
			get { return json.last_used_date; } 
			set { json.last_used_date = value; }
		}


		public static ClanjewelListItemObject FromJson(ClanjewelListItemJson json) {
			ClanjewelListItemObject obj = new ClanjewelListItemObject();
			obj.json = json;
			return obj;
		}
		
		public ClanjewelListItemJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public ClanjewelListItemObject Clone() {
			return ClanjewelListItemObject.FromJson(JsonMapper.ToObject<ClanjewelListItemJson>(JsonMapper.ToJson(json)));
		}
	}
	
	/// <summary>
	/// item holds an Item id, and product_type and money_type hold enum values as integers.
	/// </summary>
	public class ListItemJson {
		
		public int item;
		public int product_type;
		public int money_type;
		public int price;
		public int get_count;
		public bool is_new;
		public int chapter;
		
		public ListItemJson() {}
	}
	
	public class ListItemObject {
		private ListItemJson json;
		private ListItemObject() {}
		/// <summary>
		/// Each masterdata argument is reduced to its id and each enum to its int, so item and
		/// chapter must both be non-null here. An entry with no chapter can only arrive through
		/// FromJson, and chapter then holds whatever integer the record has.
		/// </summary>
		public ListItemObject(Belririx.Masterdata.Item.Item item, Belririx.Masterdata.Shop.ProductType product_type, Belririx.Masterdata.Shop.MoneyType money_type, int price, int get_count, bool is_new, Belririx.Masterdata.Scenario.Chapter chapter) {
			json = new ListItemJson();
			json.item = item.Id.Get();
			json.product_type = (int)product_type;
			json.money_type = (int)money_type;
			json.price = price;
			json.get_count = get_count;
			json.is_new = is_new;
			json.chapter = chapter.Id.Get();
		}
		
		public Belririx.Masterdata.Item.Item Item { 
			// Unlike the clan-jewel entry, item here is resolved in the Item table, not the
			// ClanjewelShop table.
			get { return Belririx.Masterdata.Item.Item.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Item.ItemTag>.Make(json.item)); } 
			set { json.item = value.Id.Get(); }
		}
		public Belririx.Masterdata.Shop.ProductType ProductType { 
			// A product_type with no matching ProductType member is returned as that raw integer
			// cast to the enum.
			get { return (Belririx.Masterdata.Shop.ProductType)json.product_type; } 
			set { json.product_type = (int)value; }
		}
		public Belririx.Masterdata.Shop.MoneyType MoneyType { 
			get { return (Belririx.Masterdata.Shop.MoneyType)json.money_type; } 
			set { json.money_type = (int)value; }
		}
		public int Price { 
			get { return json.price; } 
			set { json.price = value; }
		}
		public int GetCount { 
			get { return json.get_count; } 
			set { json.get_count = value; }
		}
		public bool IsNew { 
			get { return json.is_new; } 
			set { json.is_new = value; }
		}
		public Belririx.Masterdata.Scenario.Chapter Chapter { 
			// The chapter id is resolved through the scenario masterdata's Chapter table on every
			// read.
			get { return Belririx.Masterdata.Scenario.Chapter.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Scenario.ChapterTag>.Make(json.chapter)); } 
			set { json.chapter = value.Id.Get(); }
		}


		public static ListItemObject FromJson(ListItemJson json) {
			ListItemObject obj = new ListItemObject();
			obj.json = json;
			return obj;
		}
		
		public ListItemJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public ListItemObject Clone() {
			return ListItemObject.FromJson(JsonMapper.ToObject<ListItemJson>(JsonMapper.ToJson(json)));
		}
	}
}
