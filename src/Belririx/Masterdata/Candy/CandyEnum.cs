/*
 * Four candy colors; each special kind equals its color plus four, e.g. SpecialRed = 2 + 4 = 6.
 */
namespace Belririx.Masterdata.Candy {
	public enum CandyEnum {
		Yellow = 1,
		Red = 2,
		Green = 3,
		Blue = 4,
		SpecialYellow = 5,
		SpecialRed = 6,
		SpecialGreen = 7,
		SpecialBlue = 8,
	}
}
