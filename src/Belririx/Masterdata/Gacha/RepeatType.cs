/*
 * Single-draw and ten-draw repeat kinds; Repeat10's stored value is 2, not 10.
 */
namespace Belririx.Masterdata.Gacha {
	public enum RepeatType {
		Repeat1 = 1,
		Repeat10 = 2,
	}
}
