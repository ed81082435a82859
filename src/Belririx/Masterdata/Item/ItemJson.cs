/*
 * Field-for-field shape of one item entry as LitJson maps it. product_type, category and place
 * hold the raw integers that Item casts to enums.
 */
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Item {
    class ItemJson
    {
        public int id;
        public string name;
        public string description;
        public string image_name;
        public int rarity;
        public int product_type;
        public int category;
        public int place;
        public int possession_limit;
        public string commentary;
        public string param1;
        public string param2;
        public int gacha_group1_weight;
        public int gacha_group2_weight;
        public int gacha_group3_weight;
        public int gacha_group4_weight;
        public int gacha_group5_weight;
    }
}
