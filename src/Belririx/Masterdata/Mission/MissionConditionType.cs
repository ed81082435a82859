/*
 * Numbers the conditions a mission can track, from 1 to 28 with no gaps.
 */
namespace Belririx.Masterdata.Mission {
	/// <summary>
	/// Members carry explicit values, so a new member added in the middle leaves the others
	/// unchanged, but reusing an existing number would make two conditions equal. Several
	/// conditions come in similar pairs, e.g. ClanCompose 12 and ClanComposeCount 20, Present 6 and
	/// PresentCount 21, KokoroClanBoostCount 16 and KokoroClanBoost100Count 27, so pick a member by
	/// its name and summary rather than by where it sits.
	/// </summary>
	public enum MissionConditionType {
		/// <summary>ログイン回数</summary>
		LoginCount = 1,
		/// <summary>ストーリー進行状況 </summary> 
		OpenStory = 2,
		/// <summary>恋するトーク</summary>
		PlayLoveTalk = 3,
		/// <summary>ウィークリーバトル累計勝利数</summary>
		WeeklyWinCount = 4,
		/// <summary>友達申請</summary>
		FriendApply = 5,
		/// <summary>プレゼント</summary>
		Present = 6,
		/// <summary>コスチューム着せ替え</summary>
		ChangeCostume = 7,
		/// <summary>ごきげんポイントショップ</summary>
		GokigenPointShop = 8,
		/// <summary>コメント編集</summary>
		ChangeComment = 9,
		/// <summary>クランガチャ</summary>
		ClanGacha = 10,
		/// <summary>デッキ編成</summary>
		SetDeck = 11,
		/// <summary>クラン結成</summary>
		ClanCompose = 12,
		/// <summary>クラン進化</summary>
		ClanEvolve = 13,
		/// <summary>限界突破</summary>
		ClanLimitBreak = 14,
		/// <summary>クラン売却</summary>
		SellClan = 15,
		/// <summary>ココロボーナス獲得数</summary>
		KokoroClanBoostCount = 16,
		/// <summary>ミッション達成数</summary>
		MissionClearCount = 17,
		/// <summary>バトル勝利回数</summary>
		BattleWinCount = 18,
		/// <summary>物語開始</summary>
		PlayStory = 19,
		/// <summary>クラン結成回数</summary>
		ClanComposeCount = 20,
		/// <summary>プレゼントを贈った数</summary>
		PresentCount = 21,
		/// <summary>プレイヤーのレベルが上昇したら</summary>
		PlayerLevel = 22,
		/// <summary>恋人のキャラクターレベルが上昇したら</summary>
		CharacterLevel = 23,
		/// <summary>キャラクターへプレゼントを贈った数</summary>
		CharacterPresentCount = 24,
		/// <summary>キャラクターへの好感度上昇</summary>
		CharacterLove = 25,
		/// <summary>キャラクターの累計勝利数</summary>
		CharacterBattleWinCount = 26,
		/// <summary>ココロボーナスの発動回数</summary>
		KokoroClanBoost100Count = 27,
		/// <summary>クランのレベルが上昇した時</summary>
		ClanLevel = 28,
	}
}
