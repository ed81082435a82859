using Belririx.Masterdata;

namespace Belririx.Masterdata.Story {
	/// <summary>
	/// 
	/// ※事前ＩＤ割りあたて
	/// ストーリー形式=1
	/// クエスト形式=2
	/// エピソード形式=3
	/// 特別編=4
	/// </summary>
	public enum StoryType
	{
		/// <summary>
		/// This member shares the enum's name, so code refers to it as StoryType.StoryType.
		/// </summary>
		StoryType = 1,
		QuestType = 2,
		EpisodeType = 3,
		SpecialType = 4,
	}
}
