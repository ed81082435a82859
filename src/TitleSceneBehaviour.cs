/*
 * Runs the title screen. On start it resets flags carried over from earlier scenes, loads or
 * creates a device identifier kept on disk, and starts the title music. On the first launch of the
 * process it shows an attention panel; after a tap or a timeout, a storage check runs and then the
 * title visuals appear. The start, anime and full-download buttons share one pipeline:
 * terms-of-use assent if not yet given, saving the chosen server, CRC data load, Boot, asset
 * bundle load, then sign-in and a scene change. Other buttons open web views for news, support and
 * backup or restore, and the Escape key goes through a UnityEvent to an exit prompt.
 */
using dgw = DebugWindow;
using Api.Net;
using BranoTo;
using Entity;
using Belririx;
using Belririx.Api.Net.Home;
using Belririx.Masterdata.Scenario;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Util;
using Debug = UnityEngine.Debug;

public class TitleSceneBehaviour : BaseScene
{
	/// <summary>
	/// Static, so it keeps its value when the title scene is loaded again. Only the first OnStart
	/// in the process clears the game server and shows the attention panel; later visits call
	/// showVisuals at once.
	/// </summary>
	private static bool first = true;

	public Transform SelectServerButton;

	public bool EnableDevelopemntMenu = true;

	public GameObject CRCChkInfo;

	public SetupAssetBundle SetupAssetBundle;

	public string Mente_Url_Android;

	public string Mente_Url_Android_Test;

	public string Mente_Url_IOS;

	public string Mente_Url_IOS_Test;

	public string BRADAVAN_SyokaiUrl;

	public string BRADAVAN_SyokaiUrlSdbx;

	public string BRADAVAN_BackupUrl;

	public string BRADAVAN_BackupUrlSdbx;

	public string BRADAVAN_ToiawaseUrl;

	public string BRADAVAN_ToiawaseUrlSdbx;

	public string BRADAVAN_InfoUrl;

	public string BRADAVAN_InfoUrlSdbx;

	public string BRADAVAN_Twitter;

	public AttentionStartGame AttentionStartGame;

	public Transform Visuals;

	public Transform RawImage;

	public Transform logoA;

	public Transform DebugRoot;

	/// <summary>
	/// Gate for the start, anime and full-download buttons. Each flow sets it false when it begins
	/// and sets it true again in its cancel, failure or completion callback.
	/// </summary>
	private bool isActive;

	private Transform loObject;

	private Loading_TypeStart lo;

	/// <summary>
	/// Latches on the first trigger, so the attention fade-out and the storage check start only
	/// once, even though OnUpdate keeps counting down afterwards.
	/// </summary>
	private bool foLock;

	private UnityEvent titleBackButtonEvent = new UnityEvent();

	private bool isTutorial;

	private bool isBackbuttonActive;

	/// <summary>
	/// Seconds left before the attention panel closes by itself. OnStart sets it to 5, so with no
	/// tap it closes after about five seconds of frames.
	/// </summary>
	private float attentionShown;

	/// <summary>
	/// True while the terms panel is open, so the back key cancels that panel instead of opening
	/// the exit prompt.
	/// </summary>
	private bool isAssenting;

	/// <summary>
	/// The live terms panel instance; both its OK path and noAssent destroy it.
	/// </summary>
	private GameObject kiyaku;

	private void Awake()
	{
		Requests.ClientApiVersion = Belririx.GameServer.Instance.ApiVersion_Android;
		// The version must be exactly six characters long. Any other length, including an empty
		// string, shows the error dialog; Awake does not stop the scene.
		if (Requests.ClientApiVersion.Length != 6)
		{
			ShowErrorDialog("API Versionは数値6桁で設定してください", 0);
		}
	}

	public override string GetBgmName()
	{
		// Returns no name. The title music is played by the titleBgm coroutine, which OnStart
		// starts.
		return string.Empty;
	}

