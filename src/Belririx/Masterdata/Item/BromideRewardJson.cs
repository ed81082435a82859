using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Item {
    /// <summary>
    /// Raw bromide reward row; its fields map one-to-one to the JSON keys.
    /// Field names must match the JSON keys exactly, because LitJson maps them by name.
    /// </summary>
    class BromideRewardJson {
        public int id;
        public int max_act;
        public int act_reduce_time;
        public int max_gokigen_point;
        public int max_cost;
        public int lover_up;
    }
}
