using System.IO;
using UnityEngine;

namespace Entity
{
	/// <summary>
	/// JSON files under Application.persistentDataPath, written and read through Serializer.
	/// </summary>
	public static class Storage
	{
		private static string PathOf (string name)
		{
			Directory.CreateDirectory (Application.persistentDataPath);
			return Path.Combine (Application.persistentDataPath, name);
		}

		/// <summary>
		/// False, with data left at its default, when the file does not exist.
		/// </summary>
		public static bool Load<T> (string name, out T data)
		{
			var path = PathOf (name);
			if (!File.Exists (path)) {
				data = default (T);
				return false;
			}
			Serializer.Load (File.ReadAllText, path, out data);
			return true;
		}

		public static void Save<T> (string name, T data)
		{
			Serializer.Save (PathOf (name), data);
		}

		public static void Delete (string name)
		{
			File.Delete (PathOf (name));
		}

		public static void DeleteAll ()
		{
			foreach (var file in Directory.GetFiles (Application.persistentDataPath)) {
				File.Delete (file);
			}
		}

		public static string SaveToString<T> (T data)
		{
			return Serializer.SerializeString (data);
		}

		public static void StringToData<T> (string text, out T data)
		{
			Serializer.Deserialize (text, out data);
		}
	}
}
