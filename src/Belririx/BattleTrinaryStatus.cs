/*
 * Accumulates six integer battle stats for one trinary: Add sums each clan's five stats after
 * CalcAffinity scales them by that clan's affinity, and Clear zeroes the totals before a new
 * round.
 */
using System;
using UnityEngine;
using Belririx.Api.Models.Clan;

namespace Belririx
{
	public class BattleTrinaryStatus
	{
		/// <summary>
		/// Slots 0 to 5 hold Hp, Atk, Def, Heal, Dex and Cost, matching the properties below.
		/// </summary>
		public int[] Value = new int[6];

		public BattleTrinaryStatus ()
		{
		}

		public int Hp { get { return this.Value [0]; } set { this.Value [0] = value; } }
		public int Atk { get { return this.Value [1]; } set { this.Value [1] = value; } }
		public int Def { get { return this.Value [2]; } set { this.Value [2] = value; } }
		public int Heal { get { return this.Value [3]; } set { this.Value [3] = value; } }
		public int Dex { get { return this.Value [4]; } set { this.Value [4] = value; } }
		public int Cost { get { return this.Value [5]; } set { this.Value [5] = value; } }

		/// <summary>
		/// Uses the enum's integer value as the index, so each member must lie in 0..5.
		/// </summary>
		public int Get(TrinaryStatusType type)
		{
			return this.Value [(int)type];
		}

		public void Set(TrinaryStatusType type, int val)
		{
			this.Value [(int)type] = val;
		}

		public void ForEach(Action<TrinaryStatusType, int> act)
		{
			foreach (TrinaryStatusType type in Enum.GetValues(typeof(TrinaryStatusType))) {
				act (type, this.Get(type));
			}
		}

		public void Clear()
		{
			this.Hp = 0;
			this.Atk = 0;
			this.Def = 0;
			this.Heal = 0;
			this.Dex = 0;
			this.Cost = 0;
		}

		public void Add(ClanObject clan, int trinaryIndex)
		{
			if (clan == null) {
				// A null clan leaves all totals unchanged.
				return;
			}
			this.Hp = this.Hp + CalcAffinity (clan.Clan, clan.Hp, trinaryIndex);
			this.Atk = this.Atk + CalcAffinity (clan.Clan, clan.Attack, trinaryIndex);
			this.Def = this.Def + CalcAffinity (clan.Clan, clan.Defense, trinaryIndex);
			this.Heal = this.Heal + CalcAffinity (clan.Clan, clan.Heal, trinaryIndex);
			this.Dex = this.Dex + CalcAffinity (clan.Clan, clan.Dex, trinaryIndex);
			// Cost adds the raw deck cost without affinity scaling.
			this.Cost = this.Cost + clan.Clan.DeckCost;
		}

		public static int CalcAffinity(Belririx.Masterdata.Clan.Clan clan, int basevalue, int trinaryIndex)
		{
			// Each affinity point adds 30 percent: at affinity 1, a base of 250 becomes
			// 250*130/100 = 325.
			int aff = clan.Affinity (trinaryIndex) * 30;
			return basevalue * (100 + aff) / 100;
		}
	}
}
