namespace Belririx.Masterdata.Scenario
{
    // 開始条件

    class OpeningConditionJson
    {
        /// <summary>
        /// The field names must match the JSON keys exactly for LitJson to fill them.
        /// </summary>
        public int id; // 開始条件ID
        public int scenario; // シナリオ
        public int opening_condition_type; // 開始条件タイプ
        /// <summary>
        /// Nullable fields stay null when the key is absent; plain ints fall back to zero.
        /// </summary>
        public int? item; // アイテム
        public int? already_read_scenario; // 既読シナリオ
        public string player_flag; // プレイヤーフラグ
        public string character_flag; // キャラクターフラグ
        public int? battle; // バトル
        public int? comparer_type; // 比較演算子タイプ
        public int? comparer_value; // 比較値
        /// <summary>
        /// Parsed by LitJson into a DateTime, unlike the string dates used in the story tables.
        /// </summary>
        public System.DateTime? comparer_datetime; // 比較時間
    }
}
