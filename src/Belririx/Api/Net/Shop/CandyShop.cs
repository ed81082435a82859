/*
 * Posts a candy shop id and a quantity to the shop candyshop endpoint and wraps the single candy
 * object from the reply. Post serializes the Request with LitJson and sends it as UTF-8 through
 * Requests.Send. In the future's Then step it decodes the reply and wraps it with
 * Response.FromJson. The Request keeps both values as raw ints, with no lookup or range check. The
 * Response stores one CandyJson in baseJson and converts it to a CandyObject on each read.
 */
using RequestJson = Belririx.Api.Net.Shop.CandyShop.RequestJson;
using Request = Belririx.Api.Net.Shop.CandyShop.Request;
using ResponseJson = Belririx.Api.Net.Shop.CandyShop.ResponseJson;
using Response = Belririx.Api.Net.Shop.CandyShop.Response;

namespace Belririx.Api.Net.Shop {
    public class CandyShop {
        public static Util.Future<Response> Post(Request req) {
            // The JSON string is made before sending, so changing req afterwards does not alter
            // this request.
            var json = LitJson.JsonMapper.ToJson(req.ToJson());
            return
                global::Api.Net.Requests.Send(
                    global::Api.Net.Requests.BASE_URL + "/kt/api/shop/candyshop",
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
                /// A raw id, not a master-data reference; for example, new Request(5, 2) puts
                /// candy_shop_id 5 and quantity 2 into the body.
                /// </summary>
                public int candy_shop_id;
                public int quantity;
            }

            public class Request {
                RequestJson json;

                // Constructors

                Request() {
                }

                /// <summary>
                /// Neither value is checked, so zero or negative quantities are sent as given.
                /// </summary>
                public Request(
                        int candy_shop_id,
                        int quantity) {
                    this.json = new RequestJson();
                    this.json.candy_shop_id = candy_shop_id;
                    this.json.quantity = quantity;
                }

                // Serialization

                public static Request FromJson(RequestJson json) {
                    var ret = new Request();
                    ret.json = json;
                    return ret;
                }

                /// <summary>
                /// Returns the held instance, not a copy.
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

                public int CandyShopId {
                    get { return json.candy_shop_id; }
                    set { json.candy_shop_id = value; }
                }

                public int Quantity {
                    get { return json.quantity; }
                    set { json.quantity = value; }
                }
            }

            public class ResponseJson : BaseResponseJson {
                /// <summary>
                /// A single object, not an array; it stays null when the reply has no candy value,
                /// and Candy then passes that null to CandyObject.FromJson.
                /// </summary>
                public Api.Models.Candy.CandyJson candy;
            }

            public class Response : BaseResponse {
                private Response() {
                }

                ResponseJson json {
                    get { return (ResponseJson) this.baseJson; }
                    set { this.baseJson = value; }
                }

                public Response(
                        Api.Models.Candy.CandyObject candy) {
                    json = new ResponseJson();
                    // candy must be non-null, since ToJson is called on it directly.
                    json.candy = candy.ToJson();
                }

                // Properties

                public Api.Models.Candy.CandyObject Candy {
                    // Calls CandyObject.FromJson on the stored JSON on every read; the setter
                    // replaces json.candy with the value's JSON form.
                    get { return Api.Models.Candy.CandyObject.FromJson(json.candy); }
                    set { json.candy = value.ToJson(); }
                }

                // Serialization

                public static Response FromJson(ResponseJson json) {
                    // Stores the passed ResponseJson without copying it.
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
                    // Deep copy by a JSON round trip, so the clone's candy is a separate
                    // CandyJson.
                    return FromJson(LitJson.JsonMapper.ToObject<ResponseJson>(LitJson.JsonMapper.ToJson(this.json)));
                }
            }
    }
}
