using UnityEngine;
using Util;

namespace BranoTo
{
	public class StopBgmCommand
	{
		public void Act(int fadeoutFrame)
		{
			// Needs an object named "SceneBehaviour" holding a BaseScene, as PlayBgmCommand does.
			BaseScene baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
			baseScene.StopBgmForScript(TimeUtility.ConvertFrameToSec(fadeoutFrame));
		}

		public void Reset()
		{
		}
	}
}
