/*
 * Exchanges an item in a shop. The Request records shop type, shop item id and quantity; Post
 * serializes it with LitJson and sends it as a UTF-8 body to the exchange path, and the reply is
 * parsed into a Response listing the resulting items. The shop type travels as its integer enum
 * value, and each wrapper keeps one JSON object that FromJson adopts, ToJson exposes and Clone
 * copies by a JSON round trip.
 */
using UnityEngine;
using System.Linq;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;
using Belririx.Api.Models.Item;
using Belririx.Masterdata.Shop;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// ショップアイテムを交換する
	/// </summary>
	public class Exchange
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
			/// <summary>
			/// Stored as an int because the JSON carries the numeric value of ShopType.
			/// </summary>
			public int shop_type;
			public int shop_item_id;
			public int quantity;
			
		}

		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public ItemJson[] items;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/exchange",
			                     HTTPMethods.Post,
			                     System.Text.Encoding.UTF8.GetBytes(json)
			                     ).Then<Response>(
                         (buf) =>
                         {
                         	string responseJson = System.Text.Encoding.UTF8.GetString(buf);
                         	// Parsing happens in the continuation, after Requests.Send has
                         	// produced the reply bytes.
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

			private Request() : base() {}
			public Request(ShopType shop_type, int shop_item_id, int quantity) : base()
			{
				this.json = new RequestJson();
				// The enum is cast to its underlying number for the wire; the ShopType property
				// casts it back.
				this.json.shop_type = (int)shop_type;
				this.json.shop_item_id = shop_item_id;
				this.json.quantity = quantity;
			}

			/// <summary>
			/// ショップの種類
			/// </summary>
			public ShopType ShopType
			{
			    // Casting an int to an enum does not validate it, so a number with no matching
			    // ShopType member still round-trips unchanged.
			    get { return (ShopType)this.json.shop_type; }
			    set { this.json.shop_type = (int)value; }
			}
			/// <summary>
			/// ショップアイテムID
			/// </summary>
			public int ShopItemId
			{
			    get { return this.json.shop_item_id; }
			    set { this.json.shop_item_id = value; }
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

			public Response(ItemObject[] items) : base()
			{
				this.json = new ResponseJson();
				this.json.items = items.Select(x => x.ToJson()).ToArray();
			}

			public ItemObject[] Items
			{
			    // Builds a new ItemObject array from the JSON on every read; a null items array
			    // makes Select throw.
			    get { return this.json.items.Select(x => ItemObject.FromJson(x)).ToArray(); }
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
				// Copies through a JSON string, so the clone and the original do not share the
				// ResponseJson.
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)));
			}

		}


	}
}
