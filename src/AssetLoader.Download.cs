using System;
using System.Collections;
using System.IO;
using UnityEngine;

public partial class AssetLoader
{
	/// <summary>
	/// Loads an asset and hands it to func: from its asset bundle (an individual bundle for paths
	/// under BundleResources/, the category bundle for the prefab directories) when the bundle
	/// list holds it, otherwise from Resources. Either way func gets the asset on a later frame, as a download completes.
	/// </summary>
	public static IEnumerator DownloadOperation<T> (string absolutePath, Action<T> func, bool noCache = false, bool noRetry = false, int retryCount = 10) where T : UnityEngine.Object
	{
		string[] paths = absolutePath.Split ('/');
		string bundle = null;
		if (paths [0] == assetBundleDir) {
			bundle = "individual_" + AssetBundleManager.GetAssetBundleFilename (absolutePath) + ".unity3d";
		} else if (paths.Length > 1 && Array.IndexOf (PrefabDirs, paths [0]) >= 0) {
			bundle = (paths [0] + "_" + paths [1] + ".unity3d").ToLower ();
		}
		if (bundle == null || !ExistAsset (absolutePath)) {
			var asset = Resources.Load<T> (absolutePath);
			yield return null;
			func (asset);
			yield break;
		}
		AssetBundle loaded = null;
		yield return AssetBundleManager.AsyncLoadFileFromServer (bundle, (asset, message) => loaded = asset, noCache, noRetry, retryCount);
		func (loaded == null ? null : loaded.LoadAsset<T> (Path.GetFileNameWithoutExtension (absolutePath)));
	}
}
