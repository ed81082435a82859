/*
 * On state entry sets a layer's weight to Weight; a negative LayerIndex, the default -1, targets
 * the layer this state itself runs on.
 */
using UnityEngine;

public class LayerWeightChange : StateMachineBehaviour
{
	public float Weight;
	public int   LayerIndex = -1;

	// animatorのステートの最初の1回のフレームで行う処理
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (LayerIndex < 0)
		{	
			animator.SetLayerWeight(layerIndex, Weight);
		}
		else
		{	
			animator.SetLayerWeight(LayerIndex, Weight);
		}
	}
}
