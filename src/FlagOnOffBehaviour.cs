/*
 * Animator state behaviour that forces the bool parameter FlagName to TrueORFalse on every update
 * of its state and, when AtExitSwitch is set, writes the opposite value on exit.
 */
using UnityEngine;

public class FlagOnOffBehaviour : StateMachineBehaviour
{
	public string FlagName;
	public bool   TrueORFalse;
	public bool   AtExitSwitch;

	// animatorのステートの毎フレーム行う処理
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetBool(FlagName, TrueORFalse);
	}

	// animatorのステートの最後の1回のフレームで行う処理
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (AtExitSwitch)
		{
			animator.SetBool(FlagName, ! TrueORFalse);
		}
	}
}
