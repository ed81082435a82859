// Stand-in for the Unity engine (interim core): the few engine types the data layers use.
using System;
using System.IO;

namespace UnityEngine
{
	public class Object { public string name; }
	public class Component : Object { public GameObject gameObject; }
	public class Behaviour : Component { }
	public class MonoBehaviour : Behaviour { }
	public class GameObject : Object { }
	public class TextAsset : Object { public string text; }

	public static class Resources
	{
		public static Object Load (string path) { return null; }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return Environment.GetEnvironmentVariable ("DEBUG_BUILD") != "false"; } }
		public static void Log (object message) { Console.Error.WriteLine (message); }
		public static void LogWarning (object message) { Console.Error.WriteLine (message); }
		public static void LogError (object message) { Console.Error.WriteLine (message); }
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static string persistentDataPath {
			get { return Path.GetFullPath (Environment.GetEnvironmentVariable ("PERSISTENT_DATA_PATH") ?? "./save"); }
		}
	}

	public static class Time
	{
		public static float deltaTime;
		public static float fixedTime;
	}

	public static class Mathf
	{
		public static float Pow (float f, float p) { return (float)Math.Pow (f, p); }
		public static float Floor (float f) { return (float)Math.Floor (f); }
		public static float Ceil (float f) { return (float)Math.Ceiling (f); }
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random ();
		public static int Range (int min, int max) { return random.Next (min, max); }
		public static float Range (float min, float max) { return min + (float)random.NextDouble () * (max - min); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool GetMouseButton (int button) { return false; }
		public static bool GetMouseButtonDown (int button) { return false; }
		public static bool GetMouseButtonUp (int button) { return false; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3 (); } }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color (float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current;
		public GameObject currentSelectedGameObject;
	}
}

namespace UnityEngine.UI { internal class Placeholder { } }
namespace UnityEngine.SocialPlatforms { internal class Placeholder { } }
namespace UnityEngine.Events { internal class Placeholder { } }
