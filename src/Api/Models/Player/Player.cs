/*
 * Wraps a PlayerJson record, whose public fields are what LitJson reads and writes, in a
 * PlayerObject whose properties read and write those fields directly. FromJson and ToJson hand the
 * same record in and out without copying, so a wrapper and its record see each other's changes.
 * Clone makes a separate copy by a JSON round trip.
 */
using LitJson;
using Util;

namespace Api.Models.Player
{
    /// <summary>
    /// プレイヤー
    /// </summary>
    public class PlayerJson
    {
        /// <summary>
        /// プレイヤー名
        /// </summary>
        public string name;

        /// <summary>
        /// 短縮番号
        /// </summary>
        public string short_number;

        /// <summary>
        /// マネー
        /// </summary>
        public int money;

        /// <summary>
        /// BIRTHDAY
        /// </summary>
        public string birthday;
    }

    public class PlayerObject
    {
        private PlayerJson json;

        /// <summary>
        /// Only FromJson uses this, and it sets json at once; until then the record is null and
        /// every property would throw.
        /// </summary>
        private PlayerObject() { }

        /// <summary>
        /// イミュータブルのプレイヤーオブジェクトを作る
        /// </summary>
        public PlayerObject(string name, string short_number, int money, string birthday)
        {
            json = new PlayerJson();
            json.name = name;
            json.short_number = short_number;
            json.money = money;
            json.birthday = birthday;
        }

        // プレイヤー名

        public string Name
        {
            get { return json.name; }
            set { json.name = value; }
        }

        // 短縮番号

        public string ShortNumber
        {
            get { return json.short_number; }
            set { json.short_number = value; }
        }

        // マネー

        public int Money
        {
            get { return json.money; }
            set { json.money = value; }
        }

        // BIRTHDAY

        public string Birthday
        {
            get { return json.birthday; }
            set { json.birthday = value; }
        }

        public static PlayerObject FromJson(PlayerJson json)
        {
            var obj = new PlayerObject();

            // Keeps the caller's record itself, so later edits to that record show through this
            // object.
            obj.json = json;

            return obj;
        }

        public PlayerJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public PlayerObject Clone()
        {
            // Serializes and parses back, giving a new record with equal field values that shares
            // nothing with this one.
            return FromJson(JsonMapper.ToObject<PlayerJson>(JsonMapper.ToJson(json)));
        }
    }
}
