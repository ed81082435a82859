/*
 * Client wrappers for four story endpoints: fetch opened stories, init, open a story and set a
 * story's progress. Every endpoint class pairs a Request around a RequestJson with a Response
 * around a ResponseJson, and a static Post that serializes the request with LitJson, sends the
 * UTF-8 bytes by POST through Requests.Send to a path under Requests.BASE_URL and maps the
 * returned bytes back into a Response. The wrappers hold their JSON objects directly: ToJson hands
 * out that object and FromJson adopts the one it is given, so neither copies. Story and reward
 * values move between their object and JSON forms through StoryObject and RewardObject.
 */
using System;
using UnityEngine;
using BestHTTP;
using LitJson;
using Api.Net;
using Util;
using System.Text;
using System.Linq;
using Belririx.Api.Models.Story;

namespace Belririx
{
	namespace Api
	{
		namespace Net
		{
			namespace Story
			{
				
		/// <summary>
		/// Endpoint for get_opened_stories: the request carries cid and group, and the response
		/// carries an array of stories.
		/// </summary>
		public class GetOpenedStories {
			[System.Serializable]
			public class RequestJson
			{
				public string cid;
				public int group;
			}
			
			public class Request
			{
				private RequestJson json;

				/// <summary>
				/// Only FromJson uses this; it leaves json unset until FromJson assigns it.
				/// </summary>
				private Request() {}
				
				public Request(string cid, int group)
				{
					json = new RequestJson();
					json.cid = cid;
					json.group = group;
				}

				public string Cid
				{
					get { return json.cid; }
					set { json.cid = value; }
				}
				
				public int Group
				{
					get { return json.group; }
					set { json.group = value; }
				}
				
				/// <summary>
				/// Adopts the given RequestJson as is, so later changes to that object also change
				/// this request.
				/// </summary>
				public static Request FromJson(RequestJson json)
				{
					Request obj = new Request();
					
					obj.json = json;
					
					return obj;
				}

				/// <summary>
				/// Returns the live object, not a copy; Post serializes exactly this.
				/// </summary>
				public RequestJson ToJson()
				{
					return json;
				}
				
				public override string ToString() {
					return JsonMapper.ToJson(json);
				}
				
				/// <summary>
				/// Deep copy by JSON round trip, so the clone shares no RequestJson with this
				/// request.
				/// </summary>
				public Request Clone() {
					return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
				}
			}
			
			[System.Serializable]
			public class ResponseJson : BaseResponseJson
			{
				public StoryJson[] stories;
			}
			
			public class Response : BaseResponse
			{
				private Response() {}
				
				public Response(StoryObject[] stories)
				{
					json = new ResponseJson();
					json.stories = stories.Select(x => x.ToJson()).ToArray();
				}
				
				/// <summary>
				/// Hides the base field with a typed view of baseJson, so this class and
				/// BaseResponse read and write the same stored object; the getter cast fails if
				/// baseJson holds another type.
				/// </summary>
				private new ResponseJson json
				{
					get { return (ResponseJson)baseJson; }
					set { baseJson = value; }
				}
				
				public StoryObject[] Stories
				{
					// Builds a new array on each read, so changing the returned array does not
					// change the response; assign through the setter instead. A null stories field
					// makes Select throw ArgumentNullException.
					get { return json.stories.Select(x => StoryObject.FromJson(x)).ToArray(); }
					set { json.stories = value.Select(x => x.ToJson()).ToArray(); }
				}
				
				public static Response FromJson(ResponseJson json)
				{
					Response obj = new Response();
					
					obj.json = json;
					
					return obj;
				}

				public ResponseJson ToJson()
				{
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
			/// Serializes the request JSON, sends it as UTF-8 bytes, and in the Then step decodes
			/// the returned bytes as UTF-8 and parses them into a ResponseJson.
			/// </summary>
			public static Future<Response> Post(Request req) {
				string json = JsonMapper.ToJson(req.ToJson ());
				
				return Requests.Send (Requests.BASE_URL + "/kt/api/story/get_opened_stories", HTTPMethods.Post, Encoding.UTF8.GetBytes (json), false, true).Then (buf => {
					string text = Encoding.UTF8.GetString (buf);
					
					return Response.FromJson (JsonMapper.ToObject<ResponseJson> (text));
				});
			}
		}
		
