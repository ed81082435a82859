using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// 選択肢：選択肢種別
	/// ※事前ＩＤ割りあたて
	/// 選択肢=1
	/// アイテム選択肢=2
	/// 着せ替え選択肢=3
	/// タッチ選択肢=4
	/// 演出用If選択肢=5
	/// ランダム選択肢=6
	/// </summary>
	public enum SelectionType
	{
		/// <summary>
		/// These are fixed IDs 1–6 from the list above; 0 names no selection.
		/// </summary>
		Sel = 1,
		Selitem = 2,
		Selcos = 3,
		Touchsel = 4,
		Ifsel = 5,
		Randomsel = 6,
	}
}
