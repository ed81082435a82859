/*
 * Animator state behaviour that fires one randomly chosen trigger from TriggerName after a random
 * wait between MinimumWaitTime and MaximumWaitTime, then picks a fresh wait and repeats while the
 * state keeps updating.
 */
using UnityEngine;

public class RamdomTransitionBehaviour : StateMachineBehaviour
{
	public float MinimumWaitTime;
	public float MaximumWaitTime;

	private float _maximum_time;
	private float _time;

	public string[] TriggerName;

	/// <summary>
	/// Scales Random.value from 0–1 across the range; for example, Min 2, Max 4 and a value of 0.5
	/// give 3 seconds.
	/// </summary>
	float getTransitionTime()
	{
		float diff = MaximumWaitTime - MinimumWaitTime;
		
		return MinimumWaitTime + UnityEngine.Random.value * diff;
	}

	// animatorのステートの最初の1回のフレームで行う処理
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_maximum_time = getTransitionTime();
	}
	
	// animatorのステートの毎フレーム行う処理
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// デルタタイムを加算して、時間を調べます
		_time += Time.deltaTime;
		
		// 経過時間が遷移までの待ち時間に達したか
		bool trigger = (_time >= _maximum_time);

		
		// 再生時間が規定時間より大きい場合、
		// ランダムで決定したステートに遷移させます。
		if (trigger)
		{
			// 次のステートにランダムに遷移させる
			int random_trigger = Random.Range(0, TriggerName.Length);
			// The integer Random.Range excludes its upper bound, so the chosen index is always a
			// valid TriggerName position.
			string key = TriggerName[random_trigger];
			animator.SetTrigger(key);

			// 次の範囲をセット
			_time = 0.0f;
			_maximum_time = getTransitionTime();
		}
	}
}
