/*
 * Fetches equipment data. The request carries no fields, so Post sends an empty JSON object as a
 * UTF-8 POST body to the list path. The reply is parsed into a ResponseJson with player, clans and
 * equipments, which Response exposes as PlayerObject, ClanObject and EquipmentObject values
 * converted on each read.
 */
using System;
using System.Collections.Generic;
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
	public class List {
		[Serializable]
		public class RequestJson {
		}

		public class Request {
			RequestJson json;
			/// <summary>
			/// Public because there is nothing to pass in; the empty RequestJson serializes to an
			/// empty object.
			/// </summary>
			public Request() {
				json = new RequestJson();
			}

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

			/// <summary>
			/// With no fields, the clone is just a new empty RequestJson reached through a JSON
			/// round-trip.
			/// </summary>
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
				// Each model is converted with ToJson; a null player or a null array throws here.
				json = new ResponseJson();
				json.player = player.ToJson();
				json.clans = clans.Select(x => x.ToJson()).ToArray();
				json.equipments = equipments.Select(x => x.ToJson()).ToArray();}

			/// <summary>
			/// Backed by the base class's baseJson; the cast on read expects that field to hold a
			/// ResponseJson.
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
				get { return json.clans.Select(x => ClanObject.FromJson(x)).ToArray(); }
			}
			public EquipmentObject[] Equipments {
				set { json.equipments = value.Select(x => x.ToJson()).ToArray(); }
				// Builds new EquipmentObject values from the stored JSON on every read, so keep
				// the result if it is used in a loop.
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
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}

		public static Util.Future<Response> Post(Request req)
		{
			var requestStr = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
				Requests.BASE_URL + "/kt/api/equipment/list",
				BestHTTP.HTTPMethods.Post,
				Encoding.UTF8.GetBytes(requestStr),
				false,
				true
			).Then(buf => {
				var responseStr = Encoding.UTF8.GetString(buf);
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseStr));
			});
		}
	}
}
