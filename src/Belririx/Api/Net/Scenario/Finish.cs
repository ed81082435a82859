/*
 * Sends the result of a finished scenario to the server and turns the reply into typed objects.
 * Request and Response are thin wrappers over the plain RequestJson and ResponseJson classes that
 * LitJson reads and writes. Their properties convert between model objects and those JSON classes
 * on every get and set, so the JSON object is the only stored state. Post serializes a Request,
 * sends it, and when the returned Future completes, parses the body into a Response.
 */
using Api.Net;
using BestHTTP;
using Belririx.Masterdata.Scenario;
using Belririx.Api.Models.Scenario;
using Belririx.Api.Models.Character;
using Belririx.Api.Models.Costume;
using Belririx.Api.Models.Candy;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Reward;
using System.Text;
using System.Linq;
using LitJson;

namespace Belririx.Api.Net.Scenario {

	public class Finish {
		/// <summary>
		/// Field names match the JSON keys sent to the server, because LitJson maps public fields
		/// by name.
		/// </summary>
		public class RequestJson {
			public int scenario;
			public SelectionJson[] selections;
			public Belririx.Api.Models.Scenario.CostumeJson[] costumes;
			public SelectionLogJson[] selection_logs;

		}

		public class Request  {
			private RequestJson json;

			/// <summary>
			/// Used only by FromJson, which assigns json straight after, so json is never left null
			/// for callers.
			/// </summary>
			private Request() {
			}

			public Request(
				Belririx.Masterdata.Scenario.Scenario scenario,
				SelectionObject[] selections,
				Belririx.Api.Models.Scenario.CostumeObject[] costumes,
				SelectionLogObject[] selection_logs) {
				// None of the arrays may be null here: LINQ Select throws ArgumentNullException on
				// a null source, unlike the null-tolerant SelectionLogs setter.
				json = new RequestJson();
				// Only the scenario id goes on the wire; the Scenario getter looks the master data
				// up again from this id.
				json.scenario = scenario.Id.Get();
				json.selections = selections.Select(x => x.ToJson()).ToArray();
				json.costumes = costumes.Select(x => x.ToJson()).ToArray();
				json.selection_logs = selection_logs.Select(x => x.ToJson()).ToArray();
			}

			public Belririx.Masterdata.Scenario.Scenario Scenario {
				// The id is rewrapped as a tagged int before the lookup, so a get always goes back
				// to the master data instead of returning the object that was set.
				get { return Belririx.Masterdata.Scenario.Scenario.Get(Util.TaggedInt32<ScenarioTag>.Make(json.scenario)); }
				set { json.scenario = value.Id.Get(); }
			}
			public SelectionObject[] Selections {
				// Each get builds a new array of new objects, so changing an element does not
				// change the request; assign the property to store changes.
				get { return json.selections.Select(x => SelectionObject.FromJson(x)).ToArray(); }
				set { json.selections = value.Select(x => x.ToJson()).ToArray(); }
			}
			public Belririx.Api.Models.Scenario.CostumeObject[] Costumes {
				get { return json.costumes.Select(x => Belririx.Api.Models.Scenario.CostumeObject.FromJson(x)).ToArray(); }
				set { json.costumes = value.Select(x => x.ToJson()).ToArray(); }
			}
			public SelectionLogObject[] SelectionLogs {
				// selection_logs may be null, for example after FromJson on a body without that
				// key, and null passes through both ways instead of throwing.
				get { return json.selection_logs != null ? json.selection_logs.Select(x => SelectionLogObject.FromJson(x)).ToArray() : null; }
				set { json.selection_logs = value != null ? value.Select(x => x.ToJson()).ToArray() : null; }
			}

			public static Request FromJson(RequestJson json) {
				var req = new Request();
				req.json = json;
				return req;
			}
			/// <summary>
			/// Returns the stored object itself, not a copy, so changes made through it show up in
			/// this Request and in what Post sends.
			/// </summary>
			public RequestJson ToJson() {
				return json;
			}
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			public Request Clone() {
				// Makes a deep copy by writing the JSON text and parsing it back, so the clone
				// shares no arrays with this request.
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}

		/// <summary>
		/// Fields the caller does not set stay null, or 0 for the ints, when LitJson parses a body
		/// that lacks them.
		/// </summary>
		public class ResponseJson : BaseResponseJson {
			public ListItemJson[] new_items;
			public CharacterJson[] changed_characters;
			public CharacterChapterJson[] changed_character_chapters;
			public int jewel_count;
			public int gokigen_point;
			public Belririx.Api.Models.Costume.CostumeJson[] get_costumes;
			public Belririx.Api.Models.Costume.CostumeJson[] delete_costumes;
			public PlayerVariableJson[] player_variables;
			public PlayerCharacterVariableJson[] player_character_variables;
			public CandyJson candy;
			public SelectionLogJson[] selection_logs;
			public ItemJson[] get_bromides;
			public RewardJson[] got_items;

		}

		public class Response : BaseResponse  {
			private Response() {
			}

