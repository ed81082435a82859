namespace Belririx.Masterdata.Battle
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class BattleTag { }
	public class BattleAreaTypeDataTag { }
	public class BattleEventRewardTag { }
	public class BattleRewardTag { }
	public class DroptableDetailTag { }
	public class SpecialBattleTag { }
	public class StageTag { }
}
