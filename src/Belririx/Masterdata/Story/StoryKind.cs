/*
 * Five story kinds numbered one to five, Anime through Battle.
 */
using Belririx.Masterdata;

namespace Belririx.Masterdata.Story {
	public enum StoryKind
	{
		Anime = 1,
		Daydra = 2,
		Himegoto = 3,
		Battleevent = 4,
		Battle = 5,
	}
}
