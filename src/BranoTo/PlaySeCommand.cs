using System;
using System.Collections.Generic;
using UnityEngine;
using Entity;
using Util;

namespace BranoTo
{
	public class PlaySeCommand
	{
		/// <summary>
		/// At most four sound effects play at once. Further requests are logged and dropped.
		/// </summary>
		const int MaxCount = 4;

		List<AudioSource> audioList = new List<AudioSource>();

		// Sources already assigned to a request whose clip download has not completed yet.
		List<AudioSource> pendingList = new List<AudioSource>();

		//同時再生できる数だけAudioSourceを生成する
		void SetUp(Func<GameObject> getSceneControl)
		{
			GameObject sceneControl = getSceneControl();
			audioList.Clear();

			for (int i = 0; i < MaxCount; ++i)
			{
				GameObject objSe = new GameObject(string.Format("se_{0}", i));
				objSe.transform.SetParent(sceneControl.transform);
				AudioSource audio = objSe.AddComponent<AudioSource>();
				audioList.Add(audio);
			}
		}

		public void Act(Func<GameObject> getSceneControl, Action<string, Action<UnityEngine.Object>> downloadOperation, string seName)
		{
			// AudioSources are created on the first call and parented under the scene control
			// object, so their lifetime follows that object.
			if (audioList.Count <= 0) { SetUp(getSceneControl); }

			var canPlayAudioList = audioList.FindAll(x => !x.isPlaying && !pendingList.Contains(x));

			if (canPlayAudioList.Count <= 0) { Debug.Log(string.Format("効果音の同時再生できる最大数を超えているため、{0}を再生できません。", seName)); return; }

			string path = string.Format("SE/{0}", seName);
			// The first source that is neither playing nor waiting for a download is chosen before
			// the download starts. The clip is set and played only in the callback.
			AudioSource audio = canPlayAudioList[0];
			pendingList.Add(audio);
			downloadOperation(path, asset =>
			{
				pendingList.Remove(audio);
				AudioClip clip = asset as AudioClip;
				audio.clip = clip;
				audio.loop = false;
				audio.Play();
			});
		}
	}
}
