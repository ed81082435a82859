/*
 * Sends a request to the scenario reducetime endpoint and exposes the single nullable
 * remaining-seconds value from its reply. Post turns the Request into JSON with LitJson and posts
 * it as UTF-8 through Requests.Send. In the future's Then step it decodes the reply bytes and
 * wraps them with Response.FromJson. The Request stores enum values and the master-data character
 * as plain ints in RequestJson: enums by cast and Character by its Id. Its properties convert them
 * back on read. Response keeps its data in the base class's baseJson, reached through a cast
 * property.
 */
using RequestJson = Belririx.Api.Net.Scenario.ReduceTime.RequestJson;
using Request = Belririx.Api.Net.Scenario.ReduceTime.Request;
using ResponseJson = Belririx.Api.Net.Scenario.ReduceTime.ResponseJson;
using Response = Belririx.Api.Net.Scenario.ReduceTime.Response;

namespace Belririx.Api.Net.Scenario {
    public class ReduceTime {
        public static Util.Future<Response> Post(Request req) {
            var json = LitJson.JsonMapper.ToJson(req.ToJson());
            return
                global::Api.Net.Requests.Send(
                    global::Api.Net.Requests.BASE_URL + "/kt/api/scenario/reducetime",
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
            /// Wire form of the request: LitJson writes each field under its own name, with both
            /// enums and the character carried as ints.
            /// </summary>
            public class RequestJson {
                public int scenario_type;
                public int character;
                public int timezone;
                public int quantity;
            }

            public class Request {
                RequestJson json;

                // Constructors

                Request() {
                }

                /// <summary>
                /// The only public way to build a request from typed values; character must not be
                /// null, since its Id is read at once.
                /// </summary>
                public Request(
                        Belririx.Masterdata.Scenario.ScenarioType scenario_type,
                        Belririx.Masterdata.Character.Character character,
                        Belririx.Masterdata.Scenario.Timezone timezone,
                        int quantity) {
                    this.json = new RequestJson();
                    // The enum is stored as its underlying int; for example, a member whose
                    // underlying value is 2 is sent as 2.
                    this.json.scenario_type = (int) scenario_type;
                    this.json.character = character.Id.Get();
                    this.json.timezone = (int) timezone;
                    this.json.quantity = quantity;
                }

                // Serialization

                public static Request FromJson(RequestJson json) {
                    // Uses the private constructor, which leaves json null until the next line
                    // sets it; a null argument is stored as is.
                    var ret = new Request();
                    ret.json = json;
                    return ret;
                }

                /// <summary>
                /// Returns the held instance, so edits to it change this Request and the next Post
                /// body.
                /// </summary>
                public RequestJson ToJson() {
                    return this.json;
                }

                public override string ToString() {
                    return LitJson.JsonMapper.ToJson(json);
                }

                public Request Clone() {
                    return FromJson(LitJson.JsonMapper.ToObject<RequestJson>(LitJson.JsonMapper.ToJson(this.json)));
                }

                // Properties

                public Belririx.Masterdata.Scenario.ScenarioType ScenarioType {
                    // Any stored int casts back without error, even one that matches no named
                    // member of the enum.
                    get { return (Belririx.Masterdata.Scenario.ScenarioType) json.scenario_type; }
                    set { json.scenario_type = (int) value; }
                }

                public Belririx.Masterdata.Character.Character Character {
                    // Rebuilds the typed id from the stored int and looks the character up with
                    // Character.Get on every read.
                    get { return Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
                    set { json.character = value.Id.Get(); }
                }

                public Belririx.Masterdata.Scenario.Timezone Timezone {
                    get { return (Belririx.Masterdata.Scenario.Timezone) json.timezone; }
                    set { json.timezone = (int) value; }
                }

                /// <summary>
                /// Passed through unchanged; no range or sign check is made here.
                /// </summary>
                public int Quantity {
                    get { return json.quantity; }
                    set { json.quantity = value; }
                }
            }

            public class ResponseJson : BaseResponseJson {
                /// <summary>
                /// Nullable, so a null in the reply is not read as 0.
                /// </summary>
                public int? remaining_seconds;
            }

            public class Response : BaseResponse {
                private Response() {
                }

                ResponseJson json {
                    // The cast requires baseJson to hold this endpoint's ResponseJson; it throws
                    // InvalidCastException otherwise.
                    get { return (ResponseJson) this.baseJson; }
                    set { this.baseJson = value; }
                }

                public Response(
                        int? remaining_seconds) {
                    // Assigning through the json property stores the new object into baseJson,
                    // which the other members then read back.
                    json = new ResponseJson();
                    json.remaining_seconds = remaining_seconds;
                }

                // Properties

                public int? RemainingSeconds {
                    get { return json.remaining_seconds; }
                    set { json.remaining_seconds = value; }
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
                    // Deep copy by a JSON round trip, so the clone and the original share no
                    // ResponseJson.
                    return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
                }
            }
    }
}
