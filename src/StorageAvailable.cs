using System.IO;
using UnityEngine;

/// <summary>
/// Free space on the drive that holds the saved data.
/// </summary>
public static class StorageAvailable
{
	public static long AvailableStorageMB {
		get { return new DriveInfo (Path.GetFullPath (Application.persistentDataPath)).AvailableFreeSpace / (1024 * 1024); }
	}
}
