// Stand-in for the UniWebView device web view: no page is drawn or run; it keeps the URL, shown state and scripts it was given and fires the game's callbacks on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public enum UniWebViewOrientation { Portrait, LandScape }

public struct UniWebViewEdgeInsets
{
	public int top, left, bottom, right;
	public UniWebViewEdgeInsets (int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
}

public static class UniWebViewHelper
{
	public static int screenWidth => Screen.width;
	public static int screenHeight => Screen.height;
}

/// <summary>A message a page sends as a URL such as uniwebview://path?key=value&amp;key2=value2.</summary>
public class UniWebViewMessage
{
	public UniWebViewMessage (string rawMessage)
	{
		this.rawMessage = rawMessage;
		args = new Dictionary<string, string> ();
		int s = rawMessage.IndexOf ("://", StringComparison.Ordinal);
		scheme = s < 0 ? "" : rawMessage.Substring (0, s);
		string rest = s < 0 ? rawMessage : rawMessage.Substring (s + 3);
		int q = rest.IndexOf ('?');
		path = Uri.UnescapeDataString (q < 0 ? rest : rest.Substring (0, q));
		if (q < 0) return;
		foreach (var pair in rest.Substring (q + 1).Split ('&', StringSplitOptions.RemoveEmptyEntries)) {
			int e = pair.IndexOf ('=');
			args [Uri.UnescapeDataString (e < 0 ? pair : pair.Substring (0, e))] = e < 0 ? "" : Uri.UnescapeDataString (pair.Substring (e + 1).Replace ('+', ' '));
		}
	}

	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate (UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate (UniWebView webView, UniWebViewMessage message);
	public delegate void EvalJavaScriptFinishedDelegate (UniWebView webView, string result);
	public delegate bool WebViewShouldCloseDelegate (UniWebView webView);
	public delegate UniWebViewEdgeInsets InsetsForScreenOrientationDelegate (UniWebView webView, UniWebViewOrientation orientation);

	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;
	public event InsetsForScreenOrientationDelegate InsetsForScreenOreitation;

	static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };

	public string url;
	public bool immersiveMode = true;
	/// <summary>Every URL Load was asked for, in order.</summary>
	public readonly List<string> loadedUrls = new List<string> ();
	/// <summary>Every script handed to EvaluatingJavaScript, in order (no script engine runs them).</summary>
	public readonly List<string> evaluatedScripts = new List<string> ();
	public bool isShown { get; private set; }
	public UniWebViewEdgeInsets insets { get; private set; }

	/// <summary>
	/// Loads url: an http(s) address is fetched for real and a file path or file:// URL is looked
	/// up; OnLoadComplete then reports whether that worked, on the main thread at a later frame.
	/// </summary>
	public void Load ()
	{
		string target = url;
		loadedUrls.Add (target);
		Console.WriteLine ("web view: " + target);
		Task.Run (async () => {
			string error = null;
			try {
				var uri = new Uri (target, UriKind.Absolute);
				if (uri.Scheme == "http" || uri.Scheme == "https") {
					using (var reply = await client.GetAsync (uri))
						if (!reply.IsSuccessStatusCode) error = "HTTP " + (int)reply.StatusCode + " " + reply.ReasonPhrase;
				} else if (uri.IsFile) {
					if (!File.Exists (uri.LocalPath)) error = "File not found: " + uri.LocalPath;
				} else error = "Unsupported URL scheme: " + uri.Scheme;
			} catch (Exception e) {
				error = e.Message;
			}
			Engine.RunOnMainThread (() => { if (this != null) OnLoadComplete?.Invoke (this, error == null, error); });
		});
	}

	public void Show (bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f)
	{
		isShown = true;
		if (InsetsForScreenOreitation != null)
			insets = InsetsForScreenOreitation (this, Screen.width > Screen.height ? UniWebViewOrientation.LandScape : UniWebViewOrientation.Portrait);
	}

	public void Hide (bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f) => isShown = false;

	public void CleanCache () { }

	public void EvaluatingJavaScript (string javaScript) => evaluatedScripts.Add (javaScript);

	/// <summary>Device side: the page sends a message URL (e.g. uniwebview://close); OnReceivedMessage gets it.</summary>
	public void ReceiveMessage (string rawMessage) => OnReceivedMessage?.Invoke (this, new UniWebViewMessage (rawMessage));

	/// <summary>Device side: the back button while the view is shown; the view hides when OnWebViewShouldClose allows it (or is not set).</summary>
	public void BackButton ()
	{
		if (OnWebViewShouldClose == null || OnWebViewShouldClose (this)) isShown = false;
	}
}
