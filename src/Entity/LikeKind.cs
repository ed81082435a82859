namespace Entity {
	/// <summary>キャラタイプ</summary>
	public enum LikeKind {
		/// <summary>機械</summary>
		Bot,
		/// <summary>友人</summary>
		Friend,
		/// <summary>恋人</summary>
		Lover,
		/// <summary>結婚相手</summary>
		Married,
	}
}
