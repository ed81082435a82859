using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// シナリオサブタイプ
	/// サブタイプ1=ドラマ以外
	/// サブタイプ2=ドラマ
	/// ※事前ＩＤ割りあたて
	/// その他=1
	/// ドラマ=2
	/// </summary>
	public enum ScenarioSubType
	{
		/// <summary>
		/// Misc is 1 and Drama is 2; 0 names no subtype.
		/// </summary>
		Misc = 1,
		Drama = 2,
	}
}
