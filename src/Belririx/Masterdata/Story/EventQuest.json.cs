namespace Belririx.Masterdata.Story
{
    // ストーリー(星空)

    class EventQuestJson
    {
        /// <summary>
        /// The field names must match the JSON keys exactly for LitJson mapping.
        /// </summary>
        public int id; // EventQuestID
        public string root_tag; // ルートクエストタグ
        public string cid; // ストーリー番号
        public string title; // タイトル
        public string sub_title; // 権利表記文言
        public string ext1; // ストーリーサブ画像
        public int story_kind; // ストーリー種別
        public int order; // 表示順
        public string tag_name; // 管理画面名
        public string face_icon; // 顔アイコン
        public int? reward_type; // 報酬
        /// <summary>
        /// A string here, while reward_type and reward_value are nullable ints.
        /// </summary>
        public string reward_id; // 報酬ID
        public int? reward_value; // 報酬数
        public string reward_icon; // 報酬アイコン
        /// <summary>
        /// These four are plain ints, so an absent key gives zero.
        /// </summary>
        public int condition_normal; // 開始条件NORMAL
        public int condition_1; // 開始条件HARD
        public int condition_2; // 開始条件NIGHTMARE
        public int condition_3; // 開始条件PRIDE
        /// <summary>
        /// The dates stay strings and are not parsed on load.
        /// </summary>
        public string start_date; // 開始日時
        public string end_date; // 終了日時
        public string condition; // 条件文言
        public string mail_title; // メール送信用タイトル
        public string mail_description; // メール送信用本文
    }
}
