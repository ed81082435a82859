/*
 * Fetches the mission list, returning cleared missions and missions as two separate arrays. The
 * request carries no fields, so its body is an empty JSON object. Request and Response wrap
 * LitJson-mapped objects, and Post serializes the request, sends it as a UTF-8 POST to
 * mission/list and decodes the reply bytes into a Response.
 */
using UnityEngine;
using System.Linq;
using Util;
using Api.Net;
using Belririx.Api.Models.Mission;

namespace Belririx.Api.Net.Mission {
/// <summary>
/// <para>GameServerBaseUrl: [BASE_URL]/kt/api/mission/list</para>
/// </summary>
	public class List {
		
		/// <summary>
		/// Has no members, so LitJson writes it as {} and Clone round-trips it to another empty
		/// object.
		/// </summary>
		public class RequestJson {
		}
		public class Request {
			RequestJson json;
			
			/// <summary>
			/// Public and allocating because there are no fields to pass in, so new Request() can
			/// go straight to Post.
			/// </summary>
			public Request () {
				this.json = new RequestJson();
			}
			
			public static Request FromJson (RequestJson json) {
				var req = new Request();
				req.json = json;
				return req;
			}
			
			public RequestJson ToJson () {
				return this.json;
			}
			
			public override string ToString () {
				return LitJson.JsonMapper.ToJson (this.json);
			}
			
			public Request Clone () {
				return Request.FromJson (
					LitJson.JsonMapper.ToObject <RequestJson>(
									LitJson.JsonMapper.ToJson (this.json)));
			}
		}

		public class ResponseJson : BaseResponseJson {
			public MissionJson[] missions_cleared;
			public MissionJson[] missions;
		}
		public class Response : BaseResponse  {
			
			Response () {}
			public Response (
				MissionObject [] missions_cleared, 
				MissionObject [] missions) {
				this.json = new ResponseJson();
				// Both arrays are required; a null one makes Select throw ArgumentNullException
				// before json is fully filled.
				this.json.missions_cleared = missions_cleared.Select (x => x.ToJson()).ToArray();
				this.json.missions = missions.Select (x => x.ToJson()).ToArray();
			}
			
			ResponseJson json {
				get {
					return (ResponseJson) this.baseJson;
				}
				set {
					this.baseJson = value;
				}
			}
			/// <summary>
			/// Each access maps every MissionJson to a new MissionObject and allocates a new array,
			/// so repeated reads in a loop repeat that work.
			/// </summary>
			public MissionObject [] MissionsCleared {
				get {
					return this.json.missions_cleared.Select (x => MissionObject.FromJson (x)).ToArray();
				}
				set {
					this.json.missions_cleared = value.Select (x => x.ToJson()).ToArray();
				}
			}
			public MissionObject [] Missions {
				get {
					return this.json.missions.Select (x => MissionObject.FromJson (x)).ToArray();
				}
				set {
					this.json.missions = value.Select (x => x.ToJson()).ToArray();
				}
			}
			public static Response FromJson (ResponseJson json) {
				var req = new Response();
				req.json = json;
				return req;
			}
			
			public ResponseJson ToJson () {
				return this.json;
			}
			
			public override string ToString () {
				return LitJson.JsonMapper.ToJson (this.json);
			}
			
			/// <summary>
			/// Serializes and re-parses the whole JSON, giving a copy that shares no array or
			/// element with this response.
			/// </summary>
			public Response Clone () {
				return Response.FromJson (
					LitJson.JsonMapper.ToObject <ResponseJson>(
									LitJson.JsonMapper.ToJson (this.json)));
			}
			
		}
		
		public static Future<Response> Post (Request req) {
			
			// encode request
			var json = LitJson.JsonMapper.ToJson(req.ToJson());
			return global::Api.Net.Requests.Send(
	        	global::Api.Net.Requests.BASE_URL+"/kt/api/mission/list",
				BestHTTP.HTTPMethods.Post,
				System.Text.Encoding.UTF8.GetBytes(json),
				false,
				true).Then (buf => {
					// decode
					var text = System.Text.Encoding.UTF8.GetString (buf);
					return Response.FromJson (LitJson.JsonMapper.ToObject <ResponseJson> (text));
				});
		}
	}
}