	protected override void OnStart()
	{
		MyApplication.Instance.setCurrentSceneName(SceneType.Title);
		// Clears state that earlier scenes left in statics, so a return to the title begins from a
		// clean state and the story is reloaded.
		BaseScene.fatalErrorOccured = false;
		WatchAnimeSceneBehaviour.isFromAnime = false;
		HomeSceneBehaviour.STAGE_OPEN_isAlready = false;
		MenuControlFlags.Data.Clear();
		ADVCmds advCmds = new ADVCmds();
		advCmds.FlashVariableClear();
		StoryProgressCheck.Instance.needLoadStory = true;
		// The Escape key reaches setHardButton through this event; OnDestroy removes the listener.
		titleBackButtonEvent.AddListener(setHardButton);
		if (Debug.isDebugBuild)
		{
			SelectServerButton.gameObject.SetActive(true);
			DebugRoot.gameObject.SetActive(true);
			BaseScene.SetText(DebugRoot.FindChild("Text"), $"API version {Requests.ClientApiVersion}   {StorageAvailable.AvailableStorageMB}MB Storage Available");
		}
		dgw.setFps();
		if (first)
		{
			Belririx.GameServer.Instance.forceClear();
			AttentionStartGame.FaedIn(0.5f);
			attentionShown = 5f;
			first = false;
		}
		else
		{
			showVisuals();
		}
		// Reading fails when the file does not exist yet. The catch then creates a new GUID and
		// writes it, so later launches read the same identifier.
		string path = Application.persistentDataPath + "/deviceid";
		try
		{
			using (StreamReader streamReader = new StreamReader(path))
			{
				MyApplication.DeviceIdentifier = streamReader.ReadToEnd();
			}
		}
		catch
		{
			using (StreamWriter streamWriter = new StreamWriter(path))
			{
				MyApplication.DeviceIdentifier = Guid.NewGuid().ToString();
				streamWriter.Write(MyApplication.DeviceIdentifier);
			}
		}
		Requests.ForceError = false;
		SeManager.Instance.MasterVolume = dgw.SeVolume;
		VoiceManager.Instance.MasterVolume = dgw.VoiceVolume;
		BgmManager.Instance.MasterVolume = dgw.BgmVolume;
		StartCoroutine(titleBgm());
		isActive = true;
		// Loaded before the toggles and the input field below are set from Requests.CurrentServer
		// and Requests.UserServerUrl.
		ServerSetting.Load();
		if (EnableDevelopemntMenu)
		{
			// Each ServerType value needs a child under SelectServerDialog with the same name and
			// a Toggle component, or the lookup fails.
			ServerType[] values = (ServerType[])Enum.GetValues(typeof(ServerType));
			foreach (ServerType serverType in values)
			{
				SelectServerButton.FindChild("SelectServerDialog/" + serverType).GetComponent<Toggle>().isOn = (Requests.CurrentServer == serverType);
			}
			SelectServerButton.FindChild("SelectServerDialog/UserServer/InputField").GetComponent<InputField>().text = Requests.UserServerUrl;
		}
		else
		{
			SelectServerButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Waits 3 s after the visuals appear, then plays a random system voice from the sys_title set.
	/// </summary>
	private IEnumerator titleVoice()
	{
		yield return new WaitForSeconds(3f);
		PlayVoiceSysRndomChr("sys_title", 1, true);
	}

	/// <summary>
	/// Starts the title music after a 1 s delay. It is used both on start and after a full download
	/// finishes.
	/// </summary>
	private IEnumerator titleBgm()
	{
		yield return new WaitForSeconds(1f);
		PlayBgm("TitleSounds/M19", 1f, true);
	}

	/// <summary>
	/// Downloads asset bundles behind a Loading_Assets panel; the tutorial start and the anime view
	/// use it. A report of (0,0) means nothing to download: the CRC info is hidden, the screen
	/// fades to black and dofadeout is recorded, so completion fades back in. Other reports update
	/// the progress bar and measure the gap between non-zero reports. For example, reports at 0,
	/// 800 and 3100 ms give gaps of 800 and 2300 ms, and the second gap sets showLoadingScreen.
	/// After that, no more gaps are timed.
	/// </summary>
	private void LoadAssetBundle_tutorial(Action onEnd = null)
	{
		bool showLoadingScreen = false;
		Transform trans = ScreenFadeManager.Instance.SetLoadingPanel("Loading_Assets");
		Loading_Assets loadingAssets = trans.GetComponent<Loading_Assets>();
		DateTime lasttime = DateTime.Now;
		bool dofadeout = false;
		StartCoroutine(SetupAssetBundle.Load(delegate(int prog, int total, string err)
		{
			if (prog == 0 && total == 0)
			{
				CRCChkInfo.SetActive(value: false);
				ScreenFadeManager.Instance.FadeOut(0.5f, Color.black, delegate
				{
				});
				dofadeout = true;
			}
			else
			{
				if (loadingAssets != null)
				{
					loadingAssets.SetProgress(prog, total);
				}
				if (!string.IsNullOrEmpty(err) && EnableDevelopemntMenu)
				{
					BaseScene.SetText(trans.FindChild("Loading/TextError"), err);
				}
				if (prog == 0)
				{
					lasttime = DateTime.Now;
				}
				else if (!showLoadingScreen)
				{
					TimeSpan timeSpan = DateTime.Now - lasttime;
					if (timeSpan.TotalMilliseconds > 2000.0)
					{
						showLoadingScreen = true;
					}
					else
					{
						Debuglogger.Log("pasttime = " + timeSpan.TotalMilliseconds);
					}
					lasttime = DateTime.Now;
				}
			}
		}, delegate
		{
			CRCChkInfo.SetActive(value: false);
			if (dofadeout)
			{
				ScreenFadeManager.Instance.FadeIn(2f, Color.black, delegate
				{
				});
			}
			// On completion, the asset panel is replaced by the Loading_TypeStart panel in Normal
			// mode before onEnd runs, so lo and loObject are valid for the next steps.
			setup_loadingPanel("Normal");
			if (onEnd != null)
			{
				onEnd();
			}
		}, fullDownload: false));
	}

	/// <summary>
	/// Downloads bundles through the Loading_TypeStart panel that setup_loadingPanel created. That
	/// method must run first, because the error text is looked up under loObject without a null
	/// check. With fulldownload true, the Load call receives the full-download flag.
	/// </summary>
	private void LoadAssetBundle(Action onEnd = null, bool fulldownload = false)
	{
		StartCoroutine(SetupAssetBundle.Load(delegate(int prog, int total, string err)
		{
			if (lo != null)
			{
				lo.SetProgress(prog, total);
			}
			if (!string.IsNullOrEmpty(err) && EnableDevelopemntMenu)
			{
				BaseScene.SetText(loObject.FindChild("Normal/Panel/WebView/ToolBar/TextError"), err);
			}
		}, delegate
		{
			if (lo != null)
			{
				lo.HideProgress();
			}
			if (onEnd != null)
			{
				onEnd();
			}
		}, fulldownload));
	}

	/// <summary>
	/// Sets loObject and lo, which both bundle loaders and the fade callbacks use. It passes
	/// isTutorial through, so callers set isTutorial before calling it.
	/// </summary>
	private void setup_loadingPanel(string mode)
	{
		loObject = ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeStart");
		lo = loObject.GetComponent<Loading_TypeStart>();
		if (lo != null)
		{
			lo.SetPanel(mode, isTutorial);
		}
	}

	protected override void OnUpdate()
	{
		// The countdown runs only while the value is positive. Mouse button 0 held on any frame,
		// or the timer reaching zero, closes the panel. The storage check then calls showVisuals.
		if (attentionShown > 0f)
		{
			attentionShown -= Time.deltaTime;
			if (Input.GetMouseButton(0) || attentionShown <= 0f)
			{
				if (foLock)
				{
					return;
				}
				foLock = true;
				AttentionStartGame.FaedOut(1f);
				StartCoroutine(StorageCheck(showVisuals));
			}
		}
		// Escape is ignored while a common dialog window is open; otherwise the event runs
		// setHardButton.
		if (Input.GetKeyDown(KeyCode.Escape) && !CommonWindow.Dialog.isDialogWindowActive)
		{
			titleBackButtonEvent.Invoke();
		}
	}

	/// <summary>
	/// Enables the back key and the title art, then starts the title voice and the maintenance
	/// notice fetch in parallel.
	/// </summary>
	private void showVisuals()
	{
		isBackbuttonActive = true;
		Visuals.gameObject.SetActive(value: true);
		RawImage.gameObject.SetActive(value: true);
		logoA.gameObject.SetActive(value: true);
		StartCoroutine(titleVoice());
		StartCoroutine(loadMenteInfo());
	}

	/// <summary>
	/// Returns true. This scene calls Initialize itself, inside Signup and
	/// InitializeAndChangeScene, once assets have loaded.
	/// </summary>
	protected override bool DoNotInitialize()
	{
		return true;
	}

	/// <summary>
	/// Wraps Initialize in a Future and runs it as a coroutine. An exception shows the sign-in
	/// error with code 104; otherwise onComplete runs. Nothing else is called on failure.
	/// </summary>
	private void Signup(Action onComplete)
	{
		Future<Unit> future = new Future<Unit>((Promise<Unit> promise) => Initialize(promise));
		future.SetCallback(delegate(Future<Unit> response)
		{
			if (response.HasException)
			{
				ShowErrorDialog("サインインできませんでした。\n<size=20>(Code:104)</size>", 7);
			}
			else
			{
				onComplete();
			}
		});
		StartCoroutine(future.GetEnumerator());
	}

	/// <summary>
	/// Finds the active object named SceneCtrl on every call and returns its ADVCtrl.
	/// </summary>
	private ADVCtrl GetScenarioEngine()
	{
		return GameObject.Find("SceneCtrl").GetComponent<ADVCtrl>();
	}

	/// <summary>
	/// Shows the terms panel from Resources. OK records assent with SetAssent, destroys the panel
	/// and runs onOk; Cancel goes to noAssent. isBackbuttonActive is set true so that Escape
	/// reaches setHardButton, which then cancels the panel.
	/// </summary>
	private void CheckAssent(Action onOk)
	{
		isAssenting = true;
		isBackbuttonActive = true;
		Action assent = onOk;
		kiyaku = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/Panel_riyoukyodaku"));
		Button okButton = kiyaku.transform.FindChild("Panel/PicArea/Button_OK").GetComponent<Button>();
		Button cancelButton = kiyaku.transform.FindChild("Panel/PicArea/Button_Cancel").GetComponent<Button>();
		okButton.onClick.AddListener(delegate
		{
			isAssenting = false;
			isBackbuttonActive = false;
			SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			MyApplication.Instance.SetAssent();
			UnityEngine.Object.Destroy(kiyaku);
			assent();
		});
		cancelButton.onClick.AddListener(delegate
		{
			noAssent();
		});
	}

	/// <summary>
	/// Closes the terms panel from either its cancel button or the back key, and sets isActive true
	/// so the start buttons accept input again.
	/// </summary>
	private void noAssent()
	{
		isAssenting = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		CRCChkInfo.SetActive(value: false);
		UnityEngine.Object.Destroy(kiyaku);
		isActive = true;
	}

	/// <summary>
	/// Ignored while another flow holds isActive. On a first play, the terms panel runs before
	/// loading starts.
	/// </summary>
	public void OnClickGameStartButton()
	{
		if (!isActive)
		{
			return;
		}
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		if (!MyApplication.Instance.GetAssent())
		{
			CheckAssent(delegate
			{
				OnLoadAssetBundle();
			});
		}
		else
		{
			OnLoadAssetBundle();
		}
	}

	/// <summary>
	/// A tutorial_flag below 10 selects the tutorial path, for example a flag of 3 or 7. The
	/// tutorial path shows the CRC info; the normal path fades to black and opens the panel's web
	/// view. Both paths load CRC data and then Boot with needBackup. Boot's failure callback puts
	/// the buttons back.
	/// </summary>
	private void OnLoadAssetBundle()
	{
		CheckServerValueChanged();
		PlayVoiceSysRndomChr("sys_start", 1, true);
		isTutorial = (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10);
		setup_loadingPanel("Normal");
		if (isTutorial)
		{
			CRCChkInfo.SetActive(value: true);
		}
		else
		{
			ScreenFadeManager.Instance.FadeOut(2f, Color.black, delegate
			{
				if (lo != null)
				{
					lo.SetWebview();
				}
			});
		}
		SetupAssetBundle.LoadCrcData(delegate
		{
			StartCoroutine(Boot(delegate
			{
				// vSyncCount is set to 0 first, because Unity ignores targetFrameRate while
				// vertical sync is on.
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = 60;
				Debuglogger.Log("---------------------------- FPS 60 --------------------------------");
				if (isTutorial)
				{
					LoadAssetBundle_tutorial(delegate
					{
						dgw.setFps();
						Tutorial.Start();
						ScreenFadeManager.Instance.FadeOut(4f, Color.black, delegate
						{
							if (lo != null)
							{
								lo.SetWebview();
							}
						});
						Signup(delegate
						{
							// After sign-in, a flag below 5 clears the shown-tutorial list and
							// resets the flag to 0. A flag of 3 is reset; a flag of 7 keeps its
							// value and only goes Home.
							if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 5)
							{
								MyApplication.Instance.LocalUserData.data.TutorialShown.Clear();
								MenuControlFlags.Set(MenuControlFlags.Type.tutorial_flag, 0);
							}
							ChangeScene(SceneType.Home, 1f);
						});
					});
				}
				else
				{
					LoadAssetBundle(delegate
					{
						dgw.setFps();
						Signup(delegate
						{
							ArrivalMark arrivalMark = new ArrivalMark();
							// A non-null result means a battle was left unfinished.
							// fatalErrorOccured stays true while the dialog is open. Yes goes back
							// to the battle. No ends the stored transaction and goes Home; the
							// dialog text warns that declining counts as a loss.
							string text = arrivalMark.checkTransaction("battleStart");
							if (text != null)
							{
								BaseScene.fatalErrorOccured = true;
								string msg = "前回バトル途中で中断されたため、バトルデータが残っています。\nバトルから再開しますか？\n<size=24><color=red>※再開しない場合LOSE扱いとなります。</color></size>";
								CommonWindow.Dialog dialog = DrawDialogMassage(msg, CommonWindow.Dialog.Kind.YesNo, "UI/Dialog_Information", "DialogOpen");
								dialog.SetYesEvent(delegate
								{
									PlaySeTag("SuperOk");
									BaseScene.fatalErrorOccured = false;
									ChangeScene(SceneType.Battle, 1f);
								});
								dialog.SetNoEvent(delegate
								{
									PlaySeTag("Cancel");
									arrivalMark.endTransaction("battleStart");
									BaseScene.fatalErrorOccured = false;
									ChangeScene(SceneType.Home, 1f);
								});
							}
							else
							{
								ChangeScene(SceneType.Home, 1f);
							}
						});
					});
				}
			}, delegate
			{
				CRCChkInfo.SetActive(value: false);
				isActive = true;
				isBackbuttonActive = true;
			}, needBackup: true));
		});
	}

	/// <summary>
	/// Same CRC and Boot pipeline as the start button, but the server choice is saved before the
	/// assent check. It always uses the tutorial-style loader, turns the tutorial off, switches the
	/// panel to Anime mode and signs in through InitializeAndChangeScene.
	/// </summary>
	public void OnClickViewAnimeButton()
	{
		if (isActive)
		{
			isActive = false;
			isBackbuttonActive = false;
			CheckServerValueChanged();
			SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			CRCChkInfo.SetActive(value: true);
			Action proceed = delegate
			{
				SetupAssetBundle.LoadCrcData(delegate
				{
					StartCoroutine(Boot(delegate
					{
						QualitySettings.vSyncCount = 0;
						Application.targetFrameRate = 60;
						Debuglogger.Log("---------------------------- FPS 60 --------------------------------");
						LoadAssetBundle_tutorial(delegate
						{
							dgw.setFps();
							Tutorial.Instance.enable = false;
							setup_loadingPanel("Anime");
							ScreenFadeManager.Instance.FadeOut(1f, Color.black, delegate
							{
							});
							StartCoroutine(InitializeAndChangeScene(SceneType.Watchanime));
						});
					}, delegate
					{
						CRCChkInfo.SetActive(value: false);
						isActive = true;
						isBackbuttonActive = true;
					}, needBackup: true));
				});
			};
			if (!MyApplication.Instance.GetAssent())
			{
				CheckAssent(proceed);
			}
			else
			{
				proceed();
			}
		}
	}

	/// <summary>
	/// Drives the Initialize future inline by yielding its items. An exception shows the sign-in
	/// error with code 105. On success it requests Home and changes scene in the callback, ignoring
	/// the response.
	/// </summary>
	private IEnumerator InitializeAndChangeScene(SceneType name)
	{
		Future<Unit> future = new Future<Unit>((Promise<Unit> promise) => Initialize(promise));
		foreach (object item in future)
		{
			yield return item;
		}
		if (future.HasException)
		{
			ShowErrorDialog("サインインできませんでした。\n<size=20>(Code:105)</size>", 8);
		}
		else
		{
			Belririx.GameServer.Instance.RequestHome(delegate(Home.Response result)
			{
				ChangeScene(name, 1f);
			});
		}
	}

	/// <summary>
	/// Each ServerType whose toggle is on is assigned in turn, so with several on, the last one in
	/// enum order wins. With none on, the current server stays. The URL from the input field is
	/// always copied and the settings are saved.
	/// </summary>
	private void CheckServerValueChanged()
	{
		ServerType currentServer = Requests.CurrentServer;
		ServerType[] values = (ServerType[])Enum.GetValues(typeof(ServerType));
		foreach (ServerType serverType in values)
		{
			if (SelectServerButton.FindChild("SelectServerDialog/" + serverType).GetComponent<Toggle>().isOn)
			{
				Requests.CurrentServer = serverType;
				MenuControlFlags.SetData(() => MyApplication.Instance.LocalUserData.data.MenuFlags);
			}
		}
		string text = SelectServerButton.FindChild("SelectServerDialog/UserServer/InputField").GetComponent<InputField>().text;
		Requests.UserServerUrl = text;
		ServerSetting.Save();
	}

	/// <summary>
	/// Asks for confirmation first. If CleanCache returns false, the failure dialog restores the
	/// buttons and the method returns. Otherwise the bundle manager is cleared and the three stored
	/// CRC files are deleted, so the next start fetches CRC data again.
	/// </summary>
	public void OnCacheClear()
	{
		CommonWindow.Dialog dialog = DrawDialogMassage("<color=red>キャッシュデータをクリアします。</color>\n\nお客様のゲーム進行データは保持されます。この処理を実行すると、次回起動時に大量のデータロードが発生します。\n\nフルダウンロードをしている場合、完了までに１分程度の時間がかかります。\n\n実行しますか？", CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Notice");
		dialog.SetOkEvent(delegate
		{
			try
			{
				if (!Caching.CleanCache())
				{
					Debuglogger.LogError("Caching.CleanCache faild.");
					CommonWindow.Dialog dialog3 = DrawDialogMassage("キャッシュデータを\nクリアできませんでした。\n\nアプリを再起動してから\n再度お試し下さい。", CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Alert");
					dialog3.SetOkEvent(delegate
					{
						SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
						isActive = true;
						isBackbuttonActive = true;
					});
					return;
				}
				else
				{
					AssetBundleManager.Instance.Clear();
					Storage.Delete("AssetBundleCrcTimestamp.txt");
					Storage.Delete("AssetBundleCrcCache.json");
					Storage.Delete("AssetBundleCrc.json");
				}
			}
			catch (Exception ex)
			{
				Debuglogger.LogError(ex.Message);
			}
			CommonWindow.Dialog dialog2 = DrawDialogMassage("キャッシュデータを\nクリアしました。", CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Information");
			dialog2.SetOkEvent(delegate
			{
				// Reloads the title scene. Because first is already false, the new scene shows the
				// visuals without the attention panel.
				UnityEngine.SceneManagement.SceneManager.LoadScene(SceneName.toName(SceneType.Title));
			});
		});
		dialog.SetCancelEvent(delegate
		{
			SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			isActive = true;
			isBackbuttonActive = true;
		});
	}

	/// <summary>
	/// Same gate and assent check as the start button, leading to the full-download confirmation.
	/// </summary>
	public void OnClickFullDownloadButton()
	{
		if (!isActive)
		{
			return;
		}
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		if (!MyApplication.Instance.GetAssent())
		{
			CheckAssent(delegate
			{
				OnLoadAssetBundleFull();
			});
		}
		else
		{
			OnLoadAssetBundleFull();
		}
	}

	/// <summary>
	/// Downloads every bundle but stays on the title screen. After Boot, the panel's BGM is turned
	/// off, the screen fades out and LoadAssetBundle runs with fulldownload. Its end callback gets
	/// the Loading_TypeStart panel again. That panel's setEnd fades back in, restarts the title
	/// music, restores the buttons and marks Title as the current scene.
	/// </summary>
	private void OnLoadAssetBundleFull()
	{
		CommonWindow.Dialog dialog = DrawDialogMassage("<color=green>全データをダウンロードします。</color>\n\nボイス、BGM、及び幾つかの画像データを除く全てのデータを一括ダウンロードします。\n\nダウンロードには１時間以上かかる場合があります。また、600MB近くのファイルをダウンロードしますので、Wi-Fi環境でのご利用をお勧めします。インストール後のデータ容量はおよそ1.2GBです。\n\nダウンロードを開始しますか？", CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Notice");
		dialog.SetOkEvent(delegate
		{
			SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			CheckServerValueChanged();
			CRCChkInfo.SetActive(value: true);
			SetupAssetBundle.LoadCrcData(delegate
			{
				StartCoroutine(Boot(delegate
				{
					CRCChkInfo.SetActive(value: false);
					setup_loadingPanel("Normal");
					if (lo != null)
					{
						lo.isBGMplay = false;
					}
					ScreenFadeManager.Instance.FadeOut(2f, Color.black, delegate
					{
						if (lo != null)
						{
							lo.SetWebview();
						}
						QualitySettings.vSyncCount = 0;
						Application.targetFrameRate = 60;
						Debuglogger.Log("---------------------------- FPS 60 --------------------------------");
						LoadAssetBundle(delegate
						{
							dgw.setFps();
							Transform loadObject = ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeStart");
							Loading_TypeStart component = loadObject.GetComponent<Loading_TypeStart>();
							if (component != null)
							{
								component.setEnd(delegate
								{
									ScreenFadeManager.Instance.FadeIn(1f, Color.black, delegate
									{
										StartCoroutine(titleBgm());
										isActive = true;
										isBackbuttonActive = true;
										MyApplication.Instance.setCurrentSceneName(SceneType.Title);
									});
								});
							}
						}, fulldownload: true);
					});
				}, delegate
				{
					CRCChkInfo.SetActive(value: false);
					isActive = true;
					isBackbuttonActive = true;
				}, needBackup: true));
			});
		});
		dialog.SetCancelEvent(delegate
		{
			SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			isActive = true;
			isBackbuttonActive = true;
		});
	}

	/// <summary>
	/// ShowDebugMenuMode selects the Sdbx URL. The web view's close callback gives the buttons
	/// back. This method does not check isActive before opening.
	/// </summary>
	public void OnClick_Info()
	{
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		if (BelririxDebug.ShowDebugMenuMode)
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営＆メンテナンス情報", "WebView_Infomation", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_InfoUrlSdbx, null, null, null, modal: true, useToolbar: false);
		}
		else
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営＆メンテナンス情報", "WebView_Infomation", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_InfoUrl, null, null, null, modal: true, useToolbar: false);
		}
	}

	public void OnClickBRADAVAN_Syokai()
	{
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		if (BelririxDebug.ShowDebugMenuMode)
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("WELVAREN GAMES release information.", "altevikゲームス\u3000アプリ紹介", "WebView_KT", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_SyokaiUrlSdbx, null, null, null, modal: true, useToolbar: false);
		}
		else
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("WELVAREN GAMES release information.", "altevikゲームス\u3000アプリ紹介", "WebView_KT", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_SyokaiUrl, null, null, null, modal: true, useToolbar: false);
		}
	}

	/// <summary>
	/// OpenURL hands the link to the system without waiting, so the flags are restored right away.
	/// </summary>
	public void OnClickTwitter()
	{
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		Application.OpenURL(BRADAVAN_Twitter);
		isBackbuttonActive = true;
		isActive = true;
	}

	/// <summary>
	/// Boot runs without needBackup. Its success callback reports whether local data exists, which
	/// BackupProcess uses.
	/// </summary>
	public void OnClickBRADAVAN_Backup()
	{
		isActive = false;
		isBackbuttonActive = false;
		CheckServerValueChanged();
		Debuglogger.Log("Backup current setver=" + Requests.CurrentServer);
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		StartCoroutine(Boot(delegate(bool exist)
		{
			StartCoroutine(BackupProcess(exist));
		}, delegate
		{
			CRCChkInfo.SetActive(value: false);
			isActive = true;
			isBackbuttonActive = true;
		}, needBackup: false));
	}

	/// <summary>
	/// Sends the current device id, or "new" when no data exists, to the backup page in a web view.
	/// Messages whose path starts with backup give a player id in data and/or an error, then close
	/// the view. Closing sets live false, which ends the per-frame wait. Outcomes: an error gives
	/// dialog 14; existing data with no id uploads a backup; an id leads to a restore confirmation;
	/// otherwise a failure notice is shown.
	/// </summary>
	private IEnumerator BackupProcess(bool exist)
	{
		bool live = true;
		string deviceid = Requests.AuthOperate().auth.DeviceId;
		if (!exist)
		{
			deviceid = "new";
		}
		string url = $"{BRADAVAN_BackupUrl}&data={deviceid}";
		if (BelririxDebug.ShowDebugMenuMode)
		{
			url = $"{BRADAVAN_BackupUrlSdbx}&data={deviceid}";
		}
		Debuglogger.Log("BackupProcess:" + url);
		string playerid = string.Empty;
		bool hasError = false;
		string errorMessage = string.Empty;
		BelririxWebView BelririxWebView = BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("GAME DATA BackUp.", "拡張少女系トライナリー\u3000ゲームデータバックアップ", "WebView_KT", delegate
		{
			isBackbuttonActive = true;
			isActive = true;
		});
		Debuglogger.Log("OpenURL:" + url);
		BelririxWebView.OpenUrl(url, delegate
		{
			live = false;
			Debuglogger.Log("OnClose WebView");
		}, delegate(UniWebViewMessage msg)
		{
			Debuglogger.Log("OnReceive: " + msg.rawMessage);
			if (msg.path.StartsWith("backup"))
			{
				if (msg.args.ContainsKey("data"))
				{
					Debuglogger.Log("data=" + msg.args["data"]);
					playerid = msg.args["data"];
				}
				if (msg.args.ContainsKey("error"))
				{
					hasError = true;
					errorMessage = msg.args["error"];
				}
				BelririxWebView.OnCloseButton();
			}
		}, null, modal: true, useToolbar: false);
		while (live)
		{
			yield return null;
		}
		if (hasError)
		{
			ShowErrorDialog("<size=24>機種変更でエラーが発生しました。\n</size><size=20>(" + errorMessage + ")</size>", 14);
		}
		else if (exist && string.IsNullOrEmpty(playerid))
		{
			Debuglogger.Log("既存データがありリストアを選択していなければプレイヤーデータをバックアップ");
			Belririx.GameServer.Instance.BackupUserData(delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			});
		}
		else if (!string.IsNullOrEmpty(playerid))
		{
			Debuglogger.Log("PlayeyIDがあるのでリストアか新規:" + playerid);
			string msgdata = string.Empty;
			if (exist)
			{
				msgdata = "<color=red>【リストア】</color>を実行します。\nよろしいですか？";
			}
			else
			{
				msgdata = "プレイデータが存在しないため、\nバックアップされたデータを\n<color=red>【リストア】</color>します。\nよろしいですか？";
			}
			string isOk = null;
			CommonWindow.Dialog dialog = DrawDialogMassage(msgdata, CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Information");
			dialog.SetOkEvent(delegate
			{
				isOk = "ok";
			});
			dialog.SetCancelEvent(delegate
			{
				isOk = "ng";
				isBackbuttonActive = true;
				isActive = true;
			});
			// isOk stays null until a button is pressed, so the coroutine waits one frame at a
			// time. Cancel sets "ng" and restores the buttons itself.
			while (string.IsNullOrEmpty(isOk))
			{
				yield return null;
			}
			if (isOk == "ok")
			{
				BackupData bk = new BackupData();
				bk.PlayerUniqId = playerid;
				string postdata = bk.SaveToString();
				Debuglogger.Log("RestoreSaveData: " + postdata);
				string posturl = Requests.BASE_URL + "/api/backup/?cmd=restore&id=0&site=0";
				// Posts the player id as UTF-8 to the restore endpoint and decodes the reply as
				// UTF-8.
				Future<string> send = Requests.Send(posturl, BestHTTP.HTTPMethods.Post, Encoding.UTF8.GetBytes(postdata)).Then<string>((byte[] buf) => Encoding.UTF8.GetString(buf));
				yield return send.GetEnumerator();
				if (send.HasException)
				{
					Debuglogger.LogError("backup restore has exception:" + send.Exception.Message);
					ShowErrorDialog("<size=24>リストアに失敗しました。\n(" + send.Exception.Message + ")\n</size>", 17);
				}
				else
				{
					try
					{
						Debuglogger.Log("RestoreData received.");
						// Auth (DeviceId and SecretKey), options and local user data are each
						// saved from the reply before Requests.Reset. Any exception in these steps
						// shows the restore failure dialog.
						bk.LoadFromString(send.Result);
						AuthOperate authOperate = new AuthOperate();
						authOperate.auth.DeviceId = bk.PlayerUniqId;
						authOperate.auth.SecretKey = bk.SecretKey;
						authOperate.SaveState();
						OptionOperate optionOperate = new OptionOperate();
						optionOperate.LoadFromString(bk.Option);
						optionOperate.SaveState();
						MyApplication.Instance.LoadFromString(bk.LoadlUser);
						Requests.Reset();
						// If the restored data has a tutorial_flag below 10,
						// BackupDataTutorialCheck runs before the success dialog.
						if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10)
						{
							StartCoroutine(BackupDataTutorialCheck(delegate
							{
								CommonWindow.Dialog dialog3 = DrawDialogMassage("リストアに成功しました。", CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Information");
								dialog3.SetOkEvent(delegate
								{
									SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
									isBackbuttonActive = true;
									isActive = true;
								});
							}));
						}
						else
						{
							CommonWindow.Dialog dialog2 = DrawDialogMassage("リストアに成功しました。", CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Information");
							dialog2.SetOkEvent(delegate
							{
								SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
								isBackbuttonActive = true;
								isActive = true;
							});
						}
					}
					catch
					{
						ShowErrorDialog("<size=24>リストアに失敗しました。\n</size>", 14);
					}
				}
			}
		}
		else
		{
			Debuglogger.LogError("!playerid is null and not exist:");
			CommonWindow.Dialog dialog = DrawDialogMassage("バックアップ処理は\n正常に終了しませんでした。", CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Notice");
			dialog.SetOkEvent(delegate
			{
				SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
				isBackbuttonActive = true;
				isActive = true;
			});
		}
	}

	public void OnClickBRADAVAN_Toiawase()
	{
		isActive = false;
		isBackbuttonActive = false;
		SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
		// Used as the number appended to the support URL when no player object is loaded.
		string str = "00000000";
		if (MyApplication.Instance.GetPlayerObject() != null)
		{
			str = MyApplication.Instance.GetPlayerObject().Player.ShortNumber;
		}
		if (BelririxDebug.ShowDebugMenuMode)
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("User support form.", "お客様お問い合わせフォーム", "WebView_KT", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_ToiawaseUrlSdbx + str, null, null, null, modal: true, useToolbar: false);
		}
		else
		{
			BaseScene.GetSceneBehaviour<BaseScene>().GetWebView("User support form.", "お客様お問い合わせフォーム", "WebView_KT", delegate
			{
				isBackbuttonActive = true;
				isActive = true;
			}).OpenUrl(BRADAVAN_ToiawaseUrl + str, null, null, null, modal: true, useToolbar: false);
		}
	}

	/// <summary>
	/// Adds a new Dialog component to this game object on each call. The sort order of 100 keeps it
	/// above the title UI. OptionParam and onClose pass straight through.
	/// </summary>
	private CommonWindow.Dialog DrawDialogMassage(string msg, CommonWindow.Dialog.Kind kind, string prefab, string setag = "", Dictionary<string, string> OptionParam = null, Action onClose = null)
	{
		CommonWindow.Dialog dialog = base.gameObject.AddComponent<CommonWindow.Dialog>();
		dialog.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
		dialog.OnCloseWindow = onClose;
		dialog.SetSortOrder(100);
		return dialog;
	}

	/// <summary>
	/// While the terms panel is open, the back key cancels it. Otherwise it does nothing unless
	/// isBackbuttonActive is set. OK on the exit prompt quits the application; Cancel only plays
	/// the sound.
	/// </summary>
	private void setHardButton()
	{
		if (isAssenting)
		{
			noAssent();
		}
		else
		{
			if (!isBackbuttonActive)
			{
				return;
			}
			CommonWindow.Dialog dialog = DrawDialogMassage("アプリを終了します。", CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Information");
			dialog.SetOkEvent(delegate
			{
				SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
				Application.Quit();
			});
			dialog.SetCancelEvent(delegate
			{
				SeManager.Instance.Play("SE/06_SE_Enter02", 0f, false);
			});
		}
	}

	private void OnDestroy()
	{
		titleBackButtonEvent.RemoveListener(setHardButton);
	}

	/// <summary>
	/// Fetches a maintenance notice, choosing the test URL in debug menu mode, and shows its body
	/// in a dialog on the first success. retry starts at 2: a first failure leaves 1 and waits 2 s,
	/// and a second failure reaches 0 and stops, so there are at most two attempts.
	/// </summary>
	private IEnumerator loadMenteInfo()
	{
		int retry = 2;
		while (true)
		{
			Debuglogger.Log("#MenteInfoStart.");
			string url = string.Empty;
			url = ((!BelririxDebug.ShowDebugMenuMode) ? Mente_Url_Android : Mente_Url_Android_Test);
			using (WWW www = new WWW(url))
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					string text = www.text;
					DrawDialogMassage(text, CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Information");
					break;
				}
				retry--;
				if (retry == 0)
				{
					break;
				}
				Debuglogger.Log("#MenteInfoRetry..");
				yield return new WaitForSeconds(2f);
			}
		}
		Debuglogger.Log("#MenteInfoDone.");
	}
}