		/// <summary>
		/// Endpoint for init; neither its request nor its response carries any fields of its own.
		/// </summary>
		public class Init {
			[System.Serializable]
			public class RequestJson
			{
				/// <summary>
				/// Has no fields, so the request body LitJson produces is an empty JSON object.
				/// </summary>
				public RequestJson()
				{
				}
			}
			
			public class Request
			{
				private RequestJson json;

				public Request()
				{
					json = new RequestJson();
				}

				public static Request FromJson(RequestJson json)
				{
					Request obj = new Request();
					
					obj.json = json;
					
					return obj;
				}

				public RequestJson ToJson()
				{
					return json;
				}
				
				public override string ToString() {
					return JsonMapper.ToJson(json);
				}
				
				public Request Clone() {
					return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
				}
			}
			
			[System.Serializable]
			public class ResponseJson : BaseResponseJson
			{
				public ResponseJson()
				{
				}
			}
			
			public class Response : BaseResponse
			{
				/// <summary>
				/// Stores an empty ResponseJson; FromJson replaces it straight away with the parsed
				/// one.
				/// </summary>
				public Response()
				{
					json = new ResponseJson();
				}
				
				private new ResponseJson json
				{
					get { return (ResponseJson)baseJson; }
					set { baseJson = value; }
				}
				
				public static Response FromJson(ResponseJson json)
				{
					Response obj = new Response();
					
					obj.json = json;
					
					return obj;
				}

				public ResponseJson ToJson()
				{
					return json;
				}
				
				public override string ToString() {
					return JsonMapper.ToJson(json);
				}
				
				public Response Clone() {
					return FromJson(JsonMapper.ToObject<ResponseJson>(JsonMapper.ToJson(json)));
				}
			}
			
			public static Future<Response> Post(Request req) {
				string json = JsonMapper.ToJson(req.ToJson ());
				
				// Same send and parse steps as the other Post methods; only the path differs.
				return Requests.Send (Requests.BASE_URL + "/kt/api/story/init", HTTPMethods.Post, Encoding.UTF8.GetBytes (json), false, true).Then (buf => {
					string text = Encoding.UTF8.GetString (buf);
					
					return Response.FromJson (JsonMapper.ToObject<ResponseJson> (text));
				});
			}
		}
		
		/// <summary>
		/// Endpoint for open_story: sends a story together with open_flag and gets a story back.
		/// </summary>
		public class OpenStory {
			[System.Serializable]
			public class RequestJson
			{
				public StoryJson story;
				public bool open_flag;
			}
			
			public class Request
			{
				private RequestJson json;

				private Request() {}
				
				/// <summary>
				/// Stores the story in its JSON form through story.ToJson; a null story throws
				/// here.
				/// </summary>
				public Request(StoryObject story, bool open_flag)
				{
					json = new RequestJson();
					json.story = story.ToJson();
					json.open_flag = open_flag;
				}

				public StoryObject Story
				{
					// Builds a StoryObject from the stored JSON on each read; the setter replaces
					// the stored JSON.
					get { return StoryObject.FromJson(json.story); }
					set { json.story = value.ToJson(); }
				}
				
				public bool OpenFlag
				{
					get { return json.open_flag; }
					set { json.open_flag = value; }
				}
				
				public static Request FromJson(RequestJson json)
				{
					Request obj = new Request();
					
					obj.json = json;
					
					return obj;
				}

				public RequestJson ToJson()
				{
					return json;
				}
				
				public override string ToString() {
					return JsonMapper.ToJson(json);
				}
				
				public Request Clone() {
					return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
				}
			}
			
			/// <summary>
			/// Inherits from BaseResponseJson, so the parsed response also fills the base type's
			/// fields alongside story.
			/// </summary>
			[System.Serializable]
			public class ResponseJson : BaseResponseJson
			{
				public StoryJson story;
			}
			
			public class Response : BaseResponse
			{
				private Response() {}
				
				public Response(StoryObject story)
				{
					json = new ResponseJson();
					json.story = story.ToJson();
				}
				
				private new ResponseJson json
				{
					get { return (ResponseJson)baseJson; }
					set { baseJson = value; }
				}
				
				public StoryObject Story
				{
					get { return StoryObject.FromJson(json.story); }
					set { json.story = value.ToJson(); }
				}
				
				public static Response FromJson(ResponseJson json)
				{
					Response obj = new Response();
					
					obj.json = json;
					
					return obj;
				}

