namespace Belririx.Masterdata.Scenario
{
    // シナリオマスタ

    class ScenarioJson
    {
        /// <summary>
        /// The field names must match the JSON keys for LitJson mapping to work.
        /// </summary>
        public int id; // シナリオID
        public int scenario_type; // シナリオタイプ
        public int? scenario_sub_type; // シナリオサブタイプ(ユニット用フラグ)
        public string scenario_tag; // シナリオタグ
        public string scenario_name; // シナリオ名(管理画面用)
        public int? chapter; // 章
        public int? character; // キャラクター
        /// <summary>
        /// Not nullable, so an absent key gives zero.
        /// </summary>
        public int timezone; // 時間登録
        /// <summary>
        /// An absent key leaves this false.
        /// </summary>
        public bool pre_display; // プロローグシナリオに表示するフラグ
        public int? daydra_type; // ダイドラタイプ
        public int? daydra_sub_item; // ダイドラアイテム掛け合わせサブアイテム
        public int? daydra_item_quantity; // ダイドラアイテム掛け合わせ必要個数
        public int? daydra_gokigen_level; // ダイドラ機嫌レベル条件
        /// <summary>
        /// A count of months when set, and null when the key is absent.
        /// </summary>
        public int? vacance_number; // 長期休暇コマンド開放期間(月)
        public string condition_title; // 条件書き文
    }
}
