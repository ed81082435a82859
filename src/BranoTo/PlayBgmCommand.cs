/*
 * Starts a scenario BGM at "BGM/" plus the name, fading in over a frame count converted to
 * seconds, after copying the saved BGM volume option into the manager's master volume.
 */
using UnityEngine;

using BranoTo;
using Util;

namespace BranoTo
{
	public class PlayBgmCommand
	{
		Entity.Option option;

		public void Act(string bgmName, int fadeinFrame, bool loop)
		{
			option = MyApplication.Instance.GetOptionData();
			BaseScene baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();

			BgmManager.Instance.MasterVolume = option.BgmVolume;
			//bgmの再生を開始
			baseScene.PlayBgmForScript(
				string.Format("BGM/{0}", bgmName),
				TimeUtility.ConvertFrameToSec(fadeinFrame),
				loop, BgmManager.Instance.GetVolume("script"));
		}

		public void Reset()
		{
		}
	}
}
