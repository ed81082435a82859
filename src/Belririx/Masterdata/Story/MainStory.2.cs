using System;
using System.Linq;
using LitJson;
using Util;
using Belririx.Masterdata.Reward;

namespace Belririx.Masterdata.Story
{
	/// <summary>
	/// Read-only wrapper over one row of story JSON; the same row shape also backs the event quest,
	/// episode and special battle tables.
	/// </summary>
	public class MainStory
	{
		MainStoryJson json;

		MainStory(MainStoryJson json) {
			this.json = json;
		}

		public TaggedInt32<MainStoryTag> Id { get { return TaggedInt32<MainStoryTag>.Make(json.id); } }
		public string RootTag { get { return json.root_tag; } }
		public string Cid { get { return json.cid; } }
		public string Title { get { return json.title; } }
		public string SubTitle { get { return json.sub_title; } }
		public string Ext1 { get { return json.ext1; } }
		public StoryKind StoryKind { get { return (StoryKind)json.story_kind; } }
		public int Order { get { return json.order; } }
		public string TagName { get { return json.tag_name; } }
		public string FaceIcon { get { return json.face_icon; } }
		public RewardType? RewardType { get { return (json.reward_type == null) ? default(RewardType?) : (RewardType)json.reward_type.Value; } }
		public string RewardId { get { return json.reward_id; } }
		public int? RewardValue { get { return json.reward_value; } }
		public string RewardIcon { get { return json.reward_icon; } }
		public int ConditionNormal { get { return json.condition_normal; } }
		public int Condition1 { get { return json.condition_1; } }
		public int Condition2 { get { return json.condition_2; } }
		public int Condition3 { get { return json.condition_3; } }
		public string StartDate { get { return json.start_date; } }
		public string EndDate { get { return json.end_date; } }
		public string Condition { get { return json.condition; } }
		public string MailTitle { get { return json.mail_title; } }
		public string MailDescription { get { return json.mail_description; } }
		static MainStory[] staticArray;
		static System.Collections.Generic.Dictionary<int, MainStory> staticDict;

		/// <summary>
		/// Loads once per table; the array is the cache flag, so a throw during parsing leaves it
		/// null and the next call retries.
		/// </summary>
		static void Load() {
			if (staticArray != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/MainStory");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			staticArray = json_array.Select(x => { return new MainStory(x); }).ToArray();
			// ToDictionary throws on a duplicate id, so each id must be unique within the table.
			staticDict = staticArray.ToDictionary(x => { return x.Id.Get(); });
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown id rather than returning null.
		/// </summary>
		public static MainStory Get(TaggedInt32<MainStoryTag> id) { Load(); return staticDict[id.Get()]; }
		/// <summary>
		/// Returns the cached array itself, so changes by a caller are seen by every later caller.
		/// </summary>
		public static MainStory[] All() { Load(); return staticArray; }

		public override String ToString()
		{
			return JsonMapper.ToJson(json);
		}
		public MainStory Clone()
		{
			// Deep copy by a JSON round trip, so edits to the clone leave the cached row
			// untouched.
			return new MainStory(JsonMapper.ToObject<MainStoryJson>(JsonMapper.ToJson(json)));
		}

		static MainStory[] staticArrayEventQuest;

		static void LoadEventQuest() {
			if (staticArrayEventQuest != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/EventQuest");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			staticArrayEventQuest = json_array.Select(x => { return new MainStory(x); }).ToArray();
			staticDictEventQuest = staticArrayEventQuest.ToDictionary(x => { return x.Id.Get(); });
		}

		static MainStory[] staticArrayEpisode;

		static void LoadEpisode() {
			if (staticArrayEpisode != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Episode");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			// Episode and special tables get no dictionary, so they can only be scanned through
			// their All methods.
			staticArrayEpisode = json_array.Select(x => { return new MainStory(x); }).ToArray();
		}

		static MainStory[] staticArraySpecial;

		static void LoadSpecial() {
			if (staticArraySpecial != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Special");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			staticArraySpecial = json_array.Select(x => { return new MainStory(x); }).ToArray();
		}

		static System.Collections.Generic.Dictionary<int, MainStory> staticDictEventQuest;

		public static MainStory GetEventQuest(TaggedInt32<MainStoryTag> id) { LoadEventQuest(); return staticDictEventQuest[id.Get()]; }
		public static MainStory[] AllEventQuest() { LoadEventQuest(); return staticArrayEventQuest; }
		public static MainStory[] AllEpisodeStory() { LoadEpisode(); return staticArrayEpisode; }
		public static MainStory[] AllSpecialBattle() { LoadSpecial(); return staticArraySpecial; }

		/// <summary>
		/// Visits main story, event quest, episode and special rows in that order, loading each
		/// table on first use.
		/// </summary>
		static public void EnumAll(Action<StoryType, MainStory> act)
		{
			foreach (var i in All()) act(StoryType.StoryType, i);
			foreach (var i in AllEventQuest()) act(StoryType.QuestType, i);
			foreach (var i in AllEpisodeStory()) act(StoryType.EpisodeType, i);
			// Special battle rows are reported with the same StoryType as main story rows.
			foreach (var i in AllSpecialBattle()) act(StoryType.StoryType, i);
		}
	}
}