			public Response(
				ListItemObject[] new_items,
				CharacterObject[] changed_characters,
				CharacterChapterObject[] changed_character_chapters,
				int jewel_count,
				int gokigen_point,
				Belririx.Api.Models.Costume.CostumeObject[] get_costumes,
				Belririx.Api.Models.Costume.CostumeObject[] delete_costumes,
				PlayerVariableObject[] player_variables,
				PlayerCharacterVariableObject[] player_character_variables,
				CandyObject candy,
				SelectionLogObject[] selection_logs,
				ItemObject[] get_bromides,
				RewardObject[] got_items) {
				// The base class holds the JSON object, and this assignment goes through the json
				// property into baseJson.
				json = new ResponseJson();
				json.new_items = new_items.Select(x => x.ToJson()).ToArray();
				json.changed_characters = changed_characters.Select(x => x.ToJson()).ToArray();
				json.changed_character_chapters = changed_character_chapters.Select(x => x.ToJson()).ToArray();
				json.jewel_count = jewel_count;
				json.gokigen_point = gokigen_point;
				json.get_costumes = get_costumes.Select(x => x.ToJson()).ToArray();
				json.delete_costumes = delete_costumes.Select(x => x.ToJson()).ToArray();
				json.player_variables = player_variables.Select(x => x.ToJson()).ToArray();
				json.player_character_variables = player_character_variables.Select(x => x.ToJson()).ToArray();
				// candy is the one value the constructor allows to be null; every array argument
				// must be non-null or Select throws.
				json.candy = candy != null ? candy.ToJson() : null;
				json.selection_logs = selection_logs.Select(x => x.ToJson()).ToArray();
				json.get_bromides = get_bromides.Select(x => x.ToJson()).ToArray();
				json.got_items = got_items.Select(x => x.ToJson()).ToArray();
			}
			/// <summary>
			/// The cast assumes baseJson holds a ResponseJson. FromJson and the constructor both
			/// set one, so it holds for instances made here.
			/// </summary>
			private ResponseJson json { get { return (ResponseJson)baseJson; } set { baseJson = value; } }
			public ListItemObject[] NewItems {
				// Unlike Candy, these array getters throw if the parsed body had no such key and
				// the field stayed null.
				get { return json.new_items.Select(x => ListItemObject.FromJson(x)).ToArray(); }
				set { json.new_items = value.Select(x => x.ToJson()).ToArray(); }
			}
			public CharacterObject[] ChangedCharacters {
				get { return json.changed_characters.Select(x => CharacterObject.FromJson(x)).ToArray(); }
				set { json.changed_characters = value.Select(x => x.ToJson()).ToArray(); }
			}
			public CharacterChapterObject[] ChangedCharacterChapters {
				get { return json.changed_character_chapters.Select(x => CharacterChapterObject.FromJson(x)).ToArray(); }
				set { json.changed_character_chapters = value.Select(x => x.ToJson()).ToArray(); }
			}
			public int JewelCount {
				get { return json.jewel_count; }
				set { json.jewel_count = value; }
			}
			public int GokigenPoint {
				get { return json.gokigen_point; }
				set { json.gokigen_point = value; }
			}
			public Belririx.Api.Models.Costume.CostumeObject[] GetCostumes {
				get { return json.get_costumes.Select(x => Belririx.Api.Models.Costume.CostumeObject.FromJson(x)).ToArray(); }
				set { json.get_costumes = value.Select(x => x.ToJson()).ToArray(); }
			}
			public Belririx.Api.Models.Costume.CostumeObject[] DeleteCostumes {
				get { return json.delete_costumes.Select(x => Belririx.Api.Models.Costume.CostumeObject.FromJson(x)).ToArray(); }
				set { json.delete_costumes = value.Select(x => x.ToJson()).ToArray(); }
			}
			public PlayerVariableObject[] PlayerVariables {
				get { return json.player_variables.Select(x => PlayerVariableObject.FromJson(x)).ToArray(); }
				set { json.player_variables = value.Select(x => x.ToJson()).ToArray(); }
			}
			public PlayerCharacterVariableObject[] PlayerCharacterVariables {
				get { return json.player_character_variables.Select(x => PlayerCharacterVariableObject.FromJson(x)).ToArray(); }
				set { json.player_character_variables = value.Select(x => x.ToJson()).ToArray(); }
			}
			public CandyObject Candy {
				// A null candy stays null instead of becoming an empty CandyObject.
				get { return json.candy != null ? CandyObject.FromJson(json.candy) : null; }
				set { json.candy = value != null ? value.ToJson() : null; }
			}
			public SelectionLogObject[] SelectionLogs {
				// Unlike Request.SelectionLogs, this getter has no null check and throws when
				// selection_logs is missing.
				get { return json.selection_logs.Select(x => SelectionLogObject.FromJson(x)).ToArray(); }
				set { json.selection_logs = value.Select(x => x.ToJson()).ToArray(); }
			}
			public ItemObject[] GetBromides {
				get { return json.get_bromides.Select(x => ItemObject.FromJson(x)).ToArray(); }
				set { json.get_bromides = value.Select(x => x.ToJson()).ToArray(); }
			}
			public RewardObject[] GotItems {
				get { return json.got_items.Select(x => RewardObject.FromJson(x)).ToArray(); }
				set { json.got_items = value.Select(x => x.ToJson()).ToArray(); }
			}

			/// <summary>
			/// Wraps the given object without copying it, so later changes to that object show up
			/// in the Response.
			/// </summary>
			public static Response FromJson(ResponseJson json) {
				var res = new Response();
				res.json = json;
				return res;
			}
			public ResponseJson ToJson() {
				return json;
			}
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			public Response Clone() {
				// Deep copy by a serialize and parse round trip, as in Request.Clone.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
		public static Util.Future<Response> Post(Request req) {
			// The request body is the JSON text of the wrapped RequestJson, sent as UTF-8 bytes.
			var json = JsonMapper.ToJson(req.ToJson());
			// The path is appended to Requests.BASE_URL. The callback runs only with the body
			// buffer that Send delivers.
			return Requests.Send(Requests.BASE_URL + "/kt/api/scenario/finish", HTTPMethods.Post, Encoding.UTF8.GetBytes(json), false, true).Then(buf => {
				var s = Encoding.UTF8.GetString(buf);
				// JSON keys the server sends are mapped onto ResponseJson fields by name, and keys
				// it leaves out keep their default values.
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(s));
			});
		}
	}
}
