/*
 * Saves the player's clan formations and current deck number, and reads back the server's clan,
 * equipment and formation lists. Request turns DeckObject values into DeckJson, and Post sends
 * them as a UTF-8 JSON POST body to the clan form path under the shared base URL. The reply is
 * decoded into a ResponseJson and wrapped in Response. Both wrappers store only their JSON object
 * and rebuild model arrays on every property read.
 */
using System.Linq;
using System.Linq;
using System.Text;
using Belririx.Api.Models;
using Util;
using LitJson;
using Api.Net;
using Belririx.Api.Models.Clan;
using ClanObject = Belririx.Api.Models.Clan.ClanObject;
using ClanJson = Belririx.Api.Models.Clan.ClanJson;
using Belririx.Api.Models.Equipment;
using EquipmentObject = Belririx.Api.Models.Equipment.EquipmentObject;
using EquipmentJson = Belririx.Api.Models.Equipment.EquipmentJson;


namespace Belririx.Api.Net.Clan
{
	public class Form
	{
		#region low
		public class RequestJson {
			public DeckJson[] formations;
			/// <summary>
			/// Sent as a plain number; nothing here checks that it falls within the formations
			/// array.
			/// </summary>
			public int current_deck;
		}
		public class Request {
			private RequestJson json;
			private Request() {}
			public Request(DeckObject[] formations, int current_deck) {
				this.json = new RequestJson();
				// Converted at construction, so replacing elements of the passed array later does
				// not reach the request; a null array makes Enumerable.Select throw
				// ArgumentNullException.
				this.json.formations = Enumerable.Select(formations, x => x.ToJson()).ToArray();
				this.CurrentDeck = current_deck;
			}


			/// <value>
			/// フォーメーションリスト
			/// </value>
			public DeckObject[] Formations {
				// Each read rebuilds DeckObject values; assign a whole array back through the
				// setter to change what is sent.
				get { return Enumerable.Select(this.json.formations, x => DeckObject.FromJson(x)).ToArray(); }
				set { this.json.formations = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}


			/// <value>
			/// 編成中のデッキ番号
			/// </value>
			public int CurrentDeck {
				get { return this.json.current_deck; }
				set { this.json.current_deck = value; }
			}

			public static Request FromJson(RequestJson json)
			{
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
				return FromJson( JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)) );
			}
		}

		public class ResponseJson : BaseResponseJson {
			public ClanJson[] clans;
			public EquipmentJson[] equipments;
			public DeckJson[] formations;
		}
		public class Response : BaseResponse {
			private Response() : base() {}
			public Response(ClanObject[] clans, EquipmentObject[] equipments, DeckObject[] formations) : base() {
				// Created before the array assignments below, which write into it; each passed
				// array must be non-null.
				this.json = new ResponseJson();
				this.json.clans = Enumerable.Select(clans, x => x.ToJson()).ToArray();
				this.json.equipments = Enumerable.Select(equipments, x => x.ToJson()).ToArray();
				this.json.formations = Enumerable.Select(formations, x => x.ToJson()).ToArray();

			}
			private ResponseJson json
			{
				// An InvalidCastException follows if the base class holds some other JSON type.
				get { return (ResponseJson)this.baseJson; }
				set { this.baseJson = value; }
			}

			/// <value>
			/// クラン所持リスト(新規所持クランが含まれる場合がある)
			/// </value>
			public ClanObject[] Clans {
				get { return Enumerable.Select(this.json.clans, x => ClanObject.FromJson(x)).ToArray(); }
				set { this.json.clans = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}

			/// <value>
			/// 装備所持リスト
			/// </value>
			public EquipmentObject[] Equipments {
				get { return Enumerable.Select(this.json.equipments, x => EquipmentObject.FromJson(x)).ToArray(); }
				set { this.json.equipments = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
			}

			/// <value>
			/// フォーメーションリスト
			/// </value>
			public DeckObject[] Formations {
				get { return Enumerable.Select(this.json.formations, x => DeckObject.FromJson(x)).ToArray(); }
				set { this.json.formations = Enumerable.Select(value, x => x.ToJson()).ToArray(); }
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
					global::Api.Net.Requests.BASE_URL + "/kt/api/clan/form",
					BestHTTP.HTTPMethods.Post,
					Encoding.UTF8.GetBytes(postJson),
					false,
					true
				)
				.Then<Response>(buf => {
					var responseJsonText = Encoding.UTF8.GetString(buf);
					// Fields absent from the reply stay null, and the matching array getters then
					// throw ArgumentNullException on read.
					return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJsonText));
				});
		}
	}
}
