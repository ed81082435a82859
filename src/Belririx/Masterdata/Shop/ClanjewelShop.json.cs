namespace Belririx.Masterdata.Shop
{
    // クラン・ジュエルショップ

    class ClanjewelShopJson
    {
        /// <summary>
        /// The field names must match the JSON keys exactly.
        /// </summary>
        public int id; // クランジュエルショップID
        public int price; // 価格
        public int reward_type; // 報酬種別
        public int reward_id; // 報酬ID
        public int reward; // 報酬
        public int exchange_count; // 交換可能回数
        /// <summary>
        /// Null when the key is absent, so no reset period applies.
        /// </summary>
        public int? clanjewel_reset_type; // クランジュエル回数リセット期間
        /// <summary>
        /// Kept as an int flag rather than a bool.
        /// </summary>
        public int is_list_up; // PLATINAトレードで1枚目の交換対象リストに含まれたかどうか
    }
}
