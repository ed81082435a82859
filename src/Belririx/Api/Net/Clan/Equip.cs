/*
 * Asks the server to attach equipment to a player's clan. It sends the clan's unique ID and the
 * equipment unique IDs and receives the updated player, clans and equipment. Post serializes the
 * Request's JSON, posts it, and decodes the reply bytes into a Response. Request and Response each
 * wrap one JSON object read and written by their properties, so a RequestJson obtained through
 * ToJson stays shared with its Request.
 */
using System.Linq;
using System.Text;
using Api.Net;
using BestHTTP;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using LitJson;
using Util;

namespace Belririx.Api.Net.Clan {
	public class Equip {
		/// <summary>
		/// クランに装備をつける
		/// </summary>
		public static Future<Response> Post(Request req) {
			var reqJson = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(Requests.BASE_URL + "/kt/api/clan/equip", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), false, true)
				.Then(buf => { var responseJson = Encoding.UTF8.GetString(buf); return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJson)); });
		}
		public class RequestJson {
			public string player_clan_unique_id;
			public string[] player_equipment_unique_ids;
		}
		public class Request {
			RequestJson json;
			/// <summary>
			/// Leaves json null. Only FromJson calls this constructor, and it sets json right
			/// after.
			/// </summary>
			Request() {
			}
			public Request(string player_clan_unique_id, string[] player_equipment_unique_ids) {
				json = new RequestJson();
				json.player_clan_unique_id = player_clan_unique_id;
				// Copies the ID array, so the caller's array and the request never share storage.
				// A null array throws.
				json.player_equipment_unique_ids = player_equipment_unique_ids.Select(x => x).ToArray();
			}
			public string PlayerClanUniqueId {
				get { return json.player_clan_unique_id; }
				set { json.player_clan_unique_id = value; }
			}
			public string[] PlayerEquipmentUniqueIds {
				// Returns a new array on each read, so writes to it are lost unless assigned back.
				get { return json.player_equipment_unique_ids.Select(x => x).ToArray(); }
				set { json.player_equipment_unique_ids = value.Select(x => x).ToArray(); }
			}
			public static Request FromJson(RequestJson json) {
				var ret = new Request();
				ret.json = json;
				return ret;
			}
			public RequestJson ToJson() {
				return json;
			}
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			public Request Clone() {
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}
		public class ResponseJson : BaseResponseJson {
			public PlayerJson player;
			public ClanJson[] clans;
			public EquipmentJson[] equipments;
		}
		public class Response : BaseResponse {
			Response() {
			}
			/// <summary>
			/// Each model is converted to JSON immediately, so a null argument throws here.
			/// </summary>
			public Response(PlayerObject player, ClanObject[] clans, EquipmentObject[] equipments) {
				json = new ResponseJson();
				json.player = player.ToJson();
				json.clans = clans.Select(x => x.ToJson()).ToArray();
				json.equipments = equipments.Select(x => x.ToJson()).ToArray();
			}
			ResponseJson json {
				// Expects baseJson to hold a ResponseJson, as FromJson and the constructor
				// arrange, and throws on any other type.
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
			}
			public PlayerObject Player {
				get { return PlayerObject.FromJson(json.player); }
				set { json.player = value.ToJson(); }
			}
			public ClanObject[] Clans {
				get { return json.clans.Select(x => ClanObject.FromJson(x)).ToArray(); }
				set { json.clans = value.Select(x => x.ToJson()).ToArray(); }
			}
			public EquipmentObject[] Equipments {
				// Builds new EquipmentObject instances from the stored JSON on every read. It
				// throws if the equipments array is null.
				get { return json.equipments.Select(x => EquipmentObject.FromJson(x)).ToArray(); }
				set { json.equipments = value.Select(x => x.ToJson()).ToArray(); }
			}
			public static Response FromJson(ResponseJson json) {
				var ret = new Response();
				ret.json = json;
				return ret;
			}
			public ResponseJson ToJson() {
				return json;
			}
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			public Response Clone() {
				// Serializing and parsing again gives an independent ResponseJson, so the copy
				// shares nothing with this response.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
	}
}
