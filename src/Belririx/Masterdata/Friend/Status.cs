namespace Belririx.Masterdata.Friend {
	/// <summary>友達ステータス</summary>
	public enum Status {
		/// <summary>申請キャンセル</summary>
		Cancelled = 1,
		/// <summary>申請中</summary>
		Applying = 2,
		/// <summary>申請された</summary>
		Applied = 3,
		/// <summary>友達</summary>
		Friend = 4,
		/// <summary>申請を却下</summary>
		Rejected = 5,
		/// <summary>友達を解除した</summary>
		Removed = 6,
	}
}
