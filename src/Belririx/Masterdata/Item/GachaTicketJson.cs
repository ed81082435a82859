/*
 * Plain record that LitJson fills by matching each public field name to a key in the JSON object.
 */
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Item {
    class GachaTicketJson
    {
        public int id;
        public string name;
        public int gacha_group1_weight;
        public int gacha_group2_weight;
        public int gacha_group3_weight;
        public int gacha_group4_weight;
        public int gacha_group5_weight;
    }
}
