/*
 * Sends the home request and wraps its reply. A request holding a push device id is serialized
 * with LitJson, sent as UTF-8 bytes through Requests.Send to BASE_URL plus the home path, and the
 * returned bytes are decoded and mapped into a Response. Request and Response each keep a
 * JSON-shaped object as their only state, and their properties read and write through to it.
 * Model-typed properties convert between model objects and their Json forms on each access.
 * FromJson wraps a given object without copying it, while Clone builds an independent copy through
 * a serialize-and-parse round trip.
 */
namespace Belririx.Api.Net.Home {
    public class Home {
        /// <summary>
        /// LitJson maps public field names to JSON keys, so renaming this field changes the key
        /// sent on the wire.
        /// </summary>
        public class RequestJson {
            public string push_device_id;
        }

        public class Request {
            /// <summary>
            /// The only state of a Request, set either by the public constructor or by FromJson,
            /// and read and written directly by every member.
            /// </summary>
            Home.RequestJson json;

            /// <summary>
            /// Leaves json null. Only FromJson calls it, and FromJson assigns json straight
            /// afterwards.
            /// </summary>
            Request() {}

            public Request(string push_device_id)
            {
                this.json = new Home.RequestJson();
                this.json.push_device_id = push_device_id;
            }

            public string PushDeviceId {
                get { return this.json.push_device_id; }
                set { this.json.push_device_id = value; }
            }

            /// <summary>
            /// Stores the given object itself rather than a copy, so later changes through
            /// PushDeviceId show up in the caller's object and the other way round. Passing null
            /// gives a wrapper whose property access throws NullReferenceException.
            /// </summary>
            public static Home.Request FromJson(Home.RequestJson json)
            {
                var obj = new Home.Request();
                obj.json = json;
                return obj;
            }

            /// <summary>
            /// Returns the live backing object, not a copy, so edits to the result change this
            /// Request.
            /// </summary>
            public Home.RequestJson ToJson()
            {
                return json;
            }

            public override string ToString()
            {
                return LitJson.JsonMapper.ToJson(json);
            }

            public Home.Request Clone()
            {
                // Serializing to a string and parsing it back gives a fresh RequestJson that
                // shares no reference with this one, so the clone can be changed independently.
                return Home.Request.FromJson(LitJson.JsonMapper.ToObject<Home.RequestJson>(LitJson.JsonMapper.ToJson(json)));
            }
        }

        /// <summary>
        /// Field names must match the reply's JSON keys for LitJson to fill them. player_costumes
        /// uses the Costume model type, while current_costumes uses the Scenario model type of the
        /// same short name.
        /// </summary>
        public class ResponseJson : BaseResponseJson {
            public Belririx.Api.Models.Player.PlayerJson player;
            public Belririx.Api.Models.Character.CharacterJson[] characters;
            public Belririx.Api.Models.Character.CharacterChapterJson[] character_chapters;
            public Belririx.Api.Models.Equipment.EquipmentJson[] equipments;
            public Belririx.Api.Models.Item.ItemJson[] items;
            public Belririx.Api.Models.Candy.CandyJson[] candies;
            public int vacance_point;
            public Belririx.Api.Models.Costume.CostumeJson[] player_costumes;
            public Belririx.Api.Models.Scenario.CostumeJson[] current_costumes;
            public Belririx.Api.Models.Scenario.PlayerVariableJson[] player_variables;
            public Belririx.Api.Models.Scenario.PlayerCharacterVariableJson[] player_character_variables;
            public int unexchanged_shop_item_count;
        }

        public class Response : BaseResponse {
            /// <summary>
            /// Storage lives in baseJson on BaseResponse, and this property only casts it. If
            /// baseJson ever held a non-null object of another type, every read here would throw
            /// InvalidCastException.
            /// </summary>
            Home.ResponseJson json {
                get { return (Home.ResponseJson)baseJson; }
                set { baseJson = value; }
            }

            Response() {}

