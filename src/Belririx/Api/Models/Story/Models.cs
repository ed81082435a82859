/*
 * Wraps a story record that can point at one of four masterdata kinds: main story, event quest,
 * episode or special. It also wraps a record used only for main stories, whose fields are all
 * non-nullable. StoryObject keeps a story_type discriminator and four nullable id slots.
 * story_type decides which slot SetId, Id, StoryKind and TagName use. The SetXId methods fill one
 * slot and null the other three. The other accessors, FromJson, ToJson and Clone follow the usual
 * wrapper pattern, except that a null masterdata reference maps to a null id and back.
 */
using System;
using LitJson;
using Util;

using Belririx.Masterdata.Story;

namespace Belririx.Api.Models.Story {
	public class StoryJson {
		
		public int story_type;
		/// <summary>
		/// The SetXId methods leave at most one of these four slots set; the constructor and
		/// FromJson take them as given and may leave several set, or none.
		/// </summary>
		public Nullable<int> main_story;
		public Nullable<int> event_story;
		public Nullable<int> episode_story;
		public Nullable<int> special_story;
		/// <summary>
		/// Unlike the matching fields of StoryMainJson, progress, cleared and is_opened may be
		/// absent (null) here.
		/// </summary>
		public Nullable<float> progress;
		public Nullable<int> cleared;
		public Nullable<bool> is_opened;
		
		public StoryJson() {}
	}
	
	public class StoryObject {
		private StoryJson json;
		private StoryObject() {}
		public StoryObject(Belririx.Masterdata.Story.StoryType story_type, Belririx.Masterdata.Story.MainStory main_story, Belririx.Masterdata.Story.EventQuest event_story, Belririx.Masterdata.Story.Episode episode_story, Belririx.Masterdata.Story.Special special_story, Nullable<float> progress, Nullable<int> cleared, Nullable<bool> is_opened) {
			json = new StoryJson();
			json.story_type = (int)story_type;
			// A null masterdata argument becomes a null id instead of throwing, so callers pass
			// null for the kinds that do not apply.
			json.main_story = (main_story == null) ? default(Nullable<int>) : main_story.Id.Get();
			json.event_story = (event_story == null) ? default(Nullable<int>) : event_story.Id.Get();
			json.episode_story = (episode_story == null) ? default(Nullable<int>) : episode_story.Id.Get();
			json.special_story = (special_story == null) ? default(Nullable<int>) : special_story.Id.Get();
			json.progress = progress;
			json.cleared = cleared;
			json.is_opened = is_opened;
		}
		
