/*
 * Names two transition targets, Home and Scenario, numbered from one.
 */
namespace Belririx.Masterdata.Battle {
	public enum TransitionType
	{
		Home = 1,
		Scenario = 2,
	}
}
