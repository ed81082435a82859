/*
 * Builds and sends the battle/start call with a stage id and a drop factor, and parses the reply
 * into a stage uuid and an array of blind rewards. Post also keeps the raw reply text in the
 * static resultJson. PostCache rebuilds a Response from such a string without a network call.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using Util;
using BestHTTP;
using LitJson;
using Belririx.Masterdata.Battle;
using Belririx.Api.Models.Reward;

namespace Belririx.Api.Net.Battle {
  // Battleを開始する。
  // battle/start
  public class Start {
    public class RequestJson {
      public int stage;
      public float drop_factor;
    }
    
    public class Request {
      RequestJson json;

      Request() {}

      /// <summary>
      /// Only the stage's id is sent, so stage must be non-null; the Stage getter looks the stage
      /// up again in masterdata on each read.
      /// </summary>
      public Request(Belririx.Masterdata.Battle.Stage stage, float drop_factor) {
        json = new RequestJson();
        json.stage = stage.Id.Get();
        json.drop_factor = drop_factor;
      }

      public Belririx.Masterdata.Battle.Stage Stage {
        get { return Belririx.Masterdata.Battle.Stage.Get(TaggedInt32<StageTag>.Make(json.stage)); }
        set { json.stage = value.Id.Get(); }
      }

      public float DropFactor {
        get { return json.drop_factor; }
        set { json.drop_factor = value; }
      }

      public static Request FromJson(RequestJson json) {
        var obj = new Request();
        obj.json = json;
        return obj;
      }

      public RequestJson ToJson() {
        return json;
      }

      public override string ToString() {
        return JsonMapper.ToJson(json);
      }

      public Request Clone() {
        return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
      }
    }

    /// <summary>
    /// Static and shared by every call: it is null from the start of each Post until that Post's
    /// reply is decoded, and then holds the raw reply text. Overlapping Posts write to this same
    /// field.
    /// </summary>
    public static string resultJson = null;

    public class ResponseJson : BaseResponseJson {
      public string stage_uuid;
      public BlindRewardJson[] blind_rewards;
    }
    
    public class Response : BaseResponse {
      Response() {}

      public Response(string stage_uuid, BlindRewardObject[] blind_rewards) {
        json = new ResponseJson();
        json.stage_uuid = stage_uuid;
        json.blind_rewards = blind_rewards.Select(x => x.ToJson()).ToArray();
      }

      ResponseJson json {
        get { return (ResponseJson)baseJson; }
        set { baseJson = value; }
      }

      public string StageUuid {
        get { return json.stage_uuid; }
        set { json.stage_uuid = value; }
      }

      public BlindRewardObject[] BlindRewards {
        get { return json.blind_rewards.Select(x => BlindRewardObject.FromJson(x)).ToArray(); }
        set { json.blind_rewards = value.Select(x => x.ToJson()).ToArray(); }
      }

      public static Response FromJson(ResponseJson json) {
        var obj = new Response();
        obj.json = json;
        return obj;
      }

      public ResponseJson ToJson() {
        return json;
      }

      public override string ToString() {
        return JsonMapper.ToJson(json);
      }

      public Response Clone() {
        return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
      }
    }
    
    public static Future<Response> Post(Request req) {
      // Cleared before sending, so a reader sees null while this call's reply is still
      // outstanding.
      resultJson = null;
      string reqString = JsonMapper.ToJson(req.ToJson());
      Func<byte[], Response> handle = buf => {
        // The text is stored before parsing, so resultJson is set even if mapping it onto
        // ResponseJson then throws.
        resultJson = Encoding.UTF8.GetString(buf);
        return Response.FromJson(JsonMapper.ToObject<ResponseJson>(resultJson));
      };
      return global::Api.Net.Requests.Send(
        url: global::Api.Net.Requests.BASE_URL + "/kt/api/battle/start",
        methodType: HTTPMethods.Post,
        reqData: Encoding.UTF8.GetBytes(reqString)
      ).Then(handle);
    }

    /// <summary>
    /// Parses the given JSON text the same way Post's handler does; for example, a string taken
    /// from resultJson yields an equivalent Response. Malformed text makes LitJson throw.
    /// </summary>
    public static Response PostCache(string resultData) {
      return Response.FromJson(JsonMapper.ToObject<ResponseJson>(resultData));
    }
  }
}
