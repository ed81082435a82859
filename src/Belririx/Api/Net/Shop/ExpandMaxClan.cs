/*
 * Expands the clan holding limit. Post serializes a Request carrying a quantity, sends it as a
 * UTF-8 POST body to the expand_maxclan path under Requests.BASE_URL, and turns the reply into a
 * Response exposing the new max_clan_count. Both wrappers read and write their integer field
 * straight through to the JSON object, with no validation of the values.
 */
using UnityEngine;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// クラン所持数拡張
	/// </summary>
	public class ExpandMaxClan
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
			public int quantity;
			
		}

		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public int max_clan_count;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			// The body is the JSON text of the request object; a quantity of 2, for example, is
			// sent as {"quantity":2}.
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/expand_maxclan",
			                     HTTPMethods.Post,
			                     System.Text.Encoding.UTF8.GetBytes(json)
			                     ).Then<Response>(
                         (buf) =>
                         {
                         	string responseJson = System.Text.Encoding.UTF8.GetString(buf);
                         	return Response.FromJson( JsonMapper.ToObject<ResponseJson>(responseJson) );
                         }
			);
		}

		/// <summary>
		/// サーバーに送るRequestオブジェクト
		/// </summary>
		public class Request
		{
			private RequestJson json;

			/// <summary>
			/// Left for FromJson, which fills json immediately; used on its own it would leave json
			/// null.
			/// </summary>
			private Request() : base() {}
			public Request(int quantity) : base()
			{
				this.json = new RequestJson();
				this.json.quantity = quantity;
			}

			/// <summary>
			/// 個数
			/// </summary>
			public int Quantity
			{
			    get { return this.json.quantity; }
			    set { this.json.quantity = value; }
			}

			public static Request FromJson(RequestJson json)
			{
				Request v = new Request();
				v.json = json;
				return v;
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
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
			}

		}


		/// <summary>
		/// サーバーから来るResponseオブジェクト
		/// </summary>
		public class Response : BaseResponse
		{
			private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

			Response() : base() {}

			/// <summary>
			/// Builds a response locally with a fresh ResponseJson instead of parsing a reply.
			/// </summary>
			public Response(int max_clan_count) : base()
			{
				this.json = new ResponseJson();
				this.json.max_clan_count = max_clan_count;
			}

			/// <summary>
			/// クラン最大所持数
			/// </summary>
			public int MaxClanCount
			{
			    // Holds the value as the server reported it; the setter changes only the stored
			    // JSON object.
			    get { return this.json.max_clan_count; }
			    set { this.json.max_clan_count = value; }
			}

			public static Response FromJson(ResponseJson json)
			{
				Response v = new Response();
				v.json = json;
				return v;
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
				// Deep copy by JSON round trip; the clone's MaxClanCount can be changed without
				// touching this one.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)));
			}

		}


	}
}
