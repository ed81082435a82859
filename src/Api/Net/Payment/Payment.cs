/*
 * Sends a purchase to the payment endpoint, carrying a receipt, a signature for validity checks
 * and the number bought, and reads back the paid and free coin counts. Post serializes the request
 * record, POSTs its UTF-8 bytes through Requests.Send, and in the Then callback parses the reply
 * and wraps it as a Response. The request keeps its record in a private field; the response keeps
 * its record in BaseResponse's baseJson and reads it through a cast.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Payment
{
    public class Payment
    {
        public class RequestJson
        {
            /// <summary>
            /// レシート
            /// </summary>
            public string receipt;

            /// <summary>
            /// 正当性チェック用の署名
            /// </summary>
            public string signature;

            /// <summary>
            /// 購入数
            /// </summary>
            public int amount;
        }

        public class Request
        {
            private RequestJson json;

            /// <summary>
            /// Used by FromJson, which assigns json immediately after creating the object.
            /// </summary>
            private Request() { }

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request(string receipt, string signature, int amount)
            {
                json = new RequestJson();
                // The receipt and signature strings are sent exactly as given; this class does not
                // inspect or encode them further.
                json.receipt = receipt;
                json.signature = signature;
                // amount is sent as given; nothing here checks its range, so zero or a negative
                // count goes into the body unchanged.
                json.amount = amount;
            }

            // レシート

            public string Receipt
            {
                get { return json.receipt; }
                set { json.receipt = value; }
            }

            // 正当性チェック用の署名

            public string Signature
            {
                get { return json.signature; }
                set { json.signature = value; }
            }

            // 購入数

            public int Amount
            {
                get { return json.amount; }
                set { json.amount = value; }
            }

            public static Request FromJson(RequestJson json)
            {
                var obj = new Request();

                obj.json = json;

                return obj;
            }

            public RequestJson ToJson()
            {
                return json;
            }

            public override string ToString()
            {
                return JsonMapper.ToJson(json);
            }

            public Request Clone()
            {
                return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
            }
        }

        public class ResponseJson : BaseResponseJson
        {
            /// <summary>
            /// 有償コイン所持数（購入分）
            /// </summary>
            public int paid_coin;

            /// <summary>
            /// 無償コイン所持数（通常分）
            /// </summary>
            public int free_coin;
        }

        public class Response : BaseResponse
        {
            private Response() { }

            /// <summary>
            /// イミュータブルのレスポンスを作る
            /// </summary>
            public Response(int paid_coin, int free_coin)
            {
                json = new ResponseJson();
                json.paid_coin = paid_coin;
                json.free_coin = free_coin;
            }

            private new ResponseJson json
            {
                // The cast throws InvalidCastException if baseJson holds any record other than
                // this ResponseJson.
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            // 有償コイン所持数（購入分）

            public int PaidCoin
            {
                // Reads the parsed value as is; a reply without paid_coin leaves it at 0.
                get { return json.paid_coin; }
                set { json.paid_coin = value; }
            }

            // 無償コイン所持数（通常分）

            public int FreeCoin
            {
                get { return json.free_coin; }
                set { json.free_coin = value; }
            }

            public static Response FromJson(ResponseJson json)
            {
                var obj = new Response();

                obj.json = json;

                return obj;
            }

            public ResponseJson ToJson()
            {
                return json;
            }

            public override string ToString()
            {
                return JsonMapper.ToJson(json);
            }

            public Response Clone()
            {
                // A JSON round trip gives a copy whose coin counts can change without touching
                // this response.
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        public static Future<Response> Post(Request req)
        {
            // The body has the JSON keys receipt, signature and amount, taken from the record's
            // field names.
            string reqJson = JsonMapper.ToJson(req.ToJson());
            return Requests.Send(Requests.BASE_URL + "/api/payment/payment", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    // The reply text is mapped onto ResponseJson and kept by reference in the new
                    // Response.
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
