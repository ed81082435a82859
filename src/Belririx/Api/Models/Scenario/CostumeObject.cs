/*
 * Wraps a CostumeJson record that ties a character and a costume, both stored as master-data ids,
 * to a timezone name. The character and costume properties look up master data from the stored ids
 * on each read, and store only the id on write. FromJson and ToJson share the record by reference,
 * and Clone copies it through JSON.
 */
using Belririx.Api.Models.Scenario;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Costume;
using LitJson;

namespace Belririx.Api.Models.Scenario
{
	public class CostumeJson
	{
	    public int character;
	    public string timezone_name;
	    public int costume;
	}

	public class CostumeObject
	{
		private CostumeJson json; // bless C#, don't have to write getter/setter for this
		private CostumeObject () {}

        /// <summary>
        /// character and costume are dereferenced without null checks, so both are required.
        /// timezone_name is stored unchecked.
        /// </summary>
        public CostumeObject (Belririx.Masterdata.Character.Character character, string timezone_name, Belririx.Masterdata.Costume.Costume costume)
        {
			json = new CostumeJson();
			json.character = character.Id.Get();
			json.timezone_name = timezone_name;
			json.costume = costume.Id.Get();
		}

        public Belririx.Masterdata.Character.Character Character
        {
			get {
				// Each read makes a tagged id from the stored int and looks up the Character
				// again.
				return Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character));
			}
			set {
				json.character = value.Id.Get();
			}
		}
        public string TimezoneName
        {
			get {
				return json.timezone_name;
			}
			set {
				json.timezone_name = value;
			}
		}
        public Belririx.Masterdata.Costume.Costume Costume
        {
			get {
				return Belririx.Masterdata.Costume.Costume.Get(Util.TaggedInt32<Belririx.Masterdata.Costume.CostumeTag>.Make(json.costume));
			}
			set {
				json.costume = value.Id.Get();
			}
		}

		/// <summary>
		/// The caller's record becomes this object's storage without a copy.
		/// </summary>
		public static CostumeObject FromJson(CostumeJson json){
			CostumeObject item = new CostumeObject ();
			item.json = json;
			return item;
		}

		public CostumeJson ToJson(){
			return json;
		}

		public override string ToString(){
			return JsonMapper.ToJson (json);
		}

		public CostumeObject Clone(){
			// Round-trips through a JSON string so the clone has its own record.
			return CostumeObject.FromJson(JsonMapper.ToObject<CostumeJson>(JsonMapper.ToJson(this.json)));
		}
	}
}
