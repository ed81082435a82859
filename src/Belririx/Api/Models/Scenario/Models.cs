/*
 * Wraps plain LitJson records in objects with typed properties: scenario list entries, player
 * variables, per-character variables, selections and selection logs. Each wrapper holds one
 * record, and its properties read and write that record's fields directly. FromJson adopts a
 * record without copying it, and ToJson hands back that same instance, so edits made through
 * either side are seen by the other. Clone gives an independent copy by writing the record to JSON
 * text and parsing it back. Fields that refer to masterdata hold only the integer id, and the
 * matching entry is looked up on each read.
 */
using System;
using LitJson;
using Util;

using Belririx.Masterdata.Scenario;

namespace Belririx.Api.Models.Scenario {
	public class ListItemObject {
		/// <summary>
		/// Backing record for every property; it stays null in an instance made by the private
		/// constructor until FromJson assigns it.
		/// </summary>
		private ListItemJson json;
		/// <summary>
		/// Only FromJson calls this, and it sets json straight after, so no caller ever sees an
		/// instance without a record.
		/// </summary>
		private ListItemObject() {}
		public ListItemObject(int scenario_id, bool is_active, bool is_new, float choice_complete_ratio) {
			json = new ListItemJson();
			json.scenario_id = scenario_id;
			json.is_active = is_active;
			json.is_new = is_new;
			json.choice_complete_ratio = choice_complete_ratio;
		}
		
		public int ScenarioId { 
			get { return json.scenario_id; } 
			set { json.scenario_id = value; }
		}
		public bool IsActive { 
			get { return json.is_active; } 
			set { json.is_active = value; }
		}
		public bool IsNew { 
			get { return json.is_new; } 
			set { json.is_new = value; }
		}
		public float ChoiceCompleteRatio { 
			get { return json.choice_complete_ratio; } 
			set { json.choice_complete_ratio = value; }
		}


		/// <summary>
		/// Adopts the given record by reference rather than copying it, so later property sets also
		/// change the caller's ListItemJson.
		/// </summary>
		public static ListItemObject FromJson(ListItemJson json) {
			ListItemObject obj = new ListItemObject();
			obj.json = json;
			return obj;
		}
		
		/// <summary>
		/// Returns the live backing record, not a copy; call Clone first if the result must change
		/// independently of this object.
		/// </summary>
		public ListItemJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		/// <summary>
		/// Deep copy by round trip: the record becomes JSON text and is parsed into a new
		/// ListItemJson, so the copy shares no reference with the original.
		/// </summary>
		public ListItemObject Clone() {
			return ListItemObject.FromJson(JsonMapper.ToObject<ListItemJson>(JsonMapper.ToJson(json)));
		}
		
