/*
 * Type row whose two flags LitJson reads from JSON booleans.
 */
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Loginbonus_type {
    class LoginBonusTypeJson
    {
        public int id;
        public string name;
        public bool is_loop;
        public bool is_reset_nologin;
    }
}
