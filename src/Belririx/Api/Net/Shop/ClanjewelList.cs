/*
 * Fetches the clan jewel goods list. Post serializes a field-less request with LitJson, sends it
 * as a UTF-8 POST body to the clanjewel_list path under Requests.BASE_URL, and turns the reply
 * bytes into a Response once the future resolves. Request and Response each wrap one JSON object
 * that FromJson adopts, ToJson returns and Clone copies, and Response exposes its item array as
 * converted model objects.
 */
using UnityEngine;
using System.Linq;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;
using Belririx.Api.Models.Shop;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// クランジュエル商品一覧
	/// </summary>
	public class ClanjewelList
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
		}
		
		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public ClanjewelListItemJson[] items;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			// RequestJson has no fields, so the body is an empty JSON object.
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/clanjewel_list",
			                     HTTPMethods.Post,
			                     System.Text.Encoding.UTF8.GetBytes(json)
			                     ).Then<Response>(
                         (buf) =>
                         {
                         	// The reply is decoded as UTF-8 and parsed into ResponseJson before
                         	// being wrapped; a reply that is not valid JSON makes LitJson throw
                         	// inside this callback.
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

			public Request()
			{
				this.json = new RequestJson();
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
				// Deep copy made by serializing to a JSON string and parsing it back, so the clone
				// shares no objects with the original.
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
			}

		}


		/// <summary>
		/// サーバーから来るResponseオブジェクト
		/// </summary>
		public class Response : BaseResponse
		{
			/// <summary>
			/// Typed view over the base class's stored JSON; the getter casts, so it only works
			/// while baseJson holds a ResponseJson, which FromJson and the public constructor both
			/// ensure.
			/// </summary>
			private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

			Response() : base() {}

			public Response(ClanjewelListItemObject[] items) : base()
			{
				this.json = new ResponseJson();
				this.json.items = items.Select(x => x.ToJson()).ToArray();
			}

			public ClanjewelListItemObject[] Items
			{
			    // Converts on every read into a new array, so editing that array leaves json.items
			    // unchanged; write back through the setter. A null items array makes Select throw.
			    get { return this.json.items.Select(x => ClanjewelListItemObject.FromJson(x)).ToArray(); }
			    set { this.json.items = value.Select(x => x.ToJson()).ToArray(); }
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
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)));
			}

		}


	}
}
