using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The development build's log window: once loaded it stays across scenes and keeps the latest
/// log lines.
/// </summary>
public class DebugLogWindow : MonoBehaviour
{
	const int MaxLines = 200;
	static DebugLogWindow instance;
	readonly Queue<string> lines = new Queue<string> ();

	public static void Load ()
	{
		if (instance != null) {
			return;
		}
		var window = new GameObject ("DebugLogWindow");
		DontDestroyOnLoad (window);
		instance = window.AddComponent<DebugLogWindow> ();
		Application.logMessageReceived += instance.Add;
	}

	void Add (string condition, string stackTrace, LogType type)
	{
		lines.Enqueue (type + ": " + condition);
		if (lines.Count > MaxLines) {
			lines.Dequeue ();
		}
	}

	void OnDestroy ()
	{
		Application.logMessageReceived -= Add;
	}
}
