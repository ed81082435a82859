/*
 * Holds the scenario with a ByWait wait for a duration given in frames and counted down in seconds
 * from Time.deltaTime in Update. End releases the wait and then runs onEnd once. Pause freezes the
 * countdown without releasing the wait, and ForceEndWait ends it early. Update must be called
 * every frame.
 */
using System;
using UnityEngine;
using Util;

namespace BranoTo
{
	/// <summary>
	/// Holds the script for a number of frames (ByWait), then runs onEnd.
	/// </summary>
	public class WaitCommand
	{
		ScenarioExecutor executor;
		float remain;
		bool waiting;
		bool paused;
		Action onEnd;

		public void Act(ScenarioExecutor executor, int durationFrame, Action onEnd)
		{
			this.executor = executor;
			this.onEnd = onEnd;
			remain = TimeUtility.ConvertFrameToSec(durationFrame);
			waiting = true;
			paused = false;
			executor.StartWait(ScenarioExecutor.WaitKind.ByWait);
		}

		public void Pause(bool pause)
		{
			paused = pause;
		}

		public void ForceEndWait()
		{
			if (waiting)
			{
				End();
			}
		}

		public void Update()
		{
			if (!waiting || paused)
			{
				return;
			}
			remain -= Time.deltaTime;
			if (remain <= 0)
			{
				End();
			}
		}

		void End()
		{
			waiting = false;
			// onEnd is taken and cleared before the wait is released and before it is called, so
			// it runs only once and may itself start a new wait with Act.
			var act = onEnd;
			onEnd = null;
			executor.EndWait(ScenarioExecutor.WaitKind.ByWait);
			if (act != null)
			{
				act();
			}
		}
	}
}
