using System;
using UnityEngine;

/// <summary>
/// An AudioSource whose own volume is scaled by a master volume read through GetMasterVolume.
/// </summary>
public class MasterVolumeAudioSource
{
	public AudioSource Source;
	public Func<float> GetMasterVolume;
	private float volume = 1f;

	public float Volume {
		get { return volume; }
		set {
			volume = value;
			UpdateVolume ();
		}
	}

	public void UpdateVolume ()
	{
		Source.volume = volume * (GetMasterVolume == null ? 1f : GetMasterVolume ());
	}
}
