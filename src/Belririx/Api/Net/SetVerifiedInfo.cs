/*
 * Sends a birthday string to the set_verified_info endpoint and exposes the birthday that the
 * reply carries. Post serializes the Request's JSON to a UTF-8 body and parses the response text
 * into a ResponseJson, which Response wraps. Both wrappers store their JSON object by reference,
 * so setters change the object FromJson was given. Clone makes an independent copy by a
 * serialize-and-parse round trip.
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

public class SetVerifiedInfo {

  public SetVerifiedInfo() {
  }

  public class RequestJson {
    public string birthday;
  }

  public class Request {
    private RequestJson json;

    /// <summary>
    /// Used only by FromJson, which assigns json immediately; any other use would leave json null
    /// and make every property throw.
    /// </summary>
    private Request() {
    }

    public Request(string birthday) {
      json = new RequestJson();
      json.birthday = birthday;
    }

    public string Birthday {
      get { return json.birthday; }
      set { json.birthday = value; }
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
    public string birthday;
  }

  public class Response : BaseResponse {

    private Response() {
    }

    public Response(string birthday) {
      json = new ResponseJson();
      json.birthday = birthday;
    }

    /// <summary>
    /// Reads and writes the base class's stored JSON, cast to this endpoint's type.
    /// </summary>
    ResponseJson json {
      get { return (ResponseJson)baseJson; }
      set { baseJson = value; }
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
      .Send(Requests.BASE_URL + "/kt/api/player/set_verified_info",
            HTTPMethods.Post,
            Encoding.UTF8.GetBytes(jsonstr),
            false, true)
      .Then(buf => {
          var json = Encoding.UTF8.GetString(buf);
          // FromJson keeps the parsed object as it is and does not copy it.
          return Response.FromJson(JsonMapper.ToObject<ResponseJson>(json));
        });
  }
}

}
}
