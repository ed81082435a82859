/*
 * Clan rarities N to Ur take values 1–6, materia rarities take the same six as 7–12, and three
 * other item kinds follow.
 */
namespace Belririx.Masterdata.Gacha {
	public enum RandomGachaItemType {
		ClanN = 1,
		ClanHn = 2,
		ClanR = 3,
		ClanSr = 4,
		ClanSsr = 5,
		ClanUr = 6,
		MateriaN = 7,
		MateriaHn = 8,
		MateriaR = 9,
		MateriaSr = 10,
		MateriaSsr = 11,
		MateriaUr = 12,
		Item = 13,
		GachaTicket = 14,
		Costume = 15,
	}
}
