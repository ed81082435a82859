/*
 * Five gacha group kinds, numbered one through five in order.
 */
namespace Belririx.Masterdata.Gacha {
	public enum GroupType {
		Point = 1,
		Servent = 2,
		Episode = 3,
		Tutorial = 4,
		Onetime = 5,
	}
}
