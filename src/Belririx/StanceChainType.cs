namespace belririx
{
	/// <summary>
	/// Stance chain found in the attack order (BattleLogic3.CheckStanceChain): A attack, S energy,
	/// H heal; Buta is no chain.
	/// </summary>
	public enum StanceChainType
	{
		Buta,
		AAA,
		SSS,
		HHH,
		AAAA,
		SSSS,
		HHHH,
		AASS,
		AAHH,
		SSHH,
		AASH,
		ASSH,
		ASHH,
	}
}
