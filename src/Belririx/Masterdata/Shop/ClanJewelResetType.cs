namespace Belririx.Masterdata.Shop {
	/// <summary>クランジュエルリセットの種別</summary>
	public enum ClanjewelResetType {
		/// <summary>日ごと</summary>
		Day = 1,
		/// <summary>週ごと</summary>
		Week = 2,
		/// <summary>月ごと</summary>
		Month = 3,
	}
}
