/*
 * Creates a player through the signup endpoint by sending a name, and reads back whether a player
 * was created plus the player record. Post serializes the request, POSTs it as UTF-8 through
 * Requests.Send and, once the Future delivers the body, parses it into a ResponseJson that a
 * Response wraps. The nested player record is shared, not copied, between the response and any
 * PlayerObject taken from it.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Player
{
    public class Signup
    {
        public class RequestJson
        {
            /// <summary>
            /// プレイヤー名
            /// </summary>
            public string name;
        }

        public class Request
        {
            private RequestJson json;

            private Request() { }

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request(string name)
            {
                json = new RequestJson();
                // The name is sent as given; no length or null check happens here.
                json.name = name;
            }

            // プレイヤー名

            public string Name
            {
                get { return json.name; }
                set { json.name = value; }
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
            /// プレイヤー作成結果
            /// </summary>
            public bool created;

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
            public Response(bool created, Api.Models.Player.PlayerObject player)
            {
                json = new ResponseJson();
                json.created = created;
                // player is read without a null check, so it must be given; its own record is
                // stored, not a copy.
                json.player = player.ToJson();
            }

            private new ResponseJson json
            {
                get { return (ResponseJson)baseJson; }
                // Setting stores into BaseResponse's baseJson, and the getter casts it back, so
                // both levels see one record.
                set { baseJson = value; }
            }

            // プレイヤー作成結果

            public bool Created
            {
                // A reply without a created field parses to false, the same as an explicit false.
                get { return json.created; }
                set { json.created = value; }
            }

            // プレイヤー

            public Api.Models.Player.PlayerObject Player
            {
                // Each read builds a new PlayerObject over the same nested record, so edits
                // through it change this response's data.
                get { return Api.Models.Player.PlayerObject.FromJson(json.player); }
                // value must not be null, since its ToJson is called directly.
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
            // The path is appended to Requests.BASE_URL, with auth false and allow_error true
            // passed by position.
            return Requests.Send(Requests.BASE_URL + "/api/player/signup", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
