/*
 * Wraps the rows of the event quest story master, which has the same column set as the main story
 * and episode masters. On the first Get or All, Load parses the downloaded resource once and keeps
 * a static array plus a dictionary keyed by id. Getters return stored values and convert only the
 * story kind and optional reward type to enums. Dates stay strings and the four start-condition
 * ids stay ints.
 */
using System.Linq;

namespace Belririx.Masterdata.Story
{
    // ストーリー(星空)
    public class EventQuest
    {
        /// <summary>
        /// The parsed row is the only instance state.
        /// </summary>
        EventQuestJson json;
        EventQuest(EventQuestJson json)
        {
            this.json = json;
        }

        /// <summary>EventQuestID</summary>
        public Util.TaggedInt32<EventQuestTag> Id
        {
            get { return Util.TaggedInt32<EventQuestTag>.Make(json.id); }
        }

        /// <summary>ルートクエストタグ</summary>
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
            // The cast does not check range; unknown values pass through.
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
                // A missing reward type column yields null.
                return value.HasValue
                    ? (Belririx.Masterdata.Reward.RewardType?)value.Value
                    : null;
            }
        }

        /// <summary>報酬ID</summary>
        public string RewardId
        {
            // Kept as a string, with no conversion to a numeric id here.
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
            // Plain int, not resolved to any other master by this class.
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
            // Raw string; not parsed into a date here.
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
            // Guard so the resource is parsed once.
            if (EventQuest.staticArray != null) return;
            // MainStory.LoadEventQuest reads this same resource into its own array and dictionary,
            // separate from these.
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Story/EventQuest");
            var json = LitJson.JsonMapper.ToObject<EventQuestJson[]>(text);
            staticArray = json.Select(x => new EventQuest(x)).ToArray();
            // Two rows sharing an id make the first load throw.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static EventQuest[] staticArray;
        static System.Collections.Generic.Dictionary<int, EventQuest> staticDict;

        public static EventQuest Get(Util.TaggedInt32<EventQuestTag> id)
        {
            Load();
            // An unknown id throws KeyNotFoundException.
            return staticDict[id.Get()];
        }

        public static EventQuest[] All()
        {
            Load();
            // Returns the shared array, not a copy.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public EventQuest Clone()
        {
            // Serializes and reparses the row, so the clone has an independent backing object.
            return new EventQuest(LitJson.JsonMapper.ToObject<EventQuestJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
