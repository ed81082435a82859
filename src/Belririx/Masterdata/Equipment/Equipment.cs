/*
 * Wraps each row of the equipment JSON table, read once and cached in static fields, and derives
 * extra values from other tables. Three properties each find the first row of a rarity-keyed table
 * whose Rarity equals this item's. The expression properties turn stored ids into objects through
 * Expression.Get on every read. Stats come in groups of an initial value, a max value and an
 * expression, both as flat integers and as float ratios.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Util;

namespace Belririx.Masterdata.Equipment
{
public class Equipment
{
    private EquipmentJson json;

    private static Equipment[] staticArray;
    private static Dictionary<int, Equipment> staticDict;

    private Equipment(EquipmentJson json)
    {
        this.json = json;
    }

    /// <summary>
    /// Scans the SellClanjewel table in this namespace. First throws InvalidOperationException if
    /// no row has this rarity, and only the earliest matching row counts.
    /// </summary>
    public int SellClanjewel
    {
        get { return Belririx.Masterdata.Equipment.SellClanjewel.All().First(x => x.Rarity == this.Rarity).Value; }
    }

    public float SellMoneyRatio
    {
        // Uses the same first-match scan by rarity and returns that row's float Ratio.
        get { return Belririx.Masterdata.Equipment.SellMoneyRatio.All().First(x => x.Rarity == this.Rarity).Ratio; }
    }

    public float ComposeRarityRatio
    {
        // For example, with rows (id 1, rarity 1, ratio 1.0) and (id 2, rarity 3, ratio 1.5), an
        // item of rarity 3 skips the first row and returns 1.5, while an item of rarity 5 would
        // throw.
        get { return Belririx.Masterdata.Equipment.ComposeRarityRatio.All().First(x => x.Rarity == this.Rarity).Ratio; }
    }

    public TaggedInt32<EquipmentTag> Id
    {
        get { return TaggedInt32<EquipmentTag>.Make(json.id); }
    }

    public string Name
    {
        get { return json.name; }
    }

    public string Description
    {
        get { return json.description; }
    }

    /// <summary>
    /// This is the key for the three lookups above, so a rarity missing from any of those tables
    /// makes that property throw.
    /// </summary>
    public int Rarity
    {
        get { return json.rarity; }
    }

    public int Slot
    {
        get { return json.slot; }
    }

    public int ComposeBaseValue
    {
        get { return json.compose_base_value; }
    }

    public int SellBaseValue
    {
        get { return json.sell_base_value; }
    }

    public int MaxLevel
    {
        get { return json.max_level; }
    }

    public int InitialHp
    {
        get { return json.initial_hp; }
    }

    public int MaxHp
    {
        get { return json.max_hp; }
    }

    public Belririx.Masterdata.Clan.Expression HpExpression
    {
        // Builds a tagged id from hp_expression and fetches the expression again on each read; no
        // object is stored in this row.
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.hp_expression)); }
    }

    public int InitialAttack
    {
        get { return json.initial_attack; }
    }

    public int MaxAttack
    {
        get { return json.max_attack; }
    }

    public Belririx.Masterdata.Clan.Expression AttackExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.attack_expression)); }
    }

    public int InitialDefense
    {
        get { return json.initial_defense; }
    }

    public int MaxDefense
    {
        get { return json.max_defense; }
    }

    public Belririx.Masterdata.Clan.Expression DefenseExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.defense_expression)); }
    }

    public int InitialHeal
    {
        get { return json.initial_heal; }
    }

    public int MaxHeal
    {
        get { return json.max_heal; }
    }

    public Belririx.Masterdata.Clan.Expression HealExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.heal_expression)); }
    }

    /// <summary>
    /// The ratio stats are floats parsed straight from the JSON, unlike the integer stats above.
    /// </summary>
    public float InitialHpRatio
    {
        get { return json.initial_hp_ratio; }
    }

    public float MaxHpRatio
    {
        get { return json.max_hp_ratio; }
    }

    public Belririx.Masterdata.Clan.Expression HpRatioExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.hp_ratio_expression)); }
    }

    public float InitialAttackRatio
    {
        get { return json.initial_attack_ratio; }
    }

    public float MaxAttackRatio
    {
        get { return json.max_attack_ratio; }
    }

    public Belririx.Masterdata.Clan.Expression AttackRatioExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.attack_ratio_expression)); }
    }

    public float InitialDefenseRatio
    {
        get { return json.initial_defense_ratio; }
    }

    public float MaxDefenseRatio
    {
        get { return json.max_defense_ratio; }
    }

    public Belririx.Masterdata.Clan.Expression DefenseRatioExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.defense_ratio_expression)); }
    }

    public float InitialHealRatio
    {
        get { return json.initial_heal_ratio; }
    }

    public float MaxHealRatio
    {
        get { return json.max_heal_ratio; }
    }

    public Belririx.Masterdata.Clan.Expression HealRatioExpression
    {
        get { return Belririx.Masterdata.Clan.Expression.Get(TaggedInt32<Belririx.Masterdata.Clan.ExpressionTag>.Make(json.heal_ratio_expression)); }
    }

    /// <summary>
    /// The per-group weights are returned as parsed; nothing here sums or normalizes them.
    /// </summary>
    public int GachaGroup1Weight
    {
        get { return json.gacha_group1_weight; }
    }

    public int GachaGroup2Weight
    {
        get { return json.gacha_group2_weight; }
    }

    public int GachaGroup3Weight
    {
        get { return json.gacha_group3_weight; }
    }

    public int GachaGroup4Weight
    {
        get { return json.gacha_group4_weight; }
    }

    public int GachaGroup5Weight
    {
        get { return json.gacha_group5_weight; }
    }

    static void Load()
    {
        // The first Get or All reads and parses the resource, and all later calls reuse the same
        // array and dictionary.
        if (staticArray != null) { return; }
        var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Equipment/Equipment");
        var loadedArray = LitJson.JsonMapper.ToObject<EquipmentJson[]>(text);
        staticArray = loadedArray.Select(x => new Equipment(x)).ToArray();
        staticDict = staticArray.ToDictionary(x => x.Id.Get());
    }

    public static Equipment Get(TaggedInt32<EquipmentTag> id)
    {
        Load();
        // Throws KeyNotFoundException for an id the table lacks, for example Get of 40 when the
        // ids stop at 39.
        return staticDict[id.Get()];
    }

    public static Equipment[] All()
    {
        Load();
        return staticArray;
    }

    public override string ToString()
    {
        // Serializes the underlying record, so the output keys are the JSON field names such as
        // max_level, not the property names.
        return LitJson.JsonMapper.ToJson(this.json);
    }

    public Equipment Clone()
    {
        // Round-trips through JSON text so the clone gets its own record object and shares none
        // with the cached row.
        return new Equipment(LitJson.JsonMapper.ToObject<EquipmentJson>(LitJson.JsonMapper.ToJson(this.json)));
    }
}
}
