/*
 * Sets or clears the favorite flag on one equipment item. Request holds the item's unique id and
 * the flag, and Post serializes them with LitJson and sends them as a UTF-8 POST body to the
 * favorite path. The reply is parsed into a ResponseJson that adds no fields to BaseResponseJson.
 */
using System;
using System.Text;
using UnityEngine;
using LitJson;
using Api.Net;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Masterdata.Clan;

namespace Belririx.Api.Net.Equipment
{
	public class Favorite {
		[Serializable]
		public class RequestJson {
			public string unique_id;
			public bool favorite;
		}

		public class Request {
			RequestJson json;
			Request() {}
			public Request(
				string unique_id,
				bool favorite
			) {
				json = new RequestJson();
				json.unique_id = unique_id;
				json.favorite = favorite;
			}

			public string UniqueId {
				set { json.unique_id = value; }
				get { return json.unique_id; }
			}
			public bool Favorite {
				set { json.favorite = value; }
				get { return json.favorite; }
			}

			/// <summary>
			/// Keeps the passed object rather than a copy, so changes made through UniqueId or
			/// Favorite show up in it.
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
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}

		[Serializable]
		public class ResponseJson : BaseResponseJson {
		}

		public class Response : BaseResponse {
			/// <summary>
			/// This constructor can be public with no arguments because the response has no fields
			/// of its own to fill.
			/// </summary>
			public Response() {
				json = new ResponseJson();
			}

			private ResponseJson json {
				set { baseJson = value; }
				get { return (ResponseJson)baseJson; }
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
				Requests.BASE_URL + "/kt/api/equipment/favorite",
				BestHTTP.HTTPMethods.Post,
				Encoding.UTF8.GetBytes(requestStr),
				false,
				true
			).Then(buf => {
				var responseStr = Encoding.UTF8.GetString(buf);
				// A reply carrying only base fields still maps, since ResponseJson declares
				// nothing of its own.
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseStr));
			});
		}
	}
}
