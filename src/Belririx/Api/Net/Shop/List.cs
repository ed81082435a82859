/*
 * Fetches a shop's item list. A Request names the shop by ShopType; Post serializes it with
 * LitJson and posts it as UTF-8 to the list path, and the reply is parsed into a Response whose
 * Items property maps each ListItemJson to a ListItemObject. The shop type is kept as its integer
 * value in the JSON and cast back to the enum on read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;
using Belririx.Api.Models.Shop;
using Belririx.Masterdata.Shop;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// ショップアイテム一覧
	/// </summary>
	public class List
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
			/// <summary>
			/// The numeric value of ShopType, set through the constructor or the ShopType property.
			/// </summary>
			public int shop_type;
			
		}

		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public ListItemJson[] items;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/list",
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
			/// Reserved for FromJson, which assigns json right after construction.
			/// </summary>
			private Request() : base() {}
			public Request(ShopType shop_type) : base()
			{
				this.json = new RequestJson();
				this.json.shop_type = (int)shop_type;
			}

			/// <summary>
			/// 取得するショップの種類
			/// </summary>
			public ShopType ShopType
			{
			    get { return (ShopType)this.json.shop_type; }
			    // Stores the enum's number; no check is made that it names a defined shop type.
			    set { this.json.shop_type = (int)value; }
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
			/// <summary>
			/// Casting getter over baseJson; FromJson and the public constructor both store a
			/// ResponseJson, so the cast holds.
			/// </summary>
			private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

			Response() : base() {}

			public Response(ListItemObject[] items) : base()
			{
				this.json = new ResponseJson();
				this.json.items = items.Select(x => x.ToJson()).ToArray();
			}

			public ListItemObject[] Items
			{
			    // Conversion runs on every read and yields a new array; a null items array in the
			    // reply makes Select throw, and changes to the returned array are lost unless
			    // assigned back through the setter.
			    get { return this.json.items.Select(x => ListItemObject.FromJson(x)).ToArray(); }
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
