/*
 * Emotions one to four share their numbers with Clan.Element; two pattern values follow them.
 */
namespace Belririx.Masterdata.Battle {
	public enum EmotionType {
		/// <summary>喜</summary>
		Ki = 1,
		/// <summary>怒</summary>
		Do = 2,
		/// <summary>哀</summary>
		Ai = 3,
		/// <summary>楽</summary>
		Raku = 4,
		Pattern1 = 5,
		Pattern2 = 6,
	}
}
