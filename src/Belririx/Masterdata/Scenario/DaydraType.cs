using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// デイクラ表示場所
	/// ※事前ＩＤ割りあたて
	/// メイン・デイクラ１=1
	/// メイン・デイクラ２=2
	/// サブ・デイクラ=3
	/// 外伝デイクラ=4
	/// </summary>
	public enum DaydraType
	{
		/// <summary>
		/// Values 1–4 match the preset IDs listed above; 0 names no place.
		/// </summary>
		Main1 = 1,
		Main2 = 2,
		Sub = 3,
		Ex = 4,
	}
}
