/*
 * Animator state behaviour that inverts the bool parameter FlagName each time its state is
 * entered, and resets it to false on exit when AtExitSwitch is set.
 */
using UnityEngine;

public class FlagSwitchBehaviour : StateMachineBehaviour
{
	public string FlagName;
	public bool   AtExitSwitch;

	// animatorのステートの最初の1回のフレームで行う処理
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(FlagName, ! animator.GetBool(FlagName));
	}

	// animatorのステートの最後の1回のフレームで行う処理
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (AtExitSwitch)
		{
			animator.SetBool(FlagName, false);
		}
	}
}
