// Stand-in for the uTools tween library: the base tweener that src/uTools builds on.
using UnityEngine;

namespace uTools
{
	public enum PlayDirection { Reverse = -1, Forward = 1 }

	/// <summary>Count plays once and stops; Loop starts over; PingPong turns back at each end.</summary>
	public enum LoopStyle { Count, Loop, PingPong }

	/// <summary>
	/// Runs while enabled: each frame the factor (0 to 1 over duration) is handed to OnUpdate.
	/// </summary>
	public abstract class uTweener : MonoBehaviour
	{
		public int group;
		public float duration = 1f;
		public LoopStyle loopStyle = LoopStyle.Count;

		float factor;
		PlayDirection direction = PlayDirection.Forward;

		protected abstract void OnUpdate (float factor, bool isFinished);

		/// <summary>Back to the start, without playing.</summary>
		public void ResetRT ()
		{
			factor = direction == PlayDirection.Forward ? 0f : 1f;
			OnUpdate (factor, false);
		}

		public void Play (PlayDirection dir)
		{
			direction = dir;
			enabled = true;
		}

		void Update ()
		{
			float step = duration > 0f ? Time.deltaTime / duration : 1f;
			factor += (int)direction * step;
			bool ended = factor >= 1f || factor <= 0f;
			if (!ended) {
				OnUpdate (factor, false);
				return;
			}
			factor = Mathf.Clamp01 (factor);
			switch (loopStyle) {
			case LoopStyle.Loop:
				OnUpdate (factor, false);
				factor = direction == PlayDirection.Forward ? 0f : 1f;
				break;
			case LoopStyle.PingPong:
				OnUpdate (factor, false);
				direction = (PlayDirection)(-(int)direction);
				break;
			default:
				OnUpdate (factor, true);
				enabled = false;
				break;
			}
		}
	}
}
