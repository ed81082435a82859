/*
 * Calls the friend apply endpoint. A Request carries one target player id, is mapped to JSON with
 * LitJson and posted as UTF-8 bytes. The response body is parsed back into a Response whose
 * Friends property converts the returned entries into FriendPlayerObject wrappers. The wrappers
 * hold their JSON objects by reference, so ToJson and FromJson share state with the caller; only
 * Clone yields an independent copy.
 */
using System.Linq;
using System.Text;
using Api.Net;
using Belririx.Api.Models;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Friend;

namespace Belririx.Api.Net.Friend
{
    public partial class Apply
    {
        /// <summary>
        /// Serialization happens before sending, so later changes to req do not affect this
        /// request; the Then step turns the returned bytes into a Response.
        /// </summary>
        public static Util.Future<Response> Post(Request req) {
            var json_str = LitJson.JsonMapper.ToJson(req.ToJson());
            return Requests.Send(Requests.BASE_URL + "/kt/api/friend/apply", BestHTTP.HTTPMethods.Post, Encoding.UTF8.GetBytes(json_str), false, true)
                .Then((byte[] buf) => {
                    var res_str = Encoding.UTF8.GetString(buf);
                    return Response.FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(res_str));
                });
        }
    }

    public partial class Apply {
        public partial class RequestJson {
            public string target_player_id;

            
        }

        public partial class Request {
            /// <summary>
            /// ToJson returns this very instance, so mutating the result changes TargetPlayerId
            /// too.
            /// </summary>
            private RequestJson json;
            /// <summary>
            /// Used only by FromJson, which assigns json immediately after construction.
            /// </summary>
            private Request() {}

            public Request(string target_player_id)
            {
                this.json = new RequestJson();
                this.json.target_player_id = target_player_id;
            }

            public  string TargetPlayerId {
                get { return this.json.target_player_id; }
                set { this.json.target_player_id = value; }
            }

            public static Request FromJson(RequestJson json)
            {
                var req = new Request();
                req.json = json;
                return req;
            }

            public RequestJson ToJson()
            {
                return this.json;
            }

            public override string ToString()
            {
                return LitJson.JsonMapper.ToJson(this.json);
            }

            public Request Clone()
            {
                // Performs a JSON round trip, so nested data is copied as well and later edits to
                // either request stay separate.
                return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(LitJson.JsonMapper.ToJson(this.json)));
            }
        }
    }
    
    public partial class Apply {
        public partial class ResponseJson : BaseResponseJson {
            public FriendPlayerJson[] friends;

            
        }

        public partial class Response : BaseResponse {
            private Response() {}

            public Response(FriendPlayerObject[] friends)
            {
                this.json = new ResponseJson();
                this.json.friends = friends.Select(x => x.ToJson()).ToArray();
            }

            /// <summary>
            /// Reads and writes baseJson from BaseResponse; the cast expects the ResponseJson that
            /// the constructor and FromJson here place there.
            /// </summary>
            private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

            public FriendPlayerObject[] Friends {
                // The getter converts on every call and returns a fresh array, so write back
                // through the setter; a null value passed to either direction makes Select throw
                // ArgumentNullException.
                get { return this.json.friends.Select(x => FriendPlayerObject.FromJson(x)).ToArray(); }
                set { this.json.friends = value.Select(x => x.ToJson()).ToArray(); }
            }


            public static Response FromJson(ResponseJson json)
            {
                var res = new Response();
                res.json = json;
                return res;
            }

            public ResponseJson ToJson()
            {
                return this.json;
            }

            public override string ToString()
            {
                return LitJson.JsonMapper.ToJson(this.json);
            }

            public Response Clone()
            {
                return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
            }
        }
    }
}
