/*
 * Wraps one owned unit's saved record and derives its game values from that record and from the
 * masterdata row its stored id points to. Stat getters interpolate between the row's initial and
 * max values by level, then add the limit-break bonus for the unit's rarity and current
 * limit-break step. The GetTotal methods scale those stats by equipped items. AddExp and the
 * experience formulas move level and exp together, and the deck helpers match on UniqueId.
 * Property setters write straight into the wrapped record, which FromJson and ToJson share with
 * the caller, while Clone makes an independent copy through a serialize round trip.
 */
using System;
using System.Linq;
using Belririx.Api.Models.Equipment;
using Belririx.Masterdata.Clan;
using LitJson;
using UnityEngine;
using Util;

namespace Belririx.Api.Models.Clan
{
    public class ClanObject
    {
        /// <summary>
        /// Left unset by the private constructor until FromJson assigns it.
        /// </summary>
        private ClanJson json;

        /// <summary>
        /// Only FromJson calls this, and it assigns json right after.
        /// </summary>
        private ClanObject() { }
        /// <summary>
        /// Stores only the masterdata id of clan, so clan must be non-null; the row itself is
        /// looked up again on each Clan access.
        /// </summary>
        public ClanObject(string unique_id, Masterdata.Clan.Clan clan, int level, int exp, bool favorite, DateTime created_at, int limitbreak)
        {
            json = new ClanJson();
            json.unique_id = unique_id;
            json.clan = clan.Id.Get();
            json.level = level;
            json.exp = exp;
            json.favorite = favorite;
            json.created_at = created_at;
            json.limitbreak = limitbreak;
        }

        /// <summary>
        /// Linear interpolation by level: ratio runs from 0 at level 1 to 1 at MaxLevel, and the
        /// result is truncated toward zero. With initial 100, max 300 and level 50 of 99, ratio is
        /// 49/98 = 0.5, giving 200. Only the Bezier type is accepted and its shape is not used; any
        /// other type throws.
        /// </summary>
        private int Calc(float initialValue, float maxValue, Expression expr)
        {
            float ratio = 1;
            // Avoids dividing by zero; a max level of 1 or less yields maxValue directly.
            if (Clan.MaxLevel > 1)
            {
                ratio = (Level - 1) / (float)(Clan.MaxLevel - 1);
            }

            if (expr.ExpressionType == ExpressionType.Bezier)
            {
                float v = ratio;
                float f = (maxValue - initialValue) * v + initialValue;
                return (int)f;
            }
            else
            {
                throw new System.Exception("unexpected expression_type");
            }
        }

        /// <summary>
        /// Exp needed to leave the current level: floor(rarityRatio * (5 + (Level*1.07)^3)). With
        /// ratio 1 at level 1 that is 5 + 1.225 = 6.225, so 6; at level 10 it is 5 + 1225.04, so
        /// 1230.
        /// </summary>
        public int NextExp
        {
            get { return (int)Mathf.Floor(Clan.ComposeRarityRatio * (5 + Mathf.Pow(Level*1.07f, 3f))); }
        }

        /// <summary>
        /// Same formula as NextExp but for any level instead of the current one; keep the two in
        /// step if either changes.
        /// </summary>
        public int RequireExp(int level)
        {
            return (int)Mathf.Floor(Clan.ComposeRarityRatio * (5 + Mathf.Pow(level*1.07f, 3f)));
            
        }

        /// <summary>
        /// Experience this unit gives when used as compose material for the given clan. The element
        /// bonus applies when the given element equals that clan's element. At level 1 the power term
        /// is 0, so the result is ceil(rarityRatio * ComposeBaseValue * elementRatio).
        /// </summary>
        public int GetComposedExp(ClanObject clan, Masterdata.Clan.Element element)
        {
            // The rarity ratio comes from this unit, the material, while the element match is
            // checked against the target clan's masterdata row.
            float rarityRatio = Clan.ComposeRarityRatio;
            float elementRatio = Clan.GetComposeElementRatio(clan.Clan.Element == element);
            
            // Uses this unit's level with exponent 2.5 and rounds up. Level 5, base 10, both
            // ratios 1: (4*1.07)^2.5 is about 37.9, plus 10 is 47.9, giving 48.
            return (int)Mathf.Ceil((rarityRatio * 
                                    ( Clan.ComposeBaseValue + 
                                      Mathf.Pow(( Level-1) * 1.07f, 2.5f)
                                        ) * elementRatio));
        }

        /// <summary>
        /// Interpolated base HP plus the HP of limit-break rows for this rarity whose level equals
        /// the current limit-break step exactly; lower steps are not added, and with no matching
        /// row the sum is 0.
        /// </summary>
        public int Hp
        {
            get
            {
                int hpFromLimitBreak =
                    LimitBreak.All()
                        .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                        .Select(s => s.Hp)
                        .Sum();

                return Calc(Clan.InitialHp, Clan.MaxHp, Clan.HpExpression) + hpFromLimitBreak;
            }
        }

