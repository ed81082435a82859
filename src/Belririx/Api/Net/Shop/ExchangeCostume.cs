/*
 * Exchanges for a costume by id. Post serializes a Request carrying the costume id, sends it as a
 * UTF-8 POST body to the exchange_costume path, and parses the reply into a Response that holds an
 * item array and an optional costume. Response converts between its JSON fields and the ItemObject
 * and CostumeObject models on each property access, treating the costume as nullable while the
 * item array is converted without a null check.
 */
using UnityEngine;
using System.Linq;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Costume;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// コスチュームを交換
	/// </summary>
	public class ExchangeCostume
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
			public int costume_id;
			
		}

		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public ItemJson[] items;
			public CostumeJson costume;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/exchange_costume",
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
			/// Only FromJson calls this, and it sets json straight away.
			/// </summary>
			private Request() : base() {}
			public Request(int costume_id) : base()
			{
				this.json = new RequestJson();
				this.json.costume_id = costume_id;
			}

			/// <summary>
			/// 交換するコスチュームID
			/// </summary>
			public int CostumeId
			{
			    get { return this.json.costume_id; }
			    set { this.json.costume_id = value; }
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

			/// <summary>
			/// The clone is built from reparsed JSON text, so it is independent of this request's
			/// RequestJson.
			/// </summary>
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
			/// The costume may be null and is stored as null; items is converted without a check,
			/// so it must not be null.
			/// </summary>
			public Response(ItemObject[] items, CostumeObject costume) : base()
			{
				this.json = new ResponseJson();
				this.json.items = items.Select(x => x.ToJson()).ToArray();
				this.json.costume = (costume != null) ? costume.ToJson() : null;
			}

			public ItemObject[] Items
			{
			    // Each read converts into a new array; editing it does not update json.items.
			    get { return this.json.items.Select(x => ItemObject.FromJson(x)).ToArray(); }
			    set { this.json.items = value.Select(x => x.ToJson()).ToArray(); }
			}
			public CostumeObject Costume
			{
			    // Null-checked in both directions, so a reply without a costume yields null
			    // instead of calling CostumeObject.FromJson.
			    get { return (this.json.costume != null) ? CostumeObject.FromJson(this.json.costume) : null; }
			    set { this.json.costume = (value != null) ? value.ToJson() : null; }
			}

			public static Response FromJson(ResponseJson json)
			{
				Response v = new Response();
				v.json = json;
				return v;
			}
			public ResponseJson ToJson()
			{
				// Hands out the live object, not a copy.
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
