namespace Masterdata.Coin {
	/// <summary>コインの種類</summary>
	public enum CoinType {
		/// <summary>無料</summary>
		Free = 1,

		/// <summary>有料</summary>
		Paid = 2,
	}
}
