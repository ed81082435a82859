/*
 * Posts a friend reject call: Post serializes the JSON object held by a Request, sends it as a
 * UTF-8 body to the reject path under Requests.BASE_URL, and maps the returned bytes into a
 * Response. Request and Response hold their JSON objects by reference, so FromJson, ToJson and the
 * property setters all act on the same object, and Clone is the one path here that copies.
 */
using System.Linq;

namespace Belririx.Api.Net.Friend
{

    public class Reject {

		public Reject() {
		}

		public static Util.Future<Response> Post(Request req) {
			string json = LitJson.JsonMapper.ToJson(req.ToJson());

			return global::Api.Net.Requests.Send(
				global::Api.Net.Requests.BASE_URL + "/kt/api/friend/reject",
				BestHTTP.HTTPMethods.Post,
				System.Text.Encoding.UTF8.GetBytes(json),
				false,
				true
			).Then(buf => {
				// The reply is decoded as UTF-8 and mapped into ResponseJson, which FromJson then
				// wraps without copying.
				string str = System.Text.Encoding.UTF8.GetString(buf);
				var obj = LitJson.JsonMapper.ToObject<ResponseJson>(str);
				return Response.FromJson(obj);
			});
		}


		public class RequestJson {
		public string target_player_id;
		}

		public class Request {
			private RequestJson json;

			private Request() {
			}

			public Request(
			string target_player_id) {
				json = new RequestJson();
				json.target_player_id = target_player_id;
			}

			public string TargetPlayerId {
				get { return json.target_player_id; }
				set { json.target_player_id = value; }
			}

			public static Request FromJson(RequestJson json) {
				var obj = new Request();
				obj.json = json;
				return obj;
			}

			public RequestJson ToJson() {
				return json;
			}

			public override string ToString() {
				return LitJson.JsonMapper.ToJson(json);
			}

			public Request Clone() {
				var str = LitJson.JsonMapper.ToJson(json);
				// Serializing and reparsing yields a fresh RequestJson, so later edits to the
				// clone do not reach this request.
				return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(str));
			}
		}

		public class ResponseJson : BaseResponseJson {
		public Belririx.Api.Models.Friend.FriendPlayerJson[] friends;
		}

		public class Response : BaseResponse {
			private Response() {
			}

			public Response(
			Belririx.Api.Models.Friend.FriendPlayerObject[] friends) {
				json = new ResponseJson();
				json.friends = friends.Select(x => x.ToJson()).ToArray();
			}

			private ResponseJson json {
				// The cast throws InvalidCastException if baseJson holds some other response type.
				get { return (ResponseJson) baseJson; }
				set { baseJson = value;}
			}

			public Belririx.Api.Models.Friend.FriendPlayerObject[] Friends {
				// Each read returns a new array from ToArray, so replacing its elements does not
				// change json.friends; assign through the setter to do that. A null friends array
				// makes Select throw ArgumentNullException.
				get { return json.friends.Select(x => Belririx.Api.Models.Friend.FriendPlayerObject.FromJson(x)).ToArray(); }
				set { json.friends = value.Select(x => x.ToJson()).ToArray(); }
			}

			public static Response FromJson(ResponseJson json) {
				var obj = new Response();
				obj.json = json;
				return obj;
			}

			public ResponseJson ToJson() {
				return json;
			}

			public override string ToString() {
				return LitJson.JsonMapper.ToJson(json);
			}

			public Response Clone() {
				var str = LitJson.JsonMapper.ToJson(json);
				return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(str));
			}
		}
	}
}
