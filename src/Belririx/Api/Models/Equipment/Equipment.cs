/*
 * Wraps a serializable equipment record and derives level-dependent numbers from it: stats placed
 * along a per-stat curve, experience needed for the next level, experience granted when composed,
 * and a sell price. Every property reads and writes one EquipmentJson instance, so FromJson, the
 * setters and ToJson all act on shared state. Clone makes a detached copy by serializing to a
 * string and parsing it back with LitJson. The master-data record is stored only as its integer id
 * and is looked up again on each access to Equipment.
 */
using System;

namespace Belririx.Api.Models.Equipment
{
    public class EquipmentObject
    {

        /// <summary>
        /// Sole storage for every property; it is set either by the public constructor or by
        /// FromJson through the private one.
        /// </summary>
        EquipmentJson json;
        private EquipmentObject(){}
	    public EquipmentObject( string unique_id, Belririx.Masterdata.Equipment.Equipment equipment, int level, int exp, bool favorite, string equipping_player_clan_unique_id, System.DateTime created_at )
        {
		    this.json = new EquipmentJson();
		    json.unique_id = unique_id;
		    json.equipment = equipment.Id.Get();
		    json.level = level;
		    json.exp = exp;
		    json.favorite = favorite;
		    json.equipping_player_clan_unique_id = equipping_player_clan_unique_id;
		    json.created_at = created_at;
        }

        /// <summary>
        /// Maps the level to x in 0..1 (level 1 gives 0, MaxLevel gives 1) and passes x through the
        /// Bezier curve in expr. The curve's output is then scaled into the initial..max range: for
        /// example, initial 100, max 500 and a curve output of 0.5 give 300. Any non-Bezier
        /// expression type throws.
        /// </summary>
        float Calc(float initialValue, float maxValue, Belririx.Masterdata.Clan.Expression expr)
        {
            var x = (float)(Level - 1) / (Equipment.MaxLevel - 1);
            if (expr.ExpressionType == Belririx.Masterdata.Clan.ExpressionType.Bezier)
            {
                var y = Shand.RawEasing.BezierFunc(x, expr.X1, expr.Y1, expr.X2, expr.Y2, 0.01f);
                return (maxValue - initialValue) * y + initialValue;
            }
            else
            {
                throw new Exception("unexpected expression_type");
            }
        }

        /// <summary>
        /// Floor of ComposeRarityRatio * (5 + ((Level+1)*1.07)^2). With a ratio of 1, level 1 needs
        /// floor(9.58) = 9, level 2 needs 15 and level 3 needs 23.
        /// </summary>
        public int NextExp
        {
            get
            {
                var baseValue = 5f;
                var addend = UnityEngine.Mathf.Pow((Level + 1) * 1.07f, 2f);
                var nextExp = Equipment.ComposeRarityRatio * (baseValue + addend);
                return (int)UnityEngine.Mathf.Floor(nextExp);
            }
        }

        /// <summary>
        /// Ceiling of ComposeRarityRatio * (ComposeBaseValue + ((Level-1)*1.07)^1.5), so level 1
        /// adds nothing to the base. For example, base 10, ratio 1 and level 5 give ceil(10 + 8.85)
        /// = 19.
        /// </summary>
        public int GetComposedExp(Belririx.Masterdata.Clan.Element element)
        {
            var baseValue = Equipment.ComposeBaseValue;
            var addend = UnityEngine.Mathf.Pow((Level - 1) * 1.07f, 1.5f);
            var rarityRate = Equipment.ComposeRarityRatio;
            return (int)UnityEngine.Mathf.Ceil(rarityRate * (baseValue + addend));
        }

        /// <summary>
        /// The int stats truncate the curve value toward zero; the ratio properties below keep the
        /// float.
        /// </summary>
        public int Hp { get { return (int)Calc(Equipment.InitialHp, Equipment.MaxHp, Equipment.HpExpression); } }
        public int Attack { get { return (int)Calc(Equipment.InitialAttack, Equipment.MaxAttack, Equipment.AttackExpression); } }
        public int Defense { get { return (int)Calc(Equipment.InitialDefense, Equipment.MaxDefense, Equipment.DefenseExpression); } }
        public int Heal { get { return (int)Calc(Equipment.InitialHeal, Equipment.MaxHeal, Equipment.HealExpression); } }

