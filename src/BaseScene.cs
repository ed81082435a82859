/*
 * Serves as the shared base for scene behaviour components, found by other code through a
 * GameObject named SceneBehaviour. Start wires the network-access and fatal-error callbacks and
 * starts the scene's BGM. When needed, it runs the one-time Initialize chain: tutorial backup
 * check, Boot (API redirect and name-entry signup), a home request and the master data download.
 * It then calls OnStart and waits on IsReady before OnReady. Static flags coordinate
 * initialization, error dialogs, sound-effect tags and the hard-button stack across scenes. Update
 * drives the loading-icon countdown, the modal-window back-key guard and the Escape-key back
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using System;
using Boomlagoon.JSON;
using Entity;
using UI;
using BranoTo;
using Belririx;
using Belririx.Masterdata.Scenario;
using Belririx.Api.Net.Home;

/// <summary>
/// Subclasses must supply GetBgmName and may override the OnStart, OnReady, OnUpdate, IsReady and
/// DoNotInitialize hooks, which Start and Update call in that lifecycle.
/// </summary>
public abstract class BaseScene : MonoBehaviour {
    public static string ApiVersionFirstRelease = "20170331000001";
    /// <summary>
    /// Filled by LoadSeTag with tag name to SE file name; it stays null until loaded, and PlaySeTag
    /// treats null as the signal to load it first.
    /// </summary>
    public static Dictionary<string, string> SetagData = null;
    /// <summary>
    /// Keyed by the same tags as SetagData and holds the second JSON element as text; the string
    /// "True" makes PlaySeTag pass isAssetLoad true.
    /// </summary>
    public static Dictionary<string, string> SetagPlace = null;
    private AudioSource seAudioSource;
    private Shand.Easing soundFadeAnimation;
    protected Option option;
    /// <summary>
    /// Holds the listeners added through SetBackButtonCallback; Update invokes them on Escape only
    /// when no dialog, web view, lock or fatal error blocks it.
    /// </summary>
    private UnityEvent backButtonEvent = new UnityEvent();
    protected SceneType DefaultReturnBackScene = SceneType.Home;
    /// <summary>
    /// Static, so setting it blocks the Escape back event in whatever scene is current until it is
    /// cleared.
    /// </summary>
    public static bool BackbuttonLock = false;

    /// <summary>
    /// Created at the end of Start and ticked from Update; set back to null once IsReady passes, so
    /// OnReady and ButtonVisibleSetup run once per Start.
    /// </summary>
    private Util.Waiter readyWait;

    // 戻るボタンキー処理の為のModalWindow管理
    private bool hasModalWindow = false;
    /// <summary>
    /// The NetErrorDialog instance used by ShowErrorDialog; it is created lazily, hidden by the
    /// close button, and destroyed on retry or when a non-retry error replaces a retryable one.
    /// </summary>
    private GameObject ErrorDialog;

    /// <summary>
    /// Consulted by tutorialCheck on each scene change; while null, no tutorial redirect happens
    /// and the post-scenario scene is reset to Home.
    /// </summary>
    public static System.Func<Belririx.Masterdata.Scenario.SceneType, Belririx.Tutorial.Result> TutorialCheckHook = null;

    // MasterDataの格納場所
    private static string ResourceListUrl;
    private static string ResourceBase;

    /// <summary>
    /// Once set, later Initialize runs skip Boot; Boot's error paths return without setting it, and
    /// the existing-player path sets it only inside the player-info callback.
    /// </summary>
    private static bool bootComleted = false;
    /// <summary>
    /// Gates IsReady and most of Update; set only at the end of Initialize, either directly or from
    /// the story-init callback.
    /// </summary>
    private static bool initializeCompleted = false;
    /// <summary>
    /// Raised at the start of Initialize, so a second scene's Initialize waits instead of booting
    /// and downloading again.
    /// </summary>
    private static bool initializing = false;

    // トップ画面情報
    private Belririx.Api.Net.Home.Home.Response homedata;

    /// <summary>
    /// SE file names whose tag flag is "True", kept without duplicates; LoadSeTag rebuilds it on
    /// each real load.
    /// </summary>
    public static List<string> ImmidiateSeFiles;

    // NetGuard : ネット回線異常時アクセス制御
    public static System.Action HardButtonAction = null;
    /// <summary>
    /// Works with prevHardButtonDefaultAction as a parallel stack: StashHardButton pushes the
    /// current action and default flag, prevHardButton pops both, so the two lists must stay the
    /// same length.
    /// </summary>
    public static List<System.Action> prevHardButtonAction = new List<System.Action>();
    public static bool HardButtonDefaultAction = false;
    public static List<bool> prevHardButtonDefaultAction = new List<bool>();

    /// <summary>
    /// True while an error dialog is up; ShowErrorDialog then ignores new requests unless a
    /// non-retry error replaces a retryable one.
    /// </summary>
    private static bool showingErrorDialog = false;
    /// <summary>
    /// True when the dialog on screen was opened with a retry callback, which marks it as the
    /// lower-severity kind that a fatal error may replace.
    /// </summary>
    private static bool isDialogLevelLow = false;

    /// <summary>
    /// Set by every ShowErrorDialog call and cleared only by the retry button; while set, Update
    /// ignores the Escape key.
    /// </summary>
    public static bool fatalErrorOccured = false;

    /// <summary>
    /// Set at the very end of LoadCommonAssets, after SE tags, persistent bundles and character
    /// settings have all loaded.
    /// </summary>
    public static bool LoadCommonAssetsDone = false;

    // ModalWindowを即時で破棄してBackKeyの前勝手を防ぐ
    private int closedModalWindowCount = 0;

    // アクセス中LoadingIcon
    private float shownLoadingIconDuration = 0.0f;
    /// <summary>
    /// Last visibility applied to the NetAccess object, so showLoadingIcon touches the hierarchy
    /// only when the requested state changes.
    /// </summary>
    private bool shownLoadingIcon = false;

    /// <summary>
    /// Returns the BGM file name without the "BGM/" prefix; Start adds the prefix and skips
    /// playback for null or empty.
    /// </summary>
    public abstract string GetBgmName();

    public enum ModelKind {
        Tsubame,
        Miyabi,
	}
    /// <summary>
    /// Rebuilds the kind-to-name table on every call and returns the entry by indexer lookup.
    /// </summary>
    public string GetModelName(ModelKind modelKind)
    {
        Dictionary<ModelKind, string> ModelNameDic = new Dictionary<ModelKind, string>()
        {
            {ModelKind.Miyabi, "CH_miyabi_default"},
        };

        return ModelNameDic[modelKind];
    }

    public enum SoundKind
    {
        ButtonEfect,
	}
    /// <summary>
    /// Rebuilds the table on each call; the returned name is passed on by PlaySe(SoundKind).
    /// </summary>
    public string GetSoundName(SoundKind soundKind)
    {
        Dictionary<SoundKind, string> SoundNameDic = new Dictionary<SoundKind, string>()
        {
            {SoundKind.ButtonEfect, "SE/20_SE_press_OK"},
        };

        return SoundNameDic[soundKind];
    }

    public enum SoundAnimationType
    {
        FadeIn,
        FadeOut,
        None,
    }


    /// <summary>
    /// Empty hook receiving the scene type that was left; subclasses override it to react to a
    /// fade-in.
    /// </summary>
    public virtual void OnFadeIn(SceneType previousSceneName)
    {

    }

    
    /// <summary>
    /// Called by ButtonVisibleSetup once for each name and visibility pair the tutorial reports;
    /// the base version does nothing.
    /// </summary>
    public virtual void SetButtonVisible(string btnName, bool visible) {

    }

    /// <summary>
    /// NetErrorDialogの生成。リトライボタンがある場合。
    /// </summary>
    /// <param name="isRetry">リトライボタン存在する場合true</param>
    /// <param name="isStore">ストアボタン存在する場合true</param>
    private void CreateErrorDialog(Boolean isRetry, Boolean isStore)
    {
        // Loads the NetErrorDialog prefab from Resources and keeps the instance inactive until
        // ShowErrorDialog has filled its texts; the retry and store buttons are switched on only
        // when the flags ask for them.
        GameObject prefabErrorDialog = Resources.Load("UI/NetErrorDialog") as GameObject;
        ErrorDialog = GameObject.Instantiate(prefabErrorDialog) as GameObject;
        ErrorDialog.SetActive(false);

        // リトライボタンをアクティブへ
        if ( isRetry ) {
            ErrorDialog.transform.Find("Panel/Button/RetryButton").gameObject.SetActive(true);
        } else {
            ErrorDialog.transform.Find("Panel/Button/RetryButton").gameObject.SetActive(false);
        }
        if (isStore) {
            ErrorDialog.transform.Find("Panel/Button/StoreButton").gameObject.SetActive(true);
        } else {
            ErrorDialog.transform.Find("Panel/Button/StoreButton").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Finds the object named SceneBehaviour anywhere in the loaded scene and throws if none
    /// exists; if the object lacks a BaseScene component, Unity's GetComponent yields null.
    /// </summary>
    public static BaseScene GetBaseScene() {
        GameObject sceneBehaviourObject = GameObject.Find("SceneBehaviour");
        if (sceneBehaviourObject == null) {
            throw new Exception("SceneBehaviourがありません");
        }

        return sceneBehaviourObject.GetComponent<BaseScene>();
    }

    /// <summary>
    /// Same lookup as GetBaseScene, but returns any component type T, so callers can reach a
    /// concrete subclass directly.
    /// </summary>
    public static T GetSceneBehaviour<T>() {
        GameObject sceneBehaviourObject = GameObject.Find("SceneBehaviour");
        if (sceneBehaviourObject == null) {
            throw new Exception("SceneBehaviourがありません");
        }

        return sceneBehaviourObject.GetComponent<T>();
    }

    /// <summary>
    /// アプリ起動シーケンスに入ります
    /// </summary>
    /// <returns></returns>
    protected IEnumerator Boot(Action<bool> onEnd=null, Action onAbort=null, bool needBackup=true) {

        // A missing id is replaced with the auth layer's DeviceId before the new-user test below
        // reads its length.
        if (MyApplication.Instance.LocalUserData.data.PlayerUniqId == null) {
            Debuglogger.LogError("PlayerUniqId is null");
            MyApplication.Instance.LocalUserData.data.PlayerUniqId = Api.Net.Requests.AuthOperate().auth.DeviceId;
        }
        // A stored id shorter than two characters counts as a new user, for example "" or "x".
        // Only new users may reach the signup dialogs when the server reports no player.
        bool isNewUser = MyApplication.Instance.LocalUserData.data.PlayerUniqId.Length < 2;

        // リトライ制御
        bool bootpostDone = false;
        Api.Net.Boot.Boot.Response boot = null;
        // Loops while the boot response names another API URL. Each redirect copies the local id
        // back into auth, saves auth state, points requests at the new URL, resets them and posts
        // boot again. Only a response with an empty ApiUrl ends the loop.
        while (!bootpostDone) {
            var bootF =
                Api.Net.Boot.Boot.Post(
                    new Api.Net.Boot.Boot.Request(Api.Net.Requests.ClientApiVersion)
                );

            // Relays the future's yields so the request advances inside this coroutine;
            // HasException and Result are read only after it finishes.
            foreach (var v in bootF) {
                yield return v;
            }

            // A transport exception or error result shows code 9 and ends Boot without calling
            // onEnd.
            if (bootF.HasException || bootF.Result.IsError){
                ShowErrorDialog("アプリを起動できません。\n<size=20>(Code:106)</size>", 9);
                yield break;
            }

            if (!string.IsNullOrEmpty(bootF.Result.ApiUrl)) {
                Api.Net.Requests.AuthOperate().auth.DeviceId = MyApplication.Instance.LocalUserData.data.PlayerUniqId;
                Api.Net.Requests.AuthOperate().SaveState(string.Empty);
                Api.Net.Requests.RedirectApiUrl = bootF.Result.ApiUrl;
                Api.Net.Requests.Reset();
                Debuglogger.LogWarning("APIサーバーを " + bootF.Result.ApiUrl + "に変更します");
            }
            else {
                boot = bootF.Result;
                bootpostDone = true;
            }
        }

        // プレイヤークリエイト
        if (!boot.ExistsPlayer) {
            // With needBackup false, a missing player is reported through onEnd(false) instead of
            // starting signup.
            if (!needBackup) {
                onEnd?.Invoke(false);
                yield break;
            }

            // A local id that exists with no matching player on the server is shown in a code 0
            // dialog and Boot stops there.
            if (!isNewUser) {
                ShowErrorDialog("アプリを起動できません。\n<size=20>(Code:999)\n" + MyApplication.Instance.LocalUserData.data.PlayerUniqId + "</size>", 0);
                yield break;
            }

            // Forces the screen visible before the name-entry dialogs appear.
            yield return ScreenFadeManager.Instance.ForceFadeInAndReset(0.01f);

            // CRC data is fetched here only when the current table is empty.
            if (AssetBundleManager.Instance.CurrentCrcData.Count == 0) {
                yield return AssetBundleManager.Instance.DownloadCRCImpl(()=> {});
            }

            // Random.Range with int bounds excludes the upper bound, so the proposal runs from
            // Bot11111 to Bot99998; defaultName keeps it so a blank entry can be restored.
            string myname = "Bot" + UnityEngine.Random.Range(11111, 99999).ToString();

            string defaultName = myname;

            bool ok = false;
            // Repeats name entry, confirmation and signup until signup succeeds. A cancel answered
            // with Cancel, a No on confirmation, or server code REY001 each come back here with a
            // fresh entry dialog.
            while (!ok) {

                bool done = false;
                bool cancelflag = false;

                var dialog = AddModalWindow<CommonWindow.Dialog>();
                dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Login1", null, null, "DialogOpen");
                dialog.SetSortOrder(10);
                // Prefills the input field once the dialog starts, using the current name, which
                // is the random proposal or the last accepted entry.
                dialog.OnStartHook = () => {
                    var INPUT = dialog.GetPanel("Panel").FindChild("INPUT").GetComponent<InputField>();
                    INPUT.text = myname;
                };
                // Cancel swaps the entry dialog for a quit confirmation. OK quits the app, and
                // Cancel sets done with cancelflag raised, so the confirmation step is skipped and
                // the loop starts over.
                dialog.SetCancelEvent(() => {
                    PlaySeTag("Cancel");
                    cancelflag = true;
                    GameObject.Destroy(dialog);
                    dialog = AddModalWindow<CommonWindow.Dialog>();
                    dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "UI/Dialog_Information", "", "アプリを終了します。", "DialogOpen");
                    dialog.SetOkEvent(() => {
                        Application.Quit();
                    });
                    dialog.SetCancelEvent(() => {
                        PlaySeTag("Cancel");
                        done = true;
                    });
                });

                // Replaces the centre button's listeners after the dialog has started. A non-blank
                // entry closes the dialog and keeps at most eight characters, so "ABCDEFGHIJ"
                // becomes "ABCDEFGH". A blank entry shows an alert, leaves done false and restores
                // the default name.
                dialog.OnStartedHook = () => {
                    var button = dialog.GetPanel("Panel").FindChild("PicArea/CenterButton").GetComponent<Button>();
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => {
                        var input = dialog.GetPanel("Panel").FindChild("INPUT").GetComponent<InputField>();
                        if (input.text.Trim().Length > 0) {
                            dialog.Close();

                            myname = (input.text.Length > 8 ? input.text.Remove(8) : input.text);
                            done = true;
                        }
                        else {
                            var ng = AddModalWindow<CommonWindow.Dialog>();
                            ng.Make(CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Alert", null, "この名前は使用できません。", "");
                            ng.SetSortOrder(11);
                            ng.SetOkEvent(() => {
                                // Starts the two-frame countdown that clears hasModalWindow, so
                                // the back key stays suppressed briefly after the alert closes.
                                ClosedModalWindow();
                                input.text = defaultName;
                            });
                        }
                    });
                };

                // Polls once per frame; done is set by the centre button or by the Cancel choice
                // of the quit confirmation.
                while (!done) {
                    yield return null;
                }

                if (cancelflag) {
                }
                else {

                        // Shows the chosen name for confirmation; done is reset so the wait below
                        // covers this dialog only.
                        dialog = AddModalWindow<CommonWindow.Dialog>();
                        dialog.Make(CommonWindow.Dialog.Kind.YesNo, "UI/Dialog_Login2", null, null, "DialogOpen");
                        dialog.OnStartHook = () => {
                            SetText(dialog.GetPanel("Panel").FindChild("UserName/UserNameText"), myname);
                        };

                        done = false;
                    bool yes = false;
                    dialog.SetYesEvent(() => {
                            done = true;
                            yes = true;
                        });
                        dialog.SetNoEvent(() => {
                            done = true;
                        });
                        while (!done) {
                            yield return null;
                        }

                        // Only a Yes answer posts the signup; No leaves ok false and the outer
                        // loop reopens name entry.
                        if (yes) {
                        var signupF = Belririx.Api.Net.Player.Signup.Post(
                            new Belririx.Api.Net.Player.Signup.Request(myname));

                        foreach (var v in signupF) {
                            yield return v;
                        }

                        // A transport exception ends Boot with code 2, while a server error result
                        // is examined below.
                        if (signupF.HasException) {
                            ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Code:101)</size>", 2);
                            yield break;
                        }

                        if (signupF.Result.IsError) {

                            // REY001 is treated as a rejected name: an alert is shown and, once it
                            // is closed, the outer loop asks for a new name. Any other error code
                            // ends Boot with code 3.
                            if (signupF.Result.ErrorCode == "REY001") {
                                bool ngdone = false;
                                var ngdialog = AddModalWindow<CommonWindow.Dialog>();
                                ngdialog.Make(CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Alert", null, "この名前は使用できません。", "");
                                ngdialog.SetSortOrder(10);
                                ngdialog.SetOkEvent(() => {
                                    ClosedModalWindow();
                                    ngdone = true;
                                });
                                while (!ngdone) {
                                    yield return null;
                                }
                            }
                            else {
                                ShowErrorDialog("サインアップできませんでした。\n<size=20>(Code:102)</size>", 3);
                                yield break;
                            }
                        }
                        else {
                                // Stores the returned player object and ends the signup loop.
                                MyApplication.Instance.SetPlayerObject(signupF.Result.Player);
                                ok = true;
                            }
                        }
                    }

            }

            // Saves auth state, then replaces local user data with a fresh copy that is saved with
            // the assent flag set.
            Api.Net.Requests.AuthOperate().SaveState(string.Empty);
            MyApplication.Instance.ResetLocalUserOperate();

            MyApplication.Instance.SetAssent();
            MyApplication.Instance.SaveLocalUserOperate();

            // Stores the resource URLs for Initialize before marking boot done and reporting
            // success.
            ResourceListUrl = boot.ResourceListUrl;
            ResourceBase = boot.ResourceBase;

            bootComleted = true;
            onEnd?.Invoke(true);
        }
        else {
            // For an existing player the resource URLs are stored first; bootComleted and onEnd
            // happen only when RetrievePlayerInfoCoroutine invokes its callback.
            ResourceListUrl = boot.ResourceListUrl;
            ResourceBase = boot.ResourceBase;

            yield return GameServer.Instance.RetrievePlayerInfoCoroutine(
                r => {
                bootComleted = true;
                onEnd?.Invoke(true);
            });
        }
	}

    /// <summary>
    /// 初期化処理
    /// Downloadタグの#resolveが終わるまでじっと待っている
    /// </summary>
    protected IEnumerator Initialize(Util.Promise<Util.Unit> promise) {
        // A finished initialization resolves the promise at once, so repeated scene starts cost
        // nothing.
        if (initializeCompleted) {
            promise.Result = Util.Unit.Value;
            yield break;
        }

		//bugfix 20160419_タイミングが図らずも被る
        if (initializing) {
            // A concurrent caller waits for the running initialization to clear the flag and then
            // returns.
            while (initializing) {
                yield return null;
            }
            yield break;
        }
        // Raised before any yield, so a caller arriving during the first frame of work already
        // sees it.
        initializing = true;

        // The tutorial backup check runs before boot; if it finds invalid data, TutorialRescue
        // never returns and initialization stays suspended.
        yield return BackupDataTutorialCheck(null);

        Belririx.Tutorial.Initialize();

        if (Debug.isDebugBuild) {
            DebugLogWindow.Load();
        }

        // ブートシーケンス
        if (!bootComleted) {
            // Boot is skipped once it has completed in this app run, because the flag is static.
            yield return Boot();
        }

        //HomeAPI（初期化が終わっていない可能性を考慮（他端末でのログイン））
        bool requestHomeDone = false;
        // The home request runs alongside the master data download; its completion is awaited only
        // after the download has finished.
        GameServer.Instance.RequestHome((Belririx.Api.Net.Home.Home.Response home) => {
            requestHomeDone = true;
            homedata = home;
        });

        // マスターデータのダウンロードを行う
        MasterdataDownloader masterdataDownloader = new MasterdataDownloader(ResourceListUrl, ResourceBase, DownloadResource.Instance.ResourceDirectory);
        NetAccessCanvas.addRetCount(0);
        var downloadF = masterdataDownloader.Start(this);
        foreach (var v in downloadF) {
            yield return v;
        }

        // A download exception shows code 205 and ends the coroutine.
        if (downloadF.HasException) {
            ShowErrorDialog("マスターサーバーに接続できません。\n<size=20>(Code:009)</size>", 205);
            yield break;
        }

        // Registers each downloaded resource under its key so that GetHash and later loads can
        // resolve it by name.
        foreach (var kv in masterdataDownloader.GetResourceInfo()) {
            DownloadResource.Instance.AddMapping(kv.Key, kv.Value.name);
        }

        while (!requestHomeDone) {
            yield return null;
        }

        // The promise resolves before the story check, so Start's future completes while
        // initializeCompleted may still be false; Update keeps skipping its main work until one of
        // the branches below sets it.
        promise.Result = Util.Unit.Value;

        // Compares the stored story master hash with the downloaded one. On a change, the new hash
        // is stored and story init runs, and its callback finishes initialization; otherwise
        // initialization finishes at once.
        if (MyApplication.Instance.LocalUserData.data.StoryMasterData != DownloadResource.Instance.GetHash("Belririx/Masterdata/Story/MainStory")) {
            MyApplication.Instance.LocalUserData.data.StoryMasterData = DownloadResource.Instance.GetHash("Belririx/Masterdata/Story/MainStory");
            yield return GameServer.Instance.StoryInitCoroutine((r) => {
                initializeCompleted = true;
                initializing = false;
            });
        }
        else {
            initializeCompleted = true;
            initializing = false;
        }
    }



    // 中断データのレスキュー
    IEnumerator TutorialRescue() {

        // Works on its own LocalUserOperate loaded from saved state; flags refers to the same
        // MenuFlags dictionary, so both branches just set the value.
        var flags = new Dictionary<string, string>();
        var lu = new LocalUserOperate();
        lu.LoadState();

        flags = lu.data.MenuFlags;
        string tmp;
        if (flags.TryGetValue("tutorial_flag", out tmp)) {
            lu.data.MenuFlags["tutorial_flag"] = "10";
        }
        else {
            lu.data.MenuFlags.Add("tutorial_flag", "10");
        }

        if (flags.TryGetValue("gacha10_done", out tmp)) {
            lu.data.MenuFlags["gacha10_done"] = "1";
        }
        else {
            lu.data.MenuFlags.Add("gacha10_done", "1");
        }

        // Tutorial keys that are marked as already shown after the flags are forced to their
        // finished values; one key appears twice.
        var shown = new List<string> {
            "tutorial/tutorial_00",
            "tutorial/tutorial_04",
            "UI/ClanGachaWindow",
            "UI/ClanGachaWindow",
            "UI/Curan/CuranFormationMenuCanvas2",
            "UI/Curan/CuranMenuCanvas",
            "CB_Menu_Canvas",
            "CB_Main_Canvas",
        };

        // The saved copy is cleared of shown tutorials and written out before the keys are
        // re-added through MyApplication.
        lu.data.TutorialShown.Clear();
        lu.SaveState();

        // Sets the tutorial flag to 10, the value at which BackupDataTutorialCheck and
        // onClickStashButton stop treating the tutorial as unfinished.
        MenuControlFlags.Set(MenuControlFlags.Type.tutorial_flag, 10);

        foreach (var shw in shown) {
            MyApplication.Instance.AddTutirialShown(shw);
        }

        var now = BaseScene.GetBaseScene();
        // Shows code 19 with the backup date; closing it loads the Error scene.
        now.ShowErrorDialog("アプリデータに不整合があります。\n修復を試みます。\n<size=20>(" + lu.data.BackupDate + ")</size>", 19);

        // Yields forever, so the calling BackupDataTutorialCheck and Initialize never resume.
        while (true) {
            yield return null;
        }

    }


    // チュートリアル途中かのチェック（起動前）
    public IEnumerator BackupDataTutorialCheck(System.Action onEnd) {
        // Runs only while the tutorial flag is below 10. Any received mail at that stage marks the
        // backup data as invalid and starts TutorialRescue.
        if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10) {
            bool invalidBackupData = false;
            yield return GameServer.RetrieveMailboxCoroutine((r) => {
                if (r.MailsReceived.Count() > 0) {
                    invalidBackupData = true;
                }
            }, false);
            yield return null;

            if (invalidBackupData) {
                yield return TutorialRescue();
            }
        }
        // onEnd runs only when no rescue started, because TutorialRescue never finishes.
        onEnd?.Invoke();
    }
    /// <summary>
    /// Lets the tutorial decide which buttons to show, forwarding each decision to the overridable
    /// SetButtonVisible.
    /// </summary>
    public void ButtonVisibleSetup() {
        Belririx.Tutorial.Instance.ButtonVisibleSetup((string name, bool enable)=> {
            SetButtonVisible(name, enable);
        });
    }


    /// <summary>
    /// Unity runs this as a coroutine on the scene's first frame; everything after the Initialize
    /// wait is deferred until that finishes or fails.
    /// </summary>
    IEnumerator Start() {
        MyApplication.Instance.Initialize();

        // Registers this scene for menu flag changes; OnDestroy removes the hook again.
        MenuControlFlags.AddHook(this, (tp,v)=>{
            OnSetMenuFlag1(tp,v);
        });

        // ライフサイクルと無関係で、起動時１回しか行われない処理を書く
        if (Application.platform == RuntimePlatform.Android) {
            // Android builds leave full-screen mode at each scene start.
            Screen.fullScreen = false;
        }

        // Every network access start or end feeds the loading-icon countdown used by Update.
        Api.Net.Requests.OnNetAccess = (Boolean v) => ShowLoadingIcon(v);

        // Status 503 shows code 10, 401 shows code 12, and 426 shows code 426 with a store button.
        // Any other code is only logged, because the message stays empty.
        Api.Net.Requests.OnFatalError = (int code, string url) => {
            Debuglogger.Log("接続エラー（接続サーバー：" + url + "）");
            string message = string.Empty;
            int ErrNo = 0;
            switch (code) {
            case 503:   // Service Unavailable（メンテ中です）
                message = "現在サーバーメンテナンス中です。\n<size=20>(Code:001)</size>";
                ErrNo = 10;
                break;
            case 401:   // Unauthorized（OAuth認証と持っているKeyが未登録）
                message = "ゲームサーバーに接続できませんでした。\n<size=20>(Code:003)</size>";
                ErrNo = 12;
                break;
            case 426:   // Upgrade Required（クライアントのバージョンアップが必要）
                message = "バージョンアップされています。\n最新版にアップデートしてください。";
                ErrNo = 426;
                break;
            }
            if (message != string.Empty) {
                ShowErrorDialog(message, ErrNo);
            }
        };

        // Requires a child named SeAudio with an AudioSource; GetSeSource returns it.
        seAudioSource = gameObject.transform.FindChild("SeAudio").GetComponent<AudioSource>();

        option = MyApplication.Instance.GetOptionData();

        BgmManager.Instance.MasterVolume = option.BgmVolume;

        // BGMの再生を開始する
        string bgmName = GetBgmName();
        if (!string.IsNullOrEmpty(bgmName)) {
            // PlaySingleBgm passes loop false to BgmManager, while PlayBgm loops by default.
            if (bgmName == "M33" || bgmName == "M45") {
                // インターネットスカイ及びシンクIIはバグ予防のため、常に最初から再生してみる
                PlaySingleBgm("BGM/" + bgmName, 1.0f);
            }
            else {
                PlayBgm("BGM/" + bgmName, 1.0f);
            }
        }

        // Scenes returning true from DoNotInitialize skip initialization here, and Update then
        // calls their OnUpdate before initialization is complete.
        if (!DoNotInitialize() && !initializeCompleted) {
            
            var future = new Util.Future<Util.Unit>(Initialize);
            foreach (var v in future) {
                yield return v;
            }

            // A failed initialization shows code 4, but OnStart and the ready wait below still
            // run.
            if (future.HasException) {
                ShowErrorDialog("初期化できませんでした。\n<size=20>(Code:103)</size>", 4);
            }
        }

        // Runs after the Initialize attempt, whatever its outcome.
        OnStart();

        // Checks IsReady through the waiter, which Update ticks only once initialization is
        // complete.
        readyWait = new Util.Waiter();
        readyWait.StartWait(
            () => IsReady(),
            () => {
                readyWait = null;
                OnReady();
                ButtonVisibleSetup();
            });
    }

    /// <summary>
    /// Adds the "BGM/" prefix and full volume; the four-argument overload takes the path as given.
    /// </summary>
    public void PlayBgm(string name, bool loop = true) {
        PlayBgm("BGM/" + name, 1.0f, loop, false);
    }

    /// <summary>
    /// Subclasses return true to run without the boot and master data sequence.
    /// </summary>
    protected virtual bool DoNotInitialize() {
        return false;
    }

    /// <summary>
    /// Clears the static network-access callback so it no longer refers to this scene, and removes
    /// the menu flag hook.
    /// </summary>
    void OnDestroy() {
        Api.Net.Requests.OnNetAccess = null;
        MenuControlFlags.RemoveHook(this);
    }

    protected virtual void OnStart() {
    }

    /// <summary>
    /// Forwards the menu flag hook to the overridable handler.
    /// </summary>
    private void OnSetMenuFlag1(MenuControlFlags.Type tp, int v) {
        OnSetMenuFlag(tp, v);
    }

    protected virtual void OnSetMenuFlag(MenuControlFlags.Type tp, int v) {
    }

    protected virtual void OnReady() {
    }

    /// <summary>
    /// The default readiness is the static initialization flag; subclasses can add their own
    /// conditions.
    /// </summary>
    public virtual Boolean IsReady() {
        return initializeCompleted;
    }

    // 最初に更新
	void Update() {

        // Counts the loading-icon timer down each frame and shows the icon while it is positive.
        // ShowLoadingIcon(false) sets 0.5 s, so the icon lingers for about half a second before
        // hiding.
        if (0.0f < shownLoadingIconDuration) {
            shownLoadingIconDuration -= Time.deltaTime;
            showLoadingIcon(0.0f < shownLoadingIconDuration);
        }

        // Before initialization only DoNotInitialize scenes receive OnUpdate; the modal countdown,
        // ready wait and back key are not processed.
        if (!initializeCompleted) {
            if (DoNotInitialize()) {
                OnUpdate();
            }
            return;
        }
        
		// 戻るボタンキー処理の為のModalWindow管理
        if (0 < closedModalWindowCount) {
            // Counts down the frames set by ClosedModalWindow: 2 becomes 1 on this frame and 0 on
            // the next, and hasModalWindow clears only then.
            if (0 == --closedModalWindowCount) {
                hasModalWindow = false;
            }
        }

        if (readyWait != null) {
            readyWait.Update();
        }

        // When input is stopped, the back key and OnUpdate are skipped for this frame.
        if (MyApplication.Instance.IsStoppingInput) {
            return;
        }

        // The back event fires only if no common dialog or web view is active, the static lock is
        // off and no fatal error is shown.
        if ((Input.GetKeyDown(KeyCode.Escape)) && !CommonWindow.Dialog.isDialogWindowActive
            && !BelririxWebView.isWebviewActive && !BackbuttonLock && !fatalErrorOccured) {
            backButtonEvent.Invoke();
        }

        OnUpdate();
    }

    protected virtual void OnUpdate() {
    }

    /// <summary>
    /// The base scene has no start script; subclasses return one and set the out flag as they need.
    /// </summary>
    public virtual JSONObject GetStartScript(out Boolean noExitScenario) {
        noExitScenario = false;
        return null;
    }

    /// <summary>
    /// Ignored while the main menu is open. Before the tutorial flag reaches 10, the pending action
    /// is cleared before it is invoked, so it runs once and may install a new one.
    /// </summary>
    private void onClickStashButton() {
        if (CommonWindow.MainMenuWindow.isMainmenuOpen) {
            return;
        }

        int Tflag = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);

        if ((Tflag < 10) && HardButtonAction != null) {
            System.Action Proc = HardButtonAction;
            HardButtonAction = null;
            Proc();
        }
    }

    /// <summary>
    /// Empties both stacks and clears the current action and its default flag.
    /// </summary>
    public static void ResetHardButton() {
        HardButtonAction = null;
        HardButtonDefaultAction = false;
        prevHardButtonAction.Clear();
        prevHardButtonDefaultAction.Clear();
        Debuglogger.Log("############# RESET ");
    }

    /// <summary>
    /// Pushes the current action and its default flag onto the parallel lists, leaving the current
    /// values in place.
    /// </summary>
    public static void StashHardButton() {
        prevHardButtonAction.Add(HardButtonAction);
        prevHardButtonDefaultAction.Add(HardButtonDefaultAction);
        Debuglogger.Log("############# ADD : " + prevHardButtonAction.Count + " : " + HardButtonDefaultAction);
    }

    /// <summary>
    /// Restores the most recently stashed pair and removes it; on an empty stack both current
    /// values are cleared instead.
    /// </summary>
    public static void prevHardButton() {
        int i = prevHardButtonAction.Count - 1;
        if (i < 0) {
            HardButtonAction = null;
            HardButtonDefaultAction = false;
            Debuglogger.Log("############# DEL : -1");
        } else {
            HardButtonAction = prevHardButtonAction[i];
            HardButtonDefaultAction = prevHardButtonDefaultAction[i];
            prevHardButtonAction.RemoveAt(i);
            prevHardButtonDefaultAction.RemoveAt(i);
            Debuglogger.Log("############# DEL : " + prevHardButtonAction.Count + " : " + HardButtonDefaultAction);
        }
    }

    /// <summary>
    /// With add true the callback is added; with add false a null callback removes every listener,
    /// and any other callback removes just that one.
    /// </summary>
    public void SetBackButtonCallback(UnityAction cb, bool add=true) {
        if (add) {
            backButtonEvent.AddListener(cb);
        }
        else if (cb == null) { 
            backButtonEvent.RemoveAllListeners();
        }
        else {
            backButtonEvent.RemoveListener(cb);
        }
    }

    // CanvasのTransformを返す。
    public Transform GetCanvas() {
        // Finds the object named Canvas anywhere in the loaded scene.
        return GameObject.Find("Canvas").transform;
    } 

    // Panelトランスフォームを返す。
    public Transform GetPanel(string panelname = "Panel") {
        // Looks only among the direct children of Canvas; FindChild also accepts a slash path
        // below it.
        return GetCanvas().transform.FindChild(panelname);
    }

    // 基本的なテキストコンポーネントを返す。
    public Text GetText(string id) {
        return GetPanel("Panel").FindChild(id).GetComponent<Text>();
    }

	// ヒエラルキー中の特定の子要素(階層アリ)のトランスフォームを返す。
	public Transform GetLayeredTransform(string id) 
	{
		// The first path segment is searched anywhere with GameObject.Find, and each later one
		// with FindChild under the previous result. For example, "Canvas/Panel/OK" finds Canvas,
		// then its Panel, then OK. Any missing segment logs the full id and throws
		// InvalidProgramException.
		Transform obj = null;

		string[] splitedIds = id.Split('/');

		foreach (var splitedId in splitedIds) 
		{
			if (obj == null) 
			{
				GameObject findedObj = GameObject.Find(splitedId);
				if (findedObj == null)
				{
					Debuglogger.Log(string.Format("GetLayeredTransform : {0}が見つかりません", id));
					throw new InvalidProgramException();
				}

				obj = findedObj.transform;
			}
			else
			{
				Transform foundTransform = obj.FindChild(splitedId);
				if (foundTransform == null) 
				{
					Debuglogger.Log (string.Format ("GetLayeredTransform : {0}が見つかりません", id));
					throw new InvalidProgramException();
				}

				obj = foundTransform;
			}
		}

		return obj;
	}

    // ボタンコンポーネントを返す。
    public Button GetButton(string id) {
		// Uses the layered path lookup, unlike GetText and GetSlider, which search under
		// Canvas/Panel.
		return GetLayeredTransform(id).GetComponent<Button>();
    }

    // ボタンの様々な値を変更し終わったらコールバックを返す。
    public void SetButtonContents(string id, Action<Button> onContent) {
        var button = GetButton(id);

        onContent(button);
    }

    // ボタンにイベント追加。登録済みのイベントをすべて消去する。
    public void SetButtonEvent(string id, Action onButton) {
        // Removes every listener on the button first, so only onButton remains attached.
        SetButtonContents(id, button => { 
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                onButton();
            });
        });
    }

    // スライダーコンポーネントを返す。
    public Slider GetSlider(string id) {
        return GetPanel("Panel").FindChild(id).GetComponent<Slider>();
    }

	/// <summary>
	/// Hands BgmManager the fixed values 0.0 and 0.5 for the two fade arguments, looping by
	/// default.
	/// </summary>
	public void PlayBgm(string fileName, float volume, bool loop = true, bool isRes = false) 
	{
        BgmManager.Instance.Play(fileName, 0.0f, 0.5f, loop, volume, isRes);
    }

    public void PlayBgm(AudioClip fileName, float volume) {
        BgmManager.Instance.Play(fileName, 0.0f, 0.5f, true, volume);
    }
    public void PlaySingleBgm(string fileName, float volume) {
        BgmManager.Instance.Play(fileName, 0.0f, 0.5f, false, volume, false);
    }
    /// <summary>
    /// Scripts pass one duration, which is used for both fade arguments.
    /// </summary>
    public void PlayBgmForScript(string fileName, float fadeInOutSeconds, bool loop, float volume) {
        BgmManager.Instance.Play(fileName, fadeInOutSeconds, fadeInOutSeconds, loop, volume, false);
    }
    public void StopBgmForScript(float fadeOutSeconds) {
        BgmManager.Instance.Stop(fadeOutSeconds);
    }

    public void SetBgmVol(float vol) {
        BgmManager.Instance.SetBgmVol(vol);
    }

    // SEのサウンド再生
    public void PlaySe(SoundKind soundKind) {
        string fileName = GetSoundName(soundKind);
        // Adds the "SE/" prefix to the name from GetSoundName and passes true for asset loading.
        SeManager.Instance.Play(string.Format("SE/{0}", fileName), 0.1f, false, true);
    }

    // SEタグセットアップ
    public static IEnumerator LoadSeTag(System.Action onEnd=null) {

        // Once the tags are loaded, onEnd runs at once without reloading.
        if (SetagData != null) {
            onEnd?.Invoke();
            yield break;
        }

        // Reset before the download so the callback rebuilds the list from scratch.
        ImmidiateSeFiles = new List<string>();

        // Each JSON key maps to an array holding the file name and a flag. LitJson prints a
        // boolean flag as "True" or "False", so an entry such as a tag with [name, true] stores
        // the name, "True", and adds the name to ImmidiateSeFiles.
        yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/setag", seText => {

            JsonData jsonData = LitJson.JsonMapper.ToObject(seText.text);

            SetagData = new Dictionary<string, string>();
            SetagPlace = new Dictionary<string, string>();
            foreach (var key in jsonData.Keys) {
                SetagData.Add(key, jsonData[key][0].ToString());
                SetagPlace.Add(key, jsonData[key][1].ToString());

                if (jsonData[key][1].ToString() == "True" && !ImmidiateSeFiles.Contains(jsonData[key][0].ToString())) {
                    ImmidiateSeFiles.Add(jsonData[key][0].ToString());
                }
            }

            onEnd?.Invoke();
        });
    }

    // SEタグ
    public void PlaySeTag(string tagName) {
        // A null tag plays nothing.
        if (tagName == null) {
            return;
        }

        // Before the tags exist, loading is started and the effect plays from the load callback.
        if (SetagData == null) {
            StartCoroutine(LoadSeTag(() => {
                PlaySe(SetagData[tagName], (SetagPlace[tagName] == "True") ? true : false);
            }));
        }
        else {
            // An unknown tag is logged as an error and nothing plays.
            if (!SetagData.ContainsKey(tagName)) {
                Debuglogger.LogError("サウンドタグ[" + tagName + "]は未定義です");
            }
            else {
                PlaySe(SetagData[tagName], (SetagPlace[tagName] == "True") ? true : false);
            }
        }
    }

    /// <summary>
    /// Checks the list that LoadSeTag builds from "True" flags.
    /// </summary>
    private bool isImmidiateSeFiles(string se) {
        return ImmidiateSeFiles.Contains(se);
    }

    // SEのサウンド再生（絶対パス）
    public void PlaySe(string fileName, bool isAssetLoad = true) {
        // An empty or null name plays nothing; otherwise "SE/" is prefixed.
        if (string.IsNullOrEmpty(fileName)) {
            return;
        }
        SeManager.Instance.Play(string.Format("SE/{0}", fileName), 0.1f, false, isAssetLoad);
    }

    // SEのサウンド再生（絶対パス）
    private void PlaySeCore(AudioClip sound, string fileName) {
        SeManager.Instance.Play(sound, 0.1f);
    }

    public void PlaySe(AudioClip ac) {
        SeManager.Instance.Play(ac, 0.1f);
    }

    public void StopSe(float FoTime) {
        SeManager.Instance.Stop(FoTime);
    }

    public Boolean isSoundPlaying() {
        return SeManager.Instance.isPlaying();
    }


    /// <summary>
    /// An empty name plays nothing. With count above 1 a random suffix from _01 to _count is added,
    /// so count 3 yields _01, _02 or _03; with count 1 the bare name is used.
    /// </summary>
    public void PlayVoice(string fileName, int count=1) {
        if (string.IsNullOrEmpty(fileName)) {
            return;
        }

		string checkedNumberOfUsage = string.Empty;
        if (count > 1) {
		    var rnd = new System.Random();
		    checkedNumberOfUsage = count == 1 ? string.Empty : string.Format("_{0:00}", rnd.Next(count) + 1);
        }

		VoiceManager.Instance.Play(string.Format("Voice/{0}{1}", fileName, checkedNumberOfUsage));
    }

    // Tx001_04 推奨
    public void PlayVoiceSysRndomChr(string fileName, int count = 1, bool chiharu = false, bool loadRes = false) {

        var characterList = new Dictionary<int, string> {
            { 0, "tsubame" },
            { 1, "ayami" },
            { 2, "gabriella" },
            { 3, "miyabi" },
            { 4, "kagura" },
            { 5, "chiharu" }
        };
        
        if (string.IsNullOrEmpty(fileName)) {
            return;
        }

        // rnd.Next(5) picks one of the first five entries; with chiharu true the pick is redone
        // over all six, which makes the last entry possible.
        var rnd = new System.Random();
        var charaName = characterList[rnd.Next(5)];
        if (chiharu) {
            charaName = characterList[rnd.Next(6)];
        }

        // Same two-digit random suffix rule as PlayVoice, applied only when count is not 1.
        var checkedNumberOfUsage = count == 1 ? string.Empty : string.Format("_{0:00}", rnd.Next(count) + 1);

        // Builds Voice/System/{character}/{file}{suffix} and passes loadRes on to VoiceManager.
        VoiceManager.Instance.Play(string.Format("Voice/System/{0}/{1}{2}", charaName, fileName, checkedNumberOfUsage, loadRes), 0.1f, false, loadRes);
    }

    // Tx001_03
    public void PlayVoiceSysChr(string fileName, string cid, int count = 1) {
        if (string.IsNullOrEmpty(fileName)) {
            return;
        }
        var rnd = new System.Random();

        // The caller chooses the character folder through cid; the suffix rule matches
        // PlayVoiceSysRndomChr.
        var checkedNumberOfUsage = count == 1 ? string.Empty : string.Format("_{0:00}", rnd.Next(count) + 1);

        VoiceManager.Instance.Play(string.Format("Voice/System/{0}/{1}{2}", cid, fileName, checkedNumberOfUsage));
    }

    public void StopVoice(float FoTime) {
        VoiceManager.Instance.Stop(FoTime);
    }

    public Boolean isVoicePlaying() {
        return VoiceManager.Instance.isPlaying();
    }

    /// <summary>
    /// Sums free and paid jewels.
    /// </summary>
    public int GetJewelNum() {
        return MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
    }

    /// <summary>
    /// 現在のシーン名を返す
    /// </summary>
    public string GetSceneName() {
        // Uses Unity's loadedLevelName for the active scene.
        return Application.loadedLevelName;
    }

    public AudioSource GetSeSource() {
        return seAudioSource;
    }

    // SceneBehaviourからのシーン移行
    public void ChangeScene(SceneType sceneType, float duration) {
        // Both overloads go through ChangeSceneWithAction with an empty completion action, so the
        // tutorial redirect applies to them too.
        ChangeSceneWithAction(sceneType, null, duration, ()=> { });
	}
	public void ChangeScene(SceneType sceneType, string arg, float duration = 0.5f)
	{
        ChangeSceneWithAction(sceneType, arg, duration, () => {  });
	}

    /// <summary>
    /// Runs the tutorial check as if heading Home; true means a tutorial scenario transition has
    /// already started.
    /// </summary>
    public bool InHomeTutorialCheck() {
        return tutorialCheck(SceneType.Home, 0.1f, ()=> { });
    }

    /// <summary>
    /// A pending tutorial takes precedence; the requested scene is reached only after the scenario,
    /// through AfterScenarioScene.
    /// </summary>
    public void ChangeSceneWithAction(SceneType sceneType, string arg, float duration, System.Action onCompleteFadeout) {

        if (tutorialCheck(sceneType, duration, onCompleteFadeout)) {
            return;
        }

        MyApplication.Instance.ChangeScene(sceneType, arg, duration, onCompleteFadeout);
    }

    /// <summary>
    /// Sets both the scenario selector's return scene and this scene's default.
    /// </summary>
    public void SetReturnBackScene(SceneType sc) {
        ScenarioSelector.AfterScenarioScene = sc;
        this.DefaultReturnBackScene = sc;
    }


    /// <summary>
    /// チュートリアル画面遷移チェック
    /// </summary>
    bool tutorialCheck(SceneType originalSceneType, float duration, System.Action onCompleteFadeout) {

        // When the hook reports a tutorial, the scenario mode, its tag and the follow-up scene are
        // set before the fade to the scenario engine starts.
        if (TutorialCheckHook != null) {
            var result = TutorialCheckHook(originalSceneType);
            if (!result.HasTutorial) {
                return false;
            }
            ScenarioSelector.SetMode(ScenarioMode.Tutorial, result.ScenarioTag);
            ScenarioSelector.AfterScenarioScene = result.NextScene;

            TutorialFader.ChangeSceneToScenario(this,
                                                     UsualDayUtility.GetScenarioEngine,
                                                     onCompleteFadeout);
            return true;
        }

        // With no hook installed, this resets the post-scenario scene to Home on each scene
        // change, overwriting anything SetReturnBackScene set.
        ScenarioSelector.AfterScenarioScene = SceneType.Home;
        return false;
    }

    private void doTutorial(Belririx.Tutorial.Result result) {
    }

    public void DrawMouseDownAnimation(Vector3 position) {
        RawImage animeImage1 = GameObject.Find("ClickAnimationCanvas/ClickAnimationImage1").GetComponent<RawImage>();
        RawImage animeImage2 = GameObject.Find("ClickAnimationCanvas/ClickAnimationImage2").GetComponent<RawImage>();

        var obj = GameObject.Find("IconCanvas/IconRoot/PhysicalContactImage");

        AnimatorStateInfo stateInfo = animeImage1.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // A tap is ignored while either click animation is still in its playing state, so repeated
        // taps do not restart it.
        if (stateInfo.IsName("ClickAnimation1") || animeImage2.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ClickAnimation2")) {
            return;
        }

        // Turning the images off and on again resets their animators before the new position and
        // trigger are applied.
        animeImage1.gameObject.SetActive(false);
        animeImage2.gameObject.SetActive(false);
        animeImage1.transform.position = position;
        animeImage2.transform.position = position;
        animeImage1.gameObject.SetActive(true);
        animeImage2.gameObject.SetActive(true);

        animeImage1.GetComponent<Animator>().SetTrigger("Trigger1");
        animeImage2.GetComponent<Animator>().SetTrigger("Trigger1");
    }

    /// <summary>
    /// Marks a modal window present and cancels any pending close countdown, so a window opened
    /// within two frames of another closing keeps the flag set. The window is added as a component
    /// on this object.
    /// </summary>
    public ComponentT AddModalWindow<ComponentT>() where ComponentT : Window {
        hasModalWindow = true;
        if (0 < closedModalWindowCount)
        {
            closedModalWindowCount = 0;
        }

        return gameObject.AddComponent<ComponentT>();
    }

    public ComponentT AddModalWindow<ComponentT>(System.Action onStart, System.Action onClose) where ComponentT : Window {
        // Convenience overload that attaches start and close hooks to the new window.
        var w = AddModalWindow<ComponentT>();
        w.OnStartHook = onStart;
        w.OnCloseWindow = onClose;
        return w;
    }

    public void ClosedModalWindow(){
        // Starts a two-frame countdown in Update instead of clearing hasModalWindow at once, so
        // the Escape press that closed a window is not also treated as a back action.
        closedModalWindowCount = 2;
    }

    public void SetModalWindow(Boolean en = true){
        // Direct override of the modal flag for windows that are not created through
        // AddModalWindow.
        hasModalWindow = en;
    }

    public Boolean HasModalWindow(){
        return hasModalWindow;
    }

    // 致命的エラーのメッセージを表示
    public void ShowErrorDialog(String msg, int ErrNo = 0, System.Action onRetry = null, System.Action onDestroy = null, bool isAnimePosition = false) {
        // While a dialog is shown, only a non-retry error replacing a retryable dialog goes ahead;
        // that case destroys the old dialog so it is rebuilt without a retry button. Every other
        // request is ignored.
        if (showingErrorDialog) {
            if (null == onRetry && isDialogLevelLow) {
                // 現状「リトライウィンドウ」が「深刻なウィンドウ」なので
                // 「リトライウィンドウ」が表示中で、現在のダイアログは「深刻なウィンドウ」なので中断
                // 現状「リトライウィンドウ」は表示中のものを消して表示する処理へ
                if (ErrorDialog != null) {
                    GameObject.Destroy(ErrorDialog);
                    ErrorDialog = null;
                }
            } else {
                return;
            }
        }
        showingErrorDialog = true;

        PlaySeTag("DialogOpen");

        // Set for both kinds of dialog; only the retry button clears it again.
        fatalErrorOccured = true;
        isDialogLevelLow = (null != onRetry);

        if (ErrorDialog == null) {
            // A new dialog gets a retry button only when onRetry is supplied, and a store button
            // only for code 426.
            CreateErrorDialog(isDialogLevelLow, ErrNo == 426);
        }
        // The code is padded to three digits, so ErrNo 9 reads "ErrorCode:009" and 426 reads
        // "ErrorCode:426".
        SetText(ErrorDialog.transform.FindChild("Panel").FindChild("Title"), string.Format("ErrorCode:{0:000}", ErrNo));
        SetText(ErrorDialog.transform.FindChild("Panel").FindChild("Message"), msg);

        ErrorDialog.SetActive(true);

        var button = ErrorDialog.transform.Find("Panel/Button/CloseButton").GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        // Closing forces the screen visible, clears the shared dialog flag, hides the dialog,
        // clears the server queue and story check, runs onDestroy, and then loads the Error scene.
        button.onClick.AddListener(() => {
            PlaySeTag("Cancel");

            ScreenFadeManager.Instance.ResetWaiter();
            StartCoroutine(ScreenFadeManager.Instance.ForceFadeInAndReset(0.01f));

            showingErrorDialog = false;

            HideErrorDialog();
            GameServer.Instance.forceClear();
            StoryProgressCheck.Instance.Reset();
            if (onDestroy != null) {
                onDestroy.Invoke();
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene("Error");
        });

        if (onRetry != null) {
            var buttonRetry = ErrorDialog.transform.Find("Panel/Button/RetryButton").GetComponent<Button>();
            buttonRetry.onClick.RemoveAllListeners();
            // Retry destroys the dialog and clears both flags before calling onRetry, so onRetry
            // can open a fresh dialog.
            buttonRetry.onClick.AddListener(() => {
                PlaySeTag("Ok");

                GameObject.Destroy(ErrorDialog);
                ErrorDialog = null;

                fatalErrorOccured = false;
                showingErrorDialog = false;

                onRetry();
            });
        }

        // The store button repeats the close sequence, loads the Error scene and then opens the
        // store page.
        if (ErrNo == 426) {
            var buttonStore = ErrorDialog.transform.Find("Panel/Button/StoreButton").GetComponent<Button>();
            buttonStore.onClick.RemoveAllListeners();
            buttonStore.onClick.AddListener(() => {

                ScreenFadeManager.Instance.ResetWaiter();
                StartCoroutine(ScreenFadeManager.Instance.ForceFadeInAndReset(0.01f));

                showingErrorDialog = false;

                HideErrorDialog();
                GameServer.Instance.forceClear();
                StoryProgressCheck.Instance.Reset();
                if (onDestroy != null) {
                    onDestroy.Invoke();
                }

                UnityEngine.SceneManagement.SceneManager.LoadScene("Error");

                gotoStore();

            });
        }

        // isAnimePosition places the panel at y -200; otherwise it is centred at y 0.
        RectTransform rt = ErrorDialog.transform.FindChild("Panel").GetComponent<RectTransform>();
        if (isAnimePosition) {
            rt.localPosition = new Vector3(rt.localPosition.x, -200f, rt.localPosition.z);
        }
        else {
            rt.localPosition = new Vector3(rt.localPosition.x, 0.0f, rt.localPosition.z);
        }
    }

    public static void gotoStore() {
        // Opens the app's store page through the Android market URL scheme.
        Application.OpenURL("market://details?id=jp.co.welvaren.Belririx");
    }


    /// <summary>
    /// エラーダイアログの非表示
    /// </summary>
    public void HideErrorDialog() {
        // Only deactivates the dialog; the instance stays and ShowErrorDialog reuses it.
        ErrorDialog.SetActive(false);
    }

    // 指定するCanvasの子要素の文字列を変更する。
    public static void SetText(Transform trans, string text) {
        // Delegates to Window.SetText so scenes and windows set text the same way.
        Window.SetText(trans, text);
    }

    public void DelayedExecution(System.Action func, Func<bool> pred) {
        StartCoroutine(delayedExecution(func, pred));
    }

    /// <summary>
    /// The captured duration is reduced on each predicate check. With 0.5 s at about 60 fps, the
    /// action runs on roughly the 31st frame.
    /// </summary>
    public void DelayedExecution(System.Action func, float duration) {
        StartCoroutine(delayedExecution(func, () => {
            duration -= Time.deltaTime;
            return duration < 0.0f;
        }));
    }

    IEnumerator delayedExecution(System.Action func, Func<bool>pred) {
        // The predicate is tested before the first yield, so if it is already true the action runs
        // within the StartCoroutine call.
        while (!pred()) {
            yield return null;
        }
        func();
    }

    public void DownloadOperation(string absolutePath, System.Action<UnityEngine.Object> onFinish) {
        // Runs the asset loader as a coroutine on this scene and passes the loaded object to
        // onFinish.
        StartCoroutine(AssetLoader.DownloadOperation<UnityEngine.Object>(absolutePath, onFinish));
    }

    // 画面右下で概ね正方形のアクセス中アイコンの点滅表示を制御します
    // true/false指示の呼び出し後、アイコンが不自然な状態で表示が消えないように制御します
    // 原則は onEnd の通信処理ごとに ShowLoadingIcon(false)してください
    // 例：Post(inputPost, output => { ShowLoadingIcon(false); ... });
    public void ShowLoadingIcon(bool show) {
        // Showing sets a timer long enough to keep the icon on until hidden; hiding leaves 0.5 s
        // so a short access does not make the icon flicker.
        shownLoadingIconDuration = show ? 999999.0f : 0.5f;
    }
    private void showLoadingIcon(bool show) {
        // Skips hierarchy work when the state is unchanged; a missing NetAccessCanvas leaves
        // nothing to toggle.
        if (shownLoadingIcon == show) {
            return;
        }
        shownLoadingIcon = show;
        var obj = GameObject.Find("NetAccessCanvas");
        if (obj != null) {
            obj.transform.FindChild("NetAccess").gameObject.SetActive(show);
        }
    }

    public static void DestroyAllChildlen(Transform parent) {
        // Each child is detached before Destroy, because Destroy takes effect only at the end of
        // the frame; without detaching, childCount would not fall and the loop would not end.
        while (parent.childCount > 0) {
            var child = parent.GetChild(0);
            child.SetParent(null);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public float BgmVolume {
        get {
            // Reads the option data fetched in Start.
            return option.BgmVolume;
        }
    }

    // 共通リソースのロード処理
    static public IEnumerator LoadCommonAssets() {

        // Loads, in order, the SE tags, the three persistent bundles and the character settings,
        // then raises LoadCommonAssetsDone.
        List<string> persistentfiles = new List<string>();
        persistentfiles.Add("characters_common.unity3d");
        persistentfiles.Add("dialog_00dialogtextures.unity3d");
        persistentfiles.Add("dialog_commondialog.unity3d");

        yield return LoadSeTag();
        yield return AssetBundleManager.LoadPersistentAssets(persistentfiles);

        yield return BranoTo.CharacterSettings.Load();


        LoadCommonAssetsDone = true;
    }


    // WebView表示
    public BelririxWebView GetWebView(string TextMain, string TextSub, string prefab = "WebView_Standard", Action onEnd = null) {

        // The canvas is instantiated on the first call only; later calls reuse it whatever prefab
        // name they pass.
        if (WebViewCanvas == null) {
            var prefabWindow = Resources.Load<GameObject>("UI/WebView/"+prefab);
            WebViewCanvas = (UnityEngine.GameObject.Instantiate(prefabWindow) as GameObject).transform;
        }
        // The first BelririxWebView found under the canvas is configured and returned; if there is
        // none, code 206 is shown and null returned.
        var startSceneWebViews = WebViewCanvas.GetComponentsInChildren<BelririxWebView>();
        if (startSceneWebViews.Length > 0) {
            startSceneWebViews[0].Make(TextMain, TextSub, onEnd);
            return startSceneWebViews[0];
        }
        else {
            ShowErrorDialog("WWW接続処理に失敗しました。\n<size=20>(Code:003)</size>", 206);
            return null;
        }
    }
    /// <summary>
    /// Keeps this public field out of Unity serialization, so it starts null in each scene
    /// instance.
    /// </summary>
    [System.NonSerialized]
    public Transform WebViewCanvas;


    /// <summary>
    /// ストレージ容量のチェック
    /// </summary>
    public IEnumerator StorageCheck(Action onEnd) {
        // Below the minimum (200 MB), a code 16 dialog offers only quit, and storage is polled
        // every 3 s; the dialog is removed once space recovers. Between the minimum and 500 MB,
        // for example at 350 MB, a code 15 warning waits for confirmation. onEnd runs after either
        // path.
        if (StorageAvailable.AvailableStorageMB < MinimumStorageMB) {

            GameObject prefabErrorDialog = Resources.Load("UI/NetErrorDialog") as GameObject;

            GameObject dialog = GameObject.Instantiate(prefabErrorDialog) as GameObject;
            SetText(dialog.transform.FindChild("Panel").FindChild("Title"), string.Format("ErrorCode:{0:000}", 16));
            SetText(dialog.transform.FindChild("Panel").FindChild("Message"), "ストレージの空き容量がありません。\n空き容量を増やしてからアプリを再起動してください。(残り"+StorageAvailable.AvailableStorageMB+"MB)");
            dialog.SetActive(true);
            SetText(dialog.transform.FindChild("Panel/Button/CloseButton/TextOK"), "終了");
            ButtonControl.SetButtonEvent(dialog.transform.FindChild("Panel"), "Button/CloseButton", () => {
                Application.Quit();
                });


            while (StorageAvailable.AvailableStorageMB < MinimumStorageMB) {
                yield return new WaitForSeconds(3.0f);
            }
            dialog.SetActive(false);
            GameObject.Destroy(dialog);
        }
        else if (StorageAvailable.AvailableStorageMB < WarningStorageMB) {
            GameObject prefabErrorDialog = Resources.Load("UI/NetErrorDialog") as GameObject;

            GameObject dialog = GameObject.Instantiate(prefabErrorDialog) as GameObject;
            SetText(dialog.transform.FindChild("Panel").FindChild("Title"), string.Format("ErrorCode:{0:000}", 15));
            SetText(dialog.transform.FindChild("Panel").FindChild("Message"), "ストレージの空き容量が\n少なくなっています。\n空き容量を増やしてください。");
            dialog.SetActive(true);

            bool done = false;
            SetText(dialog.transform.FindChild("Panel/Button/CloseButton/TextOK"), "確認");
            ButtonControl.SetButtonEvent(dialog.transform.FindChild("Panel"), "Button/CloseButton", () => {
                done = true;
            });

            while (!done) {
                yield return null;
            }
            dialog.SetActive(false);
            GameObject.Destroy(dialog);
        }
        onEnd();
    }

    /// <summary>
    /// Thresholds are compared in megabytes against StorageAvailable.AvailableStorageMB by
    /// StorageCheck.
    /// </summary>
    int MinimumStorageMB = 200;  // アプリを動かすのに最低限必要な容量
    int WarningStorageMB = 500; // 通信状況が劣化してくるとして想定している容量

}
