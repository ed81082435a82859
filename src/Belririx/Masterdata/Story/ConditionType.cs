/*
 * Story condition kinds; values differ from Scenario.OpeningConditionType, e.g. PlayerFlag is 4
 * there versus 7.
 */
using Belririx.Masterdata;

namespace Belririx.Masterdata.Story {
	public enum ConditionType
	{
		Datetime = 1,
		BirthdayUser = 2,
		Item = 3,
		PlayerFlag = 4,
		Love = 5,
		Relation = 6,
		BattleComp = 7,
		GetClan = 8,
	}
}
