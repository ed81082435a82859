/*
 * Claims the reward for one mission, identified by a category and a unique ID, and returns the
 * updated mission lists with a completion flag. The request stores the category as an int in its
 * JSON and exposes it as MissionCategoryType by casting both ways. The response mirrors the
 * mission list reply with an added complete_flag. Post serializes the request to UTF-8 JSON, posts
 * it to mission/receive_reward through Requests.Send and decodes the reply into a Response.
 */
using UnityEngine;
using System.Linq;
using Util;
using Api.Net;
using Belririx.Api.Models.Mission;

namespace Belririx.Api.Net.Mission {
/// <summary>
/// <para>GameServerBaseUrl: [BASE_URL]/kt/api/mission/receive_reward</para>
/// </summary>
	public class ReceiveReward {
		
		public class RequestJson {
			/// <summary>
			/// Sent as the enum's integer value, not its name, because the constructor and setter
			/// cast to int.
			/// </summary>
			public int mission_category_type;
			public string unique_id;
		}
		public class Request {
			RequestJson json;
			
			Request () {}
			
			/// <summary>
			/// unique_id is stored as given, with no copy or null check.
			/// </summary>
			public Request (Belririx.Masterdata.Mission.MissionCategoryType mission_category_type, System.String unique_id) {
				this.json = new RequestJson();
				this.json.mission_category_type = (int)mission_category_type;
				this.json.unique_id = unique_id;
			}
			public Belririx.Masterdata.Mission.MissionCategoryType MissionCategoryType {
				get {
					// The cast succeeds for any int, so a value with no matching
					// MissionCategoryType member comes back as an unnamed enum value rather than
					// an error.
					return (Belririx.Masterdata.Mission.MissionCategoryType)this.json.mission_category_type;
				}
				set {
					this.json.mission_category_type = (int)value;
				}
			}
			public string UniqueId {
				get {
					return this.json.unique_id;
				}
				set {
					this.json.unique_id = value;
				}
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
			/// <summary>
			/// Left at the default false when a Response is built without setting it.
			/// </summary>
			public bool complete_flag;
		}
		public class Response : BaseResponse  {
			
			Response () {}
			public Response (
				MissionObject [] missions_cleared, 
				MissionObject [] missions, 
				System.Boolean complete_flag) {
				this.json = new ResponseJson();
				// Null arrays make Select throw ArgumentNullException; pass empty arrays when
				// there is nothing to report.
				this.json.missions_cleared = missions_cleared.Select (x => x.ToJson()).ToArray();
				this.json.missions = missions.Select (x => x.ToJson()).ToArray();
				this.json.complete_flag = complete_flag;
			}
			
			ResponseJson json {
				get {
					return (ResponseJson) this.baseJson;
				}
				set {
					this.baseJson = value;
				}
			}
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
			/// <summary>
			/// Unlike the array properties, reads and writes the stored bool directly with no
			/// conversion.
			/// </summary>
			public bool CompleteFlag {
				get {
					return this.json.complete_flag;
				}
				set {
					this.json.complete_flag = value;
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
	        	global::Api.Net.Requests.BASE_URL+"/kt/api/mission/receive_reward",
				BestHTTP.HTTPMethods.Post,
				System.Text.Encoding.UTF8.GetBytes(json),
				false,
				true).Then (buf => {
					// decode
					var text = System.Text.Encoding.UTF8.GetString (buf);
					// Rebuilds the response from the decoded text; a LitJson parse failure is
					// raised inside this continuation.
					return Response.FromJson (LitJson.JsonMapper.ToObject <ResponseJson> (text));
				});
		}
	}
}
