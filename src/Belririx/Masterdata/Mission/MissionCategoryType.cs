namespace Belririx.Masterdata.Mission {
	/// <summary>
	/// Values 1–4 are preset IDs; 0 names no category.
	/// </summary>
	public enum MissionCategoryType {
		/// <summary>ビギナー ※事前ＩＤ割りあたて</summary>
		Beginner = 1,
		/// <summary>デイリー ※事前ＩＤ割りあたて</summary>
		Daily = 2,
		/// <summary>ウィークリー ※事前ＩＤ割りあたて</summary>
		Weekly = 3,
		/// <summary>その他 ※事前ＩＤ割りあたて</summary>
		Normal = 4,
	}
}
