/*
 * Sets the support clan. A Request carries one clan unique id, and Post sends it as a UTF-8 JSON
 * POST to the set-support-clan path. The reply is parsed into a Response whose ResponseJson
 * declares no fields of its own. Request and Response keep their JSON object as their only state.
 */
using BestHTTP;
using Belririx.Api.Models;
using LitJson;
using System.Text;
using Util;

namespace Belririx.Api.Net.Clan {
  /// <summary>
  /// サポートクランを設定する
  /// </summary>
  public class SetSupportClan {
    public class RequestJson {
      public string support_clan_unique_id;
    }
    public class Request {
      RequestJson json;
      private Request() { }
      /// <summary>
      /// The id is stored as given with no check, so a null id is sent as a JSON null.
      /// </summary>
      public Request(string support_clan_unique_id) {
        this.json = new RequestJson();
        this.json.support_clan_unique_id = support_clan_unique_id;
      }
      public string SupportClanUniqueId {
        get {
          return this.json.support_clan_unique_id;
        }
        set {
          this.json.support_clan_unique_id = value;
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
      /// <summary>
      /// Round-trips through JSON text, giving a request that shares no object with this one.
      /// </summary>
      public Request Clone() {
        return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
      }
    }

    public class ResponseJson : BaseResponseJson {
    }
    public class Response : BaseResponse {
      /// <summary>
      /// Public, unlike the other responses here, because there are no fields to pass. It starts
      /// with an empty ResponseJson.
      /// </summary>
      public Response() {
        this.json = new ResponseJson();
      }

      private ResponseJson json {
        get {
          return (ResponseJson)this.baseJson;
        }
        set {
          this.baseJson = value;
        }
      }

      /// <summary>
      /// The ResponseJson created by the constructor is replaced at once by the parsed one.
      /// </summary>
      public static Response FromJson(ResponseJson json) {
        Response resp = new Response();
        resp.json = json;
        return resp;
      }
      /// <summary>
      /// Returns the stored instance itself, not a copy.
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
    /// The body carries the single key support_clan_unique_id. The reply bytes are decoded as UTF-8
    /// and parsed into ResponseJson before wrapping.
    /// </summary>
    public static Future<Response> Post(Request req) {
      string body = JsonMapper.ToJson(req.ToJson());
      return global::Api.Net.Requests.Send(
            global::Api.Net.Requests.BASE_URL + "/kt/api/clan/set_support_clan",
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
