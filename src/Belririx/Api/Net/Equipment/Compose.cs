/*
 * Wraps the equipment compose call. A target unique id and an array of source unique ids are held
 * in a RequestJson, serialized by LitJson, and sent as a UTF-8 POST body to the compose path under
 * Requests.BASE_URL. The reply is parsed into a ResponseJson, and Response exposes its player,
 * clans, equipments, target equipment and success type as model objects.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using LitJson;
using Api.Net;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Masterdata.Clan;
using ClanJson = Belririx.Api.Models.Clan.ClanJson;

namespace Belririx.Api.Net.Equipment
{
	public class Compose {
		[Serializable]
		public class RequestJson {
			public string target_unique_id;
			public string[] source_unique_ids;
		}

		public class Request {
			RequestJson json;
			Request() {}
			public Request(
				string target_unique_id,
				string[] source_unique_ids
			) {
				json = new RequestJson();
				json.target_unique_id = target_unique_id;
				// Select(x => x).ToArray() makes a new array, so later edits to the caller's array
				// do not reach the request; a null array throws here.
				json.source_unique_ids = source_unique_ids.Select(x => x).ToArray();
			}

			public string TargetUniqueId {
				set { json.target_unique_id = value; }
				get { return json.target_unique_id; }
			}
			public string[] SourceUniqueIds {
				set { json.source_unique_ids = value.Select(x => x).ToArray(); }
				get {
					// Returns a fresh array each time, so callers can change it without altering
					// what will be sent.
					return json.source_unique_ids.Select(x => x).ToArray();
				}
			}

			/// <summary>
			/// Wraps the given object without copying it; setters on the result write into that
			/// same RequestJson.
			/// </summary>
			public static Request FromJson(RequestJson json) {
				var req = new Request();
				req.json = json;
				return req;
			}

			public RequestJson ToJson() {
				return json;
			}

			public override string ToString() {
				return JsonMapper.ToJson(json);
			}

			public Request Clone() {
				// Round-trips through JSON text so the clone shares no arrays with this request.
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}

		[Serializable]
		public class ResponseJson : BaseResponseJson {
			public PlayerJson player;
			public ClanJson[] clans;
			public EquipmentJson[] equipments;
			public EquipmentJson target_equipment;
			public int success_type;
		}

		public class Response : BaseResponse {
			Response() {}
			public Response(
				PlayerObject player,
				ClanObject[] clans,
				EquipmentObject[] equipments,
				EquipmentObject target_equipment,
				ComposeSuccessType success_type
			) {
				json = new ResponseJson();
				json.player = player.ToJson();
				json.clans = clans.Select(x => x.ToJson()).ToArray();
				json.equipments = equipments.Select(x => x.ToJson()).ToArray();
				json.target_equipment = target_equipment.ToJson();
				json.success_type = (int)success_type;}

			/// <summary>
			/// Stores the object in the base class's baseJson and casts it back on read, so
			/// baseJson must hold a ResponseJson.
			/// </summary>
			private ResponseJson json {
				set { baseJson = value; }
				get { return (ResponseJson)baseJson; }
			}

			public PlayerObject Player {
				set { json.player = value.ToJson(); }
				get { return PlayerObject.FromJson(json.player); }
			}
			public ClanObject[] Clans {
				set { json.clans = value.Select(x => x.ToJson()).ToArray(); }
				// Converts each element on every read; a null clans field makes Select throw.
				get { return json.clans.Select(x => ClanObject.FromJson(x)).ToArray(); }
			}
			public EquipmentObject[] Equipments {
				set { json.equipments = value.Select(x => x.ToJson()).ToArray(); }
				get { return json.equipments.Select(x => EquipmentObject.FromJson(x)).ToArray(); }
			}
			public EquipmentObject TargetEquipment {
				set { json.target_equipment = value.ToJson(); }
				get { return EquipmentObject.FromJson(json.target_equipment); }
			}
			public ComposeSuccessType SuccessType {
				set { json.success_type = (int)value; }
				// The enum cast does not check the integer, so a value with no named member passes
				// through unchanged.
				get { return (ComposeSuccessType)json.success_type; }
			}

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
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}

		public static Util.Future<Response> Post(Request req)
		{
			var requestStr = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
				Requests.BASE_URL + "/kt/api/equipment/compose",
				BestHTTP.HTTPMethods.Post,
				Encoding.UTF8.GetBytes(requestStr),
				false,
				true
			).Then(buf => {
				// The body is decoded as UTF-8 to match the encoding used for the request.
				var responseStr = Encoding.UTF8.GetString(buf);
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseStr));
			});
		}
	}
}
