using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text;
using BestHTTP;

#if UNITY_EDITOR
using UnityEditor;
#endif

//--------------------------------------------------------------------------------
// アセットバンドルの管理モジュール
//--------------------------------------------------------------------------------
public class AssetBundleManager : MonoBehaviour
{
	// アセットバンドル情報
    private class AssetBundleData
    {
		// ロード情報
		public enum State
		{
			None = 0,	// 初期状態
			Load,		// ロード中
			Complete,	// アセットバンドルのロード完了

		}
		public State							state;			// ロード情報
		public AssetBundle						assetBundle;	// アセットバンドル

		// 基本コンストラクタ
		public AssetBundleData()
		{
			state			= State.None;
			assetBundle		= null;
		}
    }

	// crcData
	public class CrcData
	{
		public string	assetBundle;
		public uint		crc;
		public string[]	files;

		public CrcData()
		{
		}

		public bool IsMatch(string fn)
		{
			// "indivitual_ あのファイル _" + crc + ".unity3d"
			int length = this.assetBundle.Length -
				IndividualStr.Length -
				8 -
				".unity3d".Length;

			// 同一部分が合致するか
			return fn.ToLower() ==
				this.assetBundle.Substring(IndividualStr.Length, length).ToLower();
		}
	}

	// 生成前のインスタンスが存在しているかチェック
    protected void CheckInstance()
    {
		if( this == Instance ) return;
		Destroy( this );
    }

	// 起動処理
	protected void Awake()
	{
		// 生成前のインスタンスが存在しているかチェック
        CheckInstance();
	}

	// 破棄
	protected void OnDestroy()
	{
		Clear();
	}

	// 参照カウンタが0のアセットを破棄
	public bool Clear()
	{
		bool success = true;

		foreach( string key in loadAssetBundles.Keys.ToArray())
		{
			if (persistentAssets.Contains(key)) {
				// 常時キャッシュすべき
				continue;
			}
			if(!Clear(key)){
				success = false;
			}
		}

		return success;
	}

	public bool Clear(string key)
	{
		if (persistentAssets.Contains(key)) {
			// 常時キャッシュすべき
			return false;
		}

		if( loadAssetBundles[key].state == AssetBundleData.State.Complete ){
			if( loadAssetBundles[key].assetBundle != null ){
				loadAssetBundles[key].assetBundle.Unload( false );
			}
			loadAssetBundles.Remove( key );
			return true;
		}

		return false;
	}

	// サーバーにあるCRC情報をロード
	public static void DownloadCRC(Action completeCallback)
	{
		Instance.StartCoroutine( Instance.DownloadCRCImpl(completeCallback) );
	}

