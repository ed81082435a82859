/*
 * Holds a character's progress and stats as a flat record of ints that LitJson can serialise, and
 * exposes them through typed properties. The character and chapter are kept as raw ids and
 * resolved through tagged master-data lookups on each read, and lovers is kept as the enum's
 * integer value. FromJson and ToJson share the record rather than copy it, so callers holding
 * either one see the same changes. Clone is the one path here that yields an independent copy.
 */
using LitJson;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Character;

namespace Belririx.Api.Models.Character
{
    /// <summary>
    /// LitJson maps public fields by name, so these field names are the JSON keys and renaming one
    /// changes the serialized form.
    /// </summary>
    public class CharacterJson
    {
        public int character;
        public int level;
        public int exp;
        /// <summary>
        /// Integer form of the Lovers enum; a value that no enum member defines still round-trips
        /// unchanged through the Lovers property.
        /// </summary>
        public int lovers;
        public int chapter;
        public int gokigen_level;
        public int gokigen_point;
        public int hp;
        public int atk;
        public int defense;
        public int heal;
        public int agi;
        /// <summary>
        /// Buff values are kept apart from the base hp, atk, defense, heal and agi fields, and
        /// nothing in this class combines the two.
        /// </summary>
        public int buff_hp;
        public int buff_atk;
        public int buff_defense;
        public int buff_heal;
        public int buff_agi;
        public int love2_level;
        public int love2_exp;
        public int max_deck_cost;
    }

    public class CharacterObject
    {
        CharacterJson json;
        private CharacterObject() { }

        /// <summary>
        /// Each argument is written straight into a new record with no range checks; the character
        /// and chapter are reduced to their ids and lovers to its integer.
        /// </summary>
        public CharacterObject(
            Belririx.Masterdata.Character.Character character,
            int level,
            int exp,
            Belririx.Masterdata.Scenario.Lovers lovers,
            Belririx.Masterdata.Scenario.Chapter chapter,
            int gokigen_level,
            int gokigen_point,
            int hp,
            int atk,
            int defense,
            int heal,
            int agi,
            int buff_hp,
            int buff_atk,
            int buff_defense,
            int buff_heal,
            int buff_agi,
            int love2_level,
            int love2_exp,
            int max_deck_cost)
        {
            this.json = new CharacterJson();
            this.json.character = character.Id.Get();
            this.json.level = level;
            this.json.exp = exp;
            // The cast keeps the enum's underlying integer, so a member whose value is 2 is stored
            // as 2.
            this.json.lovers = (int)lovers;
            this.json.chapter = chapter.Id.Get();
            this.json.gokigen_level = gokigen_level;
            this.json.gokigen_point = gokigen_point;
            this.json.hp = hp;
            this.json.atk = atk;
            this.json.defense = defense;
            this.json.heal = heal;
            this.json.agi = agi;
            this.json.buff_hp = buff_hp;
            this.json.buff_atk = buff_atk;
            this.json.buff_defense = buff_defense;
            this.json.buff_heal = buff_heal;
            this.json.buff_agi = buff_agi;
            this.json.love2_level = love2_level;
            this.json.love2_exp = love2_exp;
            this.json.max_deck_cost = max_deck_cost;
        }

        /// <summary>
        /// Setting stores only value.Id, so a later read returns whatever the lookup yields for
        /// that id rather than the object that was assigned.
        /// </summary>
        public Belririx.Masterdata.Character.Character Character
        {
            get { return Belririx.Masterdata.Character.Character.Get(global::Util.TaggedInt32<CharacterTag>.Make(json.character)); }
            set { json.character = value.Id.Get(); }
        }

        public int Level
        {
            get { return json.level; }
            set { json.level = value; }
        }

        public int Exp
        {
            get { return json.exp; }
            set { json.exp = value; }
        }

        public Belririx.Masterdata.Scenario.Lovers Lovers
        {
            // The cast does no check, so any integer read from JSON comes back as a Lovers value
            // even when no member matches it.
            get { return (Belririx.Masterdata.Scenario.Lovers)json.lovers; }
            set { json.lovers = (int)value; }
        }

        public Belririx.Masterdata.Scenario.Chapter Chapter
        {
            get { return Belririx.Masterdata.Scenario.Chapter.Get(global::Util.TaggedInt32<ChapterTag>.Make(json.chapter)); }
            set { json.chapter = value.Id.Get(); }
        }

        public int GokigenLevel
        {
            get { return json.gokigen_level; }
            set { json.gokigen_level = value; }
        }

        public int GokigenPoint
        {
            get { return json.gokigen_point; }
            set { json.gokigen_point = value; }
        }

        public int Hp
        {
            get { return json.hp; }
            set { json.hp = value; }
        }

        public int Atk
        {
            get { return json.atk; }
            set { json.atk = value; }
        }

        public int Defense
        {
            get { return json.defense; }
            set { json.defense = value; }
        }

        public int Heal
        {
            get { return json.heal; }
            set { json.heal = value; }
        }

        public int Agi
        {
            get { return json.agi; }
            set { json.agi = value; }
        }

        public int BuffHp
        {
            get { return json.buff_hp; }
            set { json.buff_hp = value; }
        }

        public int BuffAtk
        {
            get { return json.buff_atk; }
            set { json.buff_atk = value; }
        }

        public int BuffDefense
        {
            get { return json.buff_defense; }
            set { json.buff_defense = value; }
        }

        public int BuffHeal
        {
            get { return json.buff_heal; }
            set { json.buff_heal = value; }
        }

        public int BuffAgi
        {
            get { return json.buff_agi; }
            set { json.buff_agi = value; }
        }

        public int Love2Level
        {
            get { return json.love2_level; }
            set { json.love2_level = value; }
        }

        public int Love2Exp
        {
            get { return json.love2_exp; }
            set { json.love2_exp = value; }
        }

        public int MaxDeckCost
        {
            get { return json.max_deck_cost; }
            set { json.max_deck_cost = value; }
        }

        /// <summary>
        /// The record passed in becomes this object's backing store, so later edits to that record
        /// change this object too.
        /// </summary>
        public static CharacterObject FromJson(CharacterJson json)
        {
            var obj = new CharacterObject();
            obj.json = json;
            return obj;
        }

        /// <summary>
        /// Returns the live record rather than a copy, so changes made to it alter this object.
        /// </summary>
        public CharacterJson ToJson()
        {
            return this.json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(this.json);
        }

        public CharacterObject Clone()
        {
            // A round trip through JSON text yields a deep copy, and since every field is an int
            // nothing is lost on the way.
            return CharacterObject.FromJson(JsonMapper.ToObject<CharacterJson>(JsonMapper.ToJson(this.json)));
        }
    }
}
