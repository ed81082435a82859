/*
 * Posts an empty JSON request to the server-time endpoint and turns the reply into a typed
 * response holding the server's current DateTime. Request and Response each wrap a plain object
 * that LitJson maps to and from JSON. Post serializes the request, sends it as UTF-8 bytes through
 * Requests.Send, and the continuation decodes the returned bytes into ResponseJson.
 */
using System;
using LitJson;
using Util;
using Models = Api.Models;
using System.Text;
using BestHTTP;
using Belririx.Api.Net;

namespace Api {
namespace Net {
namespace Time {
public class GetServerTime {
public class RequestJson {
public RequestJson() {}
}

public class Request {
RequestJson json;

public Request() {
this.json = new RequestJson();
}

public static Request FromJson(RequestJson json) {
Request instance = new Request();
instance.json = json;
return instance;
}
public RequestJson ToJson() {
return this.json;
}
public override string ToString() {
return JsonMapper.ToJson(this.json);
}
public Request Clone() {
// The copy is made by writing the JSON text and reading it back, so the clone gets a freshly
// deserialized RequestJson.
return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
}
}

public class ResponseJson : BaseResponseJson {
public DateTime server_now;
public ResponseJson() {}
}

public class Response : BaseResponse {
private Response() {}
public Response(DateTime server_now) {
this.json = new ResponseJson();
this.json.server_now = server_now;
}

/// <summary>
/// The payload lives in the base class field baseJson. The getter's cast throws
/// InvalidCastException if that field holds anything other than a ResponseJson.
/// </summary>
private ResponseJson json {
get { return (ResponseJson)baseJson; }
set { baseJson = value; }
}
public DateTime ServerNow {
get { return this.json.server_now; }
set { this.json.server_now = value; }
}
public static Response FromJson(ResponseJson json) {
Response instance = new Response();
instance.json = json;
return instance;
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

public static Util.Future<Response> Post(Request req) {
string body = JsonMapper.ToJson(req.ToJson());
return
Requests.Send(
Requests.BASE_URL + "/api/time/get_server_time",
BestHTTP.HTTPMethods.Post,
Encoding.UTF8.GetBytes(body),
false,
true
).Then(
(byte[] buf) => {
string str = Encoding.UTF8.GetString(buf);
// A body that does not map onto ResponseJson fails here, inside the continuation, not in Send.
return Response.FromJson(JsonMapper.ToObject<ResponseJson>(str));
}
);
}
}
}
}
}
