/*
 * Asks the server to compose a clan. One target unique ID and a list of source unique IDs go out.
 * The reply carries the updated player, the clan and equipment lists, the resulting target clan
 * and a numeric success type. Post sends the Request's JSON and turns the returned bytes into a
 * Response. Each wrapper keeps one JSON object, and its typed properties convert to and from model
 * objects on every access.
 */
using System.Linq;
using System.Text;
using Api.Net;
using BestHTTP;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Masterdata.Clan;
using LitJson;
using Util;
using ClanJson = Belririx.Api.Models.Clan.ClanJson;

namespace Belririx.Api.Net.Clan {
	public class Compose {
		/// <summary>
		/// クランを合成する
		/// </summary>
		public static Future<Response> Post(Request req) {
			var reqJson = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(Requests.BASE_URL + "/kt/api/clan/compose", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), false, true)
				.Then(buf => { var responseJson = Encoding.UTF8.GetString(buf); return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJson)); });
		}
		public class RequestJson {
			public string target_unique_id;
			public string[] source_unique_ids;
		}
		public class Request {
			RequestJson json;
			Request() {
			}
			public Request(string target_unique_id, string[] source_unique_ids) {
				json = new RequestJson();
				json.target_unique_id = target_unique_id;
				// Copies the caller's array, so later changes to it do not alter the request. A
				// null array makes Select throw.
				json.source_unique_ids = source_unique_ids.Select(x => x).ToArray();
			}
			public string TargetUniqueId {
				get { return json.target_unique_id; }
				set { json.target_unique_id = value; }
			}
			public string[] SourceUniqueIds {
				// Each read returns a new copy. To change the sources, assign a whole array.
				get { return json.source_unique_ids.Select(x => x).ToArray(); }
				set { json.source_unique_ids = value.Select(x => x).ToArray(); }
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
			public ClanJson target_clan;
			/// <summary>
			/// Holds the ComposeSuccessType as its underlying integer, so the JSON carries a plain
			/// number.
			/// </summary>
			public int success_type;
		}
		public class Response : BaseResponse {
			Response() {
			}
			/// <summary>
			/// Every argument is converted at once, so a null one throws here rather than when the
			/// response is read.
			/// </summary>
			public Response(PlayerObject player, ClanObject[] clans, EquipmentObject[] equipments, ClanObject target_clan, ComposeSuccessType success_type) {
				json = new ResponseJson();
				json.player = player.ToJson();
				json.clans = clans.Select(x => x.ToJson()).ToArray();
				json.equipments = equipments.Select(x => x.ToJson()).ToArray();
				json.target_clan = target_clan.ToJson();
				json.success_type = (int)success_type;
			}
			ResponseJson json {
				// The data lives in the base class field. This cast expects a ResponseJson stored
				// there by FromJson or the constructor, and throws on any other type.
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
			}
			public PlayerObject Player {
				get { return PlayerObject.FromJson(json.player); }
				set { json.player = value.ToJson(); }
			}
			public ClanObject[] Clans {
				// Each read builds new ClanObject instances, so edits are kept only by assigning
				// the array back.
				get { return json.clans.Select(x => ClanObject.FromJson(x)).ToArray(); }
				set { json.clans = value.Select(x => x.ToJson()).ToArray(); }
			}
			public EquipmentObject[] Equipments {
				get { return json.equipments.Select(x => EquipmentObject.FromJson(x)).ToArray(); }
				set { json.equipments = value.Select(x => x.ToJson()).ToArray(); }
			}
			public ClanObject TargetClan {
				get { return ClanObject.FromJson(json.target_clan); }
				set { json.target_clan = value.ToJson(); }
			}
			public ComposeSuccessType SuccessType {
				// The cast accepts any integer, so a value the enum does not define passes through
				// instead of failing.
				get { return (ComposeSuccessType)json.success_type; }
				set { json.success_type = (int)value; }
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
				// The JSON round trip yields a separate ResponseJson, so edits to the clone leave
				// this response untouched.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
	}
}
