/*
 * Defines a typed client for the test endpoint that carries plain values, nullable values, model
 * objects, masterdata references and arrays of each. Each wrapper stores only its JSON form:
 * models as their ToJson output, masterdata relations as integer ids. Every property converts
 * between that form and the typed value on each read and write. Post serializes the request and
 * sends it through Requests.Send, then maps the UTF-8 reply back into a Response.
 */
using System.Linq;
using LitJson;
using Util;
using Models = Api.Models;
using System.Text;
using Masterdata.Test;
using Belririx.Api.Net;

namespace Api {
namespace Net {
namespace Test {
public class Test {
public class RequestJson {
public string name;
public Models.Test.TestJson testdata;
public int relation;
public RequestJson() {}
}

public class Request {
RequestJson json;

private Request() {}
/// <summary>
/// The relation is stored by its integer id, so the request's JSON carries only that number and not
/// the masterdata record.
/// </summary>
public Request(string name, Models.Test.TestObject testdata, Masterdata.Test.TestRelation relation) {
this.json = new RequestJson();
this.json.name = name;
this.json.testdata = testdata.ToJson();
this.json.relation = relation.Id.Get();
}

public string Name {
get { return this.json.name; }
set { this.json.name = value; }
}
public Models.Test.TestObject Testdata {
// Each read builds a TestObject from the stored JSON, and a write keeps only the value's ToJson
// output.
get { return Models.Test.TestObject.FromJson(this.json.testdata); }
set { this.json.testdata = value.ToJson(); }
}
public Masterdata.Test.TestRelation Relation {
// Reading wraps the stored int in TaggedInt32<TestRelationTag> and resolves the record through
// TestRelation.Get, so the lookup happens on every access.
get { return Masterdata.Test.TestRelation.Get(TaggedInt32<TestRelationTag>.Make(this.json.relation)); }
set { this.json.relation = value.Id.Get(); }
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
return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(this.json)));
}
}

public class ResponseJson : BaseResponseJson {
public int value;
public int? nullable_value;
public string name;
public Models.Test.TestJson testdata;
public Models.Test.TestJson nullable_testdata;
public int relation;
public int? nullable_relation;
public int[] int_array1;
public int?[] int_array2;
public int[] int_array3;
public int?[] int_array4;
public int?[] md_array;
public Models.Test.TestJson[] model_array;
public ResponseJson() {}
}

public class Response : BaseResponse {
private Response() {}
/// <summary>
/// testdata, relation and all six array parameters are dereferenced without checks and must be
/// non-null. Only nullable_testdata, nullable_relation and null elements inside md_array and
/// model_array may be null.
/// </summary>
public Response(int value, int? nullable_value, string name, Models.Test.TestObject testdata, Models.Test.TestObject nullable_testdata, Masterdata.Test.TestRelation relation, Masterdata.Test.TestRelation nullable_relation, int[] int_array1, int?[] int_array2, int[] int_array3, int?[] int_array4, Masterdata.Test.TestRelation[] md_array, Models.Test.TestObject[] model_array) {
this.json = new ResponseJson();
this.json.value = value;
this.json.nullable_value = nullable_value;
this.json.name = name;
this.json.testdata = testdata.ToJson();
this.json.nullable_testdata = nullable_testdata != null ? nullable_testdata.ToJson() : null;
this.json.relation = relation.Id.Get();
// The cast to int? lets the conditional yield null; a non-null relation whose id is 7 is stored as
// 7.
this.json.nullable_relation = nullable_relation == null ? (int?)null : nullable_relation.Id.Get();
// Select(x => x).ToArray() builds a new array, so later changes to the caller's array do not reach
// the stored JSON.
this.json.int_array1 = int_array1.Select(x => x).ToArray();
this.json.int_array2 = int_array2.Select(x => x).ToArray();
this.json.int_array3 = int_array3.Select(x => x).ToArray();
this.json.int_array4 = int_array4.Select(x => x).ToArray();
// Null elements are kept in place: an array of a relation with id 3 followed by null becomes [3,
// null].
this.json.md_array = md_array.Select(x => x == null ? (int?)null : x.Id.Get()).ToArray();
this.json.model_array = model_array.Select(x => x != null ? x.ToJson() : null).ToArray();
}

private ResponseJson json {
get { return (ResponseJson)baseJson; }
set { baseJson = value; }
}
public int Value {
get { return this.json.value; }
set { this.json.value = value; }
}
public int? NullableValue {
get { return this.json.nullable_value; }
set { this.json.nullable_value = value; }
}
public string Name {
get { return this.json.name; }
set { this.json.name = value; }
}
public Models.Test.TestObject Testdata {
get { return Models.Test.TestObject.FromJson(this.json.testdata); }
set { this.json.testdata = value.ToJson(); }
}
public Models.Test.TestObject NullableTestdata {
get { return this.json.nullable_testdata != null ? Models.Test.TestObject.FromJson(this.json.nullable_testdata) : null; }
set { this.json.nullable_testdata = value != null ? value.ToJson() : null; }
}
public Masterdata.Test.TestRelation Relation {
get { return Masterdata.Test.TestRelation.Get(TaggedInt32<TestRelationTag>.Make(this.json.relation)); }
set { this.json.relation = value.Id.Get(); }
}
public Masterdata.Test.TestRelation NullableRelation {
get { return this.json.nullable_relation.HasValue ? Masterdata.Test.TestRelation.Get(TaggedInt32<TestRelationTag>.Make(this.json.nullable_relation.Value)) : null; }
set { this.json.nullable_relation = value == null ? (int?)null : value.Id.Get(); }
}
public int[] IntArray1 {
// IntArray1 and IntArray2 return a fresh copy on each read and expect the stored array to be
// non-null. IntArray3 and IntArray4 below pass null through instead.
get { return this.json.int_array1.Select(x => x).ToArray(); }
set { this.json.int_array1 = value.Select(x => x).ToArray(); }
}
public int?[] IntArray2 {
get { return this.json.int_array2.Select(x => x).ToArray(); }
set { this.json.int_array2 = value.Select(x => x).ToArray(); }
}
public int[] IntArray3 {
get { return this.json.int_array3 != null ? this.json.int_array3.Select(x => x).ToArray() : null; }
set { this.json.int_array3 = value != null ? value.Select(x => x).ToArray() : null; }
}
public int?[] IntArray4 {
get { return this.json.int_array4 != null ? this.json.int_array4.Select(x => x).ToArray() : null; }
set { this.json.int_array4 = value != null ? value.Select(x => x).ToArray() : null; }
}
public Masterdata.Test.TestRelation[] MdArray {
// The reverse of the setter: each non-null id is resolved through TestRelation.Get, and each null
// entry stays null in the result.
get { return this.json.md_array != null ? this.json.md_array.Select(x => x.HasValue ? Masterdata.Test.TestRelation.Get(TaggedInt32<TestRelationTag>.Make(x.Value)) : null).ToArray() : null; }
set { this.json.md_array = value != null ? value.Select(x => x == null ? (int?)null : x.Id.Get()).ToArray() : null; }
}
public Models.Test.TestObject[] ModelArray {
// Null elements survive in both directions, so the array length and positions match the JSON.
get { return this.json.model_array != null ? this.json.model_array.Select(x => x != null ? Models.Test.TestObject.FromJson(x) : null).ToArray() : null; }
set { this.json.model_array = value != null ? value.Select(x => x != null ? x.ToJson() : null).ToArray() : null; }
}
/// <summary>
/// The private constructor plus this factory is what the JSON path uses: the deserialized
/// ResponseJson becomes the payload directly, with no conversion.
/// </summary>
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

/// <summary>
/// The request is serialized with LitJson from its RequestJson. The response is only parsed once
/// the future from Send yields the raw body bytes.
/// </summary>
public static Util.Future<Response> Post(Request req) {
string body = JsonMapper.ToJson(req.ToJson());
return
Requests.Send(
Requests.BASE_URL + "/api/test/",
BestHTTP.HTTPMethods.Post,
Encoding.UTF8.GetBytes(body),
false,
true
).Then(
(byte[] buf) => {
string str = Encoding.UTF8.GetString(buf);
return Response.FromJson(JsonMapper.ToObject<ResponseJson>(str));
}
);
}
}
}
}
}
