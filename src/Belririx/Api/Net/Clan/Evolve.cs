/*
 * Sends the evolve call for one clan, identified by its unique ID, and turns the server's reply
 * into model objects. Post serializes the Request's RequestJson with LitJson and sends it as a
 * UTF-8 POST body to the clan evolve path under the shared base URL. The returned Future decodes
 * the reply bytes into a ResponseJson and wraps it in a Response. Each wrapper stores only its
 * JSON object and converts to and from model objects on every property read and write.
 */
using System.Linq;
using System.Linq;
using System.Text;
using Belririx.Api.Models;
using Util;
using LitJson;
using Api.Net;
using Belririx.Api.Models.Player;
using PlayerObject = Belririx.Api.Models.Player.PlayerObject;
using PlayerJson = Belririx.Api.Models.Player.PlayerJson;
using Belririx.Api.Models.Clan;
using ClanObject = Belririx.Api.Models.Clan.ClanObject;
using ClanJson = Belririx.Api.Models.Clan.ClanJson;
using EvolutionItemObject = Belririx.Api.Models.Clan.EvolutionItemObject;
using EvolutionItemJson = Belririx.Api.Models.Clan.EvolutionItemJson;
using Belririx.Api.Models.Equipment;
using EquipmentObject = Belririx.Api.Models.Equipment.EquipmentObject;
using EquipmentJson = Belririx.Api.Models.Equipment.EquipmentJson;


namespace Belririx.Api.Net.Clan
{
	public class Evolve
	{
		#region low
		public class RequestJson {
			public string unique_id;
		}
		public class Request {
			/// <summary>
			/// The only stored state: every property reads and writes it directly, and ToJson hands
			/// out this same instance rather than a copy.
			/// </summary>
			private RequestJson json;
			private Request() {}
			public Request(string unique_id) {
				this.json = new RequestJson();
				this.UniqueId = unique_id;
			}


			/// <value>
			/// 対象クランのユニークID
			/// </value>
			public string UniqueId {
				get { return this.json.unique_id; }
				set { this.json.unique_id = value; }
			}

			public static Request FromJson(RequestJson json)
			{
				// Keeps the caller's object itself, so later changes to that RequestJson show
				// through this Request.
				return new Request { json = json };
			}
			public RequestJson ToJson()
			{
				return this.json;
			}
			public override string ToString()
			{
				return JsonMapper.ToJson(this.json);
			}
			public Request Clone()
			{
				// Deep copy by round trip through a JSON string, so the clone shares no object
				// with the original.
				return FromJson( JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)) );
			}
		}

		public class ResponseJson : BaseResponseJson {
			public PlayerJson player;
			public ClanJson[] clans;
			public EvolutionItemJson[] evolution_items;
			public EquipmentJson[] equipments;
			public ClanJson target_clan;
		}
		public class Response : BaseResponse {
			private Response() : base() {}
			public Response(PlayerObject player, ClanObject[] clans, EvolutionItemObject[] evolution_items, EquipmentObject[] equipments, ClanObject target_clan) : base() {
				// Must come first, because Player, TargetClan and the array assignments below all
				// write into this object.
				this.json = new ResponseJson();
				this.Player = player;
				// Enumerable.Select throws ArgumentNullException on a null array, so clans,
				// evolution_items and equipments must each be passed, even if empty.
				this.json.clans = Enumerable.Select(clans, x => x.ToJson()).ToArray();
				this.json.evolution_items = Enumerable.Select(evolution_items, x => x.ToJson()).ToArray();
				this.json.equipments = Enumerable.Select(equipments, x => x.ToJson()).ToArray();
				this.TargetClan = target_clan;

			}
			private ResponseJson json
			{
				// Casts the base class's stored JSON; it throws InvalidCastException if baseJson
				// holds a different type.
				get { return (ResponseJson)this.baseJson; }
				set { this.baseJson = value; }
			}

			/// <value>
			/// プレイヤーパラメータ
			/// </value>
			public PlayerObject Player {
				get { return PlayerObject.FromJson(this.json.player); }
				// Calls ToJson on the value, so assigning null throws.
				set { this.json.player = value.ToJson(); }
			}

			/// <value>
			/// クラン所持リスト(新規所持クランが含まれる場合がある)
			/// </value>
			public ClanObject[] Clans {
				// Each read builds a new array, so replacing its elements does not change the
				// response; a null clans field makes this getter throw ArgumentNullException.
				get { return Enumerable.Select(this.json.clans, x => ClanObject.FromJson(x)).ToArray(); }
				set { this.json.clans = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}

			/// <value>
			/// 進化アイテム所持リスト
			/// </value>
			public EvolutionItemObject[] EvolutionItems {
				get { return Enumerable.Select(this.json.evolution_items, x => EvolutionItemObject.FromJson(x)).ToArray(); }
				set { this.json.evolution_items = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}

			/// <value>
			/// 装備所持リスト
			/// </value>
			public EquipmentObject[] Equipments {
				get { return Enumerable.Select(this.json.equipments, x => EquipmentObject.FromJson(x)).ToArray(); }
				set { this.json.equipments = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}

			/// <value>
			/// 進化を実行したクランのデータ
			/// </value>
			public ClanObject TargetClan {
				get { return ClanObject.FromJson(this.json.target_clan); }
				set { this.json.target_clan = value.ToJson(); }
			}

			public static Response FromJson(ResponseJson json)
			{
				return new Response { json = json };
			}
			public ResponseJson ToJson()
			{
				return this.json;
			}
			public override string ToString()
			{
				return JsonMapper.ToJson(this.json);
			}
			public Response Clone()
			{
				return FromJson( JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)) );
			}
		}

		#endregion

		public static Future<Response> Post(Request req)
		{
			var postJson = JsonMapper.ToJson(req.ToJson());
			return global::Api.Net.Requests.Send
				(
					global::Api.Net.Requests.BASE_URL + "/kt/api/clan/evolve",
					BestHTTP.HTTPMethods.Post,
					Encoding.UTF8.GetBytes(postJson),
					false,
					true
				)
				.Then<Response>(buf => {
					// Raw reply bytes are decoded as UTF-8 and mapped straight into ResponseJson.
					var responseJsonText = Encoding.UTF8.GetString(buf);
					return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJsonText));
				});
		}
	}
}
