using Belririx.Masterdata.Story;

namespace Belririx
{
	public static class StoryKindExtension
	{
		/// <summary>
		/// The story group a kind of story is listed under: every kind stands in both groups (a battle
		/// is a main, an event or a special row, a script a main, an event or an episode row), so Both.
		/// </summary>
		public static GameServer.StoryGroup StoryGroup (this StoryKind kind)
		{
			return GameServer.StoryGroup.Both;
		}
	}
}
