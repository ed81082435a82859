namespace Belririx.Masterdata.Scenario
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class BackgroundNameTag { }
	public class ChapterTag { }
	public class InterruptEventTag { }
	public class LoadingDetailTag { }
	public class LoadingScreenTag { }
	public class OpeningConditionTag { }
	public class ScenarioTag { }
	public class SelectionCommandTag { }
}
