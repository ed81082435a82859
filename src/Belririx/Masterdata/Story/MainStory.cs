/*
 * Wraps rows of the main story master and reuses the same wrapper for the event quest, episode and
 * special resources. Each source has its own lazily filled static cache. Load fills the main array
 * and dictionary and LoadEventQuest fills an array and dictionary, while LoadEpisode and
 * LoadSpecial fill arrays only. Id lookup therefore exists just for main stories and event quests.
 * EnumAll forces all four loads and hands each row to a callback, with a StoryType naming its
 * source.
 */
using System;
using LitJson;
using Util;
using Belririx.Masterdata.Reward;
using System.Linq;

namespace Belririx.Masterdata.Story
{
    // ストーリー(魔神語り)
	/// <summary>
	/// Read-only wrapper over one row of story JSON; the same row shape also backs the event quest,
	/// episode and special battle tables.
	/// </summary>
    public class MainStory
    {
        /// <summary>
        /// The parsed row is the only instance state, whichever of the four resources it came from.
        /// </summary>
        MainStoryJson json;
        MainStory(MainStoryJson json)
        {
            this.json = json;
        }

        /// <summary>MainStoryID</summary>
        public Util.TaggedInt32<MainStoryTag> Id
        {
            get { return Util.TaggedInt32<MainStoryTag>.Make(json.id); }
        }

        /// <summary>ルートメインストーリータグ</summary>
        public string RootTag
        {
            get { return json.root_tag; }
        }

        /// <summary>ストーリー番号</summary>
        public string Cid
        {
            get { return json.cid; }
        }

        /// <summary>タイトル</summary>
        public string Title
        {
            get { return json.title; }
        }

        /// <summary>権利表記文言</summary>
        public string SubTitle
        {
            get { return json.sub_title; }
        }

        /// <summary>ストーリーサブ画像</summary>
        public string Ext1
        {
            get { return json.ext1; }
        }

        /// <summary>ストーリー種別</summary>
        public StoryKind StoryKind
        {
            // Cast without range checking.
            get { return (StoryKind)json.story_kind; }
        }

        /// <summary>表示順</summary>
        public int Order
        {
            get { return json.order; }
        }

        /// <summary>管理画面名</summary>
        public string TagName
        {
            get { return json.tag_name; }
        }

        /// <summary>顔アイコン</summary>
        public string FaceIcon
        {
            get { return json.face_icon; }
        }

        /// <summary>報酬</summary>
        public Belririx.Masterdata.Reward.RewardType? RewardType
        {
            get
            {
                var value = json.reward_type;
                // An absent reward type stays null instead of defaulting to an enum member.
                return value.HasValue
                    ? (Belririx.Masterdata.Reward.RewardType?)value.Value
                    : null;
            }
        }

        /// <summary>報酬ID</summary>
        public string RewardId
        {
            get { return json.reward_id; }
        }

        /// <summary>報酬数</summary>
        public int? RewardValue
        {
            get { return json.reward_value; }
        }

        /// <summary>報酬アイコン</summary>
        public string RewardIcon
        {
            get { return json.reward_icon; }
        }

        /// <summary>開始条件NORMAL</summary>
        public int ConditionNormal
        {
            // An int column; this class does not resolve it against any master.
            get { return json.condition_normal; }
        }

        /// <summary>開始条件HARD</summary>
        public int Condition1
        {
            get { return json.condition_1; }
        }

        /// <summary>開始条件NIGHTMARE</summary>
        public int Condition2
        {
            get { return json.condition_2; }
        }

        /// <summary>開始条件PRIDE</summary>
        public int Condition3
        {
            get { return json.condition_3; }
        }

        /// <summary>開始日時</summary>
        public string StartDate
        {
            // Stored and returned as a string with no date parsing.
            get { return json.start_date; }
        }

        /// <summary>終了日時</summary>
        public string EndDate
        {
            get { return json.end_date; }
        }

        /// <summary>条件文言</summary>
        public string Condition
        {
            get { return json.condition; }
        }

        /// <summary>メール送信用タイトル</summary>
        public string MailTitle
        {
            get { return json.mail_title; }
        }

