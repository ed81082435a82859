/*
 * Lets a caller learn when a state it asked to play has finished. The caller sets Change,
 * OnStateEnter turns that into Receive, and OnStateUpdate marks StateEnd once normalizedTime
 * reaches 1. IsRequestedAnimationEnd is true only when both hold, so Discard or Nothing keeps it
 * false.
 */
using UnityEngine;

public class RequestAnimationStateMachineBehaviour : StateMachineBehaviour
{
	public enum StateRequest
	{
		Nothing,
		Change,
		Discard,
		Receive
	}
	
	// ステート状態enum変数
	private enum Transition
	{
		StateEnter,
		StateUpdate,
		StateEnd
		
	}
	// ステート状態の初期
	private Transition transition = Transition.StateEnter;
	private StateRequest request = StateRequest.Nothing;
	
	// animatorのステートの最初の1回のフレームで行う処理
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Resetting on entry means an end reached by the previous state is not reported for the
		// newly entered one.
		transition = Transition.StateEnter;
		if (request == StateRequest.Change) {
			request = StateRequest.Receive;
		}
	}
	// animatorのステートの毎フレーム行う処理
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		float time = stateInfo.normalizedTime;
		if (time >= 1f) {
			if (transition != Transition.StateEnd) {
				transition = Transition.StateEnd;
			}
		} else {
			transition = Transition.StateUpdate;
		}
	}
	
	public bool IsRequestedAnimationEnd()
	{
		return (request == StateRequest.Receive) && (transition == Transition.StateEnd);
	}
	
	public void SetRequest(StateRequest staterequest)
	{
		request = staterequest;
	}
}
