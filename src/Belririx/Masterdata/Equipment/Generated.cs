/*
 * Holds equipment master data: EquipmentJson describes the raw shape of an equipment row, and
 * SellClanjewel and SellMoneyRatio wrap small rows that each carry an id, a rarity and either an
 * int value or a float ratio. Each wrapper loads its whole table once, on the first call to Get or
 * All, by reading a named text resource and parsing it with LitJson. It then serves every later
 * lookup from two static caches: an array in resource order and a dictionary keyed by the raw id.
 * Callers need no setup call, because every public static entry point runs Load first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belririx.Masterdata.Equipment {
    /// <summary>
    /// Raw equipment row whose field names must equal the JSON keys for LitJson to fill them. Most
    /// stats come as an initial, max and expression triple, first as ints for hp, attack, defense
    /// and heal, then as float ratios for the same four. The row ends with five gacha group
    /// weights.
    /// </summary>
    class EquipmentJson {
        public int id;
        public string name;
        public string description;
        public int rarity;
        public int slot;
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
        public float initial_hp_ratio;
        public float max_hp_ratio;
        public int hp_ratio_expression;
        public float initial_attack_ratio;
        public float max_attack_ratio;
        public int attack_ratio_expression;
        public float initial_defense_ratio;
        public float max_defense_ratio;
        public int defense_ratio_expression;
        public float initial_heal_ratio;
        public float max_heal_ratio;
        public int heal_ratio_expression;
        public int gacha_group1_weight;
        public int gacha_group2_weight;
        public int gacha_group3_weight;
        public int gacha_group4_weight;
        public int gacha_group5_weight;
    }
}
namespace Belririx.Masterdata.Equipment {
    class SellClanjewelJson {
        public int id;
        public int rarity;
        public int value;
    }
}

namespace Belririx.Masterdata.Equipment {
    public class SellClanjewel {
        /// <summary>
        /// The only instance state; every property reads straight from this row on each access and
        /// caches nothing.
        /// </summary>
        SellClanjewelJson json;

        /// <summary>
        /// Private, so instances are only created by Load and Clone.
        /// </summary>
        SellClanjewel(SellClanjewelJson json) {
            this.json = json;
        }

        /// <summary>
        /// Builds a fresh tagged id from the raw int on every read; Get takes the same tagged type
        /// and unwraps it with Get() to index the dictionary.
        /// </summary>
        public Util.TaggedInt32<SellClanjewelTag> Id {
            get {
                return Util.TaggedInt32<SellClanjewelTag>.Make(json.id);
            }
        }

        public int Rarity {
            get {
                return json.rarity;
            }
        }

        public int Value {
            get {
                return json.value;
            }
        }

        /// <summary>
        /// A null staticArray means the table is not loaded yet; Load tests only this field.
        /// </summary>
        static SellClanjewel[] staticArray;
        /// <summary>
        /// Maps each raw id to the same instances held in staticArray, so Get and All hand out
        /// identical objects.
        /// </summary>
        static Dictionary<int, SellClanjewel> staticDict;

        /// <summary>
        /// Returns at once after the first successful load. ToDictionary throws ArgumentException
        /// if two rows share an id. The array is filled before the dictionary is built.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Equipment/SellClanjewel");
            var array = LitJson.JsonMapper.ToObject<SellClanjewelJson[]>(json);
            staticArray = array.Select(x => new SellClanjewel(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        /// <summary>
        /// Throws KeyNotFoundException when no row has the id, instead of returning null.
        /// </summary>
        public static SellClanjewel Get(Util.TaggedInt32<SellClanjewelTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        /// <summary>
        /// Returns the cached array itself rather than a copy, so replacing an element in it
        /// changes what every later All caller sees.
        /// </summary>
        public static SellClanjewel[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        /// <summary>
        /// Deep-copies by serializing the row to JSON and parsing it back. The copy is not added to
        /// either cache.
        /// </summary>
        public SellClanjewel Clone() {
            return new SellClanjewel(LitJson.JsonMapper.ToObject<SellClanjewelJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Equipment {
    class SellMoneyRatioJson {
        public int id;
        public int rarity;
        public float ratio;
    }
}

namespace Belririx.Masterdata.Equipment {
    /// <summary>
    /// Same lazy load and cache pattern as SellClanjewel, over its own resource, with a float Ratio
    /// where SellClanjewel has an int Value.
    /// </summary>
    public class SellMoneyRatio {
        SellMoneyRatioJson json;

        SellMoneyRatio(SellMoneyRatioJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<SellMoneyRatioTag> Id {
            get {
                return Util.TaggedInt32<SellMoneyRatioTag>.Make(json.id);
            }
        }

        public int Rarity {
            get {
                return json.rarity;
            }
        }

        public float Ratio {
            get {
                return json.ratio;
            }
        }

        static SellMoneyRatio[] staticArray;
        static Dictionary<int, SellMoneyRatio> staticDict;

        /// <summary>
        /// Each table keeps separate statics, so loading this table does not load SellClanjewel.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Equipment/SellMoneyRatio");
            var array = LitJson.JsonMapper.ToObject<SellMoneyRatioJson[]>(json);
            staticArray = array.Select(x => new SellMoneyRatio(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static SellMoneyRatio Get(Util.TaggedInt32<SellMoneyRatioTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static SellMoneyRatio[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public SellMoneyRatio Clone() {
            return new SellMoneyRatio(LitJson.JsonMapper.ToObject<SellMoneyRatioJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
