namespace Belririx.Masterdata.Mission {
	/// <summary>
	/// Values rise from 1 to 3: Challenge, then Clear, then Received.
	/// </summary>
	public enum MissionStatus {
		/// <summary>挑戦中</summary>
		Challenge = 1,
		/// <summary>達成 ※達成</summary>
		Clear = 2,
		/// <summary>受取済み ※受取済み</summary>
		Received = 3,
	}
}
