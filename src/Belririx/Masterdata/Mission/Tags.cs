namespace Belririx.Masterdata.Mission
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class InterUnlimitedMissionTermTag { }
	public class MissionCategoryTag { }
	public class MissionCompleteRewardTag { }
	public class MissionConditionTag { }
	public class MissionTag { }
	public class MissionTypeTag { }
	public class UnlimitedMissionTermTag { }
}
