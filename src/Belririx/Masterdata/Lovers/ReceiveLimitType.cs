/*
 * Mirrors Mailbox.ReceiveLimitType value for value; None is 4, not zero.
 */
namespace Belririx.Masterdata.Lovers {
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
