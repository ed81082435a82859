namespace Belririx.Masterdata.Item {
	/// <summary>商品タイプ</summary>
	public enum ProductType {
		/// <summary>アイテム</summary>
		Consume = 1,

		/// <summary>装備品のID（EquipmentというItemIDの分類）</summary>
		Outright = 2,
	}
}
