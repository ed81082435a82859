/*
 * Sets or clears the favorite flag for one clan by POSTing its unique ID and the wanted flag as
 * UTF-8 JSON to the clan favorite path under the shared base URL. The reply maps to a ResponseJson
 * that adds no fields to BaseResponseJson, so Response carries only what the base class defines.
 */
using System.Text;
using Belririx.Api.Models;
using Util;
using LitJson;
using Api.Net;


namespace Belririx.Api.Net.Clan
{
	public class Favorite
	{
		#region low
		public class RequestJson {
			public string unique_id;
			public bool favorite;
		}
		public class Request {
			/// <summary>
			/// Shared by the properties, ToJson and ToString; ToJson returns this instance, so
			/// edits to it change the request.
			/// </summary>
			private RequestJson json;
			private Request() {}
			public Request(string unique_id, bool favorite) {
				this.json = new RequestJson();
				this.UniqueId = unique_id;
				this.Favorite = favorite;
			}


			/// <value>
			/// クランのユニークID
			/// </value>
			public string UniqueId {
				get { return this.json.unique_id; }
				set { this.json.unique_id = value; }
			}


			/// <value>
			/// お気に入りステータス
			/// </value>
			public bool Favorite {
				get { return this.json.favorite; }
				set { this.json.favorite = value; }
			}

			public static Request FromJson(RequestJson json)
			{
				return new Request { json = json };
			}
			public RequestJson ToJson()
			{
				return this.json;
			}
			public override string ToString()
			{
				return JsonMapper.ToJson(this.json);
			}
			public Request Clone()
			{
				return FromJson( JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)) );
			}
		}

		public class ResponseJson : BaseResponseJson {
		}
		public class Response : BaseResponse {
			/// <summary>
			/// This parameterless constructor is public and builds an empty ResponseJson; FromJson
			/// runs it too, then replaces that object with the parsed one.
			/// </summary>
			public Response() : base() {
				this.json = new ResponseJson();
			}
			private ResponseJson json
			{
				get { return (ResponseJson)this.baseJson; }
				set { this.baseJson = value; }
			}
			public static Response FromJson(ResponseJson json)
			{
				return new Response { json = json };
			}
			public ResponseJson ToJson()
			{
				return this.json;
			}
			public override string ToString()
			{
				return JsonMapper.ToJson(this.json);
			}
			public Response Clone()
			{
				// Round-trips through a JSON string so the clone's ResponseJson is a separate
				// object.
				return FromJson( JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)) );
			}
		}

		#endregion

		public static Future<Response> Post(Request req)
		{
			var postJson = JsonMapper.ToJson(req.ToJson());
			return global::Api.Net.Requests.Send
				(
					global::Api.Net.Requests.BASE_URL + "/kt/api/clan/favorite",
					BestHTTP.HTTPMethods.Post,
					Encoding.UTF8.GetBytes(postJson),
					false,
					true
				)
				.Then<Response>(buf => {
					var responseJsonText = Encoding.UTF8.GetString(buf);
					return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJsonText));
				});
		}
	}
}
