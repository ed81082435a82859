/*
 * Posts a scenario id to the scenario start endpoint and wraps what comes back: two nullable
 * unlock timers, a list of items and a list of selection logs. Post serializes the Request with
 * LitJson and sends the UTF-8 bytes through Requests.Send. In the future's Then step it decodes
 * the body and hands the mapped ResponseJson to Response.FromJson. The Request holds only the
 * scenario's numeric Id, and reading Scenario looks the master-data entry up again. The Response
 * keeps JSON arrays in baseJson and converts them to ItemObject and SelectionLogObject arrays on
 * each access.
 */
using System.Linq;
using RequestJson = Belririx.Api.Net.Scenario.Start.RequestJson;
using Request = Belririx.Api.Net.Scenario.Start.Request;
using ResponseJson = Belririx.Api.Net.Scenario.Start.ResponseJson;
using Response = Belririx.Api.Net.Scenario.Start.Response;

namespace Belririx.Api.Net.Scenario {
    public class Start {
        /// <summary>
        /// The body text is built before the call, so later changes to req do not affect this send.
        /// </summary>
        public static Util.Future<Response> Post(Request req) {
            var json = LitJson.JsonMapper.ToJson(req.ToJson());
            return
                global::Api.Net.Requests.Send(
                    global::Api.Net.Requests.BASE_URL + "/kt/api/scenario/start",
                    BestHTTP.HTTPMethods.Post,
                    System.Text.Encoding.UTF8.GetBytes(json),
                    parseHeaders: false,
                    compressed: true)
                .Then((buf) => {
                    var s = System.Text.Encoding.UTF8.GetString(buf);
                    return Response.FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(s));
                });
        }

            public class RequestJson {
                /// <summary>
                /// Holds the scenario as its integer Id, not as the master-data object.
                /// </summary>
                public int scenario;
            }

            public class Request {
                RequestJson json;

                // Constructors

                Request() {
                }

                public Request(
                        Belririx.Masterdata.Scenario.Scenario scenario) {
                    this.json = new RequestJson();
                    // scenario must not be null; only its Id is kept, so the request holds no
                    // reference to the object.
                    this.json.scenario = scenario.Id.Get();
                }

                // Serialization

                public static Request FromJson(RequestJson json) {
                    // Stores the given RequestJson without copying it; later edits to that object
                    // change this request.
                    var ret = new Request();
                    ret.json = json;
                    return ret;
                }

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

                public Belririx.Masterdata.Scenario.Scenario Scenario {
                    // Looks the scenario up again from the stored Id on every read, through a
                    // typed ScenarioTag id.
                    get { return Belririx.Masterdata.Scenario.Scenario.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ScenarioTag>.Make(json.scenario)); }
                    set { json.scenario = value.Id.Get(); }
                }
            }

            public class ResponseJson : BaseResponseJson {
                /// <summary>
                /// Both unlock timers are nullable, so a null in the reply stays distinct from 0.
                /// </summary>
                public int? daydra_unlock_remaining_seconds;
                public int? himegoto_unlock_remaining_seconds;
                /// <summary>
                /// Items and SelectionLogs call Select on these arrays, so each must be non-null in
                /// the reply before its property is read, or Select throws ArgumentNullException.
                /// </summary>
                public Api.Models.Item.ItemJson[] items;
                public Api.Models.Scenario.SelectionLogJson[] selection_logs;
            }

            public class Response : BaseResponse {
                private Response() {
                }

                ResponseJson json {
                    get { return (ResponseJson) this.baseJson; }
                    set { this.baseJson = value; }
                }

                public Response(
                        int? daydra_unlock_remaining_seconds,
                        int? himegoto_unlock_remaining_seconds,
                        Api.Models.Item.ItemObject[] items,
                        Api.Models.Scenario.SelectionLogObject[] selection_logs) {
                    json = new ResponseJson();
                    json.daydra_unlock_remaining_seconds = daydra_unlock_remaining_seconds;
                    json.himegoto_unlock_remaining_seconds = himegoto_unlock_remaining_seconds;
                    // Both argument arrays must be non-null, even when empty; an empty array maps
                    // to an empty JSON array.
                    json.items = items.Select(x => x.ToJson()).ToArray();
                    json.selection_logs = selection_logs.Select(x => x.ToJson()).ToArray();
                }

                // Properties

                public int? DaydraUnlockRemainingSeconds {
                    get { return json.daydra_unlock_remaining_seconds; }
                    set { json.daydra_unlock_remaining_seconds = value; }
                }

                public int? HimegotoUnlockRemainingSeconds {
                    get { return json.himegoto_unlock_remaining_seconds; }
                    set { json.himegoto_unlock_remaining_seconds = value; }
                }

                public Api.Models.Item.ItemObject[] Items {
                    // Each read converts every element and returns a fresh array; changing that
                    // array's slots does not write back to json.items.
                    get { return json.items.Select(x => Api.Models.Item.ItemObject.FromJson(x)).ToArray(); }
                    set { json.items = value.Select(x => x.ToJson()).ToArray(); }
                }

                public Api.Models.Scenario.SelectionLogObject[] SelectionLogs {
                    // Same per-read conversion; setting SelectionLogs replaces the whole
                    // json.selection_logs array.
                    get { return json.selection_logs.Select(x => Api.Models.Scenario.SelectionLogObject.FromJson(x)).ToArray(); }
                    set { json.selection_logs = value.Select(x => x.ToJson()).ToArray(); }
                }

                // Serialization

                public static Response FromJson(ResponseJson json) {
                    // Keeps the passed ResponseJson itself, so later changes to it show through
                    // this Response.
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
                    // Deep copy by a JSON round trip; the clone's arrays are independent of the
                    // original's.
                    return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
                }
            }
    }
}
