/*
 * Builds and sends the battle/finish call. A Request wraps a RequestJson holding the stage uuid,
 * the result flag, the win and point counters, a helper player id and a character id. Post
 * serializes that object with LitJson, sends it as UTF-8 bytes in an HTTP POST, and turns the
 * reply bytes into a Response. The Response keeps its ResponseJson in the base class's baseJson
 * and exposes the next-stage id as a masterdata Stage and the reward and scenario arrays as model
 * objects. Each wrapper holds its JSON object by reference, so edits made through properties and
 * through ToJson() change the same data.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using Util;
using BestHTTP;
using LitJson;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Battle;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Scenario;

namespace Belririx.Api.Net.Battle {
  // Battleが終了した。戦闘結果、受け取ることができる報酬一覧、出現するシナリオなどを返却。
  // battle/finish
  public class Finish {
    /// <summary>
    /// Field names are the JSON keys sent to the server; character holds the masterdata character's
    /// numeric id, not the object.
    /// </summary>
    public class RequestJson {
      public string stage_uuid;
      public bool result;
      public int perfect_win;
      public int gokigen_point;
      public int event_point_bonus;
      public string helper_player_id;
      public int character;
    }
    
    public class Request {
      RequestJson json;

      Request() {}

      public Request(
        string stage_uuid,
        bool result,
        int perfect_win,
        int gokigen_point,
        int event_point_bonus,
        string helper_player_id,
        Belririx.Masterdata.Character.Character character
      ) {
        json = new RequestJson();
        json.stage_uuid = stage_uuid;
        json.result = result;
        json.perfect_win = perfect_win;
        json.gokigen_point = gokigen_point;
        json.event_point_bonus = event_point_bonus;
        json.helper_player_id = helper_player_id;
        // Only the id is kept, so character must be non-null; a null argument throws here.
        json.character = character.Id.Get();
      }

      public string StageUuid {
        get { return json.stage_uuid; }
        set { json.stage_uuid = value; }
      }

      public bool Result {
        get { return json.result; }
        set { json.result = value; }
      }

      public int PerfectWin {
        get { return json.perfect_win; }
        set { json.perfect_win = value; }
      }

      public int GokigenPoint {
        get { return json.gokigen_point; }
        set { json.gokigen_point = value; }
      }

      public int EventPointBonus {
        get { return json.event_point_bonus; }
        set { json.event_point_bonus = value; }
      }

      public string HelperPlayerId {
        get { return json.helper_player_id; }
        set { json.helper_player_id = value; }
      }

      public Belririx.Masterdata.Character.Character Character {
        // Looks the Character up in masterdata from the stored id on every read, so the result is
        // not the instance passed to the constructor or the setter.
        get { return Belririx.Masterdata.Character.Character.Get(TaggedInt32<Belririx.Masterdata.Character.CharacterTag>.Make(json.character)); }
        set { json.character = value.Id.Get(); }
      }

      public static Request FromJson(RequestJson json) {
        var obj = new Request();
        // The given json is adopted as is, not copied; later changes to it show through this
        // Request.
        obj.json = json;
        return obj;
      }

      public RequestJson ToJson() {
        return json;
      }

      public override string ToString() {
        return JsonMapper.ToJson(json);
      }

      /// <summary>
      /// Deep-copies by writing json to a string and parsing it back, so the clone shares no
      /// objects with the original.
      /// </summary>
      public Request Clone() {
        return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
      }
    }

    public class ResponseJson : BaseResponseJson {
      public int? next_stage;
      public RewardJson[] drop_rewards;
      public RewardJson[] stage_rewards;
      public RewardJson[] missed_rewards;
      public ListItemJson[] new_scenarios;
      public RewardJson[] event_rewards;
    }
    
    public class Response : BaseResponse {
      Response() {}

      public Response(
        Belririx.Masterdata.Battle.Stage next_stage,
        RewardObject[] drop_rewards,
        RewardObject[] stage_rewards,
        RewardObject[] missed_rewards,
        ListItemObject[] new_scenarios,
        RewardObject[] event_rewards
      ) {
        json = new ResponseJson();
        // A null next stage is stored as a JSON null instead of being dereferenced; every reward
        // and scenario array must be non-null, since Select throws on null.
        json.next_stage = next_stage == null ? (int?) null : next_stage.Id.Get();
        json.drop_rewards = drop_rewards.Select(x => x.ToJson()).ToArray();
        json.stage_rewards = stage_rewards.Select(x => x.ToJson()).ToArray();
        json.missed_rewards = missed_rewards.Select(x => x.ToJson()).ToArray();
        json.new_scenarios = new_scenarios.Select(x => x.ToJson()).ToArray();
        json.event_rewards = event_rewards.Select(x => x.ToJson()).ToArray();
      }

      /// <summary>
      /// Keeps the data in BaseResponse's baseJson and reads it back with a cast, so baseJson must
      /// hold a ResponseJson; FromJson and the constructor here always store one.
      /// </summary>
      ResponseJson json {
        get { return (ResponseJson)baseJson; }
        set { baseJson = value; }
      }

      public Belririx.Masterdata.Battle.Stage NextStage {
        get {
          return json.next_stage.HasValue ? Belririx.Masterdata.Battle.Stage.Get(TaggedInt32<StageTag>.Make(json.next_stage.Value)) : null;
        }
        set {
          json.next_stage = value == null ? (int?) null : value.Id.Get();
        }
      }

      public RewardObject[] DropRewards {
        // Each read builds fresh RewardObject instances from the stored array, so replacing
        // entries in the returned array does not change the response; assign the property instead.
        // A reply without this array makes the getter throw.
        get { return json.drop_rewards.Select(x => RewardObject.FromJson(x)).ToArray(); }
        set { json.drop_rewards = value.Select(x => x.ToJson()).ToArray(); }
      }

      public RewardObject[] StageRewards {
        get { return json.stage_rewards.Select(x => RewardObject.FromJson(x)).ToArray(); }
        set { json.stage_rewards = value.Select(x => x.ToJson()).ToArray(); }
      }

      public RewardObject[] MissedRewards {
        get { return json.missed_rewards.Select(x => RewardObject.FromJson(x)).ToArray(); }
        set { json.missed_rewards = value.Select(x => x.ToJson()).ToArray(); }
      }

      public ListItemObject[] NewScenarios {
        get { return json.new_scenarios.Select(x => ListItemObject.FromJson(x)).ToArray(); }
        set { json.new_scenarios = value.Select(x => x.ToJson()).ToArray(); }
      }

      public RewardObject[] EventRewards {
        get { return json.event_rewards.Select(x => RewardObject.FromJson(x)).ToArray(); }
        set { json.event_rewards = value.Select(x => x.ToJson()).ToArray(); }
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
    
    /// <summary>
    /// The body is the UTF-8 encoding of the request's JSON text; for example, result true gives
    /// "result":true in it. handle runs through Then on the reply bytes that Send's future yields.
    /// </summary>
    public static Future<Response> Post(Request req) {
      string reqString = JsonMapper.ToJson(req.ToJson());
      // Decodes the reply as UTF-8 text, maps it onto ResponseJson with LitJson, and wraps the
      // result without copying it.
      Func<byte[], Response> handle = buf => {
        string resString = Encoding.UTF8.GetString(buf);
        return Response.FromJson(JsonMapper.ToObject<ResponseJson>(resString));
      };
      return global::Api.Net.Requests.Send(
        url: global::Api.Net.Requests.BASE_URL + "/kt/api/battle/finish",
        methodType: HTTPMethods.Post,
        reqData: Encoding.UTF8.GetBytes(reqString)
      ).Then(handle);
    }    
  }
}
