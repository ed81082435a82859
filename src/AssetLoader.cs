/*
 * Answers whether an asset path exists, choosing the lookup by the path's first folder: bundle
 * paths go to the manager's CRC table, listed prefab categories scan their category bundle's file
 * list, and anything else falls back to Resources. Results depend on the CRC data the manager
 * already holds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using Api;
using Api.Net;

public partial class AssetLoader : MonoBehaviour {
	
	private const string assetBundleDir = "BundleResources";

	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Top folders looked up through a bundle named after the folder and its subfolder.
	/// </summary>
	private static string[] PrefabDirs = 
	{
		"Characters",
		"Battle",
		"Dialog",
		"Gatya",
		"Sound",
		"WatchAnime",
	};

	public static bool ExistAsset( string absolutePath )
	{
		string[] paths = absolutePath.Split( new char[]{'/'} );
		string file = paths[paths.Length - 1];
		
		if( paths[0] == assetBundleDir ){
			// アセットバンドルの場合はアセットバンドル名にする
			file = AssetBundleManager.GetAssetBundleFilename(absolutePath);
			// 存在確認(個別アセットバンドル)
			return AssetBundleManager.ExistAsset( "individual_" + file + ".unity3d" );
		} else if( PrefabDirs.Contains( paths[0] ) ) {
			// プレハブ系は大カテゴリ内のCrcリストから検索
			string file2 = (paths[0] + "_" + paths[1] + ".unity3d").ToLower();
			// CRCのリストが無い場合は存在しない
			if( !AssetBundleManager.Instance.CurrentCrcData.ContainsKey( file2 ) ){
				return false;
			}

			AssetBundleManager.CrcData crcdata = AssetBundleManager.Instance.CurrentCrcData[file2];
			foreach( string f in crcdata.files ){
				// A case-insensitive substring match, so the path may appear anywhere inside a
				// listed entry.
				if( f.IndexOf( absolutePath, StringComparison.OrdinalIgnoreCase ) != -1 ){
					return true;
				}
			}

			return false;
		}

		// 不明はResourcesから存在確認する
		return Resources.Load(absolutePath) != null;
	}

	//キャッシュしない強制ダウンロード
	public static IEnumerator DownloadOperationNoCache<T>(string absolutePath, Action<T> func) where T : UnityEngine.Object
	{
		return DownloadOperation(absolutePath, func, true);
	}

	/// <summary>
	/// Always false here, so simulation branches that test it never run.
	/// </summary>
	public static bool IsSimurationMode() {
		return false;
	}
	public static T LoadAssetBundleForSimuration<T>( string assetBundleName, string absolutePath ) where T : UnityEngine.Object
	{
		// 本番用のビルドでは、オフラインでアセットバンドルをロードしない
		return (T)null;
	}
}
