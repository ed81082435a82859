/*
 * Fetches the list of clan IDs the player has acquired. The request has no fields, so Post sends
 * an empty JSON object, and the Response exposes the returned int array. Request and Response each
 * wrap one JSON object that Post and the properties share.
 */
using System.Linq;
using System.Text;
using Api.Net;
using BestHTTP;
using LitJson;
using Util;

namespace Belririx.Api.Net.Clan {
	public class Acquired {
		/// <summary>
		/// 取得済みのクランIDリストを取得する
		/// </summary>
		public static Future<Response> Post(Request req) {
			var reqJson = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(Requests.BASE_URL + "/kt/api/clan/acquired", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), false, true)
				.Then(buf => { var responseJson = Encoding.UTF8.GetString(buf); return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJson)); });
		}
		public class RequestJson {
		}
		public class Request {
			RequestJson json;
			/// <summary>
			/// Unlike the other request types here, this constructor is public and fills json,
			/// since there are no values to require. FromJson calls it and then replaces that
			/// object.
			/// </summary>
			public Request() {
				json = new RequestJson();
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
			public int[] clan_ids;
		}
		public class Response : BaseResponse {
			Response() {
			}
			public Response(int[] clan_ids) {
				json = new ResponseJson();
				// Select(x => x).ToArray() copies the array, so the caller and the stored JSON
				// never share one int array. A null array throws.
				json.clan_ids = clan_ids.Select(x => x).ToArray();
			}
			ResponseJson json {
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
			}
			public int[] ClanIds {
				// Each read returns a fresh copy, so writing into the result leaves the response
				// unchanged.
				get { return json.clan_ids.Select(x => x).ToArray(); }
				set { json.clan_ids = value.Select(x => x).ToArray(); }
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
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
	}
}
