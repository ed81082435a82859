/*
 * Posts a character and a chapter to the scenario startup endpoint and returns the scenario list
 * items and current costumes from the reply. Post serializes the Request with LitJson and posts
 * the UTF-8 bytes via Requests.Send. In the future's Then step it decodes the reply and maps it
 * into a ResponseJson, which Response.FromJson wraps. Both request fields are stored as the
 * master-data entries' integer Ids and looked up again when read. The response arrays stay as JSON
 * in baseJson and are converted to model objects each time they are read or written.
 */
using System.Linq;
using RequestJson = Belririx.Api.Net.Scenario.Startup.RequestJson;
using Request = Belririx.Api.Net.Scenario.Startup.Request;
using ResponseJson = Belririx.Api.Net.Scenario.Startup.ResponseJson;
using Response = Belririx.Api.Net.Scenario.Startup.Response;

namespace Belririx.Api.Net.Scenario {
    public class Startup {
        public static Util.Future<Response> Post(Request req) {
            var json = LitJson.JsonMapper.ToJson(req.ToJson());
            return
                global::Api.Net.Requests.Send(
                    global::Api.Net.Requests.BASE_URL + "/kt/api/scenario/startup",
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
            /// Carries only the two integer Ids; the master-data objects themselves are not
            /// serialized.
            /// </summary>
            public class RequestJson {
                public int character;
                public int chapter;
            }

            public class Request {
                RequestJson json;

                // Constructors

                Request() {
                }

                /// <summary>
                /// Both arguments must be non-null, because their Ids are read during construction.
                /// </summary>
                public Request(
                        Belririx.Masterdata.Character.Character character,
                        Belririx.Masterdata.Scenario.Chapter chapter) {
                    this.json = new RequestJson();
                    this.json.character = character.Id.Get();
                    this.json.chapter = chapter.Id.Get();
                }

                // Serialization

                public static Request FromJson(RequestJson json) {
                    // The private constructor leaves json null, so a Request made here holds
                    // exactly the object passed in, null included.
                    var ret = new Request();
                    ret.json = json;
                    return ret;
                }

                /// <summary>
                /// Returns the same instance Post serializes, so edits to it change what is sent.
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

                public Belririx.Masterdata.Character.Character Character {
                    // Rebuilds a CharacterTag-typed id from the stored int and calls Character.Get
                    // on every read.
                    get { return Belririx.Masterdata.Character.Character.Get(Util.TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
                    set { json.character = value.Id.Get(); }
                }

                public Belririx.Masterdata.Scenario.Chapter Chapter {
                    // Same lookup pattern as Character, but with a ChapterTag id and Chapter.Get.
                    get { return Belririx.Masterdata.Scenario.Chapter.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ChapterTag>.Make(json.chapter)); }
                    set { json.chapter = value.Id.Get(); }
                }
            }

            public class ResponseJson : BaseResponseJson {
                /// <summary>
                /// Uses the same ListItemJson element type as the list endpoint's items field, so
                /// ListItemObject converts both.
                /// </summary>
                public Api.Models.Scenario.ListItemJson[] scenario_items;
                public Api.Models.Scenario.CostumeJson[] current_costumes;
            }

            public class Response : BaseResponse {
                private Response() {
                }

                ResponseJson json {
                    get { return (ResponseJson) this.baseJson; }
                    set { this.baseJson = value; }
                }

                public Response(
                        Api.Models.Scenario.ListItemObject[] scenario_items,
                        Api.Models.Scenario.CostumeObject[] current_costumes) {
                    json = new ResponseJson();
                    // Both arrays must be non-null; Select throws ArgumentNullException on null,
                    // while empty arrays give empty JSON arrays.
                    json.scenario_items = scenario_items.Select(x => x.ToJson()).ToArray();
                    json.current_costumes = current_costumes.Select(x => x.ToJson()).ToArray();
                }

                // Properties

                public Api.Models.Scenario.ListItemObject[] ScenarioItems {
                    // Builds a new array on every read; to change the stored list, assign a whole
                    // array through the setter.
                    get { return json.scenario_items.Select(x => Api.Models.Scenario.ListItemObject.FromJson(x)).ToArray(); }
                    set { json.scenario_items = value.Select(x => x.ToJson()).ToArray(); }
                }

                public Api.Models.Scenario.CostumeObject[] CurrentCostumes {
                    // A null current_costumes in the stored JSON makes this getter throw, because
                    // Select is called on it directly.
                    get { return json.current_costumes.Select(x => Api.Models.Scenario.CostumeObject.FromJson(x)).ToArray(); }
                    set { json.current_costumes = value.Select(x => x.ToJson()).ToArray(); }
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
                    // Deep copy through a JSON string, so the clone shares no arrays with the
                    // original.
                    return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
                }
            }
    }
}
