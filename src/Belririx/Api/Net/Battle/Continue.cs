/*
 * Posts a battle-continue request that carries only a stage uuid, and reads back a response
 * holding only the shared error fields. Post serializes the request record to JSON, encodes it as
 * UTF-8 and sends it to the battle/continue path under Requests.BASE_URL. When the returned future
 * completes, the body bytes are decoded and parsed into a Response.
 */
using System.Text;
using LitJson;
using Util;

namespace Belririx.Api.Net.Battle {
	public class Continue {
		public class RequestJson {
			
			public string stage_uuid;
			
			public RequestJson() {}
		}
		
		public class Request {
			private RequestJson json;
			private Request() {}
			public Request(string stage_uuid) {
				json = new RequestJson();
				json.stage_uuid = stage_uuid;
			}
			
			public string StageUuid { 
				get { return json.stage_uuid; } 
				set { json.stage_uuid = value; }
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
			
			public ResponseJson() {}
		}
		
		public class Response : BaseResponse {		
			
			/// <summary>
			/// Installs an empty ResponseJson so the inherited getters always have a record to
			/// read; FromJson then replaces it.
			/// </summary>
			public Response() { json = new ResponseJson(); }
			/// <summary>
			/// Typed view of baseJson, so this class and BaseResponse share one record.
			/// </summary>
			private ResponseJson json { 
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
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
			return global::Api.Net.Requests.Send(global::Api.Net.Requests.BASE_URL + "/kt/api/battle/continue", BestHTTP.HTTPMethods.Post, Encoding.UTF8.GetBytes(json), false, true).
				Then<Response>(buf => {
					// The body is decoded as UTF-8 to match the request encoding; is_error,
					// error_code and message come from the BaseResponseJson fields.
					string body = Encoding.UTF8.GetString(buf);
					return Response.FromJson(JsonMapper.ToObject<ResponseJson>(body));
				});
		}
	}
}
