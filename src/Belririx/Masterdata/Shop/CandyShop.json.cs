namespace Belririx.Masterdata.Shop
{
    // キャンディショップ

    class CandyShopJson
    {
        /// <summary>
        /// The field names must match the JSON keys; an absent key gives zero.
        /// </summary>
        public int id; // キャンディショップID
        public int price; // 価格
        public int candy; // キャンディ
        public int reward; // 報酬
    }
}
