namespace Entity
{
	/// <summary>
	/// 既読情報(ArrivalMark)のカテゴリ番号。クランブーストのミッションは CB_Menu_Canvas と同じ 4 番。
	/// </summary>
	public enum MenuLists
	{
		clanboost = 4,
	}
}
