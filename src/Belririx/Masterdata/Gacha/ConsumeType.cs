/*
 * Seven gacha consume kinds, numbered one to seven, from Daily onward.
 */
namespace Belririx.Masterdata.Gacha {
	public enum ConsumeType {
		Daily = 1,
		ClanPoint = 2,
		Jewel = 3,
		GachaTicket = 4,
		Bonus = 5,
		Once = 6,
		JewelOnceTimeLimit = 7,
	}	
}
