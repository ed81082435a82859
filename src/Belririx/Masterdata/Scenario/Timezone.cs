using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// 時間帯
	/// ※事前ＩＤ割りあたて
	/// 朝=0
	/// 昼=1
	/// 夕方=2
	/// 夜=3
	/// </summary>
	public enum Timezone
	{
		/// <summary>
		/// Morning is 0, so an unset Timezone field reads as Morning.
		/// </summary>
		Morning=0,
		Afternoon=1,
		Evening=2,
		Night=3,
	}
}
