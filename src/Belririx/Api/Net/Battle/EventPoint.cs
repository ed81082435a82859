/*
 * Posts an event point id to the battle/eventpoint path and reads back a response that holds
 * event_point_value alongside the shared error fields. Request and Response wrap their records as
 * the other wrappers do. Post follows the same path as in Continue: the request JSON is encoded as
 * UTF-8 and sent, and the UTF-8 body is parsed into a Response when the future completes.
 */
using System.Text;
using LitJson;
using Util;

namespace Belririx.Api.Net.Battle {
	public class EventPoint {
		public class RequestJson {
			
			public int event_point_id;
			
			public RequestJson() {}
		}
		
		public class Request {
			private RequestJson json;
			private Request() {}
			public Request(int event_point_id) {
				json = new RequestJson();
				json.event_point_id = event_point_id;
			}
			
			public int EventPointId { 
				get { return json.event_point_id; } 
				set { json.event_point_id = value; }
			}
	
	
			public static Request FromJson(RequestJson json) {
				Request obj = new Request();
				obj.json = json;
				return obj;
			}
			
			public RequestJson ToJson() {
				return json;
			}
			
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			
			public Request Clone() {
				return Request.FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}
		
		public class ResponseJson : BaseResponseJson {
			
			public int event_point_value;
			
			public ResponseJson() {}
		}
		
		public class Response : BaseResponse {		
			/// <summary>
			/// Leaves baseJson null; only FromJson calls it, and FromJson assigns the record at
			/// once.
			/// </summary>
			private Response() {}
			/// <summary>
			/// Builds a fresh ResponseJson and stores it through json, which puts it in baseJson
			/// for the inherited getters.
			/// </summary>
			public Response(int event_point_value) { 
				json = new ResponseJson();
				json.event_point_value = event_point_value;
			}
			/// <summary>
			/// Casts baseJson to ResponseJson on each access, so this class and BaseResponse share
			/// one record.
			/// </summary>
			private ResponseJson json { 
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
			}
			
			public int EventPointValue { 
				get { return json.event_point_value; } 
				set { json.event_point_value = value; }
			}
	
	
			public static Response FromJson(ResponseJson json) {
				Response obj = new Response();
				obj.json = json;
				return obj;
			}
			
			public ResponseJson ToJson() {
				return json;
			}
			
			public override string ToString() {
				return JsonMapper.ToJson(json);
			}
			
			public Response Clone() {
				return Response.FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
	
	
		public static Future<Response> Post(Request req) {
			string json = JsonMapper.ToJson(req.ToJson());
			// Parsing runs only in the Then continuation, so the Response exists only once the
			// body bytes have arrived.
			return global::Api.Net.Requests.Send(global::Api.Net.Requests.BASE_URL + "/kt/api/battle/eventpoint", BestHTTP.HTTPMethods.Post, Encoding.UTF8.GetBytes(json), false, true).
				Then<Response>(buf => {
					string body = Encoding.UTF8.GetString(buf);
					return Response.FromJson(JsonMapper.ToObject<ResponseJson>(body));
				});
		}
	}
}