        /// <summary>メール送信用本文</summary>
        public string MailDescription
        {
            get { return json.mail_description; }
        }

        static void Load()
        {
            // The array null-check keeps the main resource to a single parse.
            if (MainStory.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/MainStory");
            var json = LitJson.JsonMapper.ToObject<MainStoryJson[]>(text);
            staticArray = json.Select(x => new MainStory(x)).ToArray();
            // Duplicate ids in the main resource throw ArgumentException here.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static MainStory[] staticArray;
        static System.Collections.Generic.Dictionary<int, MainStory> staticDict;

        public static MainStory Get(Util.TaggedInt32<MainStoryTag> id)
        {
            Load();
            // A missing id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static MainStory[] All()
        {
            Load();
            // Returns the shared cached array.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public MainStory Clone()
        {
            // The JSON round trip gives the clone its own backing row.
            return new MainStory(LitJson.JsonMapper.ToObject<MainStoryJson>(LitJson.JsonMapper.ToJson(json)));
        }
    
		/// <summary>
		/// This cache is distinct from the EventQuest class's own cache, so the same rows exist
		/// twice as different objects.
		/// </summary>
		static MainStory[] staticArrayEventQuest;

		static void LoadEventQuest() {
			if (staticArrayEventQuest != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/EventQuest");
			// Parsed with MainStoryJson because the event quest rows use the same column names. Id
			// on these wrappers is typed MainStoryTag even though the number is an event quest id.
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			staticArrayEventQuest = json_array.Select(x => { return new MainStory(x); }).ToArray();
			// Duplicate event quest ids throw ArgumentException during this load.
			staticDictEventQuest = staticArrayEventQuest.ToDictionary(x => { return x.Id.Get(); });
		}

		static MainStory[] staticArrayEpisode;

		static void LoadEpisode() {
			// Guard so the episode resource is parsed once.
			if (staticArrayEpisode != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Episode");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			// No dictionary is built, so episode rows are only reachable by scanning
			// AllEpisodeStory.
			staticArrayEpisode = json_array.Select(x => { return new MainStory(x); }).ToArray();
		}

		static MainStory[] staticArraySpecial;

		static void LoadSpecial() {
			// Guard so the special resource is parsed once.
			if (staticArraySpecial != null) return;
			string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Special");
			var json_array = JsonMapper.ToObject<MainStoryJson[]>(text);
			// Like episodes, special rows get an array only and no id lookup.
			staticArraySpecial = json_array.Select(x => { return new MainStory(x); }).ToArray();
		}

		/// <summary>
		/// Filled by LoadEventQuest and read only by GetEventQuest.
		/// </summary>
		static System.Collections.Generic.Dictionary<int, MainStory> staticDictEventQuest;

		/// <summary>
		/// Callers must wrap event quest ids in MainStoryTag; an unknown id throws
		/// KeyNotFoundException.
		/// </summary>
		public static MainStory GetEventQuest(TaggedInt32<MainStoryTag> id) { LoadEventQuest(); return staticDictEventQuest[id.Get()]; }
		public static MainStory[] AllEventQuest() { LoadEventQuest(); return staticArrayEventQuest; }
		/// <summary>
		/// Returns the shared cached array for episodes.
		/// </summary>
		public static MainStory[] AllEpisodeStory() { LoadEpisode(); return staticArrayEpisode; }
		public static MainStory[] AllSpecialBattle() { LoadSpecial(); return staticArraySpecial; }

		/// <summary>
		/// Visits main, event quest, episode and special rows in that order, each in file order.
		/// For example, 3 main and 2 event quest rows give 3 StoryType calls, then 2 QuestType
		/// calls. The first call triggers all four loads, so a failing resource throws here.
		/// </summary>
		static public void EnumAll(Action<StoryType, MainStory> act)
		{
			foreach (var i in All()) act(StoryType.StoryType, i);
			foreach (var i in AllEventQuest()) act(StoryType.QuestType, i);
			foreach (var i in AllEpisodeStory()) act(StoryType.EpisodeType, i);
			foreach (var i in AllSpecialBattle()) act(StoryType.SpecialType, i);
		}
    }
}