        public float HpRatio { get { return Calc(Equipment.InitialHpRatio, Equipment.MaxHpRatio, Equipment.HpRatioExpression); } }
        public float AttackRatio { get { return Calc(Equipment.InitialAttackRatio, Equipment.MaxAttackRatio, Equipment.AttackRatioExpression); } }
        public float DefenseRatio { get { return Calc(Equipment.InitialDefenseRatio, Equipment.MaxDefenseRatio, Equipment.DefenseRatioExpression); } }
        public float HealRatio { get { return Calc(Equipment.InitialHealRatio, Equipment.MaxHealRatio, Equipment.HealRatioExpression); } }

        /// <summary>
        /// Spends NextExp for the current level before raising it, so each step costs the level
        /// being left. At MaxLevel the loop stops and the leftover exp stays stored. Returns the
        /// old level so callers can detect level-ups. Worked example with ratio 1 at level 1 and
        /// exp 0, adding 30: 30-9 = 21 (level 2), then 21-15 = 6 (level 3), then it stops because 6
        /// &lt; 23, and it returns 1.
        /// </summary>
        public int AddExp(int exp)
        {
            var prevLevel = Level;
            Exp += exp;
            while (Level != Equipment.MaxLevel && Exp >= NextExp)
            {
                Exp -= NextExp;
                Level += 1;
            }
            return prevLevel;
        }

        /// <summary>
        /// The multiplier grows by 0.5 per level above 1. Level 3 gives 2, so SellMoneyRatio 1 and
        /// SellBaseValue 100 give 200.
        /// </summary>
        public int SellValue
        {
            get
            {
                var addend = 0.5f * (Level - 1);
                var value = 1 + addend;
                return (int)UnityEngine.Mathf.Floor(Equipment.SellMoneyRatio * Equipment.SellBaseValue * value);
            }
        }



		public string UniqueId
		{
			get
			{
				return json.unique_id;
			}
			set
			{
				json.unique_id = value;
			}
		}

		/// <summary>
		/// Resolves master data from the stored id on each get; the setter keeps only the id.
		/// </summary>
		public Belririx.Masterdata.Equipment.Equipment Equipment
		{
			get
			{
				return Belririx.Masterdata.Equipment.Equipment.Get(Util.TaggedInt32<Belririx.Masterdata.Equipment.EquipmentTag>.Make(json.equipment));
			}
			set
			{
				json.equipment = value.Id.Get();
			}
		}
		public int Level
		{
			get
			{
				return json.level;
			}
			set
			{
				json.level = value;
			}
		}
		public int Exp
		{
			get
			{
				return json.exp;
			}
			set
			{
				json.exp = value;
			}
		}
		public bool Favorite
		{
			get
			{
				return json.favorite;
			}
			set
			{
				json.favorite = value;
			}
		}
		public string EquippingPlayerClanUniqueId
		{
			get
			{
				return json.equipping_player_clan_unique_id;
			}
			set
			{
				json.equipping_player_clan_unique_id = value;
			}
		}
		public System.DateTime CreatedAt
		{
			get
			{
				return json.created_at;
			}
			set
			{
				json.created_at = value;
			}
		}
		
		/// <summary>
		/// Adopts the given instance without copying it, so later setter calls change the caller's
		/// object.
		/// </summary>
		public static EquipmentObject FromJson(EquipmentJson json)
		{
			var ret = new EquipmentObject();
			ret.json = json;
			return ret;
		}
		/// <summary>
		/// Returns the live backing object, not a copy; use Clone for an independent one.
		/// </summary>
		public EquipmentJson ToJson()
		{
			return json;
		}
		public override string ToString()
		{
			return LitJson.JsonMapper.ToJson(json);
		}
		public EquipmentObject Clone()
		{
			return FromJson(LitJson.JsonMapper.ToObject<EquipmentJson>(LitJson.JsonMapper.ToJson(json)));
		}
	}

	public class EquipmentJson
    {
		public string unique_id;
		public int equipment;
		public int level;
		public int exp;
		public bool favorite;
		public string equipping_player_clan_unique_id;
		public System.DateTime created_at;
		public EquipmentJson(){}
	}
}