		// AsMasterdata
		public Belririx.Masterdata.Scenario.Scenario Scenario {
			// The stored ScenarioId is wrapped as a tagged id for the scenario table and looked up
			// on every read; nothing is cached, so a change to ScenarioId shows on the next read.
			get { return Belririx.Masterdata.Scenario.Scenario.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Scenario.ScenarioTag>.Make(ScenarioId)); }
		}
	}
	
	/// <summary>
	/// Flat record of one named string value tied to one character; character holds only the
	/// masterdata id.
	/// </summary>
	public class PlayerCharacterVariableJson {
		
		public int character;
		public string name;
		public string value;
		
		public PlayerCharacterVariableJson() {}
	}
	
	public class PlayerCharacterVariableObject {
		private PlayerCharacterVariableJson json;
		private PlayerCharacterVariableObject() {}
		/// <summary>
		/// Keeps only character.Id, so a null character throws here; the Character property
		/// rebuilds the full entry from that id on each read.
		/// </summary>
		public PlayerCharacterVariableObject(Belririx.Masterdata.Character.Character character, string name, string value) {
			json = new PlayerCharacterVariableJson();
			json.character = character.Id.Get();
			json.name = name;
			json.value = value;
		}
		
		public Belririx.Masterdata.Character.Character Character { 
			// Looks the character up from the stored id each time; the setter keeps only value.Id,
			// so assigning null throws instead of clearing the field.
			get { return Belririx.Masterdata.Character.Character.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); } 
			set { json.character = value.Id.Get(); }
		}
		public string Name { 
			get { return json.name; } 
			set { json.name = value; }
		}
		public string Value { 
			get { return json.value; } 
			set { json.value = value; }
		}


		public static PlayerCharacterVariableObject FromJson(PlayerCharacterVariableJson json) {
			PlayerCharacterVariableObject obj = new PlayerCharacterVariableObject();
			obj.json = json;
			return obj;
		}
		
		public PlayerCharacterVariableJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public PlayerCharacterVariableObject Clone() {
			return PlayerCharacterVariableObject.FromJson(JsonMapper.ToObject<PlayerCharacterVariableJson>(JsonMapper.ToJson(json)));
		}
	}
	
	/// <summary>
	/// Same name and value shape as PlayerCharacterVariableJson, without the character id.
	/// </summary>
	public class PlayerVariableJson {
		
		public string name;
		public string value;
		
		public PlayerVariableJson() {}
	}
	
	public class PlayerVariableObject {
		private PlayerVariableJson json;
		private PlayerVariableObject() {}
		public PlayerVariableObject(string name, string value) {
			json = new PlayerVariableJson();
			json.name = name;
			json.value = value;
		}
		
		public string Name { 
			get { return json.name; } 
			set { json.name = value; }
		}
		public string Value { 
			get { return json.value; } 
			set { json.value = value; }
		}


		public static PlayerVariableObject FromJson(PlayerVariableJson json) {
			PlayerVariableObject obj = new PlayerVariableObject();
			obj.json = json;
			return obj;
		}
		
		public PlayerVariableJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public PlayerVariableObject Clone() {
			return PlayerVariableObject.FromJson(JsonMapper.ToObject<PlayerVariableJson>(JsonMapper.ToJson(json)));
		}
	}
	
	/// <summary>
	/// type holds the integer value of a SelectionType; tag_name, param1 and param2 are strings
	/// carried as they are.
	/// </summary>
	public class SelectionJson {
		
		public int type;
		public string tag_name;
		public string param1;
		public string param2;
		
		public SelectionJson() {}
	}
	
	public class SelectionObject {
		private SelectionJson json;
		private SelectionObject() {}
		public SelectionObject(Belririx.Masterdata.Scenario.SelectionType type, string tag_name, string param1, string param2) {
			json = new SelectionJson();
			// The enum is stored as its integer value so that the record stays a plain JSON
			// number.
			json.type = (int)type;
			json.tag_name = tag_name;
			json.param1 = param1;
			json.param2 = param2;
		}
		
		public Belririx.Masterdata.Scenario.SelectionType Type { 
			// Casts back without a range check, so an integer that matches no SelectionType member
			// comes back as that raw value rather than failing.
			get { return (Belririx.Masterdata.Scenario.SelectionType)json.type; } 
			set { json.type = (int)value; }
		}
		public string TagName { 
			get { return json.tag_name; } 
			set { json.tag_name = value; }
		}
		public string Param1 { 
			get { return json.param1; } 
			set { json.param1 = value; }
		}
		public string Param2 { 
			get { return json.param2; } 
			set { json.param2 = value; }
		}


		public static SelectionObject FromJson(SelectionJson json) {
			SelectionObject obj = new SelectionObject();
			obj.json = json;
			return obj;
		}
		
		public SelectionJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public SelectionObject Clone() {
			return SelectionObject.FromJson(JsonMapper.ToObject<SelectionJson>(JsonMapper.ToJson(json)));
		}
	}
	
	/// <summary>
	/// Separate type with the same name and value shape as PlayerVariableJson.
	/// </summary>
	public class SelectionLogJson {
		
		public string name;
		public string value;
		
		public SelectionLogJson() {}
	}
	
	public class SelectionLogObject {
		private SelectionLogJson json;
		private SelectionLogObject() {}
		public SelectionLogObject(string name, string value) {
			json = new SelectionLogJson();
			json.name = name;
			json.value = value;
		}
		
		public string Name { 
			get { return json.name; } 
			set { json.name = value; }
		}
		public string Value { 
			get { return json.value; } 
			set { json.value = value; }
		}


		public static SelectionLogObject FromJson(SelectionLogJson json) {
			SelectionLogObject obj = new SelectionLogObject();
			obj.json = json;
			return obj;
		}
		
		public SelectionLogJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		/// <summary>
		/// Same text round trip as the other Clone methods; the name and value strings in the copy
		/// come from parsing, not from shared references.
		/// </summary>
		public SelectionLogObject Clone() {
			return SelectionLogObject.FromJson(JsonMapper.ToObject<SelectionLogJson>(JsonMapper.ToJson(json)));
		}
	}
}
