/*
 * Sends the player's editable settings to the set_properties endpoint and returns the updated
 * player. Request stores plain ints and strings in RequestJson but exposes master-data objects:
 * the favorite character and current main story go in as their ids and come back out by passing
 * the id to Get again. Post serializes the Request's JSON to a UTF-8 body, and the reply is parsed
 * into a Response whose Player is rebuilt from JSON on each read.
 */
using System.Text;
using BestHTTP;
using LitJson;
using UnityEngine;

using Util;
using Api.Net;
using Belririx.Api.Models;

namespace Belririx.Api.Net {
namespace Player {

public class SetProperties {

  public SetProperties() {
  }

  public class RequestJson {
    public int favorite_character;
    public string comment;
    public int max_kizuna_atack_damage;
    public string birthday;
    /// <summary>
    /// Nullable so that a missing current main story serializes as JSON null rather than as a
    /// number.
    /// </summary>
    public int? current_main_story;
    public int tutorial_flag;
    public string menu_flag;
  }

  public class Request {
    private RequestJson json;

    /// <summary>
    /// Leaves json unset; only FromJson uses this constructor, and it assigns json straight after.
    /// </summary>
    private Request() {
    }

    public Request(Masterdata.Character.Character favorite_character,
                   string comment,
                   int max_kizuna_atack_damage,
                   string birthday,
                   Masterdata.Story.MainStory current_main_story,
                   int tutorial_flag,
                   string menu_flag) {
      json = new RequestJson();
      // Only the id is stored, and a null favorite character throws here, unlike the main story
      // below.
      json.favorite_character = favorite_character.Id.Get();
      json.comment = comment;
      json.max_kizuna_atack_damage = max_kizuna_atack_damage;
      json.birthday = birthday;
      // A null main story becomes a null id. For example, a MainStory whose id is 12 is stored as
      // 12 and read back by looking up 12.
      json.current_main_story = current_main_story == null ? (int?)null : current_main_story.Id.Get();
      json.tutorial_flag = tutorial_flag;
      json.menu_flag = menu_flag;
    }

    public Masterdata.Character.Character FavoriteCharacter {
      // Each read wraps the stored int in a tagged id and passes it to Get, so no character object
      // is kept on the request.
      get { return Masterdata.Character.Character.Get(TaggedInt32<Masterdata.Character.CharacterTag>.Make(json.favorite_character)); }
      set { json.favorite_character = value.Id.Get(); }
    }

    public string Comment {
      get { return json.comment; }
      set { json.comment = value; }
    }

    public int MaxKizunaAtackDamage {
      get { return json.max_kizuna_atack_damage; }
      set { json.max_kizuna_atack_damage = value; }
    }

    public string Birthday {
      get { return json.birthday; }
      set { json.birthday = value; }
    }

    public Masterdata.Story.MainStory CurrentMainStory {
      // Returns null when no id is stored, matching the constructor's null handling.
      get { return json.current_main_story.HasValue ? Masterdata.Story.MainStory.Get(TaggedInt32<Masterdata.Story.MainStoryTag>.Make(json.current_main_story.Value)) : null; }
      set { json.current_main_story = value == null ? (int?)null : value.Id.Get(); }
    }

    public int TutorialFlag {
      get { return json.tutorial_flag; }
      set { json.tutorial_flag = value; }
    }

    public string MenuFlag {
      get { return json.menu_flag; }
      set { json.menu_flag = value; }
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

    /// <summary>
    /// Copies by serializing and parsing the JSON, so the clone shares no state with this request.
    /// </summary>
    public Request Clone() {
      return FromJson(JsonMapper.ToObject<RequestJson>(
                          JsonMapper.ToJson(json)));
    }
  }

  public class ResponseJson : BaseResponseJson {
    public Models.Player.PlayerJson player;
  }

  public class Response : BaseResponse {

    private Response() {
    }

    /// <summary>
    /// Stores the player's JSON form, so a null player throws.
    /// </summary>
    public Response(Models.Player.PlayerObject player) {
      json = new ResponseJson();
      json.player = player.ToJson();
    }

    ResponseJson json {
      get { return (ResponseJson)baseJson; }
      set { baseJson = value; }
    }

    public Models.Player.PlayerObject Player {
      get { return Models.Player.PlayerObject.FromJson(json.player); }
      set { json.player = value.ToJson(); }
    }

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
      .Send(Requests.BASE_URL + "/kt/api/player/set_properties",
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
