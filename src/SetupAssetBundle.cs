/*
 * Runs the startup asset bundle check. Start hands the inspector URLs to AssetBundleManager. Load
 * then fetches the server CRC list once and compares it with the copy saved in
 * AssetBundleCrc.json. If any CRC differs, the file is absent, or fullDownload is set, it
 * downloads the selected bundles one at a time, reporting progress, and saves the new CRCs. Common
 * assets load last and re-enable the buttons; simulation mode goes straight to BaseScene's
 * common-asset load.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Entity;
using Belririx.Api.Models.Trinary;

using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SetupAssetBundle:MonoBehaviour {
	[SerializeField] private UnityEngine.UI.Button[] buttons;
	[SerializeField] private string DevelopUserAssetBundleUrl = "https://cdn.example/a_girl/develop";
	[SerializeField] private string DevelopAssetBundleUrl = "http://assets.example/develop";
	[SerializeField] private string DevelopGustAssetBundleUrl = "https://cdn.example/a_girl/develop";
	[SerializeField] private string MasterAssetBundleUrl = "https://cdn.example/a_girl/master";

	[SerializeField] private string[] PreloadCharacterList;

	[SerializeField] private TextAsset CrcData;

    /// <summary>
    /// Set by Load and invoked by LoadAssetBundle with the current index, the file count and the
    /// last error text.
    /// </summary>
    public System.Action<int,int,string> InProgress;
	private void Start() {

		AssetBundleManager.DevelopAssetBundleServer = DevelopAssetBundleUrl;
		AssetBundleManager.DevelopGustAssetBundleServer = DevelopGustAssetBundleUrl;
		AssetBundleManager.MasterAssetBundleServer = MasterAssetBundleUrl;
		AssetBundleManager.UserAssetBundleServer = DevelopUserAssetBundleUrl;
	}

	private void Update() {
	}
	
	

	private bool crcLoaded = false;

	public IEnumerator Load(System.Action<int,int,string> progress, System.Action onEnd, bool fullDownload = false) {
        InProgress = progress;
        // Polls once per frame until Unity's cache is ready for cached bundle loads.
        while (!UnityEngine.Caching.ready)
			yield return null;

		if (!AssetLoader.IsSimurationMode()) {
			foreach(var btn in buttons) {
				btn.interactable = false;
			}

			Debuglogger.Log("start load crc");
			//----------------------------------------------------
			//CRCの読み込み
			yield return loadCrcData();
			//----------------------------------------------------

			Debuglogger.Log("start crc modified check");
			//----------------------------------------------------
			//CRCの変更チェック
			if (IsModifiedCrcData() || fullDownload) {

				progress.Invoke(0, 0,string.Empty);
				//----------------------------------------------------
				//CRCに変更があったらアセットバンドルの読み込みを実行
				Debuglogger.Log("start load assetbundle");
				yield return LoadAssetBundle(fullDownload);
				//----------------------------------------------------
				//CRCデータを保存
				Debuglogger.Log("start save crc");
				SaveNewCrcData();
				//----------------------------------------------------
			}

			//共通アセットの読み込みを実行
			yield return LoadCommonAssets();

		}else {
			// シミュレーションモードはBaseSceneの方で読み込みを実施する
			yield return BaseScene.LoadCommonAssets();
		}

		onEnd.Invoke();
	}

	//--------------------------------------------------------------
	//CRCデータのセーブ・ロード・変更チェック
	//--------------------------------------------------------------
	private void SaveNewCrcData() {
		// Flattens the current CRC dictionary into name and crc pairs, the shape IsModifiedCrcData
		// reads back.
		var newCrcData = AssetBundleManager.Instance.CurrentCrcData.Select(c => {
			var n = new AssetBundleManager.CrcData();
			n.assetBundle = c.Key;
			n.crc = c.Value.crc;
			return n;
			}).ToList();

		Storage.Save<List<AssetBundleManager.CrcData>>("AssetBundleCrc.json", newCrcData);
	}

	/// <summary>
	/// Returns true when the saved file cannot be loaded, or when any current bundle is missing
	/// from it or has another CRC. Saved entries for bundles no longer listed are ignored, and an
	/// empty current list with a saved file gives false.
	/// </summary>
	private bool IsModifiedCrcData() {

		List<AssetBundleManager.CrcData> crcData;
		if (Storage.Load("AssetBundleCrc.json", out crcData)) {
			foreach(var crc in AssetBundleManager.Instance.CurrentCrcData) {
				var find = crcData.FirstOrDefault(c => c.assetBundle == crc.Key);
				if (find != null && find.crc == crc.Value.crc)
					continue;

				Debuglogger.LogWarning(crc.Key + " のCRCが変更されています");
				return true;
			}

			Debuglogger.Log("CRC全一致です");
			return false;
		}
		Debuglogger.LogWarning("AssetBundleCrc.jsonがありません");
		return true;
	}
	//--------------------------------------------------------------    

	public void LoadCrcData(System.Action onEnd) {
		StartCoroutine(LoadCrcDataCo(onEnd));
	}
	private IEnumerator LoadCrcDataCo(System.Action onEnd) {
		yield return loadCrcData();
		onEnd.Invoke();
	}
	// CRCデータのロード
	private IEnumerator loadCrcData() {
		if (crcLoaded)
			yield break;

		// The flag is set before the download starts, so any later call returns at once without
		// waiting for it to finish.
		crcLoaded = true;

		bool done = false;
		AssetBundleManager.DownloadCRC(() => {
			done = true;
			return;
		});

		// DownloadCRC reports through a callback; polling the flag each frame lets Load yield on
		// it.
		while (!done)
			yield return null;
	}


	private IEnumerator LoadAssetBundle(bool fulldownload) {

		//ロード開始
		//CRCで取得した各バンドルファイルをチェックをしながらダウンロード
		//DLしたバンドルファイルの内容をキャッシュに登録

		var files = new List<string>();
		// A full download keeps characters_ bundles and drops only the listed individual_ groups;
		// a normal download drops every characters_ and individual_ bundle.
		if (fulldownload) {
			files = AssetBundleManager.Instance.CurrentCrcData.Keys.Where(k => {
				return k.StartsWith("individual_bgm") == false &&
						k.StartsWith("individual_se") == false &&
						k.StartsWith("individual_voice") == false &&
						k.StartsWith("individual_textures_animesumbnail") == false &&
						k.StartsWith("individual_textures_charaicon") == false &&
						k.StartsWith("individual_textures_gachainfo") == false &&
						k.StartsWith("individual_textures_stamps") == false &&
						k.StartsWith("individual_textures_tips") == false;
			}).ToList();
		} else {
			files = AssetBundleManager.Instance.CurrentCrcData.Keys.Where(k => {
				return k.StartsWith("characters_") == false &&
						k.StartsWith("individual_") == false;
			}).ToList();
		}

		yield return BaseScene.LoadSeTag(null);

		var isSimuration = AssetLoader.IsSimurationMode();
		for (int index = 0; index < files.Count; index++) {
			var success = false;
			var errorstr = string.Empty;
			int retrycount = 0;
			while (!success) {
				var done = false;
                // Called at the start of each attempt with the previous attempt's error text,
                // empty at first; with three files the calls begin (0,3), (1,3), (2,3).
                if (InProgress != null)
                    InProgress.Invoke(index, files.Count,errorstr);

				errorstr = string.Empty;
				if (isSimuration) {
					yield return AssetLoader.DownloadOperation<UnityEngine.Object>(files[index], (o) => {
						if (o != null) {
							success = true;
							retrycount = 0;
						} else {
							errorstr = files[index];
						}
						done = true;
						return;
					}, false, false, 10);
				} else {
					// Drops to 15 fps while a server download runs, and the callback restores 60.
					// vSyncCount is zeroed because Unity ignores targetFrameRate while vSync is
					// on.
					QualitySettings.vSyncCount = 0;
					Application.targetFrameRate = 15;
					Debuglogger.Log("---------------------------- FPS 15 --------------------------------");
					yield return AssetBundleManager.AsyncLoadFileFromServer(files[index], (o, err) => {
						errorstr = err + " : " + files[index];
						if (o != null) {
							success = true;
							retrycount = 0;
						}
						done = true;

						QualitySettings.vSyncCount = 0;
						Application.targetFrameRate = 60;
						Debuglogger.Log("---------------------------- FPS 60 --------------------------------");
						return;


					}, false, false, 10);
				}


				// Waits until the callback has set done, even after the yielded operation ends.
				while (!done)
					yield return null;

				if (success)
					break;

				retrycount++;
				if (retrycount <= 0) {
					Debuglogger.LogWarning("ロードに失敗したためリトライします:" + errorstr);
					yield return new WaitForSeconds(1.0f);
				} else {
					Debuglogger.LogError(files[index] + " のロードに失敗しました");
					retrycount = 0;
					break;
				}
			}

			// 毎回クリア
			AssetBundleManager.Instance.Clear();
		}

		// The final report uses files.Count + 1 as the index, e.g. (4,3) for three files, one past
		// the last per-file index of 2.
		if (InProgress != null)
            InProgress.Invoke(files.Count + 1, files.Count,string.Empty);

		yield return null;

		// Runs after every bundle has been attempted, followed by one more Clear.
		Shader.WarmupAllShaders();
		AssetBundleManager.Instance.Clear();
	}

	/// <summary>
	/// Re-enables the buttons that Load disables in the non-simulation path.
	/// </summary>
	public IEnumerator LoadCommonAssets() {
		yield return BaseScene.LoadCommonAssets();

		foreach (var btn in buttons) {
			btn.interactable = true;
		}
	}

}
