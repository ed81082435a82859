/*
 * Wraps the sell endpoint. A Request holds the unique ids of the items to sell, and Post sends
 * them as a UTF-8 JSON POST to the clan sell path. The reply is parsed into a Response exposing
 * the player, clans and equipments it returns. Both wrappers keep their JSON object as their only
 * state, and every accessor converts between that JSON and the model objects on each call.
 */
using BestHTTP;
using Belririx.Api.Models;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Api.Models.Player;
using LitJson;
using System.Linq;
using System.Text;
using Util;

namespace Belririx.Api.Net.Clan {
  /// <summary>
  /// クランや育成素材をEPに換える
  /// </summary>
  public class Sell {
    public class RequestJson {
      public string[] unique_ids;
    }
    public class Request {
      RequestJson json;
      /// <summary>
      /// Private so callers must supply ids; FromJson uses it and then assigns json itself.
      /// </summary>
      private Request() { }
      public Request(string[] unique_ids) {
        this.json = new RequestJson();
        // Select(x => x).ToArray() makes a shallow copy, so later edits to the caller's array do
        // not change the request. A null array throws ArgumentNullException.
        this.json.unique_ids = unique_ids.Select(x => x).ToArray();
      }
      public string[] UniqueIds {
        get {
          // Returns a new copy on each read, so writing into the returned array does not alter
          // what Post would send.
          return this.json.unique_ids.Select(x => x).ToArray();
        }
        set {
          this.json.unique_ids = value.Select(x => x).ToArray();
        }
      }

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
      public Request Clone() {
        return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
      }
    }

    public class ResponseJson : BaseResponseJson {
      public PlayerJson player;
      public ClanJson[] clans;
      public EquipmentJson[] equipments;
    }
    public class Response : BaseResponse {
      private Response() { }
      public Response(
          PlayerObject player,
          ClanObject[] clans,
          EquipmentObject[] equipments) {
        // Any null argument throws before the response is fully built, from ToJson or from Select.
        this.json = new ResponseJson();
        this.json.player = player.ToJson();
        this.json.clans = clans.Select(x => x.ToJson()).ToArray();
        this.json.equipments = equipments.Select(x => x.ToJson()).ToArray();
      }

      private ResponseJson json {
        get {
          // The cast holds because the constructor and FromJson only ever store a ResponseJson in
          // baseJson.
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
          // Each read builds new ClanObject instances from the stored JSON. A null clans field
          // makes Select throw ArgumentNullException.
          return this.json.clans.Select(x => ClanObject.FromJson(x)).ToArray();
        }
        set {
          this.json.clans = value.Select(x => x.ToJson()).ToArray();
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

      public static Response FromJson(ResponseJson json) {
        Response resp = new Response();
        resp.json = json;
        return resp;
      }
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
    /// JsonMapper uses field names as keys, so the body is an object with a unique_ids array. The
    /// reply is decoded as UTF-8 and parsed into ResponseJson before wrapping.
    /// </summary>
    public static Future<Response> Post(Request req) {
      string body = JsonMapper.ToJson(req.ToJson());
      return global::Api.Net.Requests.Send(
            global::Api.Net.Requests.BASE_URL + "/kt/api/clan/sell",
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
