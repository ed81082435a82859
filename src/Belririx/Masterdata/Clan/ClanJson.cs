/*
 * Declares the raw row shapes of two clan master tables, with no behaviour of their own. A JSON
 * reader fills the fields by name, so ClanJson follows the snake_case keys of its table and
 * ClanBoostJson follows camelCase keys. Changing a field name therefore changes which key it
 * reads.
 */
namespace Belririx.Masterdata.Clan
{
    /// <summary>
    /// One row of the unit master data, as LitJson reads it: the field names are the JSON keys.
    /// </summary>
    internal class ClanJson
    {
        public int id;
        public string name;
        public string short_name;
        public string description;
        public int rarity;
        public int element;
        public int deck_cost;
        public string atk_effect;
        public int compose_base_value;
        public int sell_base_value;
        public int max_level;
        public int initial_hp;
        public int max_hp;
        public int hp_expression;
        public int initial_attack;
        public int max_attack;
        public int attack_expression;
        public int initial_defense;
        public int max_defense;
        public int defense_expression;
        public int initial_heal;
        public int max_heal;
        public int heal_expression;
        public int initial_dex;
        public int max_dex;
        public int dex_expression;
        public int active_skill;
        public int passive_skill;
        public int stance_type_id;
        public int ball_drop;
        public int specialty;
        /// <summary>
        /// Because this field is nullable, it stays null when the JSON value is null, unlike the
        /// plain int fields.
        /// </summary>
        public int? evolved_clan;
        /// <summary>
        /// There are five separate weight keys, one per numbered gacha group, rather than a single
        /// array.
        /// </summary>
        public int gacha_group1_weight;
        public int gacha_group2_weight;
        public int gacha_group3_weight;
        public int gacha_group4_weight;
        public int gacha_group5_weight;
    }

    /// <summary>
    /// One row of the unit boost master data.
    /// </summary>
    internal class ClanBoostJson
    {
        public int id;
        public string cid;
        public int chapter;
        public int specialId;
        public int boostNumber;
        public string boostName;
        public int numClans;
        public int requireClans;
        /// <summary>
        /// There are exactly five fixed clan id slots. numClans and requireClans are separate
        /// counts stored alongside them.
        /// </summary>
        public int clanId1;
        public int clanId2;
        public int clanId3;
        public int clanId4;
        public int clanId5;
        public string kind;
        public int param;
        public string eventTag;
        public string description;
        public string kindDescription;
    }
}
