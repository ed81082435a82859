namespace Belririx.Masterdata.Clan {
	/// <summary>スキル対象</summary>
	public enum SkillTarget {
		/// <summary>自分</summary>
		Myself = 1,

		/// <summary>全体</summary>
		All = 2,

		/// <summary>敵</summary>
		Enemy = 3,

		/// <summary>喜のみ</summary>
		LimitedKi = 4,

		/// <summary>怒のみ</summary>
		LimitedDo = 5,

		/// <summary>哀のみ</summary>
		LimitedAi = 6,

		/// <summary>楽のみ</summary>
		LimitedRaku = 7,
	}
}
