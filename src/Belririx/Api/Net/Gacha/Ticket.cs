/*
 * Sends a POST to the gacha ticket endpoint and turns the UTF-8 JSON reply into a Response holding
 * an array of gacha ticket entries. Request and Response each wrap one JSON-mapped object, and
 * FromJson and ToJson pass that object in and out unchanged. Response keeps its JSON in the base
 * class's baseJson and converts ticket entries to objects and back on each access.
 */
using BestHTTP;
using System.Linq;
using System.Text;
using LitJson;
using Util;
using UnityEngine;

namespace Belririx.Api.Net.Gacha {
    public class Ticket {
        /// <summary>
        /// The future completes with the parsed Response only once Send delivers the reply bytes.
        /// The body is a RequestJson, a type with no members.
        /// </summary>
        public static Future<Response> Post(Request req) {
            var jsonData = JsonMapper.ToJson(req.ToJson());
            return global::Api.Net.Requests.Send(global::Api.Net.Requests.BASE_URL + "/kt/api/gacha/ticket",
                                         HTTPMethods.Post,
                                         Encoding.UTF8.GetBytes(jsonData), false, true).Then<Response>(buf => {
                var str = Encoding.UTF8.GetString(buf);
                // The reply text is first mapped onto ResponseJson and only then wrapped.
                return Response.FromJson(JsonMapper.ToObject<ResponseJson>(str));
            });
        }
        public class RequestJson {
        }
        public class Request {
            private RequestJson json;
            public Request() {
                json = new RequestJson();
            }
            public static Request FromJson(RequestJson json) {
                var req = new Request();
                req.json = json;
                return req;
            }
            public RequestJson ToJson() {
                return json;
            }
            public override string ToString() {
                return JsonMapper.ToJson(json);
            }
            public Request Clone() {
                // Serializing and reparsing makes a copy that shares no references with the
                // original JSON object.
                return Request.FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
            }
        }
        public class ResponseJson : BaseResponseJson {
            public Belririx.Api.Models.Item.GachaTicketJson[] gacha_tickets;
        }
        public class Response : BaseResponse {
            /// <summary>
            /// This constructor leaves json unset, and FromJson assigns it straight after.
            /// </summary>
            private Response() {
            }
            public Response(Belririx.Api.Models.Item.GachaTicketObject[] gacha_tickets) {
                json = new ResponseJson();
                json.gacha_tickets = gacha_tickets.Select(x => x.ToJson()).ToArray();
            }
            private ResponseJson json {
                // The cast relies on each construction path storing a ResponseJson in baseJson.
                get { return (ResponseJson)baseJson; }
                set { baseJson = value; }
            }
            public Belririx.Api.Models.Item.GachaTicketObject[] GachaTickets {
                // Each read builds a new array, so replacing its elements leaves the stored JSON
                // unchanged; assign through the setter instead.
                get { return json.gacha_tickets.Select(x => Belririx.Api.Models.Item.GachaTicketObject.FromJson(x)).ToArray(); }
                set { json.gacha_tickets = value.Select(x => x.ToJson()).ToArray(); }
            }
            public static Response FromJson(ResponseJson json) {
                var res = new Response();
                res.json = json;
                return res;
            }
            public ResponseJson ToJson() {
                return json;
            }
            public override string ToString() {
                return JsonMapper.ToJson(json);
            }
            public Response Clone() {
                return Response.FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }
    }
}
