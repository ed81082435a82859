/*
 * Wraps one call to the player's accumulated_amount endpoint: Post serializes an empty Request to
 * JSON, sends it as the UTF-8 body and parses the reply into a Response that exposes the amount
 * and birthday. Request and Response each hold their JSON object by reference, so FromJson, ToJson
 * and the property setters all work on one instance. Clone builds an independent copy by
 * serializing and reparsing.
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

public class AccumulatedAmount {

  public AccumulatedAmount() {
  }

  /// <summary>
  /// Has no fields, so the request body always serializes to an empty JSON object.
  /// </summary>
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
    public int amount;
    public string birthday;
  }

  public class Response : BaseResponse {

    private Response() {
    }

    public Response(int amount,
                    string birthday) {
      json = new ResponseJson();
      json.amount = amount;
      json.birthday = birthday;
    }

    /// <summary>
    /// The cast throws if the base class holds a JSON object of another type; FromJson and the
    /// public constructor here only store a ResponseJson.
    /// </summary>
    ResponseJson json {
      get { return (ResponseJson)baseJson; }
      set { baseJson = value; }
    }

    public int Amount {
      get { return json.amount; }
      set { json.amount = value; }
    }

    public string Birthday {
      get { return json.birthday; }
      set { json.birthday = value; }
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
      .Send(Requests.BASE_URL + "/kt/api/player/accumulated_amount",
            HTTPMethods.Post,
            Encoding.UTF8.GetBytes(jsonstr),
            false, true)
      .Then(buf => {
          var json = Encoding.UTF8.GetString(buf);
          // A body that is not valid JSON, or that doesn't fit ResponseJson, makes the parse throw
          // inside the continuation instead of producing a Response.
          return Response.FromJson(JsonMapper.ToObject<ResponseJson>(json));
        });
  }
}

}
}
