/*
 * Read-only masterdata for unit types: each Clan wraps one parsed row and exposes its columns,
 * with id columns resolved to other masterdata tables on access. Rows are loaded lazily on the
 * first Get or All call from a downloaded text resource, parsed as JSON into an array and indexed
 * by id in a dictionary. Both caches are static and kept for the rest of the run. Rarity-dependent
 * values such as the sell, compose and evolution ratios come from separate tables, searched for
 * the row's rarity on every access.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Util;

namespace Belririx.Masterdata.Clan
{
    public class Clan
    {
        private ClanJson json;

        private Clan(ClanJson json)
        {
            this.json = json;
        }

        public StanceType StanceType
        {
            // Looks up the stance table by StanceTypeId on every access.
            get { return StanceType.Get(TaggedInt32<StanceTypeTag>.Make(StanceTypeId)); }
        }

        public int Affinity(int trinaryIndex)
        {
            // Maps an index from 0 to 4 onto the matching field of this row's stance type; any
            // other index yields 0.
            switch (trinaryIndex)
            {
                case 0: return StanceType.Tsubame;
                case 1: return StanceType.Ayami;
                case 2: return StanceType.Gabriella;
                case 3: return StanceType.Miyabi;
                case 4: return StanceType.Kagura;
                default: return 0;
            }
        }

        /// <summary>
        /// 進化素材
        /// </summary>
        public EvolutionNeedItem[] EvolutionNeedItems
        {
            // Scans every evolution requirement row on each call and keeps those whose clan id
            // equals this one.
            get { return EvolutionNeedItem.All().Where(x => x.Clan.Id == Id).ToArray(); }
        }

        public float EvolutionConsumeMoneyRatio
        {
            // First throws when no table row has this rarity; the same holds for the other rarity
            // lookups below.
            get { return Belririx.Masterdata.Clan.EvolutionConsumeMoneyRatio.All().First(x => x.Rarity == Rarity).Ratio; }
        }

        public int SellClanjewel
        {
            get { return Belririx.Masterdata.Clan.SellClanjewel.All().First(x => x.Rarity == Rarity).Value; }
        }

        /// <summary>
        /// 売却ゴールド取得率
        /// </summary>
        public float SellMoneyRatio
        {
            get { return Belririx.Masterdata.Clan.SellMoneyRatio.All().First(x => x.Rarity == Rarity).Ratio; }
        }

        /// <summary>
        /// 合成に使った場合の元データの属性の一致により得られる経験値の割合
        /// </summary>
        public float GetComposeElementRatio(bool matchedElement)
        {
            // Takes the ratio from the first row whose flag equals matchedElement; a row for the
            // requested flag must exist or First throws.
            return ComposeElementRatio.All().First(x => x.MatchedElement == matchedElement).Ratio;
        }

        /// <summary>
        /// 合成に使った場合の元データのレアリティにより得られる経験値の割合
        /// </summary>
        public float ComposeRarityRatio
        {
            get { return Belririx.Masterdata.Clan.ComposeRarityRatio.All().First(x => x.Rarity == Rarity).Ratio; }
        }

        public TaggedInt32<ClanTag> Id
        {
            get { return TaggedInt32<ClanTag>.Make(json.id); }
        }

        public string Name
        {
            get { return json.name; }
        }

        /// <summary>
        /// 表示用短縮名
        /// </summary>
        public string ShortName
        {
            get { return json.short_name; }
        }

        public string Description
        {
            get { return json.description; }
        }
        
        public int Rarity
        {
            get { return json.rarity; }
        }
        
        public Element Element
        {
            // Cast from the stored int with no check that it names a defined Element value.
            get { return (Element)json.element; }
        }

        public int DeckCost
        {
            get { return json.deck_cost; }
        }

        public string AtkEffect
        {
            get { return json.atk_effect; }
        }

        /// <summary>
        /// 合成値基本値
        /// </summary>
        public int ComposeBaseValue
        {
            get { return json.compose_base_value; }
        }

        /// <summary>
        /// 売却値基本値
        /// </summary>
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

        public Expression HpExpression
        {
            get { return Expression.Get(TaggedInt32<ExpressionTag>.Make(json.hp_expression)); }
        }

        public int InitialAttack
        {
            get { return json.initial_attack; }
        }

        public int MaxAttack
        {
            get { return json.max_attack; }
        }

        public Expression AttackExpression
        {
            get { return Expression.Get(TaggedInt32<ExpressionTag>.Make(json.attack_expression)); }
        }

        public int InitialDefense
        {
            get { return json.initial_defense; }
        }

        public int MaxDefense
        {
            get { return json.max_defense; }
        }

        public Expression DefenseExpression
        {
            get { return Expression.Get(TaggedInt32<ExpressionTag>.Make(json.defense_expression)); }
        }

        public int InitialHeal
        {
            get { return json.initial_heal; }
        }

        public int MaxHeal
        {
            get { return json.max_heal; }
        }

        public Expression HealExpression
        {
            get { return Expression.Get(TaggedInt32<ExpressionTag>.Make(json.heal_expression)); }
        }

        public int InitialDex
        {
            get { return json.initial_dex; }
        }

        public int MaxDex
        {
            get { return json.max_dex; }
        }

        public Expression DexExpression
        {
            get { return Expression.Get(TaggedInt32<ExpressionTag>.Make(json.dex_expression)); }
        }

        public Skill ActiveSkill
        {
            get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.active_skill)); }
        }

        public Skill PassiveSkill
        {
            get { return Skill.Get(TaggedInt32<SkillTag>.Make(json.passive_skill)); }
        }

        public int StanceTypeId
        {
            get { return json.stance_type_id; }
        }

        public int BallDrop
        {
            get { return json.ball_drop; }
        }

        public int Specialty
        {
            get { return json.specialty; }
        }

        public Clan EvolvedClan
        {
            // Null when the row has no evolved id; otherwise resolved through Get, which loads the
            // table if needed.
            get { return json.evolved_clan != null ? Get(TaggedInt32<ClanTag>.Make(json.evolved_clan.Value)) : null; }
        }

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

        /// <summary>
        /// Shared caches filled once by Load; a non-null staticArray marks the table as loaded.
        /// </summary>
        private static Clan[] staticArray;
        private static Dictionary<int, Clan> staticDict;

        private static void Load()
        {
            // Returns at once once loaded. ToDictionary throws on duplicate ids, and Get throws
            // KeyNotFoundException for an id missing from the table.
            if (staticArray != null) { return; }
            string text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Clan/Clan");
            var array = JsonMapper.ToObject<ClanJson[]>(text);

            staticArray = array.Select(x => new Clan(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static Clan Get(TaggedInt32<ClanTag> id)
        {
            Load();
            return staticDict[id.Get()];
        }

        public static Clan[] All()
        {
            Load();
            // Returns the cached array itself, so changes to it are seen by every caller.
            return staticArray;
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(json);
        }

        public Clan Clone()
        {
            // Builds a detached copy through a serialize round trip; it is not added to the cache,
            // so Get still returns the cached row.
            return new Clan(JsonMapper.ToObject<ClanJson>(JsonMapper.ToJson(json)));
        }
    }

}
