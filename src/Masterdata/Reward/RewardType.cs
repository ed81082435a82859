using Belririx.Masterdata.Gacha;

namespace Masterdata.Reward
{
	public enum RewardType
	{
		/// <summary>プレイヤー経験値</summary>
		PlayerExp = 1,
		/// <summary>クラン</summary>
		Clan = 2,
		/// <summary>アイテム</summary>
		Item = 3,
		/// <summary>所持金</summary>
		Money = 4,
		/// <summary>プレイヤーフラグ（ON）</summary>
		PlayerFlagSet = 5,
		/// <summary>プレイヤーフラグ（累積）</summary>
		PlayerFlagAdd = 6,
		/// <summary>キャラフラグ（ON）</summary>
		CharacterFlagSet = 7,
		/// <summary>キャラフラグ（累積）</summary>
		CharacterFlagAdd = 8,
		/// <summary>エネルギー回復ポイント（累積）</summary>
		VacancePointAdd = 9,
		/// <summary>クランガチャ引換券</summary>
		GachaTicket = 10,
		/// <summary>装備品（キャラ専用）</summary>
		Equipment = 11,
		/// <summary>ジュエル（累積）</summary>
		Jewel = 12,
		/// <summary>コスチューム</summary>
		Costume = 13,
		/// <summary>python13追加 おやつ</summary>
		Candy = 14,
		/// <summary>python14追加 イベントポイント</summary>
		EventPoint = 15,
        /// <summary>python17追加 タイムライン</summary>
        Scenario = 16,
        /// <summary>クラン獲得ポイント</summary>
        ClanPoint=17,
        /// <summary>バトルの自動解放</summary>
        BattleInfo = 18,
        /// <summary>はぐくみ解禁</summary>
        LoverScenario = 19,
    }
}
