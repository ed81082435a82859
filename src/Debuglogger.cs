using UnityEngine;

/// <summary>
/// All logging methods are empty, so calls through this class produce no output.
/// </summary>
public class Debuglogger : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}

	public static void Log (string log)
	{
	}

	public static void LogError (string log)
	{
	}

	public static void LogWarning (string log)
	{
	}
}
