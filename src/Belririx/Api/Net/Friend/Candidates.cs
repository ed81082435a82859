/*
 * Requests the list of friend candidates. The request carries no fields, so its body is an empty
 * JSON object posted to the candidates endpoint. The UTF-8 reply is mapped onto ResponseJson and
 * exposed through Response.Candidates as FriendPlayerObject wrappers. Request and Response share
 * their JSON objects with callers through FromJson and ToJson; Clone produces independent copies.
 */
using System.Linq;
using System.Text;
using Api.Net;
using Belririx.Api.Models;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Friend;

namespace Belririx.Api.Net.Friend
{
    public partial class Candidates
    {
        /// <summary>
        /// The Then step decodes the returned bytes as UTF-8 and maps the text onto ResponseJson
        /// before wrapping it.
        /// </summary>
        public static Util.Future<Response> Post(Request req) {
            var json_str = LitJson.JsonMapper.ToJson(req.ToJson());
            return Requests.Send(Requests.BASE_URL + "/kt/api/friend/candidates", BestHTTP.HTTPMethods.Post, Encoding.UTF8.GetBytes(json_str), false, true)
                .Then((byte[] buf) => {
                    var res_str = Encoding.UTF8.GetString(buf);
                    return Response.FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(res_str));
                });
        }
    }

    public partial class Candidates {
        public partial class RequestJson {
            public RequestJson() {}
        }

        public partial class Request {
            private RequestJson json;
                        /// <summary>
                        /// Public here because the request needs no arguments; it always starts
                        /// from a fresh, empty RequestJson.
                        /// </summary>
                        public Request() {
                this.json = new RequestJson();
            }

            public static Request FromJson(RequestJson json)
            {
                // The json set by the constructor is replaced at once by the caller's object,
                // which is then shared rather than copied.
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
                // With no fields this round trip still yields a separate RequestJson, so the clone
                // does not share the caller's object.
                return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(LitJson.JsonMapper.ToJson(this.json)));
            }
        }
    }
    
    public partial class Candidates {
        public partial class ResponseJson : BaseResponseJson {
            public FriendPlayerJson[] candidates;

            
        }

        public partial class Response : BaseResponse {
            private Response() {}

            public Response(FriendPlayerObject[] candidates)
            {
                this.json = new ResponseJson();
                this.json.candidates = candidates.Select(x => x.ToJson()).ToArray();
            }

            /// <summary>
            /// Goes through baseJson on BaseResponse, casting to the ResponseJson stored by the
            /// constructor or FromJson.
            /// </summary>
            private ResponseJson json { get { return (ResponseJson)this.baseJson; } set { this.baseJson = value; } }

            public FriendPlayerObject[] Candidates {
                // Every read builds a new wrapper array, so edits must be assigned back; a null
                // candidates array makes Select throw ArgumentNullException.
                get { return this.json.candidates.Select(x => FriendPlayerObject.FromJson(x)).ToArray(); }
                set { this.json.candidates = value.Select(x => x.ToJson()).ToArray(); }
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
