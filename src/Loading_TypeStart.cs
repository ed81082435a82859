/*
 * Start-up loading screen that pairs a download progress bar with an information web view and a
 * close button. SetPanel chooses the Tutorial, Normal or Anime child. A close request (button or
 * Escape) and setEnd can arrive in either order; isAlreadyPush and isAlreadyPermit record the
 * first, and the second calls ClosePanel. While the web view is set up, ErrorProcess forwards
 * Escape and closes or reopens the web view as BaseScene.fatalErrorOccured changes. ClosePanel
 * resets all state, then runs the callback given to setEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Battle;
using Belririx;



public class Loading_TypeStart : LoadingBase
{
	
	
	//********************************************
	//  変数
	//********************************************
	
	//********************************************
	//  関数
	//********************************************
	
	public Button BackButton;//!tagIgnore
	
	public Transform WebView;//!tagIgnore
	
	public GameObject CloseButton;//!tagIgnore
	
	public GameObject LoadingButton;//!tagIgnore
	
	public GameObject CloseButtonLoadingIcon;//!tagIgnore
	
	public GameObject Progress;//!tagIgnore
	
	public GameObject ReUp;//!tagIgnore
	
	
	
	public string InformationUrl;//!tagIgnore
	
	
	public string InformationUrlSdbx;//!tagIgnore
	
	
	public bool isBGMplay = true;
	
	
	private bool isTutorial;
	
	private bool isAlreadyPermit;
	
	
	private bool isAlreadyPush; // 演出が終わらないと操作させない。保留にしても無くならないようにしています。


	private int progressCount;
	private int total;
	
	/// <summary>
	/// Holds the state last requested through setWebView, not whether the page has loaded;
	/// ErrorProcess compares it with the fatal error flag.
	/// </summary>
	private bool nowWebviewActive;

	
	private bool isProgress;
	private Coroutine cor;	
	private Coroutine errCor;
	
	
	private Action onEndAction;
	
	
	private bool webviewSettingUp;	

	UnityEvent tsBackButtonEvent = new UnityEvent();
    
	
    /// <summary>
    /// Only "Normal" is compared. Any other value, including the empty string left by ClosePanel,
    /// makes ChangeTutorialMode show the Anime child.
    /// </summary>
    string mode = string.Empty;
	
	
	/// <summary>
	/// Runs every frame once SetProgress starts it, and stops only through HideProgress. With
	/// progressCount 1, total 4 and bundle progress 0.5, the bar is 0.25 + 0.125 = 0.375 wide and
	/// the text reads "2 / 4".
	/// </summary>
	private IEnumerator RefreshProgress()
	{
		while(true)
		{
			// プログレスの表示
			if (isProgress && this.total != 0)
			{
				// 全体の値を出して
				float x = (float)this.progressCount / (float)this.total;
				// 1つ分の値を出して
				float dx = 1.0f / this.total * AssetBundleManager.progress;
				
				// 合わせて
				Progress.transform.Find("loadingBar/Background/Bar").localScale = new Vector3(x + dx, 1, 1);
				
				Progress.transform.Find("DLper").GetComponent<Text>().text = string.Format("{0} / {1}", Mathf.Clamp(progressCount+1,0, total), total);

			}
			
			yield return null;
		}
	}
	
	

	
	private IEnumerator ErrorProcess()
	{

		while(true)
		{
			// 戻るボタン（Escape）の処理
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				tsBackButtonEvent.Invoke();
			}					
			
			// While the web view is active and a fatal error is flagged, the web view is closed
			// and ReUp is hidden. Once the flag clears, the web view is opened again, which also
			// replays the BGM if isBGMplay is set.
			if (nowWebviewActive && BaseScene.fatalErrorOccured)
			{
				ReUp.SetActive(false);
				
				setWebView(false);
			}
			
			if (nowWebviewActive == false && BaseScene.fatalErrorOccured == false)
			{
				setWebView(true);
			}
			
			yield return null;
		}
	}

	

    public T GetSceneBehaviour<T>()
    {
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }

    public void PlayBgm(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlayBgm(tagname, true);
    }
    

    public void PlaySeTag(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }
	
	
	
	
	protected override void Setup(Action onEnd)
	{
		onEnd();
	}
    
    /// <summary>
    /// The close listeners are added only in Normal non-tutorial mode; calling this again replaces
    /// them.
    /// </summary>
    public void SetPanel(string mode, bool isTutorial)
    {
        this.mode = mode;

        if (this.mode == "Normal")
        {
			if (isTutorial == false)
			{
				ChangeTutorialMode(isTutorial);
				
				CloseButtonLoadingIcon.SetActive(true);
				isAlreadyPermit = false;
				
				// 戻るボタン
				tsBackButtonEvent.RemoveListener(OnCloseButton);
				tsBackButtonEvent.AddListener(OnCloseButton);
				// The back button listener stays after a press and is only replaced here, so only
				// the event listener is cleared once a press is handled.
				BackButton.onClick.RemoveListener(OnCloseButton);
				BackButton.onClick.AddListener(OnCloseButton);
				
				CloseButton.gameObject.SetActive(true);
				LoadingButton.gameObject.SetActive(false);
			}
			else
			{
				ChangeTutorialMode(true);
			}
		}
		else
		{
			// Any mode other than "Normal" ignores isTutorial, shows the Anime child and adds no
			// close listeners.
			ChangeTutorialMode(false);
		}
	}
	
	
	/// <summary>
	/// Both the back button and Escape land here. If setEnd has already arrived, the panel closes
	/// now. Otherwise the close button is swapped for the loading button, and the press is
	/// remembered so that setEnd closes the panel later.
	/// </summary>
	private void OnCloseButton()
	{
        PlaySeTag("Cancel");

		// 他の消失イベントによって消えるのを防ぐために即座解除
		tsBackButtonEvent.RemoveListener(OnCloseButton);			
		
		
		if (isAlreadyPermit)
		{
			isAlreadyPush = true;
            ClosePanel();
		}
		else
		{
			LoadingButton.SetActive(true);
			CloseButton.SetActive(false);
			isAlreadyPush = true;
		}
	}
	
	

	/// <summary>
	/// Does nothing in tutorial mode. Otherwise it opens the web view unless a fatal error is
	/// flagged, and starts ErrorProcess at most once.
	/// </summary>
	public void SetWebview()
	{
		if (isTutorial == false)
		{
			if (BaseScene.fatalErrorOccured == false)
			{
				setWebView(true);
			}
			else
			{
				nowWebviewActive = false; // エラー中で、supressが無かったら起動されないはずなので。
			}

			if (errCor == null) errCor = this.StartCoroutine(ErrorProcess());
		}
	}
	
	/// <summary>
	/// Without eternalWebviewClose, ErrorProcess keeps running and reopens the web view on the next
	/// frame unless a fatal error is flagged.
	/// </summary>
	public void UnsetWebview(bool eternalWebviewClose = false)
	{
		if (isTutorial == false)
		{
			if (eternalWebviewClose)
			{
				if (errCor != null)	this.StopCoroutine(errCor);
                errCor = null;
			}
			
			setWebView(false);
		}
	}
        
    void setWebView(bool tf)
	{
		nowWebviewActive = tf;
		
		if (tf)
		{
			if (webviewSettingUp) return;
			webviewSettingUp = true;
			
			if (isBGMplay)
			{
                PlayBgm("M12"); // ヘルプBGM再生
			}
                        
            WebView.GetComponent<BelririxWebView>().setInset(0, 75, 0, 100);
			
			if (BelririxDebug.ShowDebugMenuMode)
			{
				WebView.GetComponent<BelririxWebView>().OpenUrl(InformationUrlSdbx, null, null, () => {
							webviewSettingUp = false;
							
							this.StartCoroutine(ReUpCor());

						} , false, false);
			}
			else
			{
				WebView.GetComponent<BelririxWebView>().OpenUrl(InformationUrl, null, null, () => {
							webviewSettingUp = false;
							
							this.StartCoroutine(ReUpCor());

						} , false, false);
			}
		}
		else
		{
			WebView.GetComponent<BelririxWebView>().OnCloseEventPointWebview(true);
		}
	}

	private IEnumerator ReUpCor()
	{
		yield return new WaitForSeconds(5f);
		
		ReUp.SetActive(true);
	}

	/// <summary>
	/// onEnd is stored for ClosePanel to run. In tutorial mode, or when a close was already
	/// requested, the panel closes now. Otherwise closing waits for the next close press, and the
	/// loading icon by the close button is hidden.
	/// </summary>
	public void setEnd(Action onEnd)
	{
		onEndAction = onEnd;
		
		if (isTutorial == false)
		{
			if (isAlreadyPush)
			{
				ClosePanel();
			}
			else
			{
				isAlreadyPermit = true;
				CloseButtonLoadingIcon.SetActive(false);
			}
		}
		else
		{
			ClosePanel();
		}
	}
	
	
	/// <summary>
	/// Exactly one child stays active: Tutorial when tf is true, otherwise Normal for mode "Normal"
	/// and Anime for any other mode.
	/// </summary>
	private void ChangeTutorialMode(bool tf)
	{
		bool animeLoading = true;
		if (mode == "Normal") animeLoading = false;
		
		base.gameObject.transform.Find("Tutorial").gameObject.SetActive(tf);
		base.gameObject.transform.Find("Normal").gameObject.SetActive(!tf && !animeLoading);
		base.gameObject.transform.Find("Anime").gameObject.SetActive(!tf && animeLoading);
		
		isTutorial = tf;
	}
	
	
	public void SetProgress(int inprogress, int total)
	{
		if (cor == null)
		{
			cor = this.StartCoroutine(RefreshProgress());
		}
		
		Progress.SetActive(true);
		this.progressCount = inprogress;
		this.total = total;
		
		isProgress = true;
	}
	
	
	public void HideProgress()
	{
		isProgress = false;
		if (cor != null) this.StopCoroutine(cor);
        cor = null;
        
		Progress.transform.Find("loadingBar/Background/Bar").localScale = new Vector3(0, 1, 1);
		
		Progress.transform.Find("DLper").GetComponent<Text>().text = "-  /  -";
		

		Progress.SetActive(false);    		
	}
	
	/// <summary>
	/// Stops ErrorProcess first so that it cannot reopen the web view, then resets every flag,
	/// count and mode, and runs onEndAction last.
	/// </summary>
	private void ClosePanel()
	{
		if (errCor != null) this.StopCoroutine(errCor);
        errCor = null;
		
		HideProgress();
		
		ReUp.SetActive(false);
		setWebView(false);
		
		CloseButtonLoadingIcon.SetActive(true);
		CloseButton.gameObject.SetActive(true);
		LoadingButton.gameObject.SetActive(false);
		
		isTutorial = false;
		isAlreadyPush = false;
		isAlreadyPermit = false;
        mode = string.Empty;
		
		progressCount = 0;
		total = 0;
		
		nowWebviewActive = false;
		
		isProgress = false;
		
		webviewSettingUp = false;
		
		isBGMplay = true;
		
		// ↑あらゆるパラメータはリセット
		
		// ↓外的要因で解除
		
		if (onEndAction != null) onEndAction();
	}
	
}
