/*
 * Shows either a canvas from the game's resources or a UniWebView page, depending on whether the
 * address passed to OpenUrl starts with "http", and takes it down again through a shared close
 * path. Make fills the toolbar texts, stores the end callback and ties the Escape key to closing;
 * OpenUrl then stores the close and message callbacks and either instantiates a prefab or loads
 * the page. A "close" message from the page, the web view's own close request, the button and the
 * back key all end in OnCloseButtonCore or OnCloseEventPointWebview. Both hide and destroy the web
 * view, run the stored callbacks and clear the static isWebviewActive flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Belririx;
/// <summary>
/// WEBVIEWスクリプト
/// </summary>
public class BelririxWebView : MonoBehaviour
{

	/// <summary>
	/// ツールバーのパネル
	/// 閉じるボタン
	/// メインのテキスト
	/// サブのテキスト
	/// </summary>
	public Transform ToolBar;
	public Transform CloseButton;
	public Transform TextMain;
	public Transform TextSub;

	/// <summary> ウェブビュー終了時の処理と、受信メッセージの処理を保存するクラス </summary>
	private System.Action onWebViewShouldCloseCb = null;
	/// <summary>
	/// Receives every page message whose path is not "close"; the "close" path is handled here and
	/// never reaches it.
	/// </summary>
	private System.Action<UniWebViewMessage> onReceiveMessageCb = null;

	/// <summary> フレーム適応フラグ </summary>
	public bool BottomInset = false;

	/// <summary>
	/// Becomes true once setInset has run, which switches InsetsForScreenOreitation from fixed
	/// margins to the proportional calculation.
	/// </summary>
	bool setInsetData = false;

	//キャラ表示領域
	float L,H,R,B;
	/// <summary>
	/// Sets the inset margins.
	/// </summary>
	public void setInset(float L,float H,float R,float B){
		// These are measured against a 720 by 1280 reference layout: L is the left margin, H the
		// top, R the right and B the bottom, as the inset calculation uses them.
		this.L = L;
		this.H = H;
		this.R = R;
		this.B =B;
		setInsetData = true;
	}

	/// <summary>
	///  WebView表示中ならtrue
	/// </summary>
	public static bool isWebviewActive = false;
	/// <summary>
	/// Set by Make; OnCloseButton and OnWebViewShouldClose pass it on to OnCloseButtonCore.
	/// </summary>
	private System.Action onEnd = null;
	/// <summary>
	/// When true, a close request from the web view goes to OnCloseEventPointWebview, which only
	/// deactivates this object instead of destroying the window.
	/// </summary>
	bool isEventInfo = false;
	public T GetSceneBehaviour<T>()
	{
		// Expects an object named SceneBehaviour in the scene; if none exists, Find returns null
		// and the GetComponent call throws.
		return GameObject.Find ("SceneBehaviour").GetComponent<T>();
	}
	public void PlaySeTag (string tagname)
	{
		GetSceneBehaviour<BaseScene> ().PlaySeTag (tagname);
	}
	/// <summary>
	/// バックキー対応
	/// </summary>
	UnityEvent	webviewBackButtonEvent = new UnityEvent();

	/// <summary>
	/// When false, OnWebViewShouldClose runs no close logic at all.
	/// </summary>
	bool permitClose = true;


	// Use this for initialization
	void Start ()
	{

	}


	/// <summary>
	/// webResource holds the prefab instance created for non-http addresses, and webView holds the
	/// component used for http addresses.
	/// </summary>
	GameObject webResource = null;
	UniWebView webView = null;
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			// In Unity, the Android back button also arrives as Escape, so it runs every close
			// listener that Make added.
			webviewBackButtonEvent.Invoke ();
		}
	}
	public void Make (string textMain, string textSub, System.Action onEnd = null)
	{
		this.onEnd = onEnd;
		TextMain.GetComponent<Text> ().text = textMain;
		TextSub.GetComponent<Text> ().text = textSub;
		// The listener captures the onEnd passed to this call.
		webviewBackButtonEvent.AddListener(()=>{OnCloseButtonCore(onEnd);});
		// The flag is static, so it is shared by every instance.
		isWebviewActive = true;
	}


	/// <summary>
	/// WEBVIEWを起動
	/// </summary>
	/// <param name="url">表示したいサイトのURL</param>
	/// <remarks>modal and useToolbar are the title screen's display wishes; the web view takes them as given.</remarks>
	public void OpenUrl (string url, System.Action onClose = null, System.Action<UniWebViewMessage> onRecvMsg = null, System.Action onOpenWebview = null, bool PermitCloseAction = true, bool eventInfo = false, bool modal = false, bool useToolbar = true)
	{
		isEventInfo = eventInfo;
		permitClose = PermitCloseAction;
		//webeviewが閉じた時に呼び出されるイベント
		onWebViewShouldCloseCb = onClose;
		//メッセージ受信時の処理
		onReceiveMessageCb = onRecvMsg;

		//http://から始まってなかったら、 と言うか独自のリソースファイルだったら
		if (url.Substring (0, 4) != "http") {
			//通常WEBVIEWのリソースファイル
			string resource = "UI/SpecialBattleCampaignCanvas";
			string childGameObject = null;
			// For example, "battleinfo/Top" loads BattleInformationCanvas and activates its child
			// "Top"; any other non-http address loads SpecialBattleCampaignCanvas and ignores the
			// rest of the text.
			if (url.Substring (0, Mathf.Min(url.Length, "battleinfo".Length)) == "battleinfo") {
				resource = "UI/BattleInformationCanvas";
				childGameObject = url.Substring ("battleinfo/".Length);
			}

			//ゲームオブジェクトを生成し
			GameObject prefab = Resources.Load<GameObject>(resource);

			webResource = (GameObject) Instantiate(prefab);
			// The instance becomes a sibling of this object rather than a child.
			webResource.transform.SetParent(gameObject.transform.parent);
			if (childGameObject != null) {
				// If no child has that name, the canvas stays as the prefab defines it.
				var obj = webResource.transform.FindChild (childGameObject);
				if (obj != null) {
					obj.gameObject.SetActive (true);
				}
			}

			var sceneBehaviour = GameObject.Find ("SceneBehaviour").GetComponent<BaseScene> ();
			if (sceneBehaviour != null) {
				sceneBehaviour.SetModalWindow (true);
			}

			//WEBVIEWの通常処理を行います
		} else {
			gameObject.SetActive (true);
			// An existing UniWebView component is reused; one is added only when none is attached.
			webView = GetComponent<UniWebView>();
			if (webView == null) {
				webView = gameObject.AddComponent<UniWebView>();
			}
			webView.immersiveMode = false;
			webView.url = url;

			//WEBVIEWのコールバック処理を登録
			webView.OnReceivedMessage += OnReceivedMessage;
			webView.OnLoadComplete += OnLoadComplete;
			webView.OnWebViewShouldClose += OnWebViewShouldClose;
			webView.OnEvalJavaScriptFinished  += OnEvalJavaScriptFinished;
			webView.InsetsForScreenOreitation += InsetsForScreenOreitation;
			webView.Load();

			// The toolbar is shown only for web pages, not for resource canvases.
			ToolBar.gameObject.SetActive(true);

			if(null != onOpenWebview)
			{
				onOpenWebview();
			}
		}

	}

	void OnLoadComplete (UniWebView webView_, bool success, string errorMessage)
	{
		// The page is shown only after it loads successfully, so a failed load leaves it hidden
		// and only logs the error.
		if (success)
		{
			//スムーズにウェブビューを表示する文言
			webView_.Show (false, UniWebViewTransitionEdge.None, 0.4f);
		}
		else

		{
			Debug.LogError("Something wrong in webview loading: " + errorMessage);
		}
	}




	/// <summary>
	/// ウェブから受け取ったメッセージをここで処理しています
	/// </summary>
	void OnReceivedMessage (UniWebView webView_, UniWebViewMessage message)
	{
		Debug.Log("Received a message from native");
		//Unity側部分で受け取ったメッセージ
		Debug.Log(message.rawMessage);

		//URLに指定した問いかけ文字。
		if (message.path == "close") {
			//閉じる処理
			webView_.Hide (false, UniWebViewTransitionEdge.None, 0.4f);
			// Unity defers Destroy to the end of the frame, so the handlers can still be detached
			// from the component afterwards.
			Destroy (webView_);
			webView_.OnReceivedMessage -= OnReceivedMessage;
			webView_.OnLoadComplete -= OnLoadComplete;
			webView_.OnWebViewShouldClose -= OnWebViewShouldClose;
			webView_.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
			webView_.InsetsForScreenOreitation -= InsetsForScreenOreitation;
			// Clearing the field stops OnCloseButtonCore from hiding and destroying the same view
			// a second time.
			webView = null;
			OnCloseButton ();
		} else
		 {
			//メッセージを受け取った時の処理です
			if (onReceiveMessageCb != null)
			{
				// Every message other than "close" goes to the caller's handler, if one was given.
				onReceiveMessageCb (message);
			}
		}
	}

	public void ShowAlertInWebview(float time,bool first)
	{
	}


	void OnEvalJavaScriptFinished (UniWebView webView_, string result)
	{
		Debug.Log ("js result: " + result);
	}

	bool OnWebViewShouldClose (UniWebView webView_)
	{
		// Returns true in every case, including when permitClose is false and nothing else
		// happens.
		if (isEventInfo && permitClose)
		{
			OnCloseEventPointWebview ();
		}
		else if (permitClose)
		{
			OnCloseButtonCore (onEnd);
		}
		return true;
	}



	UniWebViewEdgeInsets InsetsForScreenOreitation (UniWebView webView_, UniWebViewOrientation orientation)
	{
		//指定した画像下部のみの例え用。
		if(setInsetData){
			// The 720 by 1280 reference area, minus the margins, is scaled by screen height. The
			// leftover screen space is then split between the opposite sides in the ratio of their
			// margins. For example, setInset(0,100,0,200) on a 1080 by 1920 screen gives a scale
			// of 1.5 and a scaled size of 1080 by 1470. The 450 spare pixels split into 150 top
			// and 300 bottom, with 0 left and right.
			var defaultSizeConsiderBar_WIDTH = (720f - (L + R));
			var defaultSizeConsiderBar_HEIGHT = (1280f - (H + B));
			var scale = UniWebViewHelper.screenHeight / 1280f;
			var M_WIDTH = defaultSizeConsiderBar_WIDTH* scale;
			var M_HEIGHT = defaultSizeConsiderBar_HEIGHT* scale;

			// When both margins on an axis are zero, that axis gets no margin even if space is
			// left over.
			var MARGIN_WIDTH = (UniWebViewHelper.screenWidth-M_WIDTH)*((R+L) != 0f ? L/(R+L) : 0f);
			var MARGIN_RIGHT = (UniWebViewHelper.screenWidth-M_WIDTH)*((R+L) != 0f ? R/(R+L) : 0f);
			var MARGIN_HEIGHT = (UniWebViewHelper.screenHeight-M_HEIGHT)*((H+B) != 0f ? H/(H+B) : 0f);
			var MARGIN_BOTTOM = (UniWebViewHelper.screenHeight-M_HEIGHT)*((H+B) != 0f ? B/(H+B) : 0f);

			Debug.Log("#bar:"+MARGIN_HEIGHT+"/"+MARGIN_BOTTOM+"/"+MARGIN_WIDTH+"/"+MARGIN_RIGHT+"//"+UniWebViewHelper.screenWidth+"/"+UniWebViewHelper.screenHeight);

			// The order is top, left, bottom, right, and the casts truncate toward zero.
			return new UniWebViewEdgeInsets((int)MARGIN_HEIGHT, (int)MARGIN_WIDTH, (int)MARGIN_BOTTOM, (int)MARGIN_RIGHT);
		}else{
			// On a screen 1920 pixels high this gives a top margin of 112 and a bottom margin of
			// 150.
			int top = (int)(UniWebViewHelper.screenHeight * 0.05859375f);		//  75 px (for 1280 height)
			int bottom = (int)(UniWebViewHelper.screenHeight * 0.078125f);			// 100 px (for 1280 height)
			Debug.Log("#barStandard");
			return new UniWebViewEdgeInsets(top, 0, bottom, 0);
		}
	}

	public void OnCloseButton()
	{

		OnCloseButtonCore (onEnd);
	}

	public void OnCloseButtonCore (System.Action onEnd = null)
	{
		// Plays the Cancel sound through the scene's BaseScene.
		PlaySeTag("Cancel");
		webviewBackButtonEvent.RemoveListener(()=>{OnCloseButtonCore(null);});

		//以下、終了やWEBVIEWの処理
		if (webView != null)
		{
			webView.Hide (false, UniWebViewTransitionEdge.None, 0.4f);
			Destroy (webView);
			webView = null;
		}

		if (onWebViewShouldCloseCb != null)
		{
			// The caller's close callback runs before the window is destroyed.
			onWebViewShouldCloseCb ();
		}

		// Removes the whole window two levels up, including this object, so this object needs a
		// parent and a grandparent; the destruction takes effect at the end of the frame, so the
		// code below still runs.
		Destroy (gameObject.transform.parent.parent.gameObject);

		//WEBVIEWは表示中では無いです、の場合
		isWebviewActive = false;
		// This is the parameter, not the field: Make's listener and OnWebViewShouldClose pass the
		// stored onEnd, while a direct call may pass null.
		if (onEnd != null)
		{
			onEnd ();
		}

	}

	/// <summary>
	/// システムが強制的にWEBVIEWを閉じた場合にtrue
	/// イベント追加情報のみに有効
	/// </summary>
	public void OnCloseEventPointWebview(bool closeWindow = true)
	{
		// Unlike OnCloseButtonCore, this path plays no sound, keeps the window and never calls
		// onEnd.
		if (webView != null)
		{
			webView.Hide (false, UniWebViewTransitionEdge.None, 0.4f);
			Destroy (webView);
			webView = null;
		}

		// With closeWindow false, only the web view is removed; the object stays active and the
		// close callback is skipped.
		if (closeWindow) {
			if (onWebViewShouldCloseCb != null)
			{
				onWebViewShouldCloseCb ();
			}
			gameObject.SetActive(false);
		}

		isWebviewActive = false;
	}

}
