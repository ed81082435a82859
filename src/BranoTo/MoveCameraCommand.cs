/*
 * Runs a scenario camera move: Act registers a camera wait on the executor and starts the tween
 * through CameraSettings, and the tween's finish callback clears it and ends the wait; Update must
 * run every frame to advance it.
 */
using System;
using UnityEngine;
using Shand;
using Util;
using Util.Extension;
using Easing = Shand.Easing;

namespace BranoTo
{
	public class MoveCameraCommand
	{
		Easing cameraFocusAnimation;

		public void Act(string cameraPosName, int speedFrame, Vector3 targetPos, Vector3 rotate, CameraSettings camSettings, Camera currentCamera, ScenarioExecutor executor)
		{
			executor.StartWait(ScenarioExecutor.WaitKind.ByCamera);
			// "DEF" in any letter case becomes null before it reaches MoveCamera.
			if (cameraPosName.ToUpper() == "DEF") { cameraPosName = null; }
			float time = TimeUtility.ConvertFrameToSec(speedFrame);
			cameraFocusAnimation = camSettings.MoveCamera(
				cameraPosName, targetPos, rotate,
				EasingPattern.SineInOut, time,
				currentCamera.transform,
				() =>
				{
					cameraFocusAnimation = null;
					executor.EndWait(ScenarioExecutor.WaitKind.ByCamera);
				});
		}

		public void Update()
		{
			if (cameraFocusAnimation != null) { cameraFocusAnimation.Update(Time.deltaTime); }
		}
	}
}
