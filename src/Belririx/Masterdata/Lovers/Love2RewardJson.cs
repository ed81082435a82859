/*
 * Raw reward row. The three reward fields are nullable so a row may omit its reward, and
 * receive_limit_type is a plain int that Love2Reward casts to an enum.
 */
using System;
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Lovers {
    class Love2RewardJson
    {
        public int id;
        public string cid;
        public int level;
        public string title;
        public string text;
        public System.Nullable<int> reward_type;
        public System.Nullable<int> reward_id;
        public System.Nullable<int> reward_value;
        public string reward_icon;
        public int receive_limit_type;
        public string mail_title;
        public string mail_description;
    }
}
