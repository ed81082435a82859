/*
 * Numbers scene kinds 1 to 28 without gaps; battle appears in several entries, such as
 * Battlesetup, Battle and Battleresult.
 */
using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	public enum SceneType{
		Both=1,
		Home=2,
		Spiritual=3,
		Battlesetup=4,
		Himegoto=5,
		Battleresult=6,
		Title=7,
		Tutorialbattle=8,
		Nextbattle=9,
		Battleclear=10,
		Outlayer=11,
		Deeplayer=12,
		Battle=13,
		Watchanime=14,
		Interruptevent=15,
		Chapter=16,
		Changechara=17,
		Curanboost=18,
		Scenario=19,
		Gacha=20,
		Daydra=21,
		Homemenu=22,
		Clanmenu=23,
		Date=24,
		Shop = 25,
		Costume = 26,
		ScreenSaver=27,
		HomeStory=28,
	};
}
