/*
 * Sells equipment items by unique id. Request holds a copied array of ids, and Post serializes it
 * with LitJson and sends it as a UTF-8 POST body to the sell path under Requests.BASE_URL. The
 * reply is parsed into a ResponseJson holding player, clans and equipments, which Response
 * converts to model objects. Request and Response each keep their state in one JSON object, and
 * ToJson hands that object out directly rather than copying it.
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
	public class Sell {
		[Serializable]
		public class RequestJson {
			public string[] unique_ids;
		}

		public class Request {
			RequestJson json;
			Request() {}
			public Request(
				string[] unique_ids
			) {
				json = new RequestJson();
				// Copies the ids so the caller's array can change afterwards without affecting
				// what is sent; a null array throws.
				json.unique_ids = unique_ids.Select(x => x).ToArray();
			}

			public string[] UniqueIds {
				set { json.unique_ids = value.Select(x => x).ToArray(); }
				get {
					// Each read returns a new array, so editing it does not change the request.
					return json.unique_ids.Select(x => x).ToArray();
				}
			}

			public static Request FromJson(RequestJson json) {
				var req = new Request();
				req.json = json;
				return req;
			}

			public RequestJson ToJson() {
				// Returns the held object itself, so edits to it change this request and what Post
				// sends.
				return json;
			}

			public override string ToString() {
				return JsonMapper.ToJson(json);
			}

			public Request Clone() {
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}

		[Serializable]
		public class ResponseJson : BaseResponseJson {
			public PlayerJson player;
			public ClanJson[] clans;
			public EquipmentJson[] equipments;
		}

		public class Response : BaseResponse {
			Response() {}
			public Response(
				PlayerObject player,
				ClanObject[] clans,
				EquipmentObject[] equipments
			) {
				json = new ResponseJson();
				json.player = player.ToJson();
				json.clans = clans.Select(x => x.ToJson()).ToArray();
				json.equipments = equipments.Select(x => x.ToJson()).ToArray();}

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
				get { return json.clans.Select(x => ClanObject.FromJson(x)).ToArray(); }
			}
			public EquipmentObject[] Equipments {
				set { json.equipments = value.Select(x => x.ToJson()).ToArray(); }
				get { return json.equipments.Select(x => EquipmentObject.FromJson(x)).ToArray(); }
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
				// Serializing and parsing again gives a Response with its own ResponseJson and
				// arrays.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}

		public static Util.Future<Response> Post(Request req)
		{
			var requestStr = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
				Requests.BASE_URL + "/kt/api/equipment/sell",
				BestHTTP.HTTPMethods.Post,
				Encoding.UTF8.GetBytes(requestStr),
				false,
				true
			).Then(buf => {
				// The body is decoded as UTF-8, matching the request encoding, before LitJson maps
				// it.
				var responseStr = Encoding.UTF8.GetString(buf);
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseStr));
			});
		}
	}
}
