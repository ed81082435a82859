/*
 * Wraps the rows of the episode story master, whose columns match the main story and event quest
 * masters. Load parses the downloaded resource once, on the first Get or All, and keeps a static
 * array and a dictionary keyed by id. Properties return the stored columns, converting only the
 * story kind and the optional reward type to enums. Start and end dates stay strings, and the four
 * start-condition columns are plain ints with no lookup made here.
 */
using System.Linq;

namespace Belririx.Masterdata.Story
{
    // ストーリー(木の上)
    public class Episode
    {
        EpisodeJson json;
        Episode(EpisodeJson json)
        {
            this.json = json;
        }

        /// <summary>EpisodeID</summary>
        public Util.TaggedInt32<EpisodeTag> Id
        {
            get { return Util.TaggedInt32<EpisodeTag>.Make(json.id); }
        }

        /// <summary>ルートエピソードタグ</summary>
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
            // Cast without validation, so unknown kinds pass through as unnamed enum values.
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
                // An empty reward type stays null.
                return value.HasValue
                    ? (Belririx.Masterdata.Reward.RewardType?)value.Value
                    : null;
            }
        }

        /// <summary>報酬ID</summary>
        public string RewardId
        {
            // The reward id is kept as a string, unlike the int reward ids elsewhere; it is not
            // converted here.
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
            // A plain int; this class resolves it against no other master.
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
            // Returned as the raw string, so its format is whatever the data holds; nothing parses
            // it here.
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
            // Guard against reparsing on later calls.
            if (Episode.staticArray != null) return;
            // MainStory.LoadEpisode also parses this same resource into its own cache, so the two
            // hold separate objects.
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/Episode");
            var json = LitJson.JsonMapper.ToObject<EpisodeJson[]>(text);
            staticArray = json.Select(x => new Episode(x)).ToArray();
            // Duplicate ids throw ArgumentException from ToDictionary.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static Episode[] staticArray;
        static System.Collections.Generic.Dictionary<int, Episode> staticDict;

        public static Episode Get(Util.TaggedInt32<EpisodeTag> id)
        {
            Load();
            // A missing id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static Episode[] All()
        {
            Load();
            // Callers share the cached array instance.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public Episode Clone()
        {
            // The JSON round trip gives the clone its own backing row.
            return new Episode(LitJson.JsonMapper.ToObject<EpisodeJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