        /// <summary>
        /// Same pattern as Hp, using the attack columns; each access rescans the limit-break table.
        /// </summary>
        public int Attack
        {
            get
            {       
                int attackFromLimitBreak =
                    LimitBreak.All()
                        .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                        .Select(s => s.Attack)
                        .Sum();

                return Calc(Clan.InitialAttack, Clan.MaxAttack, Clan.AttackExpression) + attackFromLimitBreak;
            }
        }

        public int Defense
        {
            get
            {
                // Reads the Defence column of the limit-break rows.
                int defenseFromLimitBreak =
                                LimitBreak.All()
                                    .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                                    .Select(s => s.Defence)
                                    .Sum();

                return Calc(Clan.InitialDefense, Clan.MaxDefense, Clan.DefenseExpression) + defenseFromLimitBreak;
            }
        }

        public int Heal
        {
            get
            {
                int healFromLimitBreak =
                                   LimitBreak.All()
                                       .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                                       .Select(s => s.Heal)
                                       .Sum();

                return Calc(Clan.InitialHeal, Clan.MaxHeal, Clan.HealExpression) + healFromLimitBreak;
            }
        }

        public int Dex
        {
            get
            {
                int dexFromLimitBreak =
                                  LimitBreak.All()
                                      .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                                      .Select(s => s.Dex)
                                      .Sum();

                return Calc(Clan.InitialDex, Clan.MaxDex, Clan.DexExpression)+ dexFromLimitBreak;
            }
        }

        /// <summary>
        /// Not scaled by level: the row's BallDrop plus the limit-break energy for the current
        /// step.
        /// </summary>
        public int Energy
        {
            get
            {
                int energyFromLimitBreak =
                                LimitBreak.All()
                                    .Where(b => b.Rarity == Clan.Rarity && b.Level == Limitbreak)
                                    .Select(s => s.Energy)
                                    .Sum();
                return Clan.BallDrop + energyFromLimitBreak;
            }
        }

        /// <summary>
        /// Adds flat equipment HP first, then multiplies by 1 plus the sum of (1 - HpRatio) over
        /// the items, truncating. Base 100 with one item of Hp 20 and ratio 0.9 gives (100 + 20) *
        /// 1.1 = 132. An empty array leaves Hp unchanged.
        /// </summary>
        public int GetTotalHp(EquipmentObject[] equipments)
        {
            var sumOfEquipmentValues = equipments.Sum(x => x.Hp);
            var rateOfEquipments =
                1 + equipments.Sum(x => 1 - x.HpRatio);

            return (int)((Hp + sumOfEquipmentValues) * rateOfEquipments);
        }

        /// <summary>
        /// Same shape as GetTotalHp with the attack values; the defense and heal totals below
        /// follow it too.
        /// </summary>
        public int GetTotalAttack(EquipmentObject[] equipments)
        {
            var sumOfEquipmentValues = equipments.Sum(x => x.Attack);
            var rateOfEquipments =
                1 + equipments.Sum(x => 1 - x.AttackRatio);

            return (int)((Attack + sumOfEquipmentValues) * rateOfEquipments);
        }

        public int GetTotalDefense(EquipmentObject[] equipments)
        {
            var sumOfEquipmentValues = equipments.Sum(x => x.Defense);
            var rateOfEquipments =
                1 + equipments.Sum(x => 1 - x.DefenseRatio);

            return (int)((Defense + sumOfEquipmentValues) * rateOfEquipments);
        }

        public int GetTotalHeal(EquipmentObject[] equipments)
        {
            var sumOfEquipmentValues = equipments.Sum(x => x.Heal);
            var rateOfEquipments =
                1 + equipments.Sum(x => 1 - x.HealRatio);

            return (int)((Heal + sumOfEquipmentValues) * rateOfEquipments);
        }

        /// <summary>
        /// 経験値を加算する（レベルオーバーした場合にも対応）
        /// </summary>
        /// <param name="exp">加算する経験値</param>
        /// <returns>加算前のレベル</returns>
        public int AddExp(int exp)
        {
            var before = Level;

            // Each pass spends the current level's NextExp and raises Level, which raises the next
            // threshold; leftover exp stays in Exp. Reaching MaxLevel stops the loop and keeps any
            // surplus in Exp.
            Exp += exp;
            int exps = 0;
            // With ratio 1 at level 1 and 10 exp added: 10 ≥ 6, so Exp becomes 4 and Level 2.
            // Level 2 needs floor(5 + 2.14^3) = 14, so the loop stops.
            while (Level != Clan.MaxLevel && Exp >= NextExp)
            {
                exps += NextExp;
                Exp -= NextExp;
                Level += 1;
            }

            return before;
        }