    public IEnumerator DownloadCRCImpl(Action completeCallback)
    {
		// メインのシーンを取得する
		GameObject scene = GameObject.Find( "SceneBehaviour" );
		BaseScene baseScene = null;
		if( scene != null ) baseScene = scene.GetComponent<BaseScene>();
		if( baseScene != null ){
			baseScene.ShowLoadingIcon(true);
		}

		CrcData[] receivedCrcdata = null;
		if (AssetLoader.IsSimurationMode()) {
			//シミュレーションモードにおけるCRC情報はローカルから取得する
			string storedPath = "Assets/BundleResources/belririx_files_crc.json";
			using( StreamReader file = new StreamReader( storedPath, Encoding.UTF8))
			{
				string buf = file.ReadToEnd();
				receivedCrcdata = LitJson.JsonMapper.ToObject<CrcData[]>(buf);
			}
			
			// 受け取ったCRCを全部紐つけて共有する
			crcData.Clear();
			foreach(CrcData cdata in receivedCrcdata){
				crcData.Add(cdata.assetBundle, cdata);
			}

		} else {
			// CRC情報をサーバーから受け取る
			//---------------------------------			アクセスしたらタイムスタンプをチェック
			// CrcData URLの取得(タイムスタンプをチェック)
			string urlCrcTimestamp = BASE_URL + "belririx_files_crc_timestamp.txt";
			var resultTS = Api.Net.Requests.Send(urlCrcTimestamp, HTTPMethods.Get, Encoding.UTF8.GetBytes(string.Empty), true, true)
				.Then(buf =>
					{
						return Encoding.UTF8.GetString(buf);
					});
			foreach (var x in resultTS) yield return x;
			if (resultTS.HasException) {
				baseScene.ShowErrorDialog( "データサーバーに問題があります。\n<size=20>(Code:007)</size>", 202, null, null, false);
				yield break;
			}

			Debuglogger.Log("1.GET_NEWDATE : "+resultTS.Result);
			DateTime newCrcDate = DateTime.Parse(resultTS.Result);

			//CrcData URLの取得(作成日時比較)
			bool updateCrc = false;
			List<string> crcTimestamp;

			if (Entity.Storage.Load<List<string>>(ASSET_BUNDLE_CRC_TIMESTAMP_PATH, out crcTimestamp))
			{
				Debuglogger.Log("2.GET_OLDDATE : "+crcTimestamp[0]);
				DateTime oldCrcDate = DateTime.Parse(crcTimestamp[0]);

				if (newCrcDate != oldCrcDate) {
					//新規作成日時が一致しなければ更新作業に入る
					updateCrc = true;
				}

			} else 
			{
				updateCrc = true;
			}

			if (updateCrc) {
				//サーバーからcrc情報をとりに行く
				Debuglogger.Log("3-1.CRC Update!");
				var stTime = Time.fixedTime;

				//public URL
				string url = BASE_URL + "belririx_files_crc.json";
				Debuglogger.Log("crc data url : "+url);

				var result = Api.Net.Requests.Send(url, HTTPMethods.Get, Encoding.UTF8.GetBytes(string.Empty), true, true)
					.Then(buf =>
						{
							var str = Encoding.UTF8.GetString(buf);
							return LitJson.JsonMapper.ToObject<CrcData[]>(str);
						});
				foreach (var x in result) yield return x;
				if (result.HasException) {
					Debuglogger.LogError(result.Exception.Message);
					baseScene.ShowErrorDialog( "データサーバーに問題があります。\n<size=20>(Code:007)</size>", 202, null, null, false);
					yield break;
				}
				receivedCrcdata = result.Result;

				//CRC情報が得られた時間を計り、回線速度を推定する。
				//時間が15秒以上かかっていればアセットバンドルのダウンロードのタイムアウトを60秒に延長する。
				slowNetworkMode = false;
				if (Time.fixedTime - stTime > 15f) {
					slowNetworkMode = true;
				}
				Debuglogger.Log("#### SLOW NETWORK MODE :"+slowNetworkMode+"/"+(Time.fixedTime - stTime));

				// 受け取ったCRCを全部紐つけて共有する
				crcData.Clear();
				foreach(CrcData cdata in receivedCrcdata){
					crcData.Add(cdata.assetBundle, cdata);
				}

				//今回サーバーからcrc情報を受け取った事を通知し、保持しておく
				Entity.Storage.Save<Dictionary<string, CrcData>>(ASSET_BUNDLE_CRC_CACHE_PATH, crcData);

				List<string> crcFile = new List<string>() { newCrcDate.ToString() };
				Entity.Storage.Save<List<string>>(ASSET_BUNDLE_CRC_TIMESTAMP_PATH, crcFile);

				Debuglogger.Log("4.WRITE LOCAL CRC");

			} else {
				//ダウンロードせずローカルキャッシュから読み込む
				Debuglogger.Log("3-2.CRC Chache");
				Dictionary<string, CrcData> crc;

				if (Entity.Storage.Load<Dictionary<string, CrcData>>(ASSET_BUNDLE_CRC_CACHE_PATH, out crc))
				{
					crcData = crc;
				}
			}

		}

		completeCallback();
    }

	// 常時メモリーに保持しておくAssetの名前
	private static List<string> persistentAssets = new List<string>();

