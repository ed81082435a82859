namespace belririx
{
	/// <summary>
	/// Stance a clan takes in one turn. Attack, Energy and Heal are 1 to 3, so a skill's zero-based
	/// stance parameter plus one gives the stance; Empty is an order slot without a clan.
	/// </summary>
	public enum StanceType
	{
		None = 0,
		Attack = 1,
		Energy = 2,
		Heal = 3,
		Empty = None,
	}
}
