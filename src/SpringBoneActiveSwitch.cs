/*
 * On every update re-enables the SpringManager entry for the previously recorded state hash and
 * disables the one for the current state; lastStateHash starts at 0.
 */
using UnityEngine;

public class SpringBoneActiveSwitch : StateMachineBehaviour
{
	private int lastStateHash = 0;
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// 一つ前のステートをtrue
		animator.gameObject.GetComponent<SpringManager>().SetActive(lastStateHash, true);
		// いまのステートを記録
		lastStateHash = stateInfo.shortNameHash;
		// 今のステートをfalse
		animator.gameObject.GetComponent<SpringManager>().SetActive(lastStateHash, false);
	}
}