	// 先にロードしておくアセット群
	// 指定したAssetを、起動ディスパッチ中にロードをしておく
	// 使い終っても参照カウンタが0にならずに、メモリーに保持して、画面から消したときのガベージに載せないようにする
	public static IEnumerator LoadPersistentAssets( List<string> assets )
	{
		persistentAssets = assets;

		if( !AssetLoader.IsSimurationMode() ){
			foreach( string asset in assets )
			{
				yield return AsyncLoadFileFromServer(
					asset,
					(AssetBundle o, string e) =>
					{
					}
					);
			}
		}
	}

	// AssetBundleマネージャー管理生成
	public static AssetBundleManager Instance{
		get{
			if( instance_ == null ){
				// 既にあるかチェック
				instance_ = FindObjectOfType( typeof(AssetBundleManager) ) as AssetBundleManager;

				// 存在しなかったら
				if( instance_ == null ){
					// 生成
					GameObject obj = new GameObject( typeof(AssetBundleManager).ToString() );
					instance_ = obj.AddComponent<AssetBundleManager>();
				}

				// 持続オブジェクト
				DontDestroyOnLoad( instance_.gameObject );
			}

			return instance_;
		}
	}

	
	public static string GetAssetBundleFilename(string fullpath)
	{
		fullpath = fullpath.ToLower ();

		int i = fullpath.IndexOf( "bundleresources" );
		if( i >= 0 ) {
			fullpath = fullpath.Substring( i + "bundleresources".Length + 1 );
		}

		if (fullpath.StartsWith ("individual")) {
			fullpath = fullpath.Substring ("individual".Length + 1);
		}

		//../を解析して / で区切られた文字を取得する
		fullpath = upperDir (fullpath);

		// ファイル名取得
		fullpath = fullpath.Replace( "/", "_" );
		fullpath = fullpath.Replace( "\\", "_" );
		int ext = Path.GetExtension( fullpath ).Length;

		return fullpath.Substring( 0, fullpath.Length-ext );
	}

	//上位フォルダ "../"を解析する
	private static string upperDir(string fullpath)
	{
		List<string> paths = fullpath.Split('/').ToList();

		int i;

		//検索
		for (i=0; i<paths.Count(); i++) {
			if (paths[i] == "..") {
				paths.RemoveAt(i);
				paths.RemoveAt(i-1);
				i -= 2;
			}
		}

		//結合
		string pathsStr = string.Empty;
		foreach (var path in paths) {
			pathsStr += path+"/";
		}

		//末尾の"/"を消す
		return pathsStr.Substring(0, pathsStr.Length-1);
	}

	//アセットバンドルのサーバーのURLを取得する
	public static string BASE_URL
	{
		get
		{
			string url = string.Empty;
			switch (Api.Net.Requests.CurrentServer) {
			case Api.Net.ServerType.DevelopGustServer2:
				url = DevelopGustAssetBundleServer;
				break;
			case Api.Net.ServerType.UserServer:
				url = UserAssetBundleServer;
				break;
			case Api.Net.ServerType.DevelopServer:
				url = DevelopAssetBundleServer;
				break;
			default:
				url = MasterAssetBundleServer;
				break;
			}

			url += "-android/";
			
			return url;
		}
	}

	public Dictionary<string, CrcData> CurrentCrcData{
		get{ return crcData; }
	}

	// サーバーのPath
	public static string DevelopAssetBundleServer = "https://assets.gamecdn.example/develop";
	public static string DevelopGustAssetBundleServer = "https://assets.gamecdn.example/develop";
	public static string MasterAssetBundleServer = "https://assets.gamecdn.example/master";
	public static string UserAssetBundleServer = "https://assets.gamecdn.example/develop";

    private const string ASSET_BUNDLE_CRC_CACHE_PATH		= "AssetBundleCrcCache.json";
	private const string ASSET_BUNDLE_CRC_TIMESTAMP_PATH	= "AssetBundleCrcTimestamp.txt";

