/*
 * Wraps the clan list endpoint. A Request carries an empty JSON body, Post serializes it and sends
 * it as a UTF-8 POST to the clan list path, and the reply bytes are parsed into a ResponseJson
 * held by Response. Response keeps only that JSON object, stored through the base class's
 * baseJson. Each accessor converts between the JSON form and the model objects on every get or
 * set. FromJson, ToJson and Clone move either wrapper to and from its raw JSON.
 */
using BestHTTP;
using Belririx.Api.Models;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Api.Models.Player;
using LitJson;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Util;

namespace Belririx.Api.Net.Clan {
  /// <summary>
  /// 所持クラン一覧取得です。
  /// 現在の編成も一緒に返します。
  /// </summary>
  public class List {
    /// <summary>
    /// Has no fields, so JsonMapper writes it as an empty object and the list call sends no
    /// parameters.
    /// </summary>
    public class RequestJson {
    }
    public class Request {
      RequestJson json;

      public Request() {
        this.json = new RequestJson();
      }

      /// <summary>
      /// Wraps the given instance as is, without copying, so later edits to json show through this
      /// Request.
      /// </summary>
      public static Request FromJson(RequestJson json) {
        Request req = new Request();
        req.json = json;
        return req;
      }
      public RequestJson ToJson() {
        return this.json;
      }
      public override string ToString() {
        return JsonMapper.ToJson(this.json);
      }
      /// <summary>
      /// Deep copy made by writing the JSON to text and parsing it back, so the clone shares no
      /// objects with this request.
      /// </summary>
      public Request Clone() {
        return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
      }
    }

    public class ResponseJson : BaseResponseJson {
      public PlayerJson player;
      public ClanJson[] clans;
      public EvolutionItemJson[] evolution_items;
      public EquipmentJson[] equipments;
      public DeckJson[] formations;
      public int current_deck_number;
    }
    public class Response : BaseResponse {
      private Response() { }
      /// <summary>
      /// Converts every model to its JSON form up front. A null argument throws, either from ToJson
      /// or from Select.
      /// </summary>
      public Response(
          PlayerObject player,
          ClanObject[] clans,
          EvolutionItemObject[] evolution_items,
          EquipmentObject[] equipments,
          DeckObject[] formations,
          int current_deck_number) {
        this.json = new ResponseJson();
        this.json.player = player.ToJson();
        this.json.clans = clans.Select(x => x.ToJson()).ToArray();
        this.json.evolution_items = evolution_items.Select(x => x.ToJson()).ToArray();
        this.json.equipments = equipments.Select(x => x.ToJson()).ToArray();
        this.json.formations = formations.Select(x => x.ToJson()).ToArray();
        this.json.current_deck_number = current_deck_number;
      }

      /// <summary>
      /// Typed view of baseJson held by BaseResponse. The cast relies on only a ResponseJson ever
      /// being stored there, which both constructors and FromJson ensure.
      /// </summary>
      private ResponseJson json {
        get {
          return (ResponseJson)this.baseJson;
        }
        set {
          this.baseJson = value;
        }
      }

      // ===================================================================
      // accessor functions
      // ===================================================================

      // プレイヤー情報
      public PlayerObject Player {
        get {
          return PlayerObject.FromJson(this.json.player);
        }
        set {
          this.json.player = value.ToJson();
        }
      }

      // 所持クラン一覧
      public ClanObject[] Clans {
        get {
          // Builds fresh ClanObject instances on each read, so edits to the returned array or its
          // items are not written back; assign through the setter instead. A null clans array
          // makes Select throw ArgumentNullException.
          return this.json.clans.Select(x => ClanObject.FromJson(x)).ToArray();
        }
        set {
          this.json.clans = value.Select(x => x.ToJson()).ToArray();
        }
      }

      // 所持進化素材一覧
      public EvolutionItemObject[] EvolutionItems {
        get {
          return this.json.evolution_items.Select(x => EvolutionItemObject.FromJson(x)).ToArray();
        }
        set {
          this.json.evolution_items = value.Select(x => x.ToJson()).ToArray();
        }
      }

      // 所持装備一覧
      public EquipmentObject[] Equipments {
        get {
          return this.json.equipments.Select(x => EquipmentObject.FromJson(x)).ToArray();
        }
        set {
          this.json.equipments = value.Select(x => x.ToJson()).ToArray();
        }
      }

      // 編制
      public DeckObject[] Formations {
        get {
          return this.json.formations.Select(x => DeckObject.FromJson(x)).ToArray();
        }
        set {
          this.json.formations = value.Select(x => x.ToJson()).ToArray();
        }
      }

      // サポートクラン以外に選択している編制
      public int CurrentDeckNumber {
        get {
          return this.json.current_deck_number;
        }
        set {
          this.json.current_deck_number = value;
        }
      }

      /// <summary>
      /// Uses the private constructor, which leaves baseJson unset until json is assigned on the
      /// next line.
      /// </summary>
      public static Response FromJson(ResponseJson json) {
        Response resp = new Response();
        resp.json = json;
        return resp;
      }
      /// <summary>
      /// Returns the stored instance, not a copy, so changing it changes this Response.
      /// </summary>
      public ResponseJson ToJson() {
        return this.json;
      }
      public override string ToString() {
        return JsonMapper.ToJson(this.json);
      }
      public Response Clone() {
        return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(this.json)));
      }
    }

    /// <summary>
    /// The body is the serialized empty request. The reply is decoded as UTF-8 and mapped by field
    /// name onto ResponseJson, and only then wrapped in a Response.
    /// </summary>
    public static Future<Response> Post(Request req) {
      string body = JsonMapper.ToJson(req.ToJson());
      return global::Api.Net.Requests.Send(
            global::Api.Net.Requests.BASE_URL + "/kt/api/clan/list",
            HTTPMethods.Post,
            Encoding.UTF8.GetBytes(body),
            false, true)
          .Then((byte[] buf) => {
              string json = Encoding.UTF8.GetString(buf);
              return Response.FromJson(JsonMapper.ToObject<ResponseJson>(json));
          });
    }
  }
}
