namespace Belririx.Masterdata.Story
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class ConditionTag { }
	public class EpisodeTag { }
	public class EventQuestTag { }
	public class MainStoryTag { }
	public class SpecialTag { }
	public class StoryRootTag { }
}