	// ダウンロードの進捗具合（0~1.0)
	public static float progress = 0f;
	// 同期モード
	public static bool MamagerBusy = false;
	// 同期モードのスイッチ
	public static bool SeqBundleSwitch = false;
	// 個別モードのファイル名プリフィクス
	public static string IndividualStr = "indivitual_";


	private static AssetBundleManager						instance_;						// アセットバンドル管理シングルクンスインスタンス
    private        Dictionary<string, CrcData>				crcData = new Dictionary<string, CrcData>();
	private static Dictionary<string, AssetBundleData>		loadAssetBundles	  = new Dictionary<string, AssetBundleData>();    // ロードしたアセットバンドルの情報

	public static bool slowNetworkMode = false;
	private static bool restartedLoad = false;

	public static int AssetLoadingActiveCount = 0;
	// 問答無用の強制キャンセル
	public static bool forceCancelBundle = false;
	public static bool cancelBundle( string path ) {
		if( path.Contains("_bgm_") ){
			return false;
		}
		if( deleteOption == "battleFree" ){
			if( path.StartsWith("battle_") || path.StartsWith("characters_")){
				return false;
			}
		}

		return forceCancelBundle;
	}

	// ロード終了を待つ付き強制キャンセル
	private static string deleteOption = null;
	public static IEnumerator AllLoadingCancel (Transform panel, Action onEnd = null, string option = null)
	{
		deleteOption = option;
		forceCancelBundle = true;
		yield return null;
		if (panel != null) panel.gameObject.SetActive(true);
		//最大0.3秒とりあえず待つ
		float t1 = Time.realtimeSinceStartup;
		while (AssetLoadingActiveCount > 0) {
			if ( Time.realtimeSinceStartup - t1 > 0.3f ){
				break;
			}
			yield return null;
		}
		AssetLoadingActiveCount = 0;

		if (panel != null) panel.gameObject.SetActive(false);
		if (onEnd != null) onEnd ();
	}

    /// <summary>
    /// アセットバンドルのキャッシュから情報を取得し、読み込む。
    /// </summary>
    public static
    IEnumerator AsyncLoadFileFromStreamingAsset( string filePath, Action<AssetBundle, string> callback, bool noCache = false )
    {
		yield return Instance.Load( Application.streamingAssetsPath, filePath, noCache, callback );
    }