        public int SellValue
        {
            get
            {
                // Grows by 0.5 per level above 1; at level 3 it is 2, so the value is
                // floor(SellMoneyRatio * SellBaseValue * 2).
                float levelRatio = 1f + (Level - 1) * 0.5f;
                return (int)Mathf.Floor(Clan.SellMoneyRatio * Clan.SellBaseValue * levelRatio);
            }
        }

        /// <summary>
        /// Keeps items whose equipping id equals UniqueId and returns them in a new array; the
        /// input is not changed.
        /// </summary>
        public EquipmentObject[] GetEquipments(EquipmentObject[] equipments)
        {
            return
                equipments
                    .Where(x => x.EquippingPlayerClanUniqueId == UniqueId)
                    .ToArray();
        }

        public bool InDeck(DeckObject[] decks)
        {
            return
                decks.Any(x => x.PlayerClanUniqueId == UniqueId);
        }

        /// <summary>
        /// Searches only the given deck number and takes the first match. The result is the slot
        /// character's id minus one, or null when the unit is not in that deck.
        /// </summary>
        public int? InTrinary(DeckObject[] decks, int deckNumber)
        {
            var deck =
                decks
                    .FirstOrDefault(x => x.PlayerClanUniqueId == UniqueId && x.DeckNumber == deckNumber);
            if (deck == null)
            {
                return null;
            }
            return deck.Character.Id.Get() - 1; //0=>Tsubame 1=>Ayami 2=>Gabriella
        }

        public DeckObject[] GetDecks(DeckObject[] decks)
        {
            return
                decks
                    .Where(x => x.PlayerClanUniqueId == UniqueId)
                    .ToArray();
        }

        /// <summary>
        /// 定数値（Tsubame=0 Ayami=1 Gabriella=2 Miyabi=3 Kagura=4）
        /// </summary>
        public StanceType StanceType
        {
            get { return Clan.StanceType; }
        }

        /// <summary>
        /// 指定三竦みインデックスとの関係値（-1, 0, 1）
        /// </summary>
        /// <param name="trinaryIndex"></param>
        /// <returns></returns>
        public int Affinity(int trinaryIndex)
        {
            // An index outside 0 to 4 gives 0 through the masterdata switch.
            return Clan.Affinity(trinaryIndex);
        }

        /// <summary>
        /// 三竦関係を反映させた値を取得
        /// </summary>
        /// <param name="baseValue">対象値</param>
        /// <param name="trinaryIndex">三竦インデックス</param>
        /// <returns></returns>
        public int CalcAffinity(int baseValue, int trinaryIndex)
        {
            // Integer math: affinity 1 gives 130%, -1 gives 70%, 0 leaves the value as is. 15 at
            // -1 is 15*70 = 1050, and dividing by 100 truncates to 10. A baseValue above about
            // 16.5 million overflows in the multiplication.
            return baseValue * (100 + Affinity(trinaryIndex)* 30) / 100;
        }

        public string UniqueId
        {
            get { return json.unique_id; }
            set { json.unique_id = value; }
        }

        public Masterdata.Clan.Clan Clan
        {
            // Resolves the row on every access through the masterdata dictionary, which throws
            // when the stored id is unknown.
            get { return Masterdata.Clan.Clan.Get(TaggedInt32<ClanTag>.Make(json.clan)); }
            set { json.clan = value.Id.Get(); }
        }

        public int Level
        {
            get { return json.level; }
            set { json.level = value; }
        }

        /// <summary>
        /// 現在のレベル基準の経験値数値
        /// </summary>
        public int Exp
        {
            get { return json.exp; }
            set { json.exp = value; }
        }

        public bool Favorite
        {
            get { return json.favorite; }
            set { json.favorite = value; }
        }

        public DateTime CreatedAt
        {
            get { return json.created_at; }
            set { json.created_at = value; }
        }

        public int Limitbreak
        {
            // Current limit-break step; the stat getters match it exactly against the level column
            // of the LimitBreak rows.
            get { return json.limitbreak; }
            set { json.limitbreak = value; }
        }

        /// <summary>
        /// Wraps json without copying, so later changes made through either side are shared.
        /// </summary>
        public static ClanObject FromJson(ClanJson json)
        {
            ClanObject inst = new ClanObject();
            inst.json = json;
            return inst;
        }

        /// <summary>
        /// Returns the live backing record, not a copy; use Clone for an independent one.
        /// </summary>
        public ClanJson ToJson()
        {
            return json;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public ClanObject Clone()
        {
            // Serializes to JSON text and parses it back, so the copy shares no record with this
            // one.
            return FromJson(JsonMapper.ToObject<ClanJson>(JsonMapper.ToJson(json)));
        }

    }

}
