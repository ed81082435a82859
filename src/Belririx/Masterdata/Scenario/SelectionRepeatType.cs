using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// 選択肢：繰り返し種別
	/// ※事前ＩＤ割りあたて
	/// なんども表示する=1
	/// 一回だけ表示する=2
	/// 一つのイベント中一回だけ表示する=3
	/// 年に一度表示=4
	/// </summary>
	public enum SelectionRepeatType
	{
		/// <summary>
		/// These are fixed IDs 1–4; 0 names no repeat type.
		/// </summary>
		Repeat = 1,
		Once = 2,
		OneEvent = 3,
		Yearonce = 4,
	}
}
