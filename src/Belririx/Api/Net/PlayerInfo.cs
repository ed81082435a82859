/*
 * Fetches the player's info from the player_info endpoint. Post sends an empty JSON request and
 * turns the UTF-8 reply into a Response carrying the player, the player's characters, free and
 * paid coin counts and a support clan id. Response keeps the raw ResponseJson and converts between
 * model objects and their JSON forms on every property access rather than caching them. FromJson
 * and ToJson share the stored JSON instance, while Clone yields a separate copy through a
 * serialize-and-parse round trip.
 */
using System.Linq;
using System.Text;
using BestHTTP;
using LitJson;
using UnityEngine;

using Util;
using Api.Net;
using Belririx.Api.Models;

namespace Belririx.Api.Net {
namespace Player {

public class PlayerInfo {

  public PlayerInfo() {
  }

  public class RequestJson {
  }

  public class Request {
    private RequestJson json;

    public Request() {
      json = new RequestJson();
    }

    public static Request FromJson(RequestJson json) {
      var ret = new Request();
      ret.json = json;
      return ret;
    }

    public RequestJson ToJson() {
      return json;
    }

    public override string ToString() {
      return JsonMapper.ToJson(json);
    }

    public Request Clone() {
      return FromJson(JsonMapper.ToObject<RequestJson>(
                          JsonMapper.ToJson(json)));
    }
  }



  public class ResponseJson : BaseResponseJson {
    public Models.Player.PlayerJson player;
    public Models.Character.CharacterJson[] characters;
    public int free_coin;
    public int paid_coin;
    public string support_player_clan_unique_id;
  }

  public class Response : BaseResponse {

    private Response() {
    }

    /// <summary>
    /// Converts each model to its JSON form up front, so a null player or a null characters array
    /// throws here.
    /// </summary>
    public Response(Models.Player.PlayerObject player,
                    Models.Character.CharacterObject[] characters,
                    int free_coin,
                    int paid_coin,
                    string support_player_clan_unique_id) {
      json = new ResponseJson();
      json.player = player.ToJson();
      json.characters = characters
        .Select(x => { return x.ToJson(); } )
        .ToArray();
      json.free_coin = free_coin;
      json.paid_coin = paid_coin;
      json.support_player_clan_unique_id = support_player_clan_unique_id;
    }

    ResponseJson json {
      get { return (ResponseJson)baseJson; }
      set { baseJson = value; }
    }

    public Models.Player.PlayerObject Player {
      // Rebuilt from the stored JSON through FromJson on every read.
      get { return Models.Player.PlayerObject.FromJson(json.player); }
      set { json.player = value.ToJson(); }
    }

    /// <summary>
    /// Each read runs FromJson on every stored element and returns a fresh array, so replacing
    /// items in the returned array does not change the response unless the array is assigned back.
    /// A null characters field makes Select throw.
    /// </summary>
    public Models.Character.CharacterObject[] Characters {
      get {
        return json.characters
          .Select(x => { return Models.Character.CharacterObject.FromJson(x); } )
          .ToArray();
      }
      set {
        json.characters = value
          .Select(x => { return x.ToJson(); } )
          .ToArray();
      }
    }

    public int FreeCoin {
      get { return json.free_coin; }
      set { json.free_coin = value; }
    }

    public int PaidCoin {
      get { return json.paid_coin; }
      set { json.paid_coin = value; }
    }

    public string SupportPlayerClanUniqueId {
      get { return json.support_player_clan_unique_id; }
      set { json.support_player_clan_unique_id = value; }
    }

    /// <summary>
    /// Keeps the given object without copying, so later changes to it show through this response.
    /// </summary>
    public static Response FromJson(ResponseJson json) {
      var ret = new Response();
      ret.json = json;
      return ret;
    }

    public ResponseJson ToJson() {
      return json;
    }

    public override string ToString() {
      return JsonMapper.ToJson(json);
    }

    public Response Clone() {
      return FromJson(JsonMapper.ToObject<ResponseJson>(
                          JsonMapper.ToJson(json)));
    }
  }

  public static Future<Response> Post(Request req) {
    var jsonstr = JsonMapper.ToJson(req.ToJson());

    return Requests
      .Send(Requests.BASE_URL + "/kt/api/player/player_info",
            HTTPMethods.Post,
            Encoding.UTF8.GetBytes(jsonstr),
            false, true)
      .Then(buf => {
          var json = Encoding.UTF8.GetString(buf);
          return Response.FromJson(JsonMapper.ToObject<ResponseJson>(json));
        });
  }
}

}
}