            /// <summary>
            /// Converts each model argument to its Json form in argument order. A null array
            /// argument makes Enumerable.Select throw ArgumentNullException, and a null player
            /// throws NullReferenceException.
            /// </summary>
            public Response(Belririx.Api.Models.Player.PlayerObject player, Belririx.Api.Models.Character.CharacterObject[] characters, Belririx.Api.Models.Character.CharacterChapterObject[] character_chapters, Belririx.Api.Models.Equipment.EquipmentObject[] equipments, Belririx.Api.Models.Item.ItemObject[] items, Belririx.Api.Models.Candy.CandyObject[] candies, int vacance_point, Belririx.Api.Models.Costume.CostumeObject[] player_costumes, Belririx.Api.Models.Scenario.CostumeObject[] current_costumes, Belririx.Api.Models.Scenario.PlayerVariableObject[] player_variables, Belririx.Api.Models.Scenario.PlayerCharacterVariableObject[] player_character_variables, int unexchanged_shop_item_count)
            {
                this.json = new Home.ResponseJson();
                this.json.player = player.ToJson();
                // Order is kept: for example, two CharacterObject values in become a two-element
                // CharacterJson array with the first one at index 0.
                this.json.characters = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(characters, x => x.ToJson()));
                this.json.character_chapters = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(character_chapters, x => x.ToJson()));
                this.json.equipments = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(equipments, x => x.ToJson()));
                this.json.items = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(items, x => x.ToJson()));
                this.json.candies = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(candies, x => x.ToJson()));
                this.json.vacance_point = vacance_point;
                this.json.player_costumes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(player_costumes, x => x.ToJson()));
                this.json.current_costumes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(current_costumes, x => x.ToJson()));
                this.json.player_variables = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(player_variables, x => x.ToJson()));
                this.json.player_character_variables = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(player_character_variables, x => x.ToJson()));
                this.json.unexchanged_shop_item_count = unexchanged_shop_item_count;
            }

            public Belririx.Api.Models.Player.PlayerObject Player {
                // Calls PlayerObject.FromJson on the stored json anew on every read instead of
                // caching a result.
                get { return Belririx.Api.Models.Player.PlayerObject.FromJson(this.json.player); }
                set { this.json.player = value.ToJson(); }
            }

            public Belririx.Api.Models.Character.CharacterObject[] Characters {
                // Each get builds a new array, so replacing an element of the returned array
                // leaves json unchanged; to update, assign a whole array through the setter. If
                // the stored array is null, Select throws ArgumentNullException.
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.characters, x => Belririx.Api.Models.Character.CharacterObject.FromJson(x))); }
                set { this.json.characters = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Character.CharacterChapterObject[] CharacterChapters {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.character_chapters, x => Belririx.Api.Models.Character.CharacterChapterObject.FromJson(x))); }
                set { this.json.character_chapters = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Equipment.EquipmentObject[] Equipments {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.equipments, x => Belririx.Api.Models.Equipment.EquipmentObject.FromJson(x))); }
                set { this.json.equipments = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Item.ItemObject[] Items {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.items, x => Belririx.Api.Models.Item.ItemObject.FromJson(x))); }
                set { this.json.items = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Candy.CandyObject[] Candies {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.candies, x => Belririx.Api.Models.Candy.CandyObject.FromJson(x))); }
                set { this.json.candies = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public int VacancePoint {
                // Plain integers pass straight through to json with no conversion.
                get { return this.json.vacance_point; }
                set { this.json.vacance_point = value; }
            }

            public Belririx.Api.Models.Costume.CostumeObject[] PlayerCostumes {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.player_costumes, x => Belririx.Api.Models.Costume.CostumeObject.FromJson(x))); }
                set { this.json.player_costumes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Scenario.CostumeObject[] CurrentCostumes {
                // Converts with the Scenario CostumeObject, not the Costume one that
                // PlayerCostumes uses. Mixing the two up would not match the field's element type.
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.current_costumes, x => Belririx.Api.Models.Scenario.CostumeObject.FromJson(x))); }
                set { this.json.current_costumes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Scenario.PlayerVariableObject[] PlayerVariables {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.player_variables, x => Belririx.Api.Models.Scenario.PlayerVariableObject.FromJson(x))); }
                set { this.json.player_variables = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public Belririx.Api.Models.Scenario.PlayerCharacterVariableObject[] PlayerCharacterVariables {
                get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(this.json.player_character_variables, x => Belririx.Api.Models.Scenario.PlayerCharacterVariableObject.FromJson(x))); }
                set { this.json.player_character_variables = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(value, x => x.ToJson())); }
            }

            public int UnexchangedShopItemCount {
                get { return this.json.unexchanged_shop_item_count; }
                set { this.json.unexchanged_shop_item_count = value; }
            }

            /// <summary>
            /// Same semantics as Request.FromJson: the given object becomes the storage without a
            /// copy.
            /// </summary>
            public static Home.Response FromJson(Home.ResponseJson json)
            {
                var obj = new Home.Response();
                obj.json = json;
                return obj;
            }

            public Home.ResponseJson ToJson()
            {
                // Returns the live object held in baseJson, so changes to it alter this Response.
                return json;
            }

            public override string ToString()
            {
                return LitJson.JsonMapper.ToJson(json);
            }

            public Home.Response Clone()
            {
                // Round-trips through a JSON string, so the copy shares no arrays or element
                // objects with the original.
                return Home.Response.FromJson(LitJson.JsonMapper.ToObject<Home.ResponseJson>(LitJson.JsonMapper.ToJson(json)));
            }
        }

        /// <summary>
        /// Posts the request and returns a Future that yields a Response once the reply bytes have
        /// been decoded and mapped.
        /// </summary>
        public static Util.Future<Home.Response> Post(Home.Request req)
        {
            // Serializes the request's state as it is at call time; changing req after this line
            // does not change the bytes sent.
            var reqJson = LitJson.JsonMapper.ToJson(req.ToJson());
            return global::Api.Net.Requests.Send(
                (global::Api.Net.Requests.BASE_URL) + "/kt/api/home",
                BestHTTP.HTTPMethods.Post,
                System.Text.Encoding.UTF8.GetBytes(reqJson),
                false,
                true
            ).Then<Home.Response>((byte[] buf) => {
                // The reply is read as UTF-8 text before LitJson parses it into a ResponseJson,
                // whose fields are matched by key name.
                var resJson = System.Text.Encoding.UTF8.GetString(buf);
                return Home.Response.FromJson(LitJson.JsonMapper.ToObject<Home.ResponseJson>(resJson));
            });
        }
    }
}
