using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What SeManager and BgmManager share with VoiceManager: a singleton kept across scenes, a few
/// sources scaled by a master volume and named volumes, clips read from Resources or from the
/// asset bundles, and fades over Time.time.
/// </summary>
public abstract class SoundManagerBase<T> : MonoBehaviour where T : SoundManagerBase<T>
{
	static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = (T)FindObjectOfType (typeof(T));
				if (instance == null) {
					instance = new GameObject (typeof(T).ToString ()).AddComponent<T> ();
				}
				DontDestroyOnLoad (instance.gameObject);
			}
			return instance;
		}
	}

	protected MasterVolumeAudioSource[] audioSources;
	protected AudioSource nowSource;
	protected int current;
	float masterVolume = 1f;
	readonly Dictionary<string, float> volumeDic = new Dictionary<string, float> ();

	protected abstract int SourceCount { get; }

	void Awake ()
	{
		audioSources = new MasterVolumeAudioSource[SourceCount];
		for (int i = 0; i < audioSources.Length; ++i) {
			audioSources [i] = new MasterVolumeAudioSource { Source = gameObject.AddComponent<AudioSource> (), GetMasterVolume = () => Volume };
		}
		MasterVolume = masterVolume;
	}

	public float MasterVolume {
		get { return masterVolume; }
		set {
			masterVolume = Mathf.Clamp01 (value);
			UpdateVolumes ();
		}
	}

	public float GetVolume (string name)
	{
		return volumeDic.ContainsKey (name) ? volumeDic [name] : 1f;
	}

	public void SetVolume (string name, float volume)
	{
		volumeDic [name] = Mathf.Clamp01 (volume);
		UpdateVolumes ();
	}

	public float Volume {
		get { return masterVolume * volumeDic.Values.Aggregate (1f, (a, b) => a * b); }
	}

	void UpdateVolumes ()
	{
		if (audioSources != null) {
			foreach (var source in audioSources) {
				source.UpdateVolume ();
			}
		}
	}

	/// <summary>
	/// From Resources at once, or later from the asset bundles under "BundleResources/".
	/// </summary>
	protected void LoadClip (string path, bool fromBundle, Action<AudioClip> onLoaded)
	{
		if (fromBundle) {
			StartCoroutine (AssetLoader.DownloadOperation<AudioClip> ("BundleResources/" + path, onLoaded, false, true, 3));
		} else {
			onLoaded (Resources.Load<AudioClip> (path));
		}
	}

	protected IEnumerator Fade (MasterVolumeAudioSource source, float toVolume, float timeSeconds, bool stopAtEnd = false)
	{
		float startTime = Time.time;
		float startVolume = source.Volume;
		while (true) {
			float t = timeSeconds <= 0f ? 1f : (Time.time - startTime) / timeSeconds;
			if (t >= 1f) {
				source.Volume = toVolume;
				if (stopAtEnd) {
					source.Source.Stop ();
				}
				yield break;
			}
			source.Volume = Mathf.Lerp (startVolume, toVolume, t);
			yield return null;
		}
	}

	/// <summary>
	/// Starts clip on the next source, from volume 0 up to toVolume over fadeIn seconds.
	/// </summary>
	protected void Start (AudioClip clip, float fadeIn, bool loop, float toVolume = 1f)
	{
		var source = audioSources [current];
		source.Source.Stop ();
		source.Source.clip = clip;
		source.Volume = 0f;
		source.Source.loop = loop;
		source.Source.Play ();
		FadeTo (source, toVolume, fadeIn);
		nowSource = source.Source;
		current = (current + 1) % audioSources.Length;
	}

	public void Stop (float fadeOutTimeSeconds)
	{
		foreach (var source in audioSources) {
			FadeTo (source, 0f, fadeOutTimeSeconds, true);
		}
	}

	readonly Dictionary<MasterVolumeAudioSource, Coroutine> fades = new Dictionary<MasterVolumeAudioSource, Coroutine> ();

	/// <summary>A new fade on a source replaces the one running there (a stop's fade-out no longer stops a track started after it).</summary>
	void FadeTo (MasterVolumeAudioSource source, float toVolume, float timeSeconds, bool stopAtEnd = false)
	{
		Coroutine running;
		if (fades.TryGetValue (source, out running) && running != null) {
			StopCoroutine (running);
		}
		fades [source] = StartCoroutine (Fade (source, toVolume, timeSeconds, stopAtEnd));
	}

	public bool isPlaying ()
	{
		return nowSource != null && nowSource.isPlaying;
	}
}
