/*
 * Wraps one owned trinary record: its unique id string, the trinary masterdata id, and the unique
 * id of the clan it is equipped on. Properties read and write that record. FromJson adopts it by
 * reference, ToJson returns it, and Clone copies it through JSON text.
 */
using LitJson;
using Util;

using Belririx.Masterdata.Trinary;

namespace Belririx.Api.Models.Trinary {
	public class TrinaryJson {
		
		public string unique_id;
		public int trinary;
		public string equipped_clan_unique_id;
		
		public TrinaryJson() {}
	}
	
	public class TrinaryObject {
		private TrinaryJson json;
		private TrinaryObject() {}
		public TrinaryObject(string unique_id, Belririx.Masterdata.Trinary.Trinary trinary, string equipped_clan_unique_id) {
			json = new TrinaryJson();
			json.unique_id = unique_id;
			// Only the masterdata id is kept, so a null trinary throws here; the Trinary property
			// looks the entry up again on each read.
			json.trinary = trinary.Id.Get();
			json.equipped_clan_unique_id = equipped_clan_unique_id;
		}
		
		public string UniqueId { 
			get { return json.unique_id; } 
			set { json.unique_id = value; }
		}
		public Belririx.Masterdata.Trinary.Trinary Trinary { 
			get { return Belririx.Masterdata.Trinary.Trinary.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Trinary.TrinaryTag>.Make(json.trinary)); } 
			set { json.trinary = value.Id.Get(); }
		}
		public string EquippedClanUniqueId { 
			get { return json.equipped_clan_unique_id; } 
			set { json.equipped_clan_unique_id = value; }
		}


		public static TrinaryObject FromJson(TrinaryJson json) {
			TrinaryObject obj = new TrinaryObject();
			obj.json = json;
			return obj;
		}
		
		public TrinaryJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public TrinaryObject Clone() {
			return TrinaryObject.FromJson(JsonMapper.ToObject<TrinaryJson>(JsonMapper.ToJson(json)));
		}
	}
}
