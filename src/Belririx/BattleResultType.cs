namespace belririx
{
	/// <summary>
	/// How a battle ended (BattleLogic3.GetBattleFinish): a stage won, the last stage won, or lost.
	/// </summary>
	public enum BattleResultType
	{
		YouWin,
		Completed,
		YouLose,
	}
}
