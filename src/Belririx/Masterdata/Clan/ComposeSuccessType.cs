namespace Belririx.Masterdata.Clan {
	/// <summary>
	/// 結成時種別
	/// ※事前ＩＤ割りあたて
	/// 成功=1
	/// 失敗=2
	/// 大失敗=3
	/// </summary>
	public enum ComposeSuccessType {
		
		/// <summary>
		/// Only the numbers 1–3 map to the IDs listed above.
		/// </summary>
		Success1 = 1,
		Success2 = 2,
		Success3 = 3,
	}
}
