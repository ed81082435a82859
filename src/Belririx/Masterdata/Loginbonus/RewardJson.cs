/*
 * Login bonus reward row. reward_type, reward_id and reward_value are nullable, so JSON nulls
 * deserialize into them, while days is a plain int.
 */
using System;
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Loginbonus {
    class RewardJson
    {
        public int id;
        public int loginbonus;
        public int days;
        public System.Nullable<int> reward_type;
        public System.Nullable<int> reward_id;
        public System.Nullable<int> reward_value;
        public string mail_title;
        public string mail_description;
    }
}
