// Stand-in for the native video player plug-in: keeps play state and the play position (advanced by frame time while playing), shows no video.
using System;
using System.Collections;
using UnityEngine;

/// <summary>The key the player needs for one video, looked up by the video's tag.</summary>
public class BgnCryptoKey
{
	public string Tag { get; private set; }
	/// <summary>Keeps the tag; false when no tag names a video.</summary>
	public bool Setup (string tag) { Tag = tag; return !string.IsNullOrEmpty (tag); }
}

public class VideoPlayerPlugin : MonoBehaviour
{
	public enum Status { INITIALIZE, NotReady, BUFFER, Ready, PLAY, Playing, Pause, STOP, PLAY_END }

	/// <summary>Set by the scenario script: the seek bar is locked.</summary>
	public static bool disableScriptSeekBar;

	public Action OnPlayFinished;
	/// <summary>Called with (onEnd, onDestroy) when a video cannot be played.</summary>
	public Action<Action, Action> OnPlayError;
	public Action<float> OnChangePosition;
	public Action<Status, Status> OnChangeStatus;

	/// <summary>The video's length in seconds; 0 while unknown (no video data here), then playing runs until stopped.</summary>
	public float duration;
	public float position { get; private set; }
	public BgnCryptoKey currentKey { get; private set; }
	public bool landscape { get; private set; }
	public Status VideoStatus { get; private set; } = Status.INITIALIZE;
	/// <summary>True once the player has started up (after its Start).</summary>
	public bool Ready => VideoStatus != Status.INITIALIZE;

	/// <summary>Started up and holding no video: stopped (NotReady is the game's "still initializing").</summary>
	void Start () { if (VideoStatus == Status.INITIALIZE) SetStatus (Status.STOP); }

	void SetStatus (Status now)
	{
		var old = VideoStatus;
		if (old == now) return;
		VideoStatus = now;
		OnChangeStatus?.Invoke (old, now);
	}

	void SetPosition (float pos) { position = pos; OnChangePosition?.Invoke (pos); }

	/// <summary>Opens the video for key (one frame buffering), then plays it when autoplay is set; a key without a video reports OnPlayError.</summary>
	public IEnumerator PlayStartProc (BgnCryptoKey key, bool autoplay)
	{
		currentKey = key;
		SetStatus (Status.BUFFER);
		yield return null;
		if (key == null || string.IsNullOrEmpty (key.Tag)) {
			SetStatus (Status.STOP);
			OnPlayError?.Invoke (() => SetStatus (Status.STOP), DestroyVideo);
			yield break;
		}
		SetPosition (0f);
		SetStatus (Status.Ready);
		if (autoplay) SetStatus (Status.Playing);
	}

	void Update ()
	{
		if (VideoStatus != Status.Playing) return;
		float pos = position + Time.deltaTime;
		if (duration > 0f && pos >= duration) {
			SetPosition (duration);
			SetStatus (Status.PLAY_END);
			OnPlayFinished?.Invoke ();
		} else SetPosition (pos);
	}

	public void Pause () { if (VideoStatus == Status.Playing) SetStatus (Status.Pause); }
	public void Resume () { if (VideoStatus == Status.Pause || VideoStatus == Status.Ready) SetStatus (Status.Playing); }
	public void PlayStop () { if (currentKey != null) SetStatus (Status.STOP); }
	public void DestroyVideo () { currentKey = null; position = 0f; SetStatus (Status.NotReady); }
	public void ResetSeekBar () => position = 0f;
	public void OnPushChangeOrientation () => landscape = !landscape;
}