				public ResponseJson ToJson()
				{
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
			/// Posts to open_story; the Future completes with the parsed Response.
			/// </summary>
			public static Future<Response> Post(Request req) {
				string json = JsonMapper.ToJson(req.ToJson ());
				
				return Requests.Send (Requests.BASE_URL + "/kt/api/story/open_story", HTTPMethods.Post, Encoding.UTF8.GetBytes (json), false, true).Then (buf => {
					string text = Encoding.UTF8.GetString (buf);
					
					return Response.FromJson (JsonMapper.ToObject<ResponseJson> (text));
				});
			}
		}
		
		/// <summary>
		/// Endpoint for set_progress: sends a story with progress and cleared, and gets the story
		/// back along with its rewards.
		/// </summary>
		public class SetProgress {
			[System.Serializable]
			public class RequestJson
			{
				public StoryJson story;
				/// <summary>
				/// Serialized under the key names progress and cleared, matching the field names.
				/// </summary>
				public float progress;
				public int cleared;
			}
			
			public class Request
			{
				private RequestJson json;

				private Request() {}
				
				/// <summary>
				/// Converts the story to its JSON form at construction; the other two arguments are
				/// stored as given.
				/// </summary>
				public Request(StoryObject story, float progress, int cleared)
				{
					json = new RequestJson();
					json.story = story.ToJson();
					json.progress = progress;
					json.cleared = cleared;
				}

				public StoryObject Story
				{
					get { return StoryObject.FromJson(json.story); }
					set { json.story = value.ToJson(); }
				}
				
				public float Progress
				{
					get { return json.progress; }
					set { json.progress = value; }
				}
				
				public int Cleared
				{
					get { return json.cleared; }
					set { json.cleared = value; }
				}
				
				public static Request FromJson(RequestJson json)
				{
					Request obj = new Request();
					
					obj.json = json;
					
					return obj;
				}

				public RequestJson ToJson()
				{
					return json;
				}
				
				public override string ToString() {
					return JsonMapper.ToJson(json);
				}
				
				public Request Clone() {
					return FromJson(JsonMapper.ToObject<RequestJson>(JsonMapper.ToJson(json)));
				}
			}
			
			[System.Serializable]
			public class ResponseJson : BaseResponseJson
			{
				public StoryJson story;
				/// <summary>
				/// Reward entries in their JSON form; the Rewards property converts them to
				/// RewardObject.
				/// </summary>
				public Belririx.Api.Models.Reward.RewardJson[] rewards;
			}
			
			public class Response : BaseResponse
			{
				private Response() {}
				
				/// <summary>
				/// Converts each reward with ToJson; a null rewards array makes Select throw
				/// ArgumentNullException.
				/// </summary>
				public Response(StoryObject story, Belririx.Api.Models.Reward.RewardObject[] rewards)
				{
					json = new ResponseJson();
					json.story = story.ToJson();
					json.rewards = rewards.Select(x => x.ToJson()).ToArray();
				}
				
				private new ResponseJson json
				{
					get { return (ResponseJson)baseJson; }
					set { baseJson = value; }
				}
				
				public StoryObject Story
				{
					get { return StoryObject.FromJson(json.story); }
					set { json.story = value.ToJson(); }
				}
				
				public Belririx.Api.Models.Reward.RewardObject[] Rewards
				{
					// Converts every entry on each read into a new array; a null rewards field
					// makes Select throw.
					get { return json.rewards.Select(x => Belririx.Api.Models.Reward.RewardObject.FromJson(x)).ToArray(); }
					set { json.rewards = value.Select(x => x.ToJson()).ToArray(); }
				}
				
				public static Response FromJson(ResponseJson json)
				{
					Response obj = new Response();
					
					obj.json = json;
					
					return obj;
				}

				public ResponseJson ToJson()
				{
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
			/// Serializes the request, posts it to set_progress and parses the UTF-8 reply into a
			/// Response with both story and rewards.
			/// </summary>
			public static Future<Response> Post(Request req) {
				string json = JsonMapper.ToJson(req.ToJson ());
				
				return Requests.Send (Requests.BASE_URL + "/kt/api/story/set_progress", HTTPMethods.Post, Encoding.UTF8.GetBytes (json), false, true).Then (buf => {
					string text = Encoding.UTF8.GetString (buf);
					
					return Response.FromJson (JsonMapper.ToObject<ResponseJson> (text));
				});
			}
		}
	}
}
}
}
