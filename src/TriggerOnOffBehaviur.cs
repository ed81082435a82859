/*
 * Sets or resets every trigger in TriggerNames when its state is entered, exited, or both. Enter
 * and Exit choose the moment, and OnOff chooses between SetTrigger when true and ResetTrigger when
 * false.
 */
using UnityEngine;

public class TriggerOnOffBehaviur : StateMachineBehaviour
{
	public string[] TriggerNames;
	public bool     OnOff;
	public bool     Enter;
	public bool     Exit;

	// animatorのステートの最初の1回のフレームで行う処理
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Enter)
		{
			if (OnOff)
			{
				foreach (string key in TriggerNames)
				{
					animator.SetTrigger(key);
				}
			}
			else
			{
				foreach (string key in TriggerNames)
				{
					animator.ResetTrigger(key);
				}
			}
		}
	}
	
	// animatorのステートの最後の1回のフレームで行う処理
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Exit)
		{
			if (OnOff)
			{
				foreach (string key in TriggerNames)
				{
					animator.SetTrigger(key);
				}
			}
			else
			{
				foreach (string key in TriggerNames)
				{
					animator.ResetTrigger(key);
				}
			}
		}
	}
}
