namespace Belririx.Masterdata.Clan {
	/// <summary>属性</summary>
	public enum Element {
		/// <summary>喜</summary>
		Ki = 1,
		/// <summary>怒</summary>
		Do = 2,
		/// <summary>哀</summary>
		Ai = 3,
		/// <summary>楽</summary>
		Raku = 4,
	}
}
