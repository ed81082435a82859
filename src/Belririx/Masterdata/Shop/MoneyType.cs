namespace Belririx.Masterdata.Shop {
	/// <summary>通貨種別</summary>
	public enum MoneyType {
		/// <summary>ごきげんポイント</summary>
		GokigenPoint = 1,
		/// <summary>ジュエル</summary>
		Jewel = 2,
	}
}
