/*
 * Calls the boot endpoint with the client's API version and reads back the base URLs for
 * resources, the resource list, the API, scenarios and asset bundles, together with whether a
 * player exists and the server's API version. Post sends the request record as a UTF-8 JSON POST
 * through Requests.Send and, once the Future yields the body, maps it into a ResponseJson and
 * wraps it. Each Response property reads or writes one field of that record, which lives in
 * BaseResponse's baseJson, so a change made through a property also shows in ToJson and ToString.
 */
using BestHTTP;
using System.Text;
using LitJson;
using Belririx.Api.Net;
using Util;

namespace Api.Net.Boot
{
    public class Boot
    {
        public class RequestJson
        {
            /// <summary>
            /// バージョン
            /// </summary>
            public string client_api_version;
        }

        public class Request
        {
            private RequestJson json;

            /// <summary>
            /// Used by FromJson, which sets json right after; until then json is null.
            /// </summary>
            private Request() { }

            /// <summary>
            /// イミュータブルのリクエストを作る
            /// </summary>
            public Request(string client_api_version)
            {
                json = new RequestJson();
                // Only client_api_version is serialized into the body, under that exact field
                // name.
                json.client_api_version = client_api_version;
            }

            // バージョン

            public string ClientApiVersion
            {
                get { return json.client_api_version; }
                set { json.client_api_version = value; }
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
                // The JSON round trip gives a new record whose fields equal this one's at the time
                // of the call.
                return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
            }
        }

        public class ResponseJson : BaseResponseJson
        {
            /// <summary>
            /// リソースベースURL
            /// </summary>
            public string resource_base;

            /// <summary>
            /// リソース一覧URL
            /// </summary>
            public string resource_list_url;

            /// <summary>
            /// APIのベースURL
            /// </summary>
            public string api_url;

            /// <summary>
            /// シナリオのベースURL
            /// </summary>
            public string scenario_url;

            /// <summary>
            /// アセットバンドルのベースURL
            /// </summary>
            public string asset_bundle_url;

            /// <summary>
            /// プレイヤーの有無
            /// </summary>
            public bool exists_player;

            /// <summary>
            /// APIバージョン
            /// </summary>
            public string api_version;
        }

        public class Response : BaseResponse
        {
            private Response() { }

            /// <summary>
            /// イミュータブルのレスポンスを作る
            /// </summary>
            public Response(string resource_base, string resource_list_url, string api_url, string scenario_url, string asset_bundle_url, bool exists_player, string api_version)
            {
                // Assigned through the shadowing json property, so the record is stored in
                // baseJson before the fields below are written to it.
                json = new ResponseJson();
                json.resource_base = resource_base;
                json.resource_list_url = resource_list_url;
                json.api_url = api_url;
                json.scenario_url = scenario_url;
                json.asset_bundle_url = asset_bundle_url;
                json.exists_player = exists_player;
                json.api_version = api_version;
            }

            private new ResponseJson json
            {
                // The cast gives typed access; if baseJson held another record type, every
                // property here would throw InvalidCastException.
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            // リソースベースURL

            public string ResourceBase
            {
                get { return json.resource_base; }
                set { json.resource_base = value; }
            }

            // リソース一覧URL

            public string ResourceListUrl
            {
                get { return json.resource_list_url; }
                set { json.resource_list_url = value; }
            }

            // APIのベースURL

            public string ApiUrl
            {
                get { return json.api_url; }
                set { json.api_url = value; }
            }

            // シナリオのベースURL

            public string ScenarioUrl
            {
                get { return json.scenario_url; }
                set { json.scenario_url = value; }
            }

            // アセットバンドルのベースURL

            public string AssetBundleUrl
            {
                get { return json.asset_bundle_url; }
                set { json.asset_bundle_url = value; }
            }

            // プレイヤーの有無

            public bool ExistsPlayer
            {
                // Being a bool, this reads false both when the server reports no player and when
                // the parsed JSON had no exists_player field.
                get { return json.exists_player; }
                set { json.exists_player = value; }
            }

            // APIバージョン

            public string ApiVersion
            {
                get { return json.api_version; }
                set { json.api_version = value; }
            }

            public static Response FromJson(ResponseJson json)
            {
                var obj = new Response();

                // Keeps the parsed record by reference, so the values seen later are those Post
                // produced unless a setter changes them.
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
                // Copies via JSON text, so changes to the clone, such as a new ApiUrl, leave this
                // response untouched.
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        public static Future<Response> Post(Request req)
        {
            string reqJson = JsonMapper.ToJson(req.ToJson());
            // The path keeps its trailing slash and is appended to Requests.BASE_URL as is.
            return Requests.Send(Requests.BASE_URL + "/api/boot/", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), /*auth = */false, /*allow_error = */true)
                .Then(delegate (byte[] buf)
                {
                    string respJson = Encoding.UTF8.GetString(buf);
                    // The decoded text must be a JSON object LitJson can map onto ResponseJson;
                    // the wrapper then shares that parsed record.
                    return Response.FromJson(JsonMapper.ToObject<ResponseJson>(respJson));
                });
        }
    }
}
