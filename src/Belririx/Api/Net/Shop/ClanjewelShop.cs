/*
 * Buys goods from the clan jewel shop. A Request holding a goods id and a quantity is serialized
 * with LitJson and posted as UTF-8 to the clanjewelshop path, and the reply is parsed into a
 * Response whose Goods property converts the returned reward JSON into a RewardObject. Request and
 * Response each store a single JSON object, which ToJson hands out directly and Clone copies
 * through a JSON round trip.
 */
using UnityEngine;
using BestHTTP;
using LitJson;
using Util;
using Api.Net;
using Belririx.Api.Models.Reward;

namespace Belririx.Api.Net.Shop 
{
	/// <summary>
	/// クランジュエルショップから商品を購入する
	/// </summary>
	public class ClanjewelShop
	{
		/// <summary>
		/// サーバーに送るRequestJson
		/// </summary>
		public class RequestJson
		{
			public int goods_id;
			public int quantity;
			
		}

		/// <summary>
		/// サーバーから来るResponseJson
		/// </summary>
		public class ResponseJson : BaseResponseJson
		{
			public RewardJson goods;

		}

		/// <summary>
		/// POSTリクエストを投げる
		/// </summary>
		public static Future<Response> Post(Request req)
		{
			string json = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(
			                     Requests.BASE_URL + "/kt/api/shop/clanjewelshop",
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
			/// Only FromJson calls this, and it assigns json right after; any other use would leave
			/// json null and the properties would throw.
			/// </summary>
			private Request() : base() {}
			public Request(int goods_id, int quantity) : base()
			{
				this.json = new RequestJson();
				this.json.goods_id = goods_id;
				this.json.quantity = quantity;
			}

			public int GoodsId
			{
			    get { return this.json.goods_id; }
			    set { this.json.goods_id = value; }
			}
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
				// Returns the stored object itself, not a copy, so changes made through it also
				// change this request and what Post sends.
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
			/// Backed by the base class's baseJson, so the base type sees the same object; the cast
			/// fails if that field holds anything other than a ResponseJson.
			/// </summary>
			private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

			Response() : base() {}

			public Response(RewardObject goods) : base()
			{
				this.json = new ResponseJson();
				this.json.goods = goods.ToJson();
			}

			public RewardObject Goods
			{
			    // Converts on each read; goods is not null-checked here, so what a missing reward
			    // yields depends on RewardObject.FromJson.
			    get { return RewardObject.FromJson(this.json.goods); }
			    set { this.json.goods = value.ToJson(); }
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
