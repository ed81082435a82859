/*
 * JSON shape of a login bonus, where bonus_type is an id into the login bonus type table.
 */
using System;
using Json = LitJson.JsonMapper;

namespace Belririx.Masterdata.Loginbonus {
    class LoginbonusJson
    {
        public int id;
        public string name;
        public int bonus_type;
        public System.DateTime start_at;
        public System.DateTime end_at;
    }
}
