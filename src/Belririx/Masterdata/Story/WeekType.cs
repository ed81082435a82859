using Belririx.Masterdata;

namespace Belririx.Masterdata.Story {
	/// <summary>
	/// STORYのウィークエリアのウィーク種別
	/// ※事前ＩＤ割りあたて
	/// Week１エリア=1
	/// Week２エリア=2
	/// Week３エリア=3
	/// Week４エリア=4
	/// Week５エリア=5
	/// Week６エリア=6
	/// Week７エリア=7
	/// 常時1-7エリア=8
	/// </summary>
	public enum WeekType
	{
		/// <summary>
		/// WeekN equals N, and BattleAreaType.WeekN is this value plus 5.
		/// </summary>
		Week1 = 1,
		Week2 = 2,
		Week3 = 3,
		Week4 = 4,
		Week5 = 5,
		Week6 = 6,
		Week7 = 7,
		Both = 8,
	}
}
