using UnityEngine;

/// <summary>
/// Sound effects: several at once, each on the next of its sources.
/// </summary>
public class SeManager : SoundManagerBase<SeManager>
{
	protected override int SourceCount { get { return 8; } }

	public void Play (string seName, float fadeInTimeSeconds = 0f, bool loop = false, bool isAssetLoad = false)
	{
		LoadClip (seName, isAssetLoad, clip => {
			if (clip == null) {
				Debug.LogWarning (string.Format ("SE {0} は存在しません。", seName));
				return;
			}
			Start (clip, fadeInTimeSeconds, loop);
		});
	}

	public void Play (AudioClip clip, float fadeInTimeSeconds, bool loop = false)
	{
		if (clip == null) {
			Debug.LogWarning ("SE は存在しません。");
			return;
		}
		Start (clip, fadeInTimeSeconds, loop);
	}
}
