namespace Belririx.Masterdata.Clan
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class ClanBoostChapterTag { }
	public class ClanBoostTag { }
	public class ClanTag { }
	public class ComposeElementRatioTag { }
	public class ComposeRarityRatioTag { }
	public class ComposeSuccessTableDetailTag { }
	public class ComposeSuccessTableTag { }
	public class EvolutionConsumeMoneyRatioTag { }
	public class EvolutionItemTag { }
	public class EvolutionNeedItemTag { }
	public class ExpressionTag { }
	public class LimitBreakTag { }
	public class SellClanjewelTag { }
	public class SellMoneyRatioTag { }
	public class SkillTag { }
	public class StanceTypeTag { }
}
