using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// シナリオ種別
	/// ※事前ＩＤ割りあたて
	/// デイクラ=1
	/// 姫事=2
	/// バカンス=3
	/// ホーム内シナリオ=4
	/// インフォ=5
	/// バトルチュートリアル=6
	/// </summary>
	public enum ScenarioType
	{
		Daydra = 1,
		/// <summary>
		/// Himegoto is 2 here but 3 in StoryKind; the same name does not mean the same value.
		/// </summary>
		Himegoto = 2,
		Vacance = 3,
		Home = 4,
		Information = 5,
		Battle = 6,
	}
}
