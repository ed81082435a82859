namespace belririx
{
	/// <summary>
	/// Kind of a stance chain (BattleLogic3.ToYaku). Each kind past Buta is one bit of the
	/// battle's chain flags, bits 1 to 4.
	/// </summary>
	public enum StanceChainYaku
	{
		Buta,
		TowPair,
		ThreeStance,
		ThreeCard,
		ForeCard,
	}
}
