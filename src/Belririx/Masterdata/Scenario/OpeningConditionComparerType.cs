using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
    /// <summary>
	/// 開放条件：比較演算子
	/// ※事前ＩＤ割りあたて
	/// 一致=1
	/// 未満=2
	/// 超過=3
	/// 以下=4
	/// 以上=5
	/// </summary>
	public enum OpeningConditionComparerType {
		Equal = 1,
		Less = 2,
		Greater = 3,
		LessEqual = 4,
		GreaterEqual = 5,
        /// <summary>
        /// Pasttime is 6 here but 10 in OpeningConditionType.
        /// </summary>
        Pasttime= 6,
	}

}
