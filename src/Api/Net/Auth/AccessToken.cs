/*
 * Calls the access-token endpoint: Post turns a Request into JSON, sends it as a UTF-8 POST body
 * through Requests.Send, and when the returned Future completes decodes the body as UTF-8 JSON
 * into a Response. Request keeps its own RequestJson, while Response keeps its record in the
 * baseJson slot of BaseResponse and views it as ResponseJson through a shadowing property, so the
 * base class and this class work on the same object. Both offer FromJson and ToJson, which share
 * the record, and Clone, which copies it by a JSON round trip.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Auth
{
    public class AccessToken
    {
        public class RequestJson
        {
            /// <summary>
            /// デバイスID
            /// </summary>
            public string device_id;

            /// <summary>
            /// secret_key
            /// </summary>
            public string secret_key;
        }

        public class Request
        {
            private RequestJson json;

            private Request() { }

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request(string device_id, string secret_key)
            {
                json = new RequestJson();
                json.device_id = device_id;
                json.secret_key = secret_key;
            }

            // デバイスID

            public string DeviceId
            {
                get { return json.device_id; }
                set { json.device_id = value; }
            }

            // secret_key

            public string SecretKey
            {
                get { return json.secret_key; }
                set { json.secret_key = value; }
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
            /// アクセストークン
            /// </summary>
            public string access_token;

            /// <summary>
            /// 有効期間
            /// </summary>
            public int expires_in;
        }

        public class Response : BaseResponse
        {
            private Response() { }

            /// <summary>
            /// イミュータブルのレスポンスを作る
            /// </summary>
            public Response(string access_token, int expires_in)
            {
                // Goes through the shadowing json property, so the new record lands in baseJson
                // where BaseResponse can see it.
                json = new ResponseJson();
                json.access_token = access_token;
                json.expires_in = expires_in;
            }

            /// <summary>
            /// Hides the base json member; the getter's cast throws InvalidCastException if
            /// baseJson holds some other record type, so baseJson should be set only through this
            /// property or to a ResponseJson.
            /// </summary>
            private new ResponseJson json
            {
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            // アクセストークン

            public string AccessToken
            {
                get { return json.access_token; }
                set { json.access_token = value; }
            }

            // 有効期間

            public int ExpiresIn
            {
                get { return json.expires_in; }
                set { json.expires_in = value; }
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
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        public static Future<Response> Post(Request req)
        {
            // Serializes the record, not the wrapper, so only the device_id and secret_key fields
            // reach the body.
            string reqJson = JsonMapper.ToJson(req.ToJson());
            // The two flags are passed by position with inline names, auth false and allow_error
            // true; what they change is decided inside Requests.Send.
            return Requests.Send(Requests.BASE_URL + "/api/auth/accesstoken", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    // Parsing fills a fresh ResponseJson, including any fields it inherits from
                    // BaseResponseJson, and wraps it without copying.
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
