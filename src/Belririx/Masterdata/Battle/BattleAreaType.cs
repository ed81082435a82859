/*
 * Numbers battle areas from one: two layers, three special areas, seven weekly areas.
 */
namespace Belririx.Masterdata.Battle {
	/// <summary>バトル領域</summary>
	public enum BattleAreaType {
		OuterLayer = 1,
		DeepLayer = 2,
		Special1 = 3,
		Special2 = 4,
		Special3 = 5,
		Week1 = 6,
		Week2 = 7,
		Week3 = 8,
		Week4 = 9,
		Week5 = 10,
		Week6 = 11,
		Week7 = 12,
	}
}
