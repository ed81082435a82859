using Belririx.Masterdata.Story;

namespace Belririx
{
	public static class StoryKindExtension
	{
		/// <summary>
		/// The story group a kind of story is listed under: the main story and event kinds (anime,
		/// daydra, battle event) under StoryAndEvent, the character episodes and battles under
		/// EpsodeAndSpecial.
		/// </summary>
		public static GameServer.StoryGroup StoryGroup (this StoryKind kind)
		{
			switch (kind) {
			case StoryKind.Himegoto:
			case StoryKind.Battle:
				return GameServer.StoryGroup.EpsodeAndSpecial;
			default:
				return GameServer.StoryGroup.StoryAndEvent;
			}
		}
	}
}
