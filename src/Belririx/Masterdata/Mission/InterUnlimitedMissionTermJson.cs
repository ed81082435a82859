/*
 * Join row holding a term id and a mission id, both plain ints.
 */
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Mission {
    class InterUnlimitedMissionTermJson
    {
        public int id;
        public int unlimited_mission_term;
        public int mission;
        public string description;
    }
}
