using UnityEngine;

/// <summary>
/// Put on an animator state: tells OnEnd once each time the state has played to its end.
/// </summary>
public class AnimationEndSender : StateMachineBehaviour
{
	public event System.Action OnEnd;

	bool sent;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		sent = false;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!sent && stateInfo.normalizedTime >= 1f)
		{
			sent = true;
			if (OnEnd != null) OnEnd();
		}
	}
}