    /// <summary>
    /// サーバーから情報を取得し、アセットバンドルをキャッシュに取り込む。
    /// 取得と同時に、情報をセットする。
    /// </summary>
    public static
    IEnumerator AsyncLoadFileFromServer( string filePath, Action<AssetBundle, string> callback, bool noCache = false, bool noRetry = false, int RetryCount = 10 )
    {
		NetAccessCanvas.addRetCount (0);
		bool success = false;
		string message = null;

		int i = 0;
		while (true) {
			Debuglogger.Log ("<color=red>Download AssetBundle for Server : " + BASE_URL + filePath + "</color>");
			bool wait = true;
			yield return Instance.Load( AssetBundleManager.BASE_URL, filePath, noCache, (asset, msg) => {
				message = msg;
				if( asset != null ){
					callback(asset, msg);
					NetAccessCanvas.addRetCount (0);
					success = true;
				}
				wait = false;
			}, noRetry );
			while(wait)
			{
				yield return null;
			}

			if (success) {
				break;
			}

			i++;
			NetAccessCanvas.addRetCount (i);
			if (message == null) message = string.Empty;

			if (i == RetryCount || !message.Contains("Could not resolve host")) {
				if (noRetry || i != RetryCount) {
					callback (null, message);
					break;
				} else {
					//データサーバーへの接続が規定回数失敗
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Dataserver disconnected.)</size>", 210, () => {
						return;
					}, null, false);
					while (BaseScene.fatalErrorOccured) {
						yield return null;
					}
					NetAccessCanvas.addRetCount (0);
					i = 0;
				}
			}
			yield return new WaitForSeconds(1f);
		}
    }

	public static void LoadFileFromCache( string path, Action<AssetBundle, string> callback )
    {
        if( !IsLoaded( path ) ){
			callback (null, "キャッシュされていないファイルをLoadFileFromCacheで読みだそうとしました。" + path );
			return;
        }
        callback( loadAssetBundles[path].assetBundle , null );	// 取得したアセットバンドルを返す
	}

	// pathからAssetの存在を取得する
	public static bool ExistAsset( string path )
	{
		string fn = Path.GetFileName( path );
		return Instance.crcData.ContainsKey( fn );
	}

    /// <summary>
    /// 指定したファイルをロードする
    /// </summary>
    private IEnumerator Load( string host, string path, bool nocache, Action<AssetBundle, string> callback, bool noretry = false )
    {
	    string file = Path.GetFileName( path );

        uint crc = 0;
	    if( crcData.ContainsKey( file ) ) {
		    crc = crcData[file].crc;
        } else {
			Debuglogger.LogError( "CRC情報が見つかりません:" + path );
        }

        yield return LoadFromCacheOrDownload( host, path, crc, nocache, callback, noretry );
    }

	/// <summary>
	/// キャッシュの内容が最新版か判断し、キャッシュにある内容をアセットバンドルに取り込む。
	/// キャッシュに最新の情報がない場合はサーバーから情報を取得し、アセットバンドルをキャッシュに取り込む。
	/// 取得と同時に、情報をセットする。
	/// </summary>
	// 最終的なロード
	private static IEnumerator LoadFromCacheOrDownload( string host, string path, uint crc, bool noCache, Action<AssetBundle, string> callback, bool noretry = false )
	{
		forceCancelBundle = false;
		while( AssetLoadingActiveCount > 10 ){
			yield return null;
		}

		if (SeqBundleSwitch) {
			var t1 = Time.realtimeSinceStartup;
			while (MamagerBusy) {
				if (Time.realtimeSinceStartup - t1 > 1) {
					break;
				}
				Debuglogger.Log ("#####BundleManager waiting.."+path);
				yield return null;
			}
			MamagerBusy = true;
		}

		if( IsLoaded( path ) ) {
			Debuglogger.Log( "既にオブジェクトがロードされている : " + loadAssetBundles[path].state );
			if( loadAssetBundles[path].state == AssetBundleData.State.Complete ) {
				Debuglogger.Log( "読み込み完了済み" );
				callback( loadAssetBundles[path].assetBundle, null );
				MamagerBusy = false;
			} else{
				DateTime startTime = DateTime.Now;
				while( true ) {
					//アセットバンドルの読み込みに１分以上かかっていたら中断
					if ((DateTime.Now - startTime).TotalSeconds > 60.0d || cancelBundle(path)) {
						Debuglogger.LogError(path + "のダウンロードがタイムアウトしました。:"+forceCancelBundle);
						loadAssetBundles.Remove( path );
						callback( null, "timeout" );
						MamagerBusy = false;
						break;
					}
					yield return null;
					if (loadAssetBundles.ContainsKey(path)) {
						if( loadAssetBundles[path].state == AssetBundleData.State.Complete ){
							callback( loadAssetBundles[path].assetBundle, null );
							break;
						}
					} else {
						callback( null, "no contain " + path );
						break;
					}
				}
				MamagerBusy = false;
			}
			yield break;
		}

		//Asset Bundle Load シーケンス開始
		if (!slowNetworkMode) {
			//クリティカルなダウンロードとして扱わない
			MamagerBusy = false;
		}

		//GameObject からSceneBehaviourクラスにアクセスするのは悪い手法であるが、
		//とりあえず現状の実装で動作させる。
		// メインのシーンを取得する
		if (cancelBundle(path)) {
			//前のファイルでキャンセルフラグが立てられている限りは処理を中止する
			AssetLoadingActiveCount--;
			MamagerBusy = false;
			callback( null, "cancel" );
			yield break;
		}
		GameObject scene = GameObject.Find( "SceneBehaviour" );
		BaseScene baseScene = null;
		if( scene != null ) {
			baseScene = scene.GetComponent<BaseScene>();
		
			if( baseScene != null && !noretry ) {
				baseScene.ShowLoadingIcon(true);
			}
		}

		// アセットバンドルのロード処理構造体
		AssetBundleData newData = new AssetBundleData();

		if( loadAssetBundles.ContainsKey( path ) ){
			loadAssetBundles[path] = newData;
		} else {
			loadAssetBundles.Add( path, newData );
		}

		// ロード中に識別
		loadAssetBundles[path].state = AssetBundleData.State.Load;

		Debuglogger.Log("file = " + path + " CRC = " + crc);

		string crcpath = string.Format("{0}@{1:X8}.unity3d", path.Substring(0, path.Length - 8), crc );
		string url = Path.Combine( host, crcpath );

		// アセットバンドルキャッシュを有効にする
		Caching.compressionEnabled = true;
		while( !Caching.ready ){
			yield return null;
		}

		using( WWW www = WWW.LoadFromCacheOrDownload( url, 0, crc ) ){
			bool yieldbreak = false;

			AssetLoadingActiveCount++;
			
			float stTime = Time.fixedTime;
			float oldProgress = 0f;

			// 15秒でタイムアウトとするが、回線が太くない印象があれば60秒に延長する
			int timeoutTime = 15;
			if (slowNetworkMode) {
				timeoutTime = 60;
			}

			bool timeout = false;
			progress = 0;
			while( !www.isDone && !yieldbreak ) 
			{
				progress = www.progress;

				if (oldProgress == progress || cancelBundle(path)) {
					NetAccessCanvas.progress = progress;
					if (Time.fixedTime - stTime > timeoutTime || cancelBundle(path)) {
						Debuglogger.Log("AssetLoadTimeout : "+cancelBundle(path));
						loadAssetBundles.Remove( path );
						AssetLoadingActiveCount--;
						callback( null, www.error );
						NetAccessCanvas.progress = 0f;
						MamagerBusy = false;
						yieldbreak = true;
					}
				} else {
					//進行している間はタイムアウトの計測をやり直す
					stTime = Time.fixedTime;
				}
				oldProgress = progress;
				yield return null;
			}

			if (!yieldbreak) {
				yield return www;

				Debuglogger.Log("ロード終了");
				yield return null;
				Debuglogger.Log("アイコン消去");
				if( baseScene != null && !noretry ) {
					baseScene.ShowLoadingIcon(false);
				}

				yield return null;
				Debuglogger.Log("エラーチェック");

				if( (www.error != null && www.assetBundle == null) || timeout )
				{
					Debuglogger.Log("error : "+ www.error);
					Debuglogger.LogError( url + "のダウンロードに失敗しました。" + www.error );
					loadAssetBundles.Remove( path );
					AssetLoadingActiveCount--;
					callback( null, www.error );
					NetAccessCanvas.progress = 0f;
					MamagerBusy = false;
				}
				else
				{
					if( www.error != null ) {
						Debuglogger.LogError( path + "のダウンロードがエラーです。" + www.error );
					}
					// アセットバンドル保持
					// The entry is set again, as a second request's timeout may have removed it meanwhile.
					loadAssetBundles[path] = newData;
					loadAssetBundles[path].assetBundle	= www.assetBundle;
					loadAssetBundles[path].state		= AssetBundleData.State.Complete;
					AssetLoadingActiveCount--;
					callback( www.assetBundle, www.error );
					NetAccessCanvas.progress = 0f;
					MamagerBusy = false;
				}
				NetAccessCanvas.progress = 0f;
				MamagerBusy = false;
			} else {
				// 処理を中断する
				www.Dispose();
			}
		}
	}

	/// <summary>
	/// アセットバンドル情報の有無。
	/// </summary>
    public static bool IsLoaded( string key )
    {
		return loadAssetBundles.ContainsKey(key);
	}

    public void FlashAssetBundleCache( string path )
    {
        if( IsLoaded( path ) ) {
			loadAssetBundles.Remove( path );
        }
    }
}
