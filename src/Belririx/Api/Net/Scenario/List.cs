/*
 * Calls the scenario list endpoint and wraps its reply. Post serializes a Request's RequestJson
 * with LitJson and sends the UTF-8 bytes as a POST through the shared Requests.Send. Once the
 * returned future yields the body bytes, it decodes them as UTF-8 and maps them into a
 * ResponseJson, which Response.FromJson wraps. Request and Response each hold one JSON object as
 * their whole state, and their properties read and write that object directly. Array properties
 * convert between model objects and their JSON forms on every access.
 */
using System.Linq;
using RequestJson = Belririx.Api.Net.Scenario.List.RequestJson;
using Request = Belririx.Api.Net.Scenario.List.Request;
using ResponseJson = Belririx.Api.Net.Scenario.List.ResponseJson;
using Response = Belririx.Api.Net.Scenario.List.Response;

namespace Belririx.Api.Net.Scenario {
    public class List {
        /// <summary>
        /// The request body is turned into a string before the call, so later changes to req do not
        /// affect this send; the reply is parsed only in the Then callback, after the bytes arrive.
        /// </summary>
        public static Util.Future<Response> Post(Request req) {
            var json = LitJson.JsonMapper.ToJson(req.ToJson());
            return
                global::Api.Net.Requests.Send(
                    global::Api.Net.Requests.BASE_URL + "/kt/api/scenario/list",
                    BestHTTP.HTTPMethods.Post,
                    System.Text.Encoding.UTF8.GetBytes(json),
                    parseHeaders: false,
                    compressed: true)
                .Then((buf) => {
                    var s = System.Text.Encoding.UTF8.GetString(buf);
                    return Response.FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(s));
                });
        }

            /// <summary>
            /// Has no fields, so every list request serializes to an empty JSON object.
            /// </summary>
            public class RequestJson {
            }

            public class Request {
                RequestJson json;

                // Constructors

                public Request() {
                    // Public and parameterless since there is nothing to supply; json is never
                    // null after this constructor.
                    this.json = new RequestJson();
                }

                // Serialization

                public static Request FromJson(RequestJson json) {
                    var ret = new Request();
                    ret.json = json;
                    return ret;
                }

                /// <summary>
                /// Returns the held instance itself, not a copy, so changes made to it show up in
                /// this Request.
                /// </summary>
                public RequestJson ToJson() {
                    return this.json;
                }

                public override string ToString() {
                    return LitJson.JsonMapper.ToJson(json);
                }

                /// <summary>
                /// Makes a deep copy by round-tripping through a JSON string, so the clone shares
                /// no object with the original.
                /// </summary>
                public Request Clone() {
                    return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(LitJson.JsonMapper.ToJson(this.json)));
                }

                // Properties
            }

            public class ResponseJson : BaseResponseJson {
                public Api.Models.Scenario.ListItemJson[] items;
                /// <summary>
                /// Nullable, so a null in the reply stays distinct from 0.
                /// </summary>
                public int? daydra_unlock_remaining_seconds;
                public int? himegoto_unlock_remaining_seconds;
            }

            public class Response : BaseResponse {
                private Response() {
                }

                /// <summary>
                /// Typed view of the base class's baseJson; the cast throws InvalidCastException if
                /// baseJson holds a different ResponseJson type.
                /// </summary>
                ResponseJson json {
                    get { return (ResponseJson) this.baseJson; }
                    set { this.baseJson = value; }
                }

                public Response(
                        Api.Models.Scenario.ListItemObject[] items,
                        int? daydra_unlock_remaining_seconds,
                        int? himegoto_unlock_remaining_seconds) {
                    json = new ResponseJson();
                    // items must not be null here, because Select throws ArgumentNullException on
                    // a null array; an empty array gives an empty JSON array.
                    json.items = items.Select(x => x.ToJson()).ToArray();
                    json.daydra_unlock_remaining_seconds = daydra_unlock_remaining_seconds;
                    json.himegoto_unlock_remaining_seconds = himegoto_unlock_remaining_seconds;
                }

                // Properties

                public Api.Models.Scenario.ListItemObject[] Items {
                    // Builds a new array on every read, so replacing an element of the result
                    // leaves json.items unchanged; to change the list, assign the whole array
                    // through the setter.
                    get { return json.items.Select(x => Api.Models.Scenario.ListItemObject.FromJson(x)).ToArray(); }
                    set { json.items = value.Select(x => x.ToJson()).ToArray(); }
                }

                public int? DaydraUnlockRemainingSeconds {
                    get { return json.daydra_unlock_remaining_seconds; }
                    set { json.daydra_unlock_remaining_seconds = value; }
                }

                public int? HimegotoUnlockRemainingSeconds {
                    get { return json.himegoto_unlock_remaining_seconds; }
                    set { json.himegoto_unlock_remaining_seconds = value; }
                }

                // Serialization

                public static Response FromJson(ResponseJson json) {
                    var ret = new Response();
                    ret.json = json;
                    return ret;
                }

                public ResponseJson ToJson() {
                    return this.json;
                }

                public override string ToString() {
                    return LitJson.JsonMapper.ToJson(json);
                }

                public Response Clone() {
                    return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
                }
            }
    }
}
