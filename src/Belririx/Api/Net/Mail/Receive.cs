/*
 * Asks the server to receive the mails named by unique IDs and returns the rewards it reports. The
 * request holds a string array that is copied in and out, and the response maps each RewardJson to
 * a RewardObject on read. Post encodes the request as UTF-8 JSON, sends it by POST through
 * Requests.Send and decodes the reply in a continuation.
 */
using UnityEngine;
using System.Linq;
using Util;
using Api.Net;
using Belririx.Api.Models.Reward;

namespace Belririx.Api.Net.Mail {
/// <summary>
/// <para>GameServerBaseUrl: [BASE_URL]/kt/api/mail/receive</para>
/// </summary>
	public class Receive {
		
		public class RequestJson {
			public string[] unique_ids;
		}
		public class Request {
			RequestJson json;
			
			Request () {}
			
			public Request (System.String[] unique_ids) {
				this.json = new RequestJson();
				// Select(x => x).ToArray() makes a shallow copy, so later edits to the caller's
				// array do not change the request; a null array throws ArgumentNullException.
				this.json.unique_ids = unique_ids.Select (x => x).ToArray();
			}
			public string[] UniqueIds {
				get {
					// Returns a fresh copy on each get, so the stored IDs change only through the
					// setter or the RequestJson object itself.
					return this.json.unique_ids.Select (x => x).ToArray();
				}
				set {
					this.json.unique_ids = value.Select (x => x).ToArray();
				}
			}
			/// <summary>
			/// Shares the given object; unlike the constructor, it does not copy unique_ids.
			/// </summary>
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
			public RewardJson[] received_rewards;
		}
		public class Response : BaseResponse  {
			
			Response () {}
			public Response (
				RewardObject [] received_rewards) {
				this.json = new ResponseJson();
				this.json.received_rewards = received_rewards.Select (x => x.ToJson()).ToArray();
			}
			
			ResponseJson json {
				get {
					return (ResponseJson) this.baseJson;
				}
				set {
					this.baseJson = value;
				}
			}
			public RewardObject [] ReceivedRewards {
				get {
					// Converts on every read; if received_rewards is null, Select throws
					// ArgumentNullException.
					return this.json.received_rewards.Select (x => RewardObject.FromJson (x)).ToArray();
				}
				set {
					this.json.received_rewards = value.Select (x => x.ToJson()).ToArray();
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
			/// Round-trips through JSON text, so the copy shares no reward objects with this
			/// response.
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
	        	global::Api.Net.Requests.BASE_URL+"/kt/api/mail/receive",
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
