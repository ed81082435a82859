/*
 * Plain record of a scenario entry: an id, two play flags and a choice completion ratio, with no
 * logic.
 */
using Belririx.Api.Models.Scenario;

namespace Belririx.Api.Models.Scenario
{
	public class ListItemJson
	{
	    public int scenario_id;
	    public bool is_active;			// すでにプレイしている場合はtrue
	    public bool is_new;			// trueのときはまだプレイしたことがない
	    public float choice_complete_ratio;
	}
}
