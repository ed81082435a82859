/*
 * Sends one character's properties to the server and wraps the reply, which carries an array of
 * characters. Post turns the Request's RequestJson into text, posts it as UTF-8 bytes, and decodes
 * the returned bytes into a Response. Request and Response each hold one JSON object that their
 * properties read and write, so the same object goes from wrapper to wire and back.
 */
using System.Linq;
using System.Text;
using Api.Net;
using BestHTTP;
using Belririx.Api.Models.Character;
using LitJson;
using Util;

namespace Belririx.Api.Net.Character {
	public class SetCharactersProperty {
		/// <summary>
		/// キャラクターのプロパティを設定する
		/// </summary>
		public static Future<Response> Post(Request req) {
			// The body is built from the Request's own RequestJson at this moment, so changes made
			// through ToJson before Post are sent too.
			var reqJson = JsonMapper.ToJson(req.ToJson());
			return Requests.Send(Requests.BASE_URL + "/kt/api/character/set_characters_property", HTTPMethods.Post, Encoding.UTF8.GetBytes(reqJson), false, true)
				.Then(buf => { var responseJson = Encoding.UTF8.GetString(buf); return Response.FromJson(JsonMapper.ToObject<ResponseJson>(responseJson)); });
		}
		public class RequestJson {
			public CharacterJson character;
		}
		public class Request {
			RequestJson json;
			Request() {
			}
			public Request(CharacterObject character) {
				json = new RequestJson();
				json.character = character.ToJson();
			}
			public CharacterObject Character {
				// Each read builds a new CharacterObject from the stored JSON, so edits to it are
				// kept only if assigned back through the setter.
				get { return CharacterObject.FromJson(json.character); }
				set { json.character = value.ToJson(); }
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
				// The round trip through JSON text gives a separate RequestJson, so the clone and
				// the original no longer share state.
				return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
			}
		}
		public class ResponseJson : BaseResponseJson {
			public CharacterJson[] characters;
		}
		public class Response : BaseResponse {
			Response() {
			}
			public Response(CharacterObject[] characters) {
				json = new ResponseJson();
				json.characters = characters.Select(x => x.ToJson()).ToArray();
			}
			ResponseJson json {
				get { return (ResponseJson)baseJson; }
				set { baseJson = value; }
			}
			public CharacterObject[] Characters {
				// Select throws if the server sent no characters array.
				get { return json.characters.Select(x => CharacterObject.FromJson(x)).ToArray(); }
				set { json.characters = value.Select(x => x.ToJson()).ToArray(); }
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
				return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
			}
		}
	}
}
