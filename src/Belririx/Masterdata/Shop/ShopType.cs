namespace Belririx.Masterdata.Shop {
	/// <summary>ショップの種類</summary>
	public enum ShopType {
		/// <summary>ごきげんポイントショップ</summary>
		GokigenPointShop = 1,
		/// <summary>ジュエルショップ</summary>
		JewelShop = 2,
		/// <summary>クランジュエルショップ</summary>
		ClanJewelShop = 3,
	}
}
