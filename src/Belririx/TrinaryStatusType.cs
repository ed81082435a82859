/*
 * Six status kinds with implicit values, HP = 0 through COST = 5.
 */
namespace Belririx {
	public enum TrinaryStatusType {
		HP,
		ATK,
		DEF,
		HEAL,
		DEX,
		COST,
	}
}
