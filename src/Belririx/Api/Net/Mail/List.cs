/*
 * Builds the request body for the mail list endpoint, sends it as a UTF-8 JSON POST and turns the
 * reply into a Response holding received mails and mails. Request and Response each wrap a plain
 * JSON object that LitJson maps field by field, and their properties read and write that object
 * directly. Post serializes the request, hands the bytes to Requests.Send and, in the
 * continuation, decodes the returned bytes back into a ResponseJson.
 */
using UnityEngine;
using System.Linq;
using Util;
using Api.Net;
using Belririx.Api.Models.Mail;

namespace Belririx.Api.Net.Mail {
/// <summary>
/// <para>GameServerBaseUrl: [BASE_URL]/kt/api/mail/list</para>
/// </summary>
	public class List {
		
		/// <summary>
		/// Field names are the wire names, so Request(20, 10) serializes as
		/// {"offset":20,"limit":10}.
		/// </summary>
		public class RequestJson {
			public int offset;
			public int limit;
		}
		public class Request {
			RequestJson json;
			
			Request () {}
			
			public Request (System.Int32 offset, System.Int32 limit) {
				this.json = new RequestJson();
				this.json.offset = offset;
				this.json.limit = limit;
			}
			public int Offset {
				get {
					return this.json.offset;
				}
				set {
					this.json.offset = value;
				}
			}
			public int Limit {
				get {
					return this.json.limit;
				}
				set {
					this.json.limit = value;
				}
			}
			/// <summary>
			/// Keeps the given object rather than copying it, so later changes through either
			/// reference show in both; Clone gives an independent copy.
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
			public MailJson[] mails_received;
			public MailJson[] mails;
		}
		public class Response : BaseResponse  {
			
			Response () {}
			/// <summary>
			/// Each array is converted element by element into a new array; a null argument makes
			/// Select throw ArgumentNullException.
			/// </summary>
			public Response (
				MailObject [] mails_received, 
				MailObject [] mails) {
				this.json = new ResponseJson();
				this.json.mails_received = mails_received.Select (x => x.ToJson()).ToArray();
				this.json.mails = mails.Select (x => x.ToJson()).ToArray();
			}
			
			/// <summary>
			/// Backed by baseJson from BaseResponse; the cast throws InvalidCastException if
			/// baseJson holds a different type.
			/// </summary>
			ResponseJson json {
				get {
					return (ResponseJson) this.baseJson;
				}
				set {
					this.baseJson = value;
				}
			}
			/// <summary>
			/// Each get builds a new array of MailObject values, so replacing elements of the
			/// returned array does not touch the stored JSON; assign a whole array through the
			/// setter instead.
			/// </summary>
			public MailObject [] MailsReceived {
				get {
					return this.json.mails_received.Select (x => MailObject.FromJson (x)).ToArray();
				}
				set {
					this.json.mails_received = value.Select (x => x.ToJson()).ToArray();
				}
			}
			public MailObject [] Mails {
				get {
					return this.json.mails.Select (x => MailObject.FromJson (x)).ToArray();
				}
				set {
					this.json.mails = value.Select (x => x.ToJson()).ToArray();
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
	        	global::Api.Net.Requests.BASE_URL+"/kt/api/mail/list",
				BestHTTP.HTTPMethods.Post,
				System.Text.Encoding.UTF8.GetBytes(json),
				false,
				true).Then (buf => {
					// decode
					var text = System.Text.Encoding.UTF8.GetString (buf);
					// A LitJson parse error for a malformed body is raised inside this
					// continuation.
					return Response.FromJson (LitJson.JsonMapper.ToObject <ResponseJson> (text));
				});
		}
	}
}
