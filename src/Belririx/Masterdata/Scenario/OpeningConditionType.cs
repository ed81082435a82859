using Belririx.Masterdata;

namespace Belririx.Masterdata.Scenario {
	/// <summary>
	/// 開放条件：条件種別
	/// ※事前ＩＤ割りあたて
	/// 日時=1
	/// 誕生日=2
	/// アイテム=3
	/// シナリオ=4
	/// 好感度=5
	/// 恋愛度=6
	/// プレイヤーフラグ=7
	/// キャラクターフラグ=8
	/// バトル到達度=9
	/// </summary>
	public enum OpeningConditionType {
		Datetime = 1,
		BirthdayUser = 2,
		Item = 3,
		Scenario = 4,
		Love = 5,
		Burning = 6,
		/// <summary>
		/// PlayerFlag is 7 here but 4 in Story.ConditionType, so don't cast between them.
		/// </summary>
		PlayerFlag = 7,
		CharacterFlag = 8,
		BattleCleared = 9,
        Pasttime=10,
    }
}
