/*
 * Mission row as LitJson fills it. target_id, next_mission, reward_type and reward_id may be null,
 * while mission_condition, need_value and reward_value are always ints.
 */
using System;
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Mission {
    class MissionJson
    {
        public int id;
        public int mission_condition;
        public System.Nullable<int> target_id;
        public int need_value;
        public System.Nullable<int> next_mission;
        public System.Nullable<int> reward_type;
        public System.Nullable<int> reward_id;
        public int reward_value;
        public string description;
    }
}
