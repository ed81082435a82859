/*
 * Calls the /api/auth/alive endpoint with a secret key and a udid and gets back a device id. Post
 * serializes the request record, POSTs it as UTF-8 through Requests.Send, and maps the reply bytes
 * into a Response once the Future resolves. Response stores its record in BaseResponse's baseJson
 * and reads it back through a cast, so both levels share one object.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Auth
{
    public class Alive
    {
        public class RequestJson
        {
            /// <summary>
            /// secret_key
            /// </summary>
            public string secret_key;

            /// <summary>
            /// uuid
            /// </summary>
            public string udid;
        }

        public class Request
        {
            /// <summary>
            /// Holds the request data; every property reads and writes it, and FromJson swaps in
            /// the caller's record.
            /// </summary>
            private RequestJson json;

            private Request() { }

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request(string secret_key, string udid)
            {
                json = new RequestJson();
                json.secret_key = secret_key;
                json.udid = udid;
            }

            // secret_key

            public string SecretKey
            {
                get { return json.secret_key; }
                set { json.secret_key = value; }
            }

            // uuid

            public string Udid
            {
                get { return json.udid; }
                set { json.udid = value; }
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
            /// デバイスID
            /// </summary>
            public string device_id;
        }

        public class Response : BaseResponse
        {
            private Response() { }

            /// <summary>
            /// イミュータブルのレスポンスを作る
            /// </summary>
            public Response(string device_id)
            {
                json = new ResponseJson();
                // Written through the shadowing json property, so the value is kept in
                // BaseResponse's record.
                json.device_id = device_id;
            }

            /// <summary>
            /// The cast assumes baseJson holds a ResponseJson; anything else makes every property
            /// throw InvalidCastException.
            /// </summary>
            private new ResponseJson json
            {
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            // デバイスID

            public string DeviceId
            {
                get { return json.device_id; }
                set { json.device_id = value; }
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
                // A round trip through JSON text gives an independent record, unlike ToJson, which
                // hands out the live one.
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        public static Future<Response> Post(Request req)
        {
            // The body uses the JSON field names secret_key and udid from the record, not the
            // property names SecretKey and Udid.
            string reqJson = JsonMapper.ToJson(req.ToJson());
            return Requests.Send(Requests.BASE_URL + "/api/auth/alive", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    // Turns the raw body into text and then into a Response that wraps the parsed
                    // record as is.
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
