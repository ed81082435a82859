/*
 * Identifies a reward by kind and id and packs both into one acquire id by adding an offset per
 * kind. Reward type, id and value are read from either drop-table detail or battle-reward master
 * data, depending on the kind.
 */
using Belririx.Api.Models.Reward;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Reward;
using Util;

public class HosyuItem
{
	public enum Type
	{
		Yet,
		GetNow,
		Gotton,
		Normal
	}

	public enum Kind
	{
		PerfectWin,
		Battle,
		Drop
	}

	public int id;

	public Type type;

	public Kind kind;

	/// <summary>
	/// True only when the battle-reward record has a perfect-clear condition and it is not Battle.
	/// </summary>
	public static bool IsPerfectWin(RewardObject r)
	{
		BattleReward battleReward = BattleReward.Get(TaggedInt32<BattleRewardTag>.Make(r.BattleRewardId.Value));
		PerfectClearType? perfectClear = battleReward.PerfectClear;
		return perfectClear.HasValue && battleReward.PerfectClear.Value != PerfectClearType.Battle;
	}

	/// <summary>
	/// Drop kinds read DroptableDetail and all others read BattleReward, and each of those
	/// properties throws if asked for the other kind.
	/// </summary>
	public Belririx.Masterdata.Reward.RewardType RewardType
	{
		get
		{
			if (kind == Kind.Drop)
			{
				return DroptableDetail.RewardType.Value;
			}
			return BattleReward.RewardType.Value;
		}
	}

	public int? RewardId
	{
		get
		{
			if (kind == Kind.Drop)
			{
				return DroptableDetail.RewardId;
			}
			return BattleReward.RewardId;
		}
	}

	public int? RewardValue
	{
		get
		{
			if (kind == Kind.Drop)
			{
				return DroptableDetail.RewardValue;
			}
			return BattleReward.RewardValue;
		}
	}

	public static Kind GetKind(int acquireid)
	{
		// For example, 200015 is Battle, 100015 is PerfectWin and 15 is Drop.
		return (acquireid >= 200000) ? Kind.Battle : ((acquireid >= 100000) ? Kind.PerfectWin : Kind.Drop);
	}

	public static int AcquireIdToId(int acquireid)
	{
		// Removes the offset, e.g. 200015 gives 15, so a round trip holds only for ids below
		// 100000.
		return acquireid % 100000;
	}

	public int GetAquireId()
	{
		return GetAquireId(kind, id);
	}

	/// <summary>
	/// The inverse of GetKind plus AcquireIdToId: Battle adds 200000, PerfectWin adds 100000, and
	/// Drop is unchanged.
	/// </summary>
	public static int GetAquireId(Kind kind, int id)
	{
		if (kind == Kind.Battle)
		{
			return 200000 + id;
		}
		if (kind == Kind.PerfectWin)
		{
			return 100000 + id;
		}
		return id;
	}

	public BattleReward BattleReward
	{
		get
		{
			if (kind == Kind.Drop)
			{
				throw new System.InvalidOperationException("BattleReward Id is drop type");
			}
			return BattleReward.Get(TaggedInt32<BattleRewardTag>.Make(id));
		}
	}

	public DroptableDetail DroptableDetail
	{
		get
		{
			if (kind != Kind.Drop)
			{
				throw new System.InvalidOperationException("DroptableDetail Id is not drop type");
			}
			return DroptableDetail.Get(TaggedInt32<DroptableDetailTag>.Make(id));
		}
	}
}
