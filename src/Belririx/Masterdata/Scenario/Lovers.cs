using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// はぐくみ段階
	/// ※事前ＩＤ割りあたて
	/// Bot=1
	/// Friend=2
	/// Lover=3
	/// Married=4
	/// </summary>
	public enum Lovers
	{
		/// <summary>
		/// Each value is one above LikeKind for the same name: Friend is 2 here and 1 there.
		/// </summary>
		Bot = 1,
		Friend = 2,
		Lover = 3,
		Married = 4,
	}
}
