using UnityEngine;

/// <summary>
/// Background music: one track at a time, the old one faded out while the new one fades in on
/// the other source.
/// </summary>
public class BgmManager : SoundManagerBase<BgmManager>
{
	public static string nowScenarioBgm;

	protected override int SourceCount { get { return 2; } }

	public void Play (string bgmName, float fadeInTimeSeconds, float fadeOutTimeSeconds, bool loop, float volume, bool isRes = false)
	{
		LoadClip (bgmName, !isRes, clip => Play (clip, fadeInTimeSeconds, fadeOutTimeSeconds, loop, volume));
	}

	public void Play (AudioClip clip, float fadeInTimeSeconds, float fadeOutTimeSeconds, bool loop, float volume)
	{
		if (clip == null) {
			Debug.LogWarning ("BGM は存在しません。");
			return;
		}
		if (nowSource != null && nowSource.clip == clip && nowSource.isPlaying) {
			return;
		}
		Stop (fadeOutTimeSeconds);
		Start (clip, fadeInTimeSeconds, loop, volume);
	}

	/// <summary>
	/// Sets the volume of the playing track.
	/// </summary>
	public void SetBgmVol (float vol)
	{
		foreach (var source in audioSources) {
			if (source.Source == nowSource) {
				source.Volume = vol;
			}
		}
	}
}
