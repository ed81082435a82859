/*
 * Looks up one player by short number. Post serializes the request's short_number field to JSON
 * and posts it as a UTF-8 body to the search path under Requests.BASE_URL. It parses the reply
 * into a ResponseJson that holds a single friend rather than an array. Request and Response wrap
 * their JSON objects by reference, and Clone copies through a serialize-and-parse round trip.
 */
namespace Belririx.Api.Net.Friend
{

    public class Search {

		public Search() {
		}

		public static Util.Future<Response> Post(Request req) {
			string json = LitJson.JsonMapper.ToJson(req.ToJson());

			return global::Api.Net.Requests.Send(
				global::Api.Net.Requests.BASE_URL + "/kt/api/friend/search",
				BestHTTP.HTTPMethods.Post,
				System.Text.Encoding.UTF8.GetBytes(json),
				false,
				true
			).Then(buf => {
				// Bytes from the finished Send are decoded as UTF-8 and mapped into ResponseJson
				// by field name.
				string str = System.Text.Encoding.UTF8.GetString(buf);
				var obj = LitJson.JsonMapper.ToObject<ResponseJson>(str);
				return Response.FromJson(obj);
			});
		}


		public class RequestJson {
		public string short_number;
		}

		public class Request {
			private RequestJson json;

			private Request() {
			}

			public Request(
			string short_number) {
				json = new RequestJson();
				json.short_number = short_number;
			}

			/// <summary>
			/// Reads and writes go straight to json, so a changed ShortNumber is sent by the next
			/// Post of this request.
			/// </summary>
			public string ShortNumber {
				get { return json.short_number; }
				set { json.short_number = value; }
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
				return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(str));
			}
		}

		public class ResponseJson : BaseResponseJson {
		public Belririx.Api.Models.Friend.FriendPlayerJson friend;
		}

		public class Response : BaseResponse {
			private Response() {
			}

			public Response(
			Belririx.Api.Models.Friend.FriendPlayerObject friend) {
				json = new ResponseJson();
				// A null friend throws NullReferenceException here before anything is stored.
				json.friend = friend.ToJson();
			}

			private ResponseJson json {
				get { return (ResponseJson) baseJson; }
				set { baseJson = value;}
			}

			public Belririx.Api.Models.Friend.FriendPlayerObject Friend {
				get { return Belririx.Api.Models.Friend.FriendPlayerObject.FromJson(json.friend); }
				// The setter stores value.ToJson(), so assigning null throws
				// NullReferenceException.
				set { json.friend = value.ToJson(); }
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
