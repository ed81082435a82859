/*
 * Sends the character/get_characters_property call, which takes no parameters, and wraps the
 * returned CharacterJson array as CharacterObject models. Request and Response each hold their
 * JSON object by reference, and FromJson adopts the given object without copying it. Response
 * builds new model objects on every read, and Clone copies through a JSON round trip.
 */
using UnityEngine;
using System;
using System.Text;
using System.Linq;
using Util;
using BestHTTP;
using LitJson;
using Belririx.Api.Models.Character;

namespace Belririx.Api.Net.Character {
  // 所持キャラクター単体の強化状態を取得する。
  // character/get_characters_property
  public class GetCharactersProperty {
    /// <summary>
    /// Has no fields, so every request body is an empty JSON object.
    /// </summary>
    public class RequestJson {
    }
    
    public class Request {
      RequestJson json;
      /// <summary>
      /// Public and parameterless: a new Request is complete as built, with nothing to set.
      /// </summary>
      public Request() {
        json = new RequestJson();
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

    public class ResponseJson : BaseResponseJson {
      public CharacterJson[] characters;
    }
    
    public class Response : BaseResponse {
      Response() {}

      public Response(CharacterObject[] characters) {
        json = new ResponseJson();
        json.characters = characters.Select(x => x.ToJson()).ToArray();
      }

      ResponseJson json {
        get { return (ResponseJson)baseJson; }
        set { baseJson = value; }
      }

      public CharacterObject[] Characters {
        // Builds new CharacterObject instances from the stored array on each read; a reply without
        // a characters array makes Select throw here.
        get { return json.characters.Select(x => CharacterObject.FromJson(x)).ToArray(); }
        set { json.characters = value.Select(x => x.ToJson()).ToArray(); }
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
    /// Posts the serialized empty request as UTF-8 bytes, then decodes the reply bytes as UTF-8 and
    /// parses them into a Response once Send's future yields them.
    /// </summary>
    public static Future<Response> Post(Request req) {
      string reqString = JsonMapper.ToJson(req.ToJson());
      Func<byte[], Response> handle = buf => {
        string resString = Encoding.UTF8.GetString(buf);
        return Response.FromJson(JsonMapper.ToObject<ResponseJson>(resString));
      };
      return global::Api.Net.Requests.Send(
        url: global::Api.Net.Requests.BASE_URL + "/kt/api/character/get_characters_property",
        methodType: HTTPMethods.Post,
        reqData: Encoding.UTF8.GetBytes(reqString)
      ).Then(handle);
    }    
  }
}