		public Belririx.Masterdata.Story.StoryType StoryType { 
			get { return (Belririx.Masterdata.Story.StoryType)json.story_type; } 
			set { json.story_type = (int)value; }
		}
		public Belririx.Masterdata.Story.MainStory MainStory { 
			// Returns null when no id is stored, and otherwise looks the entry up on each read.
			// The setter maps null back to a null id, so clearing is allowed here, unlike in the
			// non-nullable wrappers.
			get { return (json.main_story == null) ? null : Belririx.Masterdata.Story.MainStory.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Story.MainStoryTag>.Make((int)json.main_story)); } 
			set { json.main_story = (value == null) ? default(Nullable<int>) : value.Id.Get(); }
		}
		public Belririx.Masterdata.Story.EventQuest EventStory { 
			get { return (json.event_story == null) ? null : Belririx.Masterdata.Story.EventQuest.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Story.EventQuestTag>.Make((int)json.event_story)); } 
			set { json.event_story = (value == null) ? default(Nullable<int>) : value.Id.Get(); }
		}
		public Belririx.Masterdata.Story.Episode EpisodeStory { 
			get { return (json.episode_story == null) ? null : Belririx.Masterdata.Story.Episode.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Story.EpisodeTag>.Make((int)json.episode_story)); } 
			set { json.episode_story = (value == null) ? default(Nullable<int>) : value.Id.Get(); }
		}
		public Belririx.Masterdata.Story.Special SpecialStory { 
			get { return (json.special_story == null) ? null : Belririx.Masterdata.Story.Special.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Story.SpecialTag>.Make((int)json.special_story)); } 
			set { json.special_story = (value == null) ? default(Nullable<int>) : value.Id.Get(); }
		}
		public Nullable<float> Progress { 
			get { return json.progress; } 
			set { json.progress = value; }
		}
		public Nullable<int> Cleared { 
			get { return json.cleared; } 
			set { json.cleared = value; }
		}
		public Nullable<bool> IsOpened { 
			get { return json.is_opened; } 
			set { json.is_opened = value; }
		}


		public static StoryObject FromJson(StoryJson json) {
			StoryObject obj = new StoryObject();
			obj.json = json;
			return obj;
		}
		
		public StoryJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public StoryObject Clone() {
			return StoryObject.FromJson(JsonMapper.ToObject<StoryJson>(JsonMapper.ToJson(json)));
		}
		
		/// <summary>
		/// Routes the id into the slot that matches the current StoryType and clears the other
		/// three, so StoryType must be set first. For example, StoryType = QuestType followed by
		/// SetId(12) leaves event_story = 12 and the other slots null. With any other StoryType,
		/// nothing is written.
		/// </summary>
		public void SetId(int id) {
			if (StoryType == StoryType.StoryType) SetMainStoryId(id);
			if (StoryType == StoryType.QuestType) SetEventQuestId(id);
			if (StoryType == StoryType.EpisodeType) SetEpisodeId(id);
			if (StoryType == StoryType.SpecialType) SetSpecialId(id);
		}
		/// <summary>
		/// Reads the id from the slot for the current StoryType. If that slot is null, the getter
		/// returns null and .Id throws a NullReferenceException, so the type and the slot must
		/// agree. Returns 0 for any StoryType outside the four handled.
		/// </summary>
		public int Id() {
			if (StoryType == StoryType.StoryType) return MainStory.Id.Get();
			if (StoryType == StoryType.QuestType) return EventStory.Id.Get();
			if (StoryType == StoryType.EpisodeType) return EpisodeStory.Id.Get();
			if (StoryType == StoryType.SpecialType) return SpecialStory.Id.Get();
			return 0;
		}
		/// <summary>
		/// Same dispatch as Id, with the same need for a filled slot; StoryKind.Daydra is returned
		/// for a StoryType outside the four handled.
		/// </summary>
		public Belririx.Masterdata.Story.StoryKind StoryKind() {
			if (StoryType == StoryType.StoryType) return MainStory.StoryKind;
			if (StoryType == StoryType.QuestType) return EventStory.StoryKind;
			if (StoryType == StoryType.EpisodeType) return EpisodeStory.StoryKind;
			if (StoryType == StoryType.SpecialType) return SpecialStory.StoryKind;
			return Belririx.Masterdata.Story.StoryKind.Daydra;
		}
		/// <summary>
		/// Same dispatch again; returns string.Empty when StoryType matches none of the four.
		/// </summary>
		public string TagName() {
			if (StoryType == StoryType.StoryType) return MainStory.TagName;
			if (StoryType == StoryType.QuestType) return EventStory.TagName;
			if (StoryType == StoryType.EpisodeType) return EpisodeStory.TagName;
			if (StoryType == StoryType.SpecialType) return SpecialStory.TagName;
			return string.Empty;
		}
		/// <summary>
		/// Fills the main-story slot and nulls the other three. It does not change story_type, so
		/// pair it with StoryType.StoryType, or Id and TagName will read a different slot.
		/// </summary>
		public void SetMainStoryId(Nullable<int> id) {
			json.main_story = id;
			json.event_story = default(Nullable<int>);
			json.episode_story = default(Nullable<int>);
			json.special_story = default(Nullable<int>);

		}
		/// <summary>
		/// Event-quest counterpart of SetMainStoryId; pair it with StoryType.QuestType.
		/// </summary>
		public void SetEventQuestId(Nullable<int> id) {
			json.main_story = default(Nullable<int>);
			json.event_story = id;
			json.episode_story = default(Nullable<int>);
			json.special_story = default(Nullable<int>);

		}
		/// <summary>
		/// Episode counterpart; pair it with StoryType.EpisodeType.
		/// </summary>
		public void SetEpisodeId(Nullable<int> id) {
			json.main_story = default(Nullable<int>);
			json.event_story = default(Nullable<int>);
			json.episode_story = id;
			json.special_story = default(Nullable<int>);

		}
		/// <summary>
		/// Special counterpart; pair it with StoryType.SpecialType.
		/// </summary>
		public void SetSpecialId(Nullable<int> id) {
			json.main_story = default(Nullable<int>);
			json.event_story = default(Nullable<int>);
			json.episode_story = default(Nullable<int>);
			json.special_story = id;

		}
	}
	
	/// <summary>
	/// Main-story record with required fields: story is a MainStory id, and a new record starts
	/// with progress 0, cleared 0 and is_opened false.
	/// </summary>
	public class StoryMainJson {
		
		public int story;
		public float progress;
		public int cleared;
		public bool is_opened;
		
		public StoryMainJson() {}
	}
	
	public class StoryMainObject {
		private StoryMainJson json;
		private StoryMainObject() {}
		/// <summary>
		/// story must be non-null, since only its id is kept.
		/// </summary>
		public StoryMainObject(Belririx.Masterdata.Story.MainStory story, float progress, int cleared, bool is_opened) {
			json = new StoryMainJson();
			json.story = story.Id.Get();
			json.progress = progress;
			json.cleared = cleared;
			json.is_opened = is_opened;
		}
		
		public Belririx.Masterdata.Story.MainStory Story { 
			// Looks the MainStory up from the stored id on every read; the setter keeps only
			// value.Id, so a null value throws.
			get { return Belririx.Masterdata.Story.MainStory.Get(global::Util.TaggedInt32<global::Belririx.Masterdata.Story.MainStoryTag>.Make(json.story)); } 
			set { json.story = value.Id.Get(); }
		}
		public float Progress { 
			get { return json.progress; } 
			set { json.progress = value; }
		}
		public int Cleared { 
			get { return json.cleared; } 
			set { json.cleared = value; }
		}
		public bool IsOpened { 
			get { return json.is_opened; } 
			set { json.is_opened = value; }
		}


		public static StoryMainObject FromJson(StoryMainJson json) {
			StoryMainObject obj = new StoryMainObject();
			obj.json = json;
			return obj;
		}
		
		public StoryMainJson ToJson() {
			return json;
		}
		
		public override string ToString() {
			return JsonMapper.ToJson(json);
		}
		
		public StoryMainObject Clone() {
			return StoryMainObject.FromJson(JsonMapper.ToObject<StoryMainJson>(JsonMapper.ToJson(json)));
		}
	}
}
