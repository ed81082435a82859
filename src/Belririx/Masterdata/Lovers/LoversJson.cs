/*
 * Lovers row as LitJson parses it. reward_id is a string here, while reward_type and reward_value
 * are nullable ints.
 */
using System;
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Lovers {
    class LoversJson
    {
        public int id;
        public string cid;
        public string title;
        public string text;
        public System.Nullable<int> reward_type;
        public string reward_id;
        public System.Nullable<int> reward_value;
        public string reward_icon;
        public int receive_limit_type;
    }
}
