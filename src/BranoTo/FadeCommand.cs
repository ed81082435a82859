/*
 * Drives fade-in and fade-out tweens on a uTweenCtrl, group 1 for fade-in and group 2 for
 * fade-out, and holds the executor in a fader wait until OnFinish is called. The pending
 * completion action lives in finishEvent: starting the opposite fade runs it first so the earlier
 * wait ends, and a repeat of the fade already pending is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using uTools;
using Util.Extension;

namespace BranoTo
{
	public class FadeCommand
	{
		bool isWaitingFadeIn = false;
		bool isWaitingFadeOut = false;
		System.Action finishEvent = null;

		/// <summary>
		/// Does nothing unless a fade is pending; the completion action runs at most once per fade.
		/// </summary>
		public void OnFinish()
		{
			if(isWaitingFadeIn || isWaitingFadeOut) {
				isWaitingFadeIn = false;
				isWaitingFadeOut = false;
				if (finishEvent != null) {
					finishEvent();
					finishEvent = null;
				}
			}
		}

		public void ActFadeIn(ScenarioExecutor executor, uTweenCtrl fadeCtrl, int durationFrame)
		{
			if (isWaitingFadeIn) {
				return;
			}
			if (isWaitingFadeOut) {
				finishEvent();
				isWaitingFadeOut = false;
			}
			finishEvent = () => {
				Image image = fadeCtrl.gameObject.GetComponent<Image>();
				// Fade-in completion hides the image; fade-out enables it before its tween plays.
				image.enabled = false;
				executor.EndWait(ScenarioExecutor.WaitKind.ByFader);				
			};
			fadeCtrl.Stop(1);
			fadeCtrl.SetDuration(1, Util.TimeUtility.ConvertFrameToSec(durationFrame));
			fadeCtrl.PlayGroup(1);
			isWaitingFadeIn = true;
			executor.StartWait(ScenarioExecutor.WaitKind.ByFader);
		}

		public void ActFadeOut(ScenarioExecutor executor, uTweenCtrl fadeCtrl, int durationFrame)
		{
			if (isWaitingFadeOut) {
				return;
			}
			if (isWaitingFadeIn) {
				finishEvent();
				isWaitingFadeIn = false;
			}
			finishEvent = () => {
				executor.EndWait(ScenarioExecutor.WaitKind.ByFader);
			};
			Image image = fadeCtrl.gameObject.GetComponent<Image>();
			image.enabled = true;
			fadeCtrl.Stop(2);
			fadeCtrl.SetDuration(2, Util.TimeUtility.ConvertFrameToSec(durationFrame));
			fadeCtrl.PlayGroup(2);
			isWaitingFadeOut = true;
			executor.StartWait(ScenarioExecutor.WaitKind.ByFader);
		}
	}
}
