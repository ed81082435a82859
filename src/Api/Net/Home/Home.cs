/*
 * Calls the home endpoint with an empty request and reads the player record from the reply. Post
 * sends the empty RequestJson as a UTF-8 JSON POST through Requests.Send and wraps the parsed
 * reply in a Response. The reply nests a PlayerJson, which the Player property exposes as a
 * PlayerObject that shares the nested record rather than copying it.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Home
{
    public class Home
    {
        /// <summary>
        /// ユーザ情報取得し HOME に行く
        /// </summary>
        public class RequestJson
        {
        }

        public class Request
        {
            private RequestJson json;

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request()
            {
                // RequestJson has no fields, so the body Post sends is an empty JSON object.
                json = new RequestJson();
            }

            public static Request FromJson(RequestJson json)
            {
                // Here the public constructor is used, and its fresh record is replaced at once by
                // the given one.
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
            /// プレイヤー
            /// </summary>
            public Api.Models.Player.PlayerJson player;
        }

        public class Response : BaseResponse
        {
            private Response() { }

            /// <summary>
            /// イミュータブルのレスポンスを作る
            /// </summary>
            public Response(Api.Models.Player.PlayerObject player)
            {
                json = new ResponseJson();
                // Stores the player's own record, so later edits through that PlayerObject also
                // change this response.
                json.player = player.ToJson();
            }

            private new ResponseJson json
            {
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            // プレイヤー

            public Api.Models.Player.PlayerObject Player
            {
                // Makes a new wrapper on each read around the same nested record; if the reply had
                // no player, the wrapper holds null and reading its properties throws
                // NullReferenceException.
                get { return Api.Models.Player.PlayerObject.FromJson(json.player); }
                set { json.player = value.ToJson(); }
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
            string reqJson = JsonMapper.ToJson(req.ToJson());
            // The flags are passed by position: auth false and allow_error true.
            return Requests.Send(Requests.BASE_URL + "/api/home/", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
