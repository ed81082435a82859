using System.Collections.Generic;
using UnityEngine;

namespace BranoTo
{
	/// <summary>
	/// Switches the active stage camera to the one with the given name.
	/// </summary>
	public class SetCameraCommand
	{
		public void Act(ref Camera currentCamera, Dictionary<string, Camera> camDic, string cameraName)
		{
			Camera next;
			if (!camDic.TryGetValue(cameraName, out next))
			{
				Debuglogger.LogError("camera not found " + cameraName);
				return;
			}
			if (currentCamera != null)
			{
				currentCamera.enabled = false;
			}
			currentCamera = next;
			currentCamera.enabled = true;
		}
	}
}
