/*
 * Same request and response pattern for the gacha list call, with an empty request body. Post
 * serializes the empty RequestJson, sends it to the list path under the shared base URL, and
 * parses the reply into a ResponseJson holding gachas, player, tickets and two coin counts.
 * Response keeps that object in the inherited baseJson and rebuilds model objects from it on each
 * property read. Clone copies through a serialize-and-parse round trip.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine.SocialPlatforms;
using Belririx;
using System.Linq;
using Api;
using Api.Net;
using Util;
using LitJson;
using System.Text;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Item;

namespace Belririx.Api.Net.Gacha {
    public class List {

        
        /// <summary>
        /// Has no fields, so it serializes to an empty JSON object.
        /// </summary>
        public class RequestJson {

        }
        
        public class Request {

            
            
            
            private RequestJson json;
            
            
            /// <summary>
            /// The only constructor; FromJson also calls it, then replaces the fresh empty body
            /// with the one it was given.
            /// </summary>
            public Request(
                )
            {
                json = new RequestJson();

            }
            
            /// <summary>
            /// Wraps the given object without copying it.
            /// </summary>
            public static Request FromJson(RequestJson json){
                var req = new Request();
                req.json = json;
                return req;
            }

            public RequestJson ToJson(){
                return json;
            }
            
            public override string ToString(){
                return JsonMapper.ToJson(json);
            }

            /// <summary>
            /// Round-trips through JSON text to get an independent RequestJson.
            /// </summary>
            public Request Clone(){
                return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
            }
        }
        
        public class ResponseJson : BaseResponseJson {
            public GachaJson[] gachas;
            public PlayerJson player;
            public GachaTicketJson[] gacha_tickets;
            /// <summary>
            /// Plain ints, copied straight through with no model conversion, unlike the arrays and
            /// player.
            /// </summary>
            public int free_coin;
            public int paid_coin;

        }
        
        public class Response : BaseResponse {

            
            
            
            private Response(){

            }
            
            
            /// <summary>
            /// Converts each model to JSON at once; the gachas, player and gacha_tickets arguments
            /// must be non-null.
            /// </summary>
            public Response(
                GachaObject[] gachas,
                PlayerObject player,
                GachaTicketObject[] gacha_tickets,
                int free_coin,
                int paid_coin
                ){
                json = new ResponseJson();
                json.gachas = gachas.Select(x=>x.ToJson()).ToArray();
                json.player = player.ToJson();
                json.gacha_tickets = gacha_tickets.Select(x=>x.ToJson()).ToArray();
                json.free_coin = free_coin;
                json.paid_coin = paid_coin;

            }
            /// <summary>
            /// Shares one object with the base class through baseJson; reading casts it, which
            /// throws if baseJson holds another response type.
            /// </summary>
            private ResponseJson json{
                set{
                    baseJson = value;
                }
                get{
                    return (ResponseJson)baseJson;
                }
            }
            
            public GachaObject[] Gachas{
                set{
                    json.gachas = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    // Each read builds new GachaObject instances, so changes to a returned element
                    // are lost unless the array is assigned back; a null stored array makes Select
                    // throw.
                    return json.gachas.Select(x=>GachaObject.FromJson(x)).ToArray();
                }
            }
            public PlayerObject Player{
                set{
                    json.player = value.ToJson();
                }
                get{
                    return PlayerObject.FromJson(json.player);
                }
            }
            public GachaTicketObject[] GachaTickets{
                set{
                    json.gacha_tickets = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    return json.gacha_tickets.Select(x=>GachaTicketObject.FromJson(x)).ToArray();
                }
            }
            /// <summary>
            /// Reads and writes the stored field directly, so no copy is involved, unlike the model
            /// properties.
            /// </summary>
            public int FreeCoin{
                set{
                    json.free_coin = value;
                }
                get{
                    return json.free_coin;
                }
            }
            public int PaidCoin{
                set{
                    json.paid_coin = value;
                }
                get{
                    return json.paid_coin;
                }
            }
            
            
            /// <summary>
            /// Wraps the parsed reply without copying; Post uses this to build its result.
            /// </summary>
            public static Response FromJson(ResponseJson json){
                var res = new Response();
                res.json = json;
                return res;
            }

            public ResponseJson ToJson(){
                return json;
            }
            
            public override string ToString(){
                return JsonMapper.ToJson(json);
            }

            /// <summary>
            /// Deep copy by serializing and reparsing, so the clone shares nothing with the
            /// original.
            /// </summary>
            public Response Clone(){
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        /// <summary>
        /// Sends the empty body as UTF-8 to the list path, then decodes the reply bytes as UTF-8
        /// text and parses them into ResponseJson before wrapping them.
        /// </summary>
        public static Future<Response> Post(Request req){
            var jsonString = JsonMapper.ToJson(req.ToJson());
            return global::Api.Net.Requests.Send(global::Api.Net.Requests.BASE_URL+"/kt/api/gacha/list", HTTPMethods.Post, Encoding.UTF8.GetBytes(jsonString), false, true)
            .Then(buf=>{
                var res_str = System.Text.Encoding.UTF8.GetString(buf);
                return Response.FromJson(JsonMapper.ToObject<List.ResponseJson>(res_str));
            });
        }
    }
}
