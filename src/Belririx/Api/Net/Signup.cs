/*
 * Sends a name to the signup endpoint and returns a created flag along with the player's data.
 * Post turns the Request's JSON into a UTF-8 body, sends it, and parses the reply into a
 * ResponseJson that Response wraps without copying. Player is converted from its JSON form on each
 * read and back on each write. Clone yields an independent copy through a serialize-and-parse
 * round trip.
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

public class Signup {

  public Signup() {
  }

  public class RequestJson {
    public string name;
  }

  public class Request {
    private RequestJson json;

    private Request() {
    }

    public Request(string name) {
      json = new RequestJson();
      json.name = name;
    }

    public string Name {
      get { return json.name; }
      set { json.name = value; }
    }

    /// <summary>
    /// Adopts the given JSON object directly, so the Name setter writes into the caller's object.
    /// </summary>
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
    public bool created;
    public Models.Player.PlayerJson player;
  }

  public class Response : BaseResponse {

    private Response() {
    }

    /// <summary>
    /// Stores the player in JSON form, so a null player throws.
    /// </summary>
    public Response(bool created,
                    Models.Player.PlayerObject player) {
      json = new ResponseJson();
      json.created = created;
      json.player = player.ToJson();
    }

    ResponseJson json {
      get { return (ResponseJson)baseJson; }
      set { baseJson = value; }
    }

    public bool Created {
      get { return json.created; }
      set { json.created = value; }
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
      .Send(Requests.BASE_URL + "/kt/api/player/signup",
            HTTPMethods.Post,
            Encoding.UTF8.GetBytes(jsonstr),
            false, true)
      .Then(buf => {
          var json = Encoding.UTF8.GetString(buf);
          // Invalid JSON in the reply makes the parse throw inside the continuation instead of
          // producing a Response.
          return Response.FromJson(JsonMapper.ToObject<ResponseJson>(json));
        });
  }
}

}
}
