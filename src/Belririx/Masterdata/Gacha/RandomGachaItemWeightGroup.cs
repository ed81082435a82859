/*
 * Five weight groups for random gacha items, numbered one to five.
 */
namespace Belririx.Masterdata.Gacha {
	public enum RandomGachaItemWeightGroup {
		Group1 = 1,
		Group2 = 2,
		Group3 = 3,
		Group4 = 4,
		Group5 = 5,
	}
}
