/*
 * Wraps the gacha draw call. A Request holds the body fields in a RequestJson, and Post serializes
 * it with LitJson and sends it as UTF-8 to the draw path under the shared base URL. The
 * continuation decodes the reply bytes into a ResponseJson, wrapped by Response. Each wrapper
 * keeps one JSON object as its only state, so its typed properties read and write that object
 * directly, converting models through ToJson and FromJson on every access.
 */
using BestHTTP;
using UnityEngine.SocialPlatforms;
using Belririx;
using System.Linq;
using Api;
using Api.Net;
using Util;
using LitJson;
using System.Text;
using Belririx.Masterdata.Item;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Gacha;
using ItemJson = Belririx.Api.Models.Item.ItemJson;
using GachaTicketJson = Belririx.Api.Models.Item.GachaTicketJson;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Equipment;

namespace Belririx.Api.Net.Gacha {
    public class Draw {

        
        /// <summary>
        /// Wire shape of the request body; LitJson uses these public field names as the JSON keys.
        /// </summary>
        public class RequestJson {
            public int gacha_id;
            public int consume_type;
            /// <summary>
            /// Nullable so that a draw without a ticket carries no ticket id; the constructor and
            /// the GachaTicket property map a null ticket to null here.
            /// </summary>
            public int? gacha_ticket;

        }
        
        public class Request {

            
            
            
            /// <summary>
            /// The only state. Every property reads or writes it, and ToJson hands out this same
            /// instance, so a change made on either side shows on the other.
            /// </summary>
            private RequestJson json;
            
            
            /// <summary>
            /// Leaves json unset; only FromJson calls it, and it assigns the field straight after.
            /// </summary>
            private Request(){

            }
            
            
            public Request(
                int gacha_id,
                ConsumeType consume_type,
                GachaTicket gacha_ticket
                ){
                json = new RequestJson();
                json.gacha_id = gacha_id;
                // Stored as the enum's underlying int; the ConsumeType getter casts it back
                // without checking that the value names a member.
                json.consume_type = (int)consume_type;
                json.gacha_ticket = (gacha_ticket==null)? (int?)null : gacha_ticket.Id.Get();

            }
            
            
            public int GachaId{
                set{
                    json.gacha_id = value;
                }
                get{
                    return json.gacha_id;
                }
            }
            public ConsumeType ConsumeType{
                set{
                    json.consume_type = (int)value;
                }
                get{
                    return (ConsumeType)json.consume_type;
                }
            }
            public GachaTicket GachaTicket{
                set{
                    json.gacha_ticket = (value==null)? (int?)null : value.Id.Get();
                }
                get{
                    // Builds a ticket from the stored id on each read, so the result depends only
                    // on the id, not on the object that was assigned.
                    return json.gacha_ticket.HasValue ? GachaTicket.Get(TaggedInt32<GachaTicketTag>.Make(json.gacha_ticket.Value)) : null;
                }
            }
            
            
            /// <summary>
            /// Wraps the given object without copying it, so later edits to that object show
            /// through this request.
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
            /// Deep copy by round trip: serialize to text and parse into a fresh RequestJson, so
            /// the clone shares no object with this one.
            /// </summary>
            public Request Clone(){
                return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
            }
        }
        
        /// <summary>
        /// Extends BaseResponseJson with the draw's reward, player, item, ticket, clan and
        /// equipment data.
        /// </summary>
        public class ResponseJson : BaseResponseJson {
            public RewardJson[] rewards;
            public PlayerJson player;
            public ItemJson[] items;
            public GachaTicketJson[] gacha_tickets;
            public ClanJson[] clans;
            public EquipmentJson[] equipments;

        }
        
        public class Response : BaseResponse {

            
            
            
            private Response(){

            }
            
            
            /// <summary>
            /// Converts each model to its JSON form at once; every argument must be non-null, since
            /// Select or ToJson is called on each.
            /// </summary>
            public Response(
                RewardObject[] rewards,
                PlayerObject player,
                ItemObject[] items,
                GachaTicketObject[] gacha_tickets,
                ClanObject[] clans,
                EquipmentObject[] equipments
                ){
                json = new ResponseJson();
                json.rewards = rewards.Select(x=>x.ToJson()).ToArray();
                json.player = player.ToJson();
                json.items = items.Select(x=>x.ToJson()).ToArray();
                json.gacha_tickets = gacha_tickets.Select(x=>x.ToJson()).ToArray();
                json.clans = clans.Select(x=>x.ToJson()).ToArray();
                json.equipments = equipments.Select(x=>x.ToJson()).ToArray();

            }
            /// <summary>
            /// Stores into the inherited baseJson and casts on read, so base class and subclass
            /// share one object; the cast throws if baseJson holds a different response type.
            /// </summary>
            private ResponseJson json{
                set{
                    baseJson = value;
                }
                get{
                    return (ResponseJson)baseJson;
                }
            }
            
            /// <summary>
            /// Each get builds new RewardObject instances from the stored JSON, so editing a
            /// returned element leaves the response unchanged unless the array is assigned back. A
            /// null stored array makes Select throw.
            /// </summary>
            public RewardObject[] Rewards{
                set{
                    json.rewards = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    return json.rewards.Select(x=>RewardObject.FromJson(x)).ToArray();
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
            public ItemObject[] Items{
                set{
                    json.items = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    return json.items.Select(x=>ItemObject.FromJson(x)).ToArray();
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
            public ClanObject[] Clans{
                set{
                    json.clans = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    return json.clans.Select(x=>ClanObject.FromJson(x)).ToArray();
                }
            }
            public EquipmentObject[] Equipments{
                set{
                    json.equipments = value.Select(x=>x.ToJson()).ToArray();
                }
                get{
                    return json.equipments.Select(x=>EquipmentObject.FromJson(x)).ToArray();
                }
            }
            
            
            /// <summary>
            /// Wraps the given object without copying; this is how Post turns the parsed reply into
            /// a Response.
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
            /// Deep copy by serializing and reparsing, so the clone shares no arrays or objects
            /// with the original.
            /// </summary>
            public Response Clone(){
                return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
            }
        }

        /// <summary>
        /// Serializes the request body, posts it as UTF-8 bytes, then decodes the reply bytes as
        /// UTF-8 text and parses them into ResponseJson; the returned Future yields the wrapped
        /// Response once that parse has run.
        /// </summary>
        public static Future<Response> Post(Request req){
            var jsonString = JsonMapper.ToJson(req.ToJson());
            return global::Api.Net.Requests.Send(global::Api.Net.Requests.BASE_URL+"/kt/api/gacha/draw", HTTPMethods.Post, Encoding.UTF8.GetBytes(jsonString), false, true)
            .Then(buf=>{
                var res_str = System.Text.Encoding.UTF8.GetString(buf);
                return Response.FromJson(JsonMapper.ToObject<Draw.ResponseJson>(res_str));
            });
        }
    }
}
