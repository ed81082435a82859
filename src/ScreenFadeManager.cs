using System;
using System.Collections;
using System.Linq;
using Belririx.Masterdata.Scenario;
using UnityEngine;

/// <summary>
/// The screen fade kept across scenes, and the loading panels under its Panel (one child named by
/// its tag, e.g. "Loading_TypeStart"): the chosen panel shows from the fade out's start (at once if the
/// screen is faded out or fading out) until the next fade in ends, and so does any other panel the game's
/// code showed there itself (a battle's enemy intro that a resumed battle filled, a scenario's panel that
/// DaydraFader shows: Panel/Loading_Scenario/KIND).
/// FadeOut waits FadeOutDelayTime first; waits set with StartWait run from Update.
/// </summary>
public class ScreenFadeManager : MonoBehaviour
{
	static ScreenFadeManager instance;

	public static ScreenFadeManager Instance {
		get {
			if (instance == null) {
				instance = (ScreenFadeManager)FindObjectOfType (typeof(ScreenFadeManager));
				if (instance == null) {
					// Built from its prefab, which holds the loading panels.
					var manager = Instantiate (Resources.Load ("ScreenFadeManager")) as GameObject;
					manager.name = "ScreenFadeManager";
					instance = manager.GetComponent<ScreenFadeManager> ();
				}
				DontDestroyOnLoad (instance.gameObject);
			}
			return instance;
		}
	}

	public float FadeOutDelayTime;
	public Color FadeColor;

	/// <summary>True from the end of a fade out until a fade in starts.</summary>
	public bool IsFadeout { get; private set; }

	/// <summary>False while the chosen panel is still setting up its detail.</summary>
	public bool IsLoadingScreenReady { get; private set; } = true;

	Util.Waiter waiter = new Util.Waiter ();
	Transform loadingPanel;
	Coroutine fading;
	/// <summary>True from a fade out's start until a fade in starts.</summary>
	bool covered;

	void Update ()
	{
		waiter.Update ();
	}

	public void StartWait (Func<bool> pred, Action onEnd)
	{
		waiter.StartWait (pred, onEnd);
	}

	public void ResetWaiter ()
	{
		waiter = new Util.Waiter ();
	}

	public void FadeOut (float duration, Color color, Action onEnd)
	{
		covered = true;
		if (loadingPanel != null) {
			loadingPanel.gameObject.SetActive (true);
		}
		Fade (FadeOutDelayTime, duration, color, true, onEnd);
	}

	public void FadeIn (float duration, Color color, Action onEnd)
	{
		IsFadeout = covered = false;
		Fade (0f, duration, color, false, () => {
			HideLoadingPanels ();
			if (onEnd != null) {
				onEnd ();
			}
		});
	}

	void Fade (float delay, float duration, Color color, bool fadeOut, Action onEnd)
	{
		FadeColor = color;
		if (fading != null) {
			StopCoroutine (fading);
		}
		fading = StartCoroutine (FadeE (delay + duration, fadeOut, onEnd));
	}

	IEnumerator FadeE (float seconds, bool fadeOut, Action onEnd)
	{
		yield return new WaitForSeconds (seconds);
		fading = null;
		IsFadeout = fadeOut;
		if (onEnd != null) {
			onEnd ();
		}
	}

	/// <summary>
	/// Clears the fade, the waits and the panel at once; the returned routine ends after duration.
	/// </summary>
	public IEnumerator ForceFadeInAndReset (float duration, Action onEnd = null)
	{
		if (fading != null) {
			StopCoroutine (fading);
			fading = null;
		}
		IsFadeout = covered = false;
		ResetWaiter ();
		HideLoadingPanels ();
		return ForceFadeInE (duration, onEnd);
	}

	void HideLoadingPanels ()
	{
		SetLoadingPanel (string.Empty);
		foreach (Transform panel in transform.FindChild ("Panel")) {
			if (panel.name != "Loading_Scenario") {
				panel.gameObject.SetActive (false);
			}
		}
		foreach (Transform kind in transform.FindChild ("Panel/Loading_Scenario")) {
			kind.gameObject.SetActive (false);
		}
	}

	IEnumerator ForceFadeInE (float duration, Action onEnd)
	{
		yield return new WaitForSeconds (duration);
		if (onEnd != null) {
			onEnd ();
		}
	}

	/// <summary>
	/// Chooses the panel named tag (none for an empty tag) in place of the current one, shown at once while
	/// the screen is faded out or fading out; the panel already shown stays as it is then (its routines,
	/// such as the start panel's back key watch, go on).
	/// </summary>
	public Transform SetLoadingPanel (string tag)
	{
		var next = string.IsNullOrEmpty (tag) ? null : transform.FindChild ("Panel/" + tag);
		if (loadingPanel != null && loadingPanel != next) {
			loadingPanel.gameObject.SetActive (false);
		}
		IsLoadingScreenReady = true;
		loadingPanel = next;
		if (loadingPanel != null) {
			loadingPanel.gameObject.SetActive (covered);
		}
		return loadingPanel;
	}

	/// <summary>
	/// Has the panel set up the detail; the screen is ready once it has.
	/// </summary>
	public void SetLoadingPanelDetail (LoadingScreen screen, LoadingDetail detail)
	{
		var panel = loadingPanel == null ? null : loadingPanel.GetComponent<LoadingBase> ();
		if (panel != null) {
			IsLoadingScreenReady = false;
			panel.Initialize (screen.DetailType, detail, () => IsLoadingScreenReady = true);
		}
	}

	/// <summary>
	/// Chooses the loading screen for a move from current to target in this chapter, if the
	/// master data has one.
	/// </summary>
	public bool SearchLoadingScreen (SceneType current, SceneType target, int chapter)
	{
		foreach (var screen in LoadingScreen.All ().Where (s => s.Reason == current && s.Target == target)) {
			var detail = LoadingDetail.All ().FirstOrDefault (d => d.Type == screen.DetailType && chapter >= d.ChapterLow && chapter <= d.ChapterMax);
			if (detail != null) {
				SetLoadingPanel (screen.Tag);
				SetLoadingPanelDetail (screen, detail);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows or hides the web view of the start loading panel.
	/// </summary>
	public void resetWebview (bool hide)
	{
		var web = transform.FindChild ("Panel/Loading_TypeStart/WebView");
		if (web != null) {
			web.gameObject.SetActive (!hide);
		}
	}
}
