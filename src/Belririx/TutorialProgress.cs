namespace belririx
{
	/// <summary>
	/// Steps of the battle tutorial, in order; a step's name is also the name of its panel under
	/// BattleTutorial.TutorialCanvas. The tutorial battle starts at NotYet, which is step Tutorial0 (and
	/// names itself so).
	/// Phase 1 (the tutorial battle) finishes at its last step, Tutorial4E (Phase1_Finish), after
	/// which the enemy can fall; phase 2 ends before End2, and Finish is a battle without tutorial.
	/// </summary>
	public enum TutorialProgress
	{
		Tutorial0 = 0,
		NotYet = Tutorial0,
		Tutorial1A,
		Tutorial1B,
		Tutorial2A,
		Tutorial2B_1,
		Tutorial2B_2,
		Tutorial2C,
		Tutorial3A,
		Tutorial4A,
		Tutorial4B,
		Tutorial4C,
		Tutorial4D,
		Tutorial4E,
		Phase1_Finish = Tutorial4E,
		Tutorial_Phase2,
		Tutorial6A,
		Tutorial6B,
		Tutorial7A,
		End2,
		Tutorial_Phase3,
		Tutorial9A,
		Finish,
	}
}
