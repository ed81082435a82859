/*
 * Mirrors Lovers.ReceiveLimitType value for value; the month counts map to 1–3.
 */
namespace Belririx.Masterdata.Mailbox {
	public enum ReceiveLimitType {
		/// <summary>1ヶ月</summary>
		OneMonth = 1,
		/// <summary>2ヶ月</summary>
		TwoMonth = 2,
		/// <summary>3ヶ月</summary>
		ThreeMonth = 3,
		/// <summary>無制限</summary>
		None = 4, 
	}
}
