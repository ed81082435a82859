/*
 * Runs the home screen: at start it sets input locks, builds or reuses the top bar, wires
 * callbacks into the circle menu, the grand menu and the scenario selector, requests home data and
 * reopens whichever menu window the player left from. Each frame OnUpdate returns early while a
 * menu window covers the home; otherwise it applies flags set by scenario scripts and
 * MenuControlFlags, shows tutorial lock dialogs, and lowers the frame rate or loads the screen
 * saver after idle time. Story, gacha, shop and clan windows open as modal windows held in fields
 * and tracked by the four-slot menuInitializing list. Switching between menus goes through
 * GrandMenuWindowCleaner, which closes those windows first. The onButtonClicked flag,
 * detailMenuMode and static timestamps are shared across these paths to block double input and
 * limit server requests.
 */
using Boomlagoon.JSON;

using Util;
using String = System.String;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Entity;

using Belririx;
using Belririx.Api;
using Belririx.Api.Net;
using Belririx.Api.Models;
using Belririx.Api.Models.Mission;
using Belririx.Api.Net.Home;
using static Belririx.Api.Net.Mail.List;
using static Belririx.Api.Net.Mission.List;
using Belririx.Masterdata;
using Belririx.Masterdata.Gacha;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Story;

using BranoTo;

using Util.Extension;

using Assets.Scene.Home;


public class HomeSceneBehaviour : BaseScene {

    /// <summary>
    /// Passed to ProfileWindow.Initialize when TimeUpProfile opens the profile window.
    /// </summary>
    public            UnityEngine.UI.Toggle                   profileFavoriteToggle       ;
    /// <summary>
    /// Shown and hidden by setBanner; its Banner component supplies ban and the loading coroutine
    /// kept in banCo.
    /// </summary>
    public            Transform                               Panel_BannerArea            ;
    /// <summary>
    /// Root under which the jewel, gokigen, present and mission buttons are found by path;
    /// ShowMailBoxBatch and ShowMissionBadge return at once if it is null.
    /// </summary>
    public            Transform                               IconCanvas                  ;
    public            GrandMenu                               GrandMenu                   ;
    /// <summary>
    /// Address opened by showInformationWindow outside debug menu mode; InformationUrlSdbx is used
    /// instead when BelririxDebug.ShowDebugMenuMode is set.
    /// </summary>
    public            string                                  InformationUrl              ;
    public            string                                  InformationUrlSdbx          ;
    /// <summary>
    /// Address opened by OnClickBanner, with the same debug-mode choice between this field and
    /// HomeBannerUrlSdbx.
    /// </summary>
    public            string                                  HomeBannerUrl               ;
    public            string                                  HomeBannerUrlSdbx           ;
    /// <summary>
    /// Declared with new so this scene uses its own bar; infoBarOpen writes its Text child and
    /// rebinds its button, and infobarActive only ever hides it.
    /// </summary>
    public new        Transform                               infoBar                     ;
    /// <summary>
    /// Set once by GetTimeSlotStatus at start; Morning and Night mean the character keeps a fixed
    /// position, and the value is passed to every arrival.SetData call.
    /// </summary>
    public            Timezone                                timeSlotStatus              ;

    /// <summary>
    /// True while the detail icon set is shown; OnUpdate compares it to prevDetailMenuMode so
    /// ShowDetailMenu runs only when the value changes.
    /// </summary>
    private           bool                                    detailMenuMode              ;
    private UsualDayUtility usualDayUtil = new UsualDayUtility();

    private           CircleMenu                              circleMenu                  ;
    private           Transform                               gokigenPointArrival1        ;
    /// <summary>
    /// Initialized in OnStart with a lookup that resolves ids through GetLayeredTransform; its
    /// SetData coroutine is restarted whenever the character or home data is refreshed.
    /// </summary>
    private           SwitchingArrival                        arrival                     = new SwitchingArrival();
    private           SecretScenarioChanger                   secretScenarioChanger       = new SecretScenarioChanger();
    private           TouchMotion                             fingerMotion                = new TouchMotion();
    private           Waiter                                  waiter                      = new Waiter();
    /// <summary>
    /// Set while a mini date or costume scenario plays and cleared in their end handlers; while
    /// true OnClickScreen ignores taps.
    /// </summary>
    private           bool                                    isPlayingStoryScenario      ;
             /// <summary>
             /// Overwritten in OnStart: taken from ScreenSaverDAO when the saver is enabled,
             /// otherwise set to 9999999, and any value under 60 becomes 300. OnUpdate loads the
             /// ScreenSaver scene once noTouchTime passes it.
             /// </summary>
             public     float ScreenSaverTime = 60f;
    /// <summary>
    /// When false, OnUpdate hides an active sleep panel and the morning erase animation also
    /// removes the Costume icon.
    /// </summary>
    private           bool                                    isSleep                     ;
    private           int                                     gokigenCount                ;
    private           CommonWindow.ProfileWindow              profileWindow               ;
    private           CommonWindow.ClanGachaWindow            clanGachaWindow             ;
    private           CommonWindow.ShopWindow                 shopWindow                  ;
    private           CommonWindow.Dialog                     dialogWindow                ;
    private           GameObject                              TopBar                      ;
    /// <summary>
    /// Static, so it outlives this scene object; OnStart instantiates the TopBar prefab only while
    /// it is null, which keeps one bar under FixingObjectCanvas across home visits.
    /// </summary>
    public static     CommonWindow.TopBar                     TopBarSc                    ;

    // ダイヴ
    [SerializeField]  public Transform                        diveGaugeCenter             ;
    [SerializeField]  public Text                             diveGaugeTime               ;
    [SerializeField]  public Text                             diveActPoint                ;
    // 長押し判定
    private           ButtonLongClickDetector2                omoideLongClickDetector     ;
    /// <summary>
    /// OnUpdate ticks each of these detectors only when it is non-null.
    /// </summary>
    private           ButtonLongClickDetector2                secretLongClickDetector     ;
    private           ButtonLongClickDetector2                diveLongClickDetector       ;
    // ホーム状態
    public            UsualDayUtility.HomeScriptKind          idleSequenceNo              ;
    /// <summary>
    /// True while CharacterMoveToCenter runs; it makes IsStoppingInput true and holds back the info
    /// bar.
    /// </summary>
    private           bool                                    isMovingCharacter           ;
    // その他
    private           DateTime                                startTime                   ;

    /// <summary>
    /// Last character index the scene acted on; the return-to-Home path compares it to the current
    /// index to decide between replaying the change animation and a plain home refresh.
    /// </summary>
    private           int                                     prevtrinary                 ;
    private           bool                                    circleMenuActiveHomeToMenu  ;




    // シナリオを司るクラスのインスタンス
    private           HomeSceneScenario                       homeScenario                ;

    /// <summary>
    /// Cached tutorial flag; the menu, present, mission, gokigen and jewel handlers return while it
    /// is below 10, and it is refreshed when the tutorial-finished dialog sets the flag to 10.
    /// </summary>
    private           int                                     nowTutorialNo               ;

    // キャラ交代中フラグ
    private           bool                                    charaChangeBusy             ;
    // グランドメニューが開いているか
    private           bool                                    isGrandMenusOpen            = false;

    /// <summary>
    /// Pending info bar text and click action set by setInfobarStatus; OnUpdate reopens the bar
    /// every frame while the text is non-null, and a click on the bar clears the text.
    /// </summary>
    private           string                                  infobarWords                        ;
    private           System.Action                           infobarAction                       ;

    /// <summary>
    /// Input shield shown during start-up and character changes and hidden once input is allowed
    /// again.
    /// </summary>
    public            GameObject sheld;
    public            GameObject loadingStandard;


    /// <summary>
    /// IsReady stores its Home result here; isreadymenu is what IsReady returns outside Home and is
    /// set true at the end of OnStart when a menu window is restored.
    /// </summary>
    bool isreadydone = false;
    bool isreadymenu = false;

    /// <summary>
    /// Last busy state of the grand menu seen by OnUpdate; dialogs restore circle menu touches with
    /// its inverse so they stay off while the grand menu is busy.
    /// </summary>
    private bool GrandCircleEnableSync = false;

    /// <summary>
    /// Starting at null makes the first OnUpdate call ShowDetailMenu even when detailMenuMode is
    /// false.
    /// </summary>
    private Nullable<bool> prevDetailMenuMode = null;
    private Nullable<bool> prevCircleMenuMode = null;

    /// <summary>
    /// Starts at 0, so a nochange_home_position flag of 0 never triggers the layout switch in
    /// OnUpdate; only a change to 1, 2 or 3 does.
    /// </summary>
    private int prevNoChangeHomePosition = 0;

    // 復帰アフター
    private float noTouchTime = 0f;

    // 無操作時間にてスリープ
    private bool isSleepMode = false;

    private int count = 0;



    // ----------------------------------------------------------
    // ボタンインターフェース(仮)
    // ----------------------------------------------------------
    public static System.Action<System.Action>  			onClickMenu						;
    /// <summary>
    /// Invoked by the shop and clan windows with the matching close action; calling them while they
    /// are still null throws a NullReferenceException.
    /// </summary>
    public static System.Action             				onCloseMenu						;
    public static System.Action<System.Action>          	onClickClan						;
    public static System.Action             				onCloseClan						;
    // ----------------------------------------------------------
    // ボタンインターフェース(仮)
    // ----------------------------------------------------------


    private CommonWindow.ClanMenuWindow clanWindow;

    /// <summary>
    /// Set while DrawMenuWindow's main menu is open; it blocks reopening and stops OnUpdate from
    /// syncing circle menu touches with the grand menu.
    /// </summary>
    private bool onMenuOpen;

    /// <summary>
    /// Built once on the first EnableAllMenu call from the names listed there and reused
    /// afterwards.
    /// </summary>
    private List<GameObject> menuObjectList;

    // イベント中フラグ
    private bool              isHomeEvent                =  false;

    /// <summary>
    /// Set by the mini date and costume buttons and cleared when their scenario ends; while true
    /// the info bar is not reopened.
    /// </summary>
    private bool              isCosAndPresent            =  false;

	private bool              needRequestHome            =  false;

    /// <summary>
    /// Banner loading coroutine; non-null means a load is running, so setBanner does not start
    /// another.
    /// </summary>
    private Coroutine         banCo                      =  null;

    private Banner            ban                        =  null;

    /// <summary>
    /// Top bar state chosen by the last HomeUIActiveForMenu call; DrawMenuWindow restores the bar
    /// to it on close.
    /// </summary>
    private bool              isTopBarActive             =  true;

    private bool              enableAllMenu              =  true;




    //////////////////////////////////////////////////////////////////
    //           継承したメソッド                                    //
    //////////////////////////////////////////////////////////////////

    public override string GetBgmName() { return null; }

    /// <summary>
    /// Static, so the circle-or-detail choice carries across scene loads; OnStart copies it from
    /// homeScenario and SetDetailMenuMode keeps it opposite to detailMenuMode.
    /// </summary>
    static bool   circleMenuMode = true;

    /// <summary>
    /// Set when OnStart reopens a menu window from the previous scene; the next return to Home with
    /// the same character shows a loading panel fade, and the flag is then cleared.
    /// </summary>
    public static bool  STAGE_OPEN_isAlready = false;

    /// <summary>
    /// Static so a story menu reopened after returning from a scenario comes back in the same
    /// omoide mode.
    /// </summary>
    private static bool isOmoide = false;

	/// <summary>
	/// Static time of the last home request to the server; RequestHome calls the server only when
	/// at least 60 minutes have passed, and the fixed early start value makes the first check pass.
	/// </summary>
	private static DateTime lastHomeRequestTime = new DateTime(2000, 1, 1);

	/// <summary>
	/// Static time of the last friend list request; RequestHome fetches the list again only after
	/// more than 10 minutes.
	/// </summary>
	public static DateTime lastFriendRequestTime = new DateTime(2000, 1, 1);

    protected override void OnStart(){

        // Input stays locked from here (grand menu buttons off, back button locked, shield on)
        // until showLoginBonus, the change animation or a menu restore releases it.
        isreadymenu = false;
        GrandMenu.DisableButton(true);
        HomeSceneScenario.isEndInitializeHome = false;
        BackbuttonLock = true;
        sheld.SetActive(true);
        // Frees assets left unreferenced by the previous scene before this scene loads its own.
        Resources.UnloadUnusedAssets();

        {

            nowTutorialNo = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);

            // Routes the hardware back key to onClickHardByeButton for the whole scene.
            GetBaseScene().SetBackButtonCallback(onClickHardByeButton, true);

            homeScenario   = new HomeSceneScenario();

            // Captures the current character index so later comparisons detect a change made from
            // a menu.
            prevtrinary = MyApplication.Instance.GetCurrentTrinaryIndex();

            startTime = DateTime.Now;

            usualDayUtil.OnStart();

            Tutorial.Instance.InHimegoto        =  false;

            MyApplication.Instance.SetIsChapterWindow(UI.Window.OpenAnimationType.LeftToRight);

            StartCoroutine(CharacterSettings.Load());

            detailMenuMode           = false;


            // イベント用アライバル
            arrival.Initialize(id => GetLayeredTransform(id).gameObject);

            GetTimeSlotStatus();


            fingerMotion.SetOnClick(OnClickScreen);

            // homeScenario needs this scene reference before circleMenuMode is read from it below.
            homeScenario.Initialize(this);

            // Creates the top bar only the first time; later home visits reuse the static
            // instance.
            if (TopBarSc == null)
            {
                var asset = Resources.Load<GameObject>("UI/TopBar");
                TopBar = Instantiate(asset);
                TopBar.name = "TopBar";
                
                TopBar.transform.SetParent(GameObject.Find("FixingObjectCanvas").transform, false);
                TopBarSc = TopBar.GetComponent<CommonWindow.TopBar>();
                TopBarSc.Make();
            }

            TopBarSc.topBarChange(MyApplication.Instance.GetCurrentTrinaryIndex());





            circleMenuMode = homeScenario.circleMenuMode;

            circleMenu     = GameObject.Find("CircleMenu").GetComponent<CircleMenu>();

            circleMenu.SetCurrentTrinaryIndex(MyApplication.Instance.GetCurrentTrinaryIndex());

            // The circle menu asks these two checks before acting, so any state that makes
            // IsStoppingInput or HasModalWindow true also freezes it.
            circleMenu.SetStopInputChecker(IsStoppingInput);
                        circleMenu.IsInactiveMenu                 =  () => HasModalWindow();
            // Showing or hiding the circle menu also shows or hides the banner; hiding also closes
            // the info bar, while showing leaves reopening to OnUpdate.
            circleMenu.OnActivate(delegate(bool active) {
                StartCoroutine(setBanner(active)) ;
                infobarActive(active);
            });

            // Selecting the already current character does nothing, and nothing happens while the
            // grand menu is busy or a change is running. Otherwise input is locked and a random
            // loading voice plays: Next(10)+1 gives 1 to 10, so index 2 with roll 7 plays
            // "Loading/03/ld_01_0007".
            circleMenu.SetSelectTrinaryCallback(delegate(int trinaryIndex) {


                if(GrandMenu.busy()){
                    return;
                }

                if (MyApplication.Instance.GetCurrentTrinaryIndex() == trinaryIndex) {
                } else {
                    if (charaChangeBusy) {
                        return;
                    }
                    charaChangeBusy = true;
                    GrandMenu.DisableButton(true);

                    PlaySeTag("CharaChange");
                    var randoms = new System.Random();
                    var creg = randoms.Next(10)+1;
                    PlayVoice(string.Format("Loading/{0:00}/ld_01_{1:0000}",trinaryIndex+1, creg), 1);

                    isSleep = false;
                    BackbuttonLock = true;
                    sheld.SetActive(true);
                    circleMenu.EnableAllTouches(false);
                    SetChangeTrinaryLoadingScreen(trinaryIndex);
                    StartChangeTrinaryAnimation(trinaryIndex);
                    prevtrinary = trinaryIndex;

                }
            });
        // The shortcut string is split on '-' and its first part is looked up in the trinary
        // dictionary, minus one for a zero-based index. A string without '-', or with a
        // non-numeric second part, makes the indexing or Int32.Parse throw. Unlike the ring
        // selection, this path checks neither charaChangeBusy nor whether the character already
        // matches.
        circleMenu.SetSelectShortcutCallback(delegate(string trinary) {

                if(GrandMenu.busy()){
                    return;
                }

                GrandMenu.DisableButton(true);

                isSleep = false;
                var tnno = trinary.Split('-');
                var tcnt = tnno[0];
                var tposi = Int32.Parse(tnno[1]);
                int trinaryIndex = Entity.NameUtil.GetTrinaryNumberDictionary().CheckedAt(tcnt) - 1;

                BackbuttonLock = true;
                sheld.SetActive(true);
                circleMenu.EnableAllTouches(false);
                SetChangeTrinaryLoadingScreen(trinaryIndex);
                StartChangeTrinaryAnimation(trinaryIndex);
                prevtrinary = trinaryIndex;

            });
            // Fetches the mission count from the server and then redraws the badge from
            // MyApplication.
            GameServer.Instance.GetMissionClearBadgeCount((res) => {
                ShowMissionBadge(IconCanvas);
            });
            // Returns false for every scene type handled here and true, after re-enabling buttons,
            // for any other type. Each handled menu scene first records the scene and then opens
            // its window through GrandMenuWindowCleaner, so the previous menu window is closed
            // first.
            GrandMenu.OnSelectMenuHook = (SceneType scene) => {

                GrandMenu.DisableButton(true);

                usualDayUtil.isIconActive                   =  false;




                // Marks a button action in progress so IsStoppingInput blocks home taps while the
                // menu switch runs.
                onButtonClicked                            =  true;

                circleMenu.CloseShortCutMenu();

                if (scene == SceneType.HomeStory) {
                    GrandMenu.SetCurrentScene(SceneType.HomeStory);
                    StartCoroutine(GrandMenuWindowCleaner(() => {
                        ShowStoryMenu();
                    }));
                    return false;
                }
                if (scene == SceneType.Gacha) {

                    GrandMenu.SetCurrentScene(SceneType.Gacha);

                    StartCoroutine(GrandMenuWindowCleaner(() => {
                        ShowGachaMenu();
                    }));
                    return false;
                }
                if (scene == SceneType.Shop) {
                    GrandMenu.SetCurrentScene(SceneType.Shop);
                    StartCoroutine(GrandMenuWindowCleaner(() => {
                        ShowShopMenu();
                    }));
                    return false;
                }
                if (scene == SceneType.Clanmenu) {
                    GrandMenu.SetCurrentScene(SceneType.Clanmenu);
                    StartCoroutine(GrandMenuWindowCleaner(() => {
                        ShowCuranMenu();
                        GrandMenu.DisableButton(false);
                    }));
                    return false;
                }
                // Opens the main menu over whatever scene is current and, on close, restores that
                // scene and refreshes the mission badge.
                if (scene == SceneType.Homemenu) {


                    var fromscene = GrandMenu.GetCurrentScene();

                    DrawMenuWindow(delegate () {

                        circleMenu.EnableAllTouches(false);

                        GrandMenu.SetCurrentScene(fromscene);

                        GameServer.Instance.GetMissionClearBadgeCount((res) => {
                            ShowMissionBadge(IconCanvas);
                        });

                    });
                    return false;
                }
                // Return path to the home itself from any menu.
                if (scene == SceneType.Home) {

                    loadingStandard.SetActive(false);


                    MyApplication.Instance.currentScene = SceneType.Home;

                    // Only after a restored menu and with the same character: the screen is
                    // blacked out at once, then faded in over 0.5 s once the loading panel is
                    // ready and IsReady reports true.
                    if (STAGE_OPEN_isAlready) {
                        if(prevtrinary == MyApplication.Instance.GetCurrentTrinaryIndex()){
                            ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeNormal");
                            ScreenFadeManager.Instance.StartWait(() => ScreenFadeManager.Instance.IsLoadingScreenReady ? IsReady() : false, () => ScreenFadeManager.Instance.FadeIn(0.5f, Color.black, ()=> {
                                                               
                            }));
                            ScreenFadeManager.Instance.FadeOut(0f, Color.black, ()=> {
                            });
                        }
                        STAGE_OPEN_isAlready = false;
                    }

                    GrandMenu.SetCurrentScene(SceneType.Home);

                    StartCoroutine(GrandMenuWindowCleaner(() => {



                        // Resumes the scenario music if one was recorded, otherwise plays the
                        // "NULL" tag.
                        if(!string.IsNullOrEmpty(BgmManager.nowScenarioBgm)){
                            PlayBgm(BgmManager.nowScenarioBgm, true);
                        }else{
                            PlayBgm("NULL",true);
                        }

                        // If the character changed while a menu was open, the script is paused and
                        // the change animation replays with a 0.01 s fade-out; otherwise home data
                        // is refreshed and the login bonus check runs.
                        if (prevtrinary != MyApplication.Instance.GetCurrentTrinaryIndex()) {
                            BranoTo.ADVCmds.GetInstance().PauseScript(true);
                            prevtrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
                            SetChangeTrinaryLoadingScreen(MyApplication.Instance.GetCurrentTrinaryIndex());
                            StartChangeTrinaryAnimation(MyApplication.Instance.GetCurrentTrinaryIndex(), 0.01f);
                        } else {
                            RequestHome(()=>{
                                showLoginBonus(false);
                            });
                        }

                        GrandMenu.DisableButton(false);

                        
                            // Refreshes the present badge from the server without using the cache.
                            GameServer.Instance.RetrieveMailbox((mb) =>
                            {

                                ShowMailBoxBatch(IconCanvas, true);


                            },false);                    



                    }));
                    return false;
                }

                GrandMenu.DisableButton(false);

                return true;
            };



            isreadydone = false;
            // The start event marks home initialization done, which IsReady requires; the end
            // event picks the Menu or Idle script from detailMenuMode. Both are replaced later by
            // OnChangeTrinary, OnMiniDate and OnCostume.
            ScenarioSelector.SetScenarioStartEvent(() => {
                HomeSceneScenario.isEndInitializeHome = true;

            });
            ScenarioSelector.SetScenarioEndEvent(() => {
                OnEndInitializeHomeScript();
                ChangeIdleScript(detailMenuMode ? UsualDayUtility.HomeScriptKind.Menu
                                                : UsualDayUtility.HomeScriptKind.Idle);
            });

            // Runs before the screen saver values and menu restore below, but its callback may
            // fire later because of the server request.
            RequestHome(() => {
                homeScenario.SetupAfterRequestHome();
            });

            {
                // Example: saver enabled with 45 s stored gives 45, which is under 60 and so
                // becomes 300; disabled gives 9999999.
                if(ScreenSaverDAO.EnableScreenSaver){

                    ScreenSaverTime = ScreenSaverDAO.ScreenSaverTimeSec;

                }else{

                    ScreenSaverTime = 9999999;
                }


                if (ScreenSaverTime<60f) {
                    ScreenSaverTime = 300f;
                }
            }

            // currentScene still holds the scene set before this start. If it is a menu scene,
            // that menu window is reopened and the scene is marked ready at once, so IsReady
            // returns isreadymenu without waiting for the home scenario.
            SceneType pvsc = MyApplication.Instance.currentScene;

            Debuglogger.Log("###############PREV : "+MyApplication.Instance.currentScene);


			if(pvsc!=SceneType.Home){

                loadingStandard.SetActive(true);

                switch(pvsc){

                case SceneType.HomeStory:
                    // isScenarioBack is true, so the story window opens without its "top" argument
                    // and keeps the home running.
                    ShowStoryMenu(isOmoide, true);
                    break;

                case SceneType.Clanmenu:
                    ShowCuranMenu();
                    break;

                case SceneType.Shop:
                    ShowShopMenu();
                    break;

                case SceneType.Gacha:
                    ShowGachaMenu();
                    break;

                }


                STAGE_OPEN_isAlready = true;
                GrandMenu.SetCurrentScene(pvsc);
                sheld.SetActive(false);
                isreadymenu = true;
            }else{
                GrandMenu.SetCurrentScene(SceneType.Home);
            }
        }
    }

    // メニュー消去

    public IEnumerator GrandMenuWindowCleaner(Action onEnd = null)
    {

        // Waits for pending server calls, cancels asset loading, then waits up to 1 s of real time
        // for menus still initializing. Example: if the shop start hook never runs, slot 2 stays
        // true and the loop gives up after 1.0 s.
        while (GameServer.Instance.busy()) {
            yield return null;
        }
        yield return AssetBundleManager.AllLoadingCancel(null);
        float waithot = Time.realtimeSinceStartup;
        while (menuInitializing[0] 
            || menuInitializing[1] 
            || menuInitializing[2] 
            || menuInitializing[3]) {
            if (Time.realtimeSinceStartup - waithot > 1.0f) {
                break;
            }
            yield return null;
        };

        // Cleared by force so a window whose start hook never ran does not block the next cleanup.
        menuInitializing[0] = false;
        menuInitializing[1] = false;
        menuInitializing[2] = false;
        menuInitializing[3] = false;


        // Each open menu window is closed and its field nulled, so later cleanups skip it.
        if (storyWindow != null) {
            storyWindow.Close();
            storyWindow = null;
        };
        if (gacha1Window != null) {
            gacha1Window.Close();
            gacha1Window = null;
        };
        if (gacha2Window != null) {
            gacha2Window.Close();
            gacha2Window = null;
        };
        if (shopWindow != null) {
            shopWindow.Close();
            shopWindow = null;
        };
        if (clanWindow != null) {
            clanWindow.Close();
            clanWindow = null;
        };
        // Runs only after every old window is closed, so the next window opens on a clear screen.
        if (onEnd != null) {
            onEnd();
        }
    }

    /// <summary>
    /// Slot 0 is story, 1 gacha, 2 shop and 3 clan; each Show method sets its slot true and the
    /// window's start hook sets it back to false.
    /// </summary>
    private List<bool> menuInitializing = new List<bool>() {false, false, false, false};

    public override JSONObject GetStartScript(out bool noExitScenario) {
        return homeScenario.GetStartScript(out noExitScenario);
    }

    // 準備完了
    public override bool IsReady()
    {
        // In Home, ready needs both the scenario engine's home readiness and the scenario start
        // event; the result is also stored in isreadydone.
        if (MyApplication.Instance.currentScene == SceneType.Home) {
            bool ready = UsualDayUtility.GetScenarioEngine().IsReadyHome();
            return isreadydone = ready && HomeSceneScenario.isEndInitializeHome;
        } else {
            return isreadymenu;
        }
    }




    // 準備完了した場合に呼ばれる
    protected override void OnReady()
    {

        // Initialization and the login bonus check run only when the scene becomes ready in Home;
        // a restored menu window skips them.
        if (MyApplication.Instance.currentScene == SceneType.Home)
        {
            DrawInitialization();
            circleMenu.SetCurrentTrinaryIndex(MyApplication.Instance.GetCurrentTrinaryIndex());

            showLoginBonus(false);

        }
    }

    /// <summary>
    /// Refreshes the mailbox (cache chooses whether a cached result may be used) and the present
    /// badge. Only when the tutorial flag is 0 or at least 10 does it compare mail against the last
    /// bonus time; flags 1 to 9 leave the shield and back-button lock unchanged.
    /// </summary>
    private void showLoginBonus(bool cache) {

            GameServer.Instance.RetrieveMailbox((mb) => {
                ShowMailBoxBatch(IconCanvas, true);

				int tutorialFlag = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);

				if (tutorialFlag == 0 || tutorialFlag >= 10) {
					// ログインボーナス受取画面？
					string bonusdate = MyApplication.Instance.LocalUserData.data.LastLoginBonus;
					// Stored strings shorter than the 19-character form of the fallback are
					// replaced by a fixed early time, so every login bonus mail counts as new.
					if (bonusdate.Length<19) {
						bonusdate = "1970/01/01 00:00:00";
					}
					var LastLoginBonus = DateTime.Parse(bonusdate);

					// A login bonus mail created after the stored time opens a dialog that pauses
					// the script; OK goes on to the login bonus window through
					// PresentButton(false), Cancel resumes the script.
					bool r = MyApplication.Instance.NewMails.Any(m => m.LoginbonusReward != null && m.CreatedAt > LastLoginBonus);
					if (r) {
						BranoTo.ADVCmds.GetInstance().PauseScript(true);
						onButtonClicked = true;
						PlayBgm("M05",true);
						var dialog = AddModalWindow<CommonWindow.Dialog>();
						dialog.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_GETBonus", "", "", "BonusInfo");
						dialog.SetOkEvent(() => {
							// Cleared before PresentButton, which does nothing while
							// onButtonClicked is set.
							onButtonClicked = false;
							PresentButton(false);
							this.sheld.SetActive(false);
							BackbuttonLock = false;
						});
						dialog.SetCancelEvent(() => {
							PlaySeTag("Cancel");
							BranoTo.ADVCmds.GetInstance().PauseScript(false);
							onButtonClicked = false;
							ClosedModalWindow();
							this.sheld.SetActive(false);
							BackbuttonLock = false;
						});
						dialog.SetSortOrder(19);
					} else {
						// No new bonus: input is released here, which ends the lock set in
						// OnStart.
						this.sheld.SetActive(false);
						BackbuttonLock = false;
					}
				}

            },cache);
    }


    /// <summary>
    /// Maps script button names to icon kinds and sets both enable and visibility; "TimeZome",
    /// "Chapter" and any unknown name are ignored.
    /// </summary>
    public override void SetButtonVisible(string btnName, bool visible) {

        UsualDayUtility.IconKind      bt  = UsualDayUtility.IconKind.Profile;
        switch (btnName) {
        case "TimeZome": return;
        case "Omoide":   bt = UsualDayUtility.IconKind.Omoide;    break;
        case "Date":     bt = UsualDayUtility.IconKind.Date;      break;
        case "Costume":  bt = UsualDayUtility.IconKind.Costume;   break;
        case "Secret":   bt = UsualDayUtility.IconKind.Secret;    break;
        case "Sleep":    bt = UsualDayUtility.IconKind.Sleep;     break;
        case "Chapter":  return;
        default: return;
        }
        usualDayUtil.SetIconButtonEnable(bt, visible);
        usualDayUtil.SetIconButtonVisible(bt, visible);
    }

    // 毎フレーム成される
    protected override void OnUpdate(){

        // While a menu window covers the home, nothing below runs, including the idle timer and
        // screen saver.
        if(isGrandMenusOpen){

            return;
        }

        AllHomeUI();


        // Any script value of this flag other than "1" stops the rest of the frame's home logic;
        // an unset flag reads as "1".
        var sw = BranoTo.ADVCmds.GetInstance().GetFlashVariable("$HomeSystemEnable$","1");
        if(sw!="1"){
            return;
        }





        {
            

            bool busy = GrandMenu.busy();
            // Circle touches follow the grand menu's busy state only when that state changes, and
            // not while the main menu is open.
            if(GrandCircleEnableSync!=busy && !onMenuOpen){

                GrandCircleEnableSync = busy;
                circleMenu.EnableAllTouches(!busy);
            }
            
        }


        // ホーム画面の状態を変化させる
        {
            // Flag 1 shows circle and grand menus, 2 shows the detail icons with the grand menu, 3
            // hides both; 0 or any other value leaves the layout alone.
            int home_position = MenuControlFlags.Get(MenuControlFlags.Type.nochange_home_position);
            if (prevNoChangeHomePosition != home_position) {
                prevNoChangeHomePosition = home_position;
                switch (home_position) {
                case 1:
                    {
                        detailMenuMode = false;
                        circleMenu.SetActive(true);
                        GrandMenu.Show(true);
                        break;
                    }
                case 2:
                    {
                        detailMenuMode = true;
                        circleMenu.SetActive(false);
                        GrandMenu.Show(true);
                        break;
                    }
                case 3:
                    {
                        detailMenuMode = false;
                        circleMenu.SetActive(false);
                        GrandMenu.Show(false);
                        break;
                    }
                }
            }
        }




        // ホーム画面UIの状態を更新
        if (prevDetailMenuMode == null || prevDetailMenuMode.Value != detailMenuMode) {
            // Example: OnClickScreen sets detailMenuMode true, and on the next frame
            // ShowDetailMenu(true) runs once and prevDetailMenuMode becomes true.
            ShowDetailMenu(detailMenuMode);
            prevDetailMenuMode = detailMenuMode;
        }
        usualDayUtil.OnUpdate();
        fingerMotion.Update();
        waiter.Update();
        secretScenarioChanger.Update();
        //アイドル時に再生されるアニメーションの更新
        usualDayUtil.UpdateIdleIconAnimation(!detailMenuMode);
        // モーダル時はアイコンを消す
        if (!HasModalWindow())
        {
            // Icons are only refreshed when no modal window is open, so they stay hidden under
            // dialogs.
            usualDayUtil.SetIconActive();
        }
        //クリックエフェクト
        if (Input.GetMouseButtonDown(0))
        {
            DrawMouseDownAnimation(Input.mousePosition);
        }
        //スリープパネルの表示制御
        if (GetPanel("Panel").transform.FindChild("SleepPanel").gameObject.activeSelf && !isSleep)
        {
            // An active sleep panel is hidden whenever isSleep is false.
            ChangeSleepPanelView(false);
        }

        // 長押し判定
        if (omoideLongClickDetector != null) {
            omoideLongClickDetector.Update();
        }
        if (secretLongClickDetector != null) {
            secretLongClickDetector.Update();
        }
        if (diveLongClickDetector != null) {
            diveLongClickDetector.Update();
        }
        // The jewel and gokigen totals are rewritten every frame.
        UpdateJewelNum();

        if (infobarWords != null && !detailMenuMode && !HasModalWindow() && !isMovingCharacter && !isCosAndPresent) {
            // Repeats every frame while text is pending, which is why infoBarOpen clears listeners
            // before adding one.
            infoBarOpen(infobarWords);
        }

        // チュートリアル中に主要機能解禁
        if (!HasModalWindow() && !IsStoppingInput()) {
            // Flag 5 picks the gacha lock dialog and moves the flag to 6, 6 or 7 pick a second
            // gacha dialog, and 8 picks the clan dialog with the clan menu as target. Every flag
            // below 9 then opens the dialog; pressing it clicks the target grand menu button and
            // restores touches.
            var tutorialNo = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);

            string lockScript = "";

            SceneType sc = SceneType.Gacha;

            if (tutorialNo == 5) {
                lockScript = "Tutorial/Dialog_Tutorial_GachaLock";
                MyApplication.Instance.SetTutorialFlag(6);
                sc = SceneType.Gacha;
            } else if (tutorialNo == 6 || tutorialNo == 7) {
                lockScript   = "Tutorial/Dialog_Tutorial_GachaLock2";
                sc = SceneType.Gacha;
            } else if (tutorialNo == 8) {
                lockScript = "Tutorial/Dialog_Tutorial_CuranLock";
                sc = SceneType.Clanmenu;
            };
            if (tutorialNo < 9) {

                GrandMenu.Show(true);
                this.sheld.SetActive(false);
                BackbuttonLock = true;
                circleMenu.EnableAllTouches(false);
                BackbuttonLock = true;
                ADVCmds.ActDialog(lockScript, null, "", "left", this, () => {
                    PlaySeTag("Ok");
                    GrandMenu.ClickButton(sc);
                    circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                    BackbuttonLock = false;
                }, () => {});
            }
            // Flag 9 shows the finished dialog; pressing it sets the flag to 10, refreshes
            // nowTutorialNo, unlocks the icons and runs the login bonus check.
            if (tutorialNo == 9) {

                GrandMenu.Show(true);
                this.sheld.SetActive(false);
                BackbuttonLock = false;
                circleMenu.EnableAllTouches(false);
                ADVCmds.ActDialog("Tutorial/Dialog_Tutorial_Finished", null, "", "left", this, () => {
                    PlaySeTag("Ok");
                    BackbuttonLock = true;
                    this.sheld.SetActive(true);
                    circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                    onButtonClicked = false;
                    usualDayUtil.isIconActive       =  true;
                    MyApplication.Instance.SetTutorialFlag(10);
                    nowTutorialNo = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);
                    ClosedModalWindow();
                    showLoginBonus(false);
                }, ()=>{}, 16, true);
            }
        }
        // A press resets the idle timer and frame rate. Without one, seconds add up; past
        // SleepTimeSec (with sleep enabled) vSync is turned off and 8 fps set once, and past
        // ScreenSaverTime the ScreenSaver scene loads. Example: with 300 s it loads about 300 s
        // after the last press, even at 8 fps, since deltaTime is measured in time.
        if (!IsStoppingInput() && IsReady()) {
            if (Input.GetMouseButtonDown(0))
            {
                noTouchTime = 0f;
                ScreenSaverDAO.setFps();
                TopBarSc.SetOSLogo("normal");
                isSleepMode = false;
            }else{
                noTouchTime += Time.deltaTime;
                if(!isSleepMode && noTouchTime > ScreenSaverDAO.SleepTimeSec && ScreenSaverDAO.EnableSleep){

                    Debuglogger.Log("---------------------------- FPS 8 --------------------------------");

                    // vSync must be off for Application.targetFrameRate to take effect.
                    QualitySettings.vSyncCount = 0;

                    Application.targetFrameRate = 8;
                   

                    isSleepMode = true;
                    TopBarSc.SetOSLogo("sleep");
                    
                }

                if(noTouchTime > ScreenSaverTime){

                    onButtonClicked = true;
                    noTouchTime = 0f;
                    SceneManager.LoadScene("ScreenSaver");

                }

            }
        }
    }

    //物語メニュー
    private StorySelectWindow   storyWindow;
    /// <summary>
    /// omoide opens the memory variant; isScenarioBack marks a return from a scenario. In that case
    /// the window opens without the "top" argument, the home keeps running, and on close the circle
    /// menu is shown whatever its earlier state.
    /// </summary>
    private void ShowStoryMenu(bool omoide = false, bool isScenarioBack = false) {

        PlayBgm("M13",true);

        loadingStandard.SetActive(true);
        menuInitializing[0] = true;
        // The circle menu's state at opening is kept so closing the window can restore it.
        var cmact = circleMenu.GetMenuActive();

        isOmoide = omoide;

        storyWindow              =  this.AddModalWindow<StorySelectWindow>();
        storyWindow.OmoideMode   =  omoide;
        if (!isScenarioBack) {
            storyWindow.Argment  =  "top";
        }

      // Runs once the window has started: hides home UI except the top and grand bars, blocks
      // grand menu buttons and clears slot 0.
      storyWindow.OnStartedHook = () =>
        {

            HomeUIActiveForMenu(false, true, true, false);
            GrandMenu.DisableButton(true);
            menuInitializing[0] = false;

        };

        storyWindow.OnCloseWindow = ()=>{
            if (isScenarioBack) {
                cmact = true;
            }
            AllHomeStops(false);
            usualDayUtil.isIconActive   =  true;
            onButtonClicked             =  false;
            HomeUIActiveForMenu(true, true, true, cmact);
            SetReturnBackScene(SceneType.Home);
            ClosedModalWindow();

            GameServer.Instance.GetMissionClearBadgeCount((res) => {
                ShowMissionBadge(IconCanvas);
            });

            // When the window was in omoide mode, closing also runs the full return-to-Home path
            // of the grand menu hook.
            if (isOmoide) {
                isOmoide = false;
                loadingStandard.SetActive(false);
                GrandMenu.OnSelectMenuHook(SceneType.Home);
                onButtonClicked = false;
            }
            
        };
        if (!isScenarioBack) {
            AllHomeStops(true);
        }
        MyApplication.Instance.currentScene      =  SceneType.HomeStory;
	}
    //ガチャメニュー
    CommonWindow.ClanGachaWindow   gacha1Window;
    CommonWindow.PointGachaWindow   gacha2Window;

    /// <summary>
    /// cate 0 opens the clan gacha window and 1 the point gacha window, both given the free plus
    /// paid jewel total; any other value opens no window, yet the home is still paused and the
    /// scene set to Gacha.
    /// </summary>
    public void ShowGachaMenu(int cate = 0) {

        menuInitializing[1] = true;

        loadingStandard.SetActive(true);
        var cmact = circleMenu.GetMenuActive();
        // Shared close handler that resumes the home and restores the UI with the circle menu
        // state saved at opening.
        System.Action closer = () => {
            AllHomeStops(false);
            usualDayUtil.isIconActive   =  true;
            onButtonClicked             =  false;
            SetReturnBackScene(SceneType.Home);
            HomeUIActiveForMenu(true, true, true, cmact);



            GameServer.Instance.GetMissionClearBadgeCount((res) => {
                ShowMissionBadge(IconCanvas);
            });

            ClosedModalWindow();
        };
            PlayBgm("M11",true);
        switch (cate) {
        case 0: {
                gacha1Window              =  this.AddModalWindow<CommonWindow.ClanGachaWindow>();


                gacha1Window.GrandMenu                     =  GrandMenu;
                gacha1Window.OnStartHook        = () => {
                    gacha1Window.Make(() => {
                        // The field is cleared before the window closes so GrandMenuWindowCleaner
                        // will not close it again.
                        gacha1Window                           =  null;
                        ClosedModalWindow();
                    }, MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel, true);
                    gacha1Window.SetNewArrival((a) => {});

                    HomeUIActiveForMenu(false, false, true, false);
                    menuInitializing[1] = false;
                };
                gacha1Window.OnCloseWindow = closer;

                break;
            }
        case 1: {

                gacha2Window              =  this.AddModalWindow<CommonWindow.PointGachaWindow>();
                

                gacha2Window.GrandMenu           = GrandMenu;
                gacha2Window.OnStartHook        = () => {
                    gacha2Window.Make(() => {
                        gacha2Window                           =  null;
                        ClosedModalWindow();
                    }, MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel);
                    gacha2Window.SetNewArrival((a) => {});


                    HomeUIActiveForMenu(false, false, true, false);
                    menuInitializing[1] = false;

                };
                gacha2Window.OnCloseWindow = closer;
                break;
            }
        }
        AllHomeStops(true);
        MyApplication.Instance.currentScene      =  SceneType.Gacha;
    }
    //ショップメニュー
    public void ShowShopMenu() {
        // Same pattern as the gacha menu; the shop's menu and clan buttons are relayed to the
        // static onClickMenu and onClickClan actions.
        PlayBgm("M11", true);
        loadingStandard.SetActive(true);

        menuInitializing[2] = true;

        var cmact = circleMenu.GetMenuActive();

        shopWindow              =  this.AddModalWindow<CommonWindow.ShopWindow>();
        shopWindow.GrandMenu                     =  GrandMenu;
        shopWindow.OnStartedHook           = () => {

            shopWindow.SetMenuFunction( () =>{
                onClickMenu(onCloseMenu);
            });

            shopWindow.SetClanFunction( () =>{
                onClickClan(onCloseClan);
            });

            shopWindow.Make(() => {
                // Clearing the field lets GrandMenuWindowCleaner skip a shop window that already
                // closed itself.
                shopWindow                             =  null;
                ClosedModalWindow();
            }, MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel, GachaSceneBehaviour.ShortCutKind.Shop);
            HomeUIActiveForMenu(false, false, true, false);
            menuInitializing[2] = false;
        };
        shopWindow.OnCloseWindow = () => {
            AllHomeStops(false);
            usualDayUtil.isIconActive   =  true;
            onButtonClicked             =  false;
            SetReturnBackScene(SceneType.Home);
            HomeUIActiveForMenu(true, true, true, cmact);
            ClosedModalWindow();


            GameServer.Instance.GetMissionClearBadgeCount((res) => {
                ShowMissionBadge(IconCanvas);
            });

        };
        AllHomeStops(true);
        MyApplication.Instance.currentScene      =  SceneType.Shop;
    }

    // 氏族
    public void ShowCuranMenu() {

        // Unlike the other menus, the home is paused and the scene set to Clanmenu only inside the
        // start hook, so until the window starts currentScene keeps its earlier value.
        PlayBgm("M25", true);

        loadingStandard.SetActive(true);
        menuInitializing[3] = true;

		var cmact =circleMenu.GetMenuActive();

        clanWindow              =  this.AddModalWindow<CommonWindow.ClanMenuWindow>();
        clanWindow.GrandMenu                     =  GrandMenu;
        clanWindow.OnStartHook          = delegate() {

            // The window's own Panel is hidden when it starts.
            clanWindow.GetPanel("Panel").gameObject.SetActive(false);



            clanWindow.SetMenuFunction( () =>{
                onClickMenu(onCloseMenu);
            });

            clanWindow.SetClanFunction( () =>{
                onClickClan(onCloseClan);
            });


            // This close callback also runs the home restore that the other menus put in
            // OnCloseWindow.
            clanWindow.MakeMenu(()=>{
                clanWindow                             =  null;
                ClosedModalWindow();

                AllHomeStops(false);
                usualDayUtil.isIconActive   =  true;
                onButtonClicked             =  false;
                SetReturnBackScene(SceneType.Home);
                HomeUIActiveForMenu(true, true, true, cmact);
                ClosedModalWindow();


            GameServer.Instance.GetMissionClearBadgeCount((res) => {
                ShowMissionBadge(IconCanvas);
            });


              },true,false);


            HomeUIActiveForMenu(false, false, true, false);
            AllHomeStops(true);
            MyApplication.Instance.currentScene      =  SceneType.Clanmenu;
            menuInitializing[3] = false;
        };
    }



	/// <summary>
	/// Ignored while a main menu is already open or the tutorial flag is below 10. On close,
	/// closeFunction runs first, then the top bar returns to isTopBarActive; if the current scene
	/// is Home, the home resumes and RequestHome runs (which may skip the server).
	/// </summary>
	public void DrawMenuWindow(Action closeFunction){

        if (onMenuOpen) return;
        if(nowTutorialNo < 10) return;
		onMenuOpen = true;
		circleMenu.EnableAllTouches(false);
		this.loadingStandard.SetActive(true);
		GrandMenu.ShowMainMenuWindow((v)=>{}, () => {
			closeFunction();
			DrawFixingObjectImage(isTopBarActive);
			onMenuOpen = false;
			GrandMenu.DisableButton(false);
			circleMenu.EnableAllTouches(!GrandCircleEnableSync);
			var scene = GrandMenu.GetCurrentScene();

			if (scene == SceneType.Home) {
				AllHomeStops(false);
				onButtonClicked             =  false;
				usualDayUtil.isIconActive   =  true;
				ClosedModalWindow();
				ADVCmds.GetInstance().PauseScript(false);
				this.loadingStandard.SetActive(false);
				RequestHome(()=>{});
			}

		});
		AllHomeStops(true);
	}

    /// <summary>
    /// Starts empty, so the first AllHomeUI call always applies the script value.
    /// </summary>
    private  string 		  nowUI 					= "";

    /// <summary>
    /// After the tutorial, applies the script flag "$AllHomeUI$" (unset reads as "1") only when its
    /// value changes; a script setting "0" hides the icons, top bar, grand and circle menus, banner
    /// and info bar once.
    /// </summary>
    private  void AllHomeUI(){


        if (MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag) < 10) {
            return;
        }

        
        var sw = BranoTo.ADVCmds.GetInstance().GetFlashVariable("$AllHomeUI$","1");

        if(nowUI!=sw){

            nowUI = sw;
            bool enable = nowUI==("1")?true:false;
            HomeUIActive(enable);


        }

    
    }


    /// <summary>
    /// Toggles the same home controls together; the banner change runs as a coroutine and may
    /// finish later.
    /// </summary>
    private void HomeUIActive(bool enable){

            Transform 	iconCanvas 						= 	GameObject.Find("IconCanvas").transform;
			Transform fixCanvas = GameObject.Find("FixingObjectCanvas").transform;

            iconCanvas.FindChild("GokigenButton").gameObject.SetActive(enable);
            iconCanvas.FindChild("JewelBuyButton").gameObject.SetActive(enable);
            iconCanvas.FindChild("PresentButton").gameObject.SetActive(enable);
            iconCanvas.FindChild("MissionButton").gameObject.SetActive(enable);
            TopBarSc.SetActive(enable);
			GrandMenu.Show(enable);
			circleMenu.SetActive(enable);
            StartCoroutine(setBanner(enable));
            infobarActive(enable);

        


    }


	/// <summary>
	/// enable false hides the home icons and sets isGrandMenusOpen, which freezes OnUpdate; the
	/// other flags pick the top bar, grand menu and circle menu. Windows open with
	/// (false,false,true,false); the story window keeps the top bar. Closing with enable true
	/// reapplies AllHomeUI so controls hidden by a script stay hidden.
	/// </summary>
	private  void HomeUIActiveForMenu(bool enable, bool topenable, bool grandenable, bool circleenable){

        isTopBarActive = topenable;
        isGrandMenusOpen = !enable;
        // The detail icons are only touched when the home is in detail mode.
        if(detailMenuMode) ShowDetailMenu(enable);
        Transform iconCanvas = GameObject.Find("IconCanvas").transform;
        Transform fixCanvas = GameObject.Find("FixingObjectCanvas").transform;

        iconCanvas.FindChild("GokigenButton").gameObject.SetActive(enable);
        iconCanvas.FindChild("JewelBuyButton").gameObject.SetActive(enable);
        iconCanvas.FindChild("PresentButton").gameObject.SetActive(enable);
        iconCanvas.FindChild("MissionButton").gameObject.SetActive(enable);
        TopBarSc.SetActive(topenable);
        GrandMenu.Show(grandenable);
        circleMenu.SetActive(circleenable);
        StartCoroutine(setBanner(enable));
        infobarActive(enable);
        if(enable) AllHomeUI();
    }

    /// <summary>
    /// ディテールメニュー表示の切り替え
    /// </summary>
    /// <param name="go">ディテールメニューモードかどうか</param>
    private void ShowDetailMenu(bool go){

        // ディテールメニューに移行したら表示

        if (go)
        {
            // Entering detail mode sets onButtonClicked for one second through
            // waitForButtonActive, so taps are ignored while the icons appear.
            PlaySeTag("ChrBtn_chrMenu");
            onButtonClicked = true;
            StartCoroutine(waitForButtonActive());
            StartCoroutine(arrival.SetData(MyApplication.Instance.GetCurrentTrinaryName(99), this.timeSlotStatus));

        }

        // A RingMenuControl flag of 0 fixes the circle menu's character; OnSetMenuFlag recomputes
        // this on every flag change.
        circleMenu.FixTrinary = MenuControlFlags.Get(MenuControlFlags.Type.RingMenuControl) == 0;
            //アイコンのFaid設定
        usualDayUtil.SetButtonRootVisible(UsualDayUtility.IconKind.Profile, go);
        usualDayUtil.SetButtonRootVisible(UsualDayUtility.IconKind.Bye, go);
        // Costume and Date appear at once, and only when their menu flags are non-zero; the other
        // icons use the fading variant.
        usualDayUtil.SetButtonRootVisibleImmidiate(UsualDayUtility.IconKind.Costume, go && MenuControlFlags.Get(MenuControlFlags.Type.CostumeChange) != 0);
        usualDayUtil.SetButtonRootVisibleImmidiate(UsualDayUtility.IconKind.Date, go && MenuControlFlags.Get(MenuControlFlags.Type.Date) != 0);
        usualDayUtil.SetButtonRootVisible(UsualDayUtility.IconKind.Omoide, go);

    }




    /// <summary>
    /// Releases onButtonClicked after one second.
    /// </summary>
    IEnumerator waitForButtonActive()
    {
        yield return new WaitForSeconds(1f);
        onButtonClicked = false;
    }

    // 想い出ボタンクリック処理
    private void OnClickOmoideButton(){
        
        // Reached from OnClickDaydraButton's timer; the grand menu is hidden before the story menu
        // opens in omoide mode.
        GrandMenu.Show(false);

        ShowStoryMenu(true, false);

    }

    // 想い出ボタンロングクリック処理
    private void OnLongClickOmoideButton(){
    }

    // UI表示
    /// <summary>
    /// 所持ジュエル数と創り出したごきげんポイントの更新
    /// </summary>
    private void UpdateJewelNum(){
        // Returns if the jewel text is missing; otherwise shows the free plus paid jewel total and
        // the gokigen point count.
        Transform trans = IconCanvas.FindChild("JewelBuyButton/HasJewelText");
        if (trans == null) { return; }
        Text text = trans.GetComponent<Text>();
        text.text = String.Format("{0}", MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel);

        Text gtext = IconCanvas.FindChild("GokigenButton/HasPointText").GetComponent<Text>();
        gtext.text = MyApplication.Instance.GokigenPoint.ToString();
    }
    /// <summary>
    /// 創造中のごきげんポイントの新着数を参照したUI表示
    /// </summary>
    /// <param name="count">イベント数</param>
    private void UpdateGokigenPointNewArrival(int count)
    {
        // The arrival transform is set first; it is assigned in DrawInitialization.
        usualDayUtil.SetGokigenPointNewArrivalData(gokigenPointArrival1);
        usualDayUtil.UpdateGokigenPointNewArrival(count);
    }
    /// <summary>
    /// ホーム画面情報を取得 + 受け取った情報でどのキャラを表示するか決定する
    /// </summary>
	private void RequestHome(Action onComplete){
        // Local step run with or without a server call: restarts the arrival data, sets the
        // chapter to -1 and then calls onComplete.
        Action proc = delegate(){

            var player = MyApplication.Instance.GetPlayerObject();

            StartCoroutine(arrival.SetData(MyApplication.Instance.GetCurrentTrinaryName(99), this.timeSlotStatus));
            MyApplication.Instance.SetCurrentChapter(-1);

            Action funcl = () => {
                            onComplete();
            };


            funcl();
        };


        // The friend list is fetched at most once every 10 minutes across scene loads, since the
        // timestamp is static.
        var subs = DateTime.Now - lastFriendRequestTime;
        var min = subs.TotalMinutes;
        if(min>10){
					lastFriendRequestTime = DateTime.Now;
					getFriendList();
        }

        // The server call is skipped when coming from Title or within 60 minutes of the last one.
        // Example: 59 minutes runs proc at once; 61 minutes stamps the time, calls the server, and
        // runs proc through DelayedExecution with a condition that is always true.
        var mins = (DateTime.Now - lastHomeRequestTime).TotalMinutes;
        if (MyApplication.Instance.PreviousSceneType == SceneType.Title || mins < 60) {
            proc();
        }else {
        	lastHomeRequestTime = DateTime.Now;
            GameServer.Instance.RequestHome((result) => {

                    //プレイヤーの保持情報取得
                    DelayedExecution(() => {
                        proc();
                    }, () => true);

            });
        }

    }
    /// <summary>
    /// 入力停止しているかどうか
    /// </summary>
    /// <returns></returns>
    private  bool IsStoppingInput(){
        // Input counts as stopped when the app says so, a secret scenario plays, the character
        // moves, a button action runs, or a banner is showing.
        if (MyApplication.Instance.IsStoppingInput) {
            return true;
        }
        if (secretScenarioChanger.IsPlaying()) {
            return true;
        }
        if (IsMovingCharacter()) {
            return true;
        }
        if(onButtonClicked == true){
            return true;
        }

        if(ban != null && ban.isBannerShowing){
            return true;
        }

        return false;
    }

    /// <summary>
    /// ホーム画面の初期化動作
    /// </summary>
    private void DrawInitialization()
    {
        // Run from OnReady in Home: sets up icons, counters and the top bar, then picks detail or
        // circle mode.
        usualDayUtil.SetIconButtonVisible(UsualDayUtility.IconKind.Present, true);

        ChangeIconVisible();

        // アライバルの設定
        gokigenPointArrival1         =  IconCanvas.FindChild("GokigenButton/NewArrival1").transform;


        GrandMenu.UpdateClanPointNewArrival(MyApplication.Instance.ClanPoint); 

        UpdateGokigenPointNewArrival(gokigenCount);

        //保有ジュエルの数の表示
        UpdateJewelNum();

        //アイコンの動作設定
        usualDayUtil.SetRotateIconPositionParam();


        DrawFixingObjectImage();

        usualDayUtil.ChangeTimeTextColor(timeSlotStatus);


        // Night always starts in circle mode; otherwise a false circleMenuMode places the
        // character at "C0", clears the scenario scene and enters detail mode.
        if (timeSlotStatus == Timezone.Night)
        {
            SetDetailMenuMode(false);
        }
        else if (!circleMenuMode)
        {
            UsualDayUtility.GetScenarioEngine().SetCharacterPositionForHome(MyApplication.Instance.GetCurrentTrinaryName(99), "C0");
            ScenarioSelector.ClearFromScene();

            SetDetailMenuMode(true);
        }
        else
        {
            SetDetailMenuMode(false);
        }

        StartCoroutine(arrival.SetData(MyApplication.Instance.GetCurrentTrinaryName(99), this.timeSlotStatus));
    }

    /// <summary>
    /// 常設オブジェクトのイメージ表示
    /// </summary>
    private void DrawFixingObjectImage(bool tf = true){
        // Rebuilds the top bar contents before setting its visibility.
        DrawPlayerStatus();
        //常設オブジェクトのイメージ表示
        TopBarSc.SetActive(tf);
    }

    private void DrawPlayerStatus(){
        TopBarSc.Make();
    }



	/// <summary>
	/// Static so other scenes can refresh the present badge; casting to UnityEngine.Object uses
	/// Unity's null check, which also treats destroyed objects as null. Example: 3 new mails shows
	/// the badge with "3", and 0 hides it and clears the text.
	/// </summary>
	public static void ShowMailBoxBatch(Transform iconCanvas, bool reset = false) {

        if((UnityEngine.Object) iconCanvas == null){
            return;
        }

        var MailCount = MyApplication.Instance.NewMails.Count();
        //メール表示
        if (MailCount > 0) {
			iconCanvas.FindChild("PresentButton/NewArrival1").gameObject.SetActive(true);

            BaseScene.SetText(iconCanvas.FindChild("PresentButton/Text"),  MailCount.ToString());
        } else {
            //メールがないときはUI表示をオフにする
			iconCanvas.FindChild("PresentButton/NewArrival1").gameObject.SetActive(false);
            BaseScene.SetText(iconCanvas.FindChild("PresentButton/Text"), string.Empty);
        }
    }

    /// <summary>
    /// Same badge logic for missions, using the count stored by GetMissionClearBadgeCount.
    /// </summary>
    public static void ShowMissionBadge(Transform iconCanvas) {
        
        if ((UnityEngine.Object) iconCanvas == null) {
            return;
        }

        var MissionCount = MyApplication.Instance.missionBadgeCount;

        if (MissionCount > 0) {
			iconCanvas.FindChild("MissionButton/NewArrival1").gameObject.SetActive(true);

            BaseScene.SetText(iconCanvas.FindChild("MissionButton/Text"),  MissionCount.ToString());
        } else {
			iconCanvas.FindChild("MissionButton/NewArrival1").gameObject.SetActive(false);
            BaseScene.SetText(iconCanvas.FindChild("MissionButton/Text"), string.Empty);
        }

        Debuglogger.Log(string.Format("----- 現在のミッション達成数：{0}",MyApplication.Instance.missionBadgeCount));
    }

    /// <summary>
    /// 画面クリック処理（詳細メニュー切り替え）
    /// </summary>
    /// <param name="selectedObject"></param>
    /// <param name="pos"></param>
    private void OnClickScreen(GameObject selectedObject, Vector3 pos, Vector3 rawPos){

        // A tap on open home space enters detail mode; taps are ignored during input stops, detail
        // mode, modals, story scenarios or on menu objects.
        if (IsStoppingInput()) {
            return;
        }
        if (detailMenuMode || HasModalWindow() || isPlayingStoryScenario || circleMenu.isMenuObject(selectedObject, pos))
        {
            return;
        }
        // A running circle menu process is ended before the mode change.
        if (circleMenu.IsProcessing())
        {
            circleMenu.EndProcess();
        }
        if (GameObject.Find("SlideCanvas") == null)
        {
            return;
        }
        // Any non-zero nochange_home_position stops taps from switching to the detail menu.
        int home_position = MenuControlFlags.Get(MenuControlFlags.Type.nochange_home_position);
        if (home_position != 0)
        {
            // スライドして詳細メニューに行けません。
            return;
        }

        // 朝か夜のとき
        if (IsFixedCharacterPositionTime())
        {
            // Morning and Night keep the character fixed, so the mode changes at once; at other
            // times the character slides to center first and then the Menu script starts.
            SetDetailMenuMode(true);
        }
        else
        {
            circleMenu.SetActive(false);
            CharacterMoveToCenter(() =>
            {
                SetDetailMenuMode(true);
                ChangeIdleScript(UsualDayUtility.HomeScriptKind.Menu);
                
            });
        }
    }



    /// <summary>
    /// Drops the icon and slide canvases to order 0, then StartTimer with 10 puts them back to 2
    /// and 3.
    /// </summary>
    private void ChangeCanvasSortOrder()
    {
        usualDayUtil.SetCanvasSortNumber(UsualDayUtility.CanvasKind.Icon, 0);
        usualDayUtil.SetCanvasSortNumber(UsualDayUtility.CanvasKind.Slide, 0);
        usualDayUtil.StartTimer(() =>
        {
            usualDayUtil.SetCanvasSortNumber(UsualDayUtility.CanvasKind.Icon, 2);
            usualDayUtil.SetCanvasSortNumber(UsualDayUtility.CanvasKind.Slide, 3);
        }, 10);
    }
    /// <summary>
    /// プロフィール表示の処理
    /// </summary>
    public IEnumerator TimeUpProfile()
    {
        // With no profile window, shows the sleep panel and mini loader, waits 0.05 s, hides the
        // home UI and opens the profile with the characters whose Id is at most 4. Its close
        // callback stops the loader coroutine and restores the UI in detail mode. If a window
        // already exists, only the sort order and onButtonClicked are reset.
        if (profileWindow == null)
        {
            ChangeSleepPanelView(true);

            Transform iconCanvas = GameObject.Find("IconCanvas").transform;
            iconCanvas.FindChild("LoadingMini").gameObject.SetActive(true);

            yield return new WaitForSeconds(0.05f);

            iconCanvas.FindChild("IconRoot").gameObject.SetActive(false);
            iconCanvas.FindChild("JewelBuyButton").gameObject.SetActive(false);
            iconCanvas.FindChild("PresentButton").gameObject.SetActive(false);
            iconCanvas.FindChild("GokigenButton").gameObject.SetActive(false);
			iconCanvas.FindChild("MissionButton").gameObject.SetActive(false);

            StartCoroutine(setBanner(false));
            infobarActive(false);
            GrandMenu.Show(false);
            detailMenuMode = false;
            TopBarSc.SetActive(false);

            profileWindow              =  this.AddModalWindow<CommonWindow.ProfileWindow>();

            // Kept so the close callback can stop this otherwise endless loop.
            Coroutine stc = StartCoroutine(ProfileWaitIconController(iconCanvas));

            profileWindow.Initialize(
                MyApplication.Instance.GetCharacterObjects()
                                      .Where(c => c.Character.Id.Get() <= 4).ToArray(), 
                                      MyApplication.Instance.GetCurrentTrinaryIndex(), 
                                      profileFavoriteToggle,
                                      ()=>{});

            profileWindow.Make(() =>
            {
                StopCoroutine(stc);
                TopBarSc.SetActive(true);
                ChangeSleepPanelView(false);
                iconCanvas.FindChild("IconRoot").gameObject.SetActive(true);
                iconCanvas.FindChild("PresentButton").gameObject.SetActive(true);
                iconCanvas.FindChild("MissionButton").gameObject.SetActive(true);
                StartCoroutine(setBanner(true));
                infobarActive(true);
                ChangeIconVisible();
                GrandMenu.Show(true);
                DrawFixingObjectImage();
                detailMenuMode = true;
                ClosedModalWindow();
                onButtonClicked = false;
                usualDayUtil.isEventRunning = false;
                ChangeIdleScript(UsualDayUtility.HomeScriptKind.Menu);
            });
        }
        else
        {

            usualDayUtil.SetCanvasSortNumber(UsualDayUtility.CanvasKind.Icon, 2);
            onButtonClicked = false;
        }
    }
    /// <summary>
    /// Each frame shows the mini loader and locks the back button until the profile window reports
    /// setup done; it never ends alone and relies on StopCoroutine in the close callback.
    /// </summary>
    IEnumerator ProfileWaitIconController(Transform iconCanvas)
    {
        while (true)
        {
            if (profileWindow.isSetupEnd())
            {
                BackbuttonLock = false;
                iconCanvas.FindChild("LoadingMini").gameObject.SetActive(false);
            }
            else
            {
                BackbuttonLock = true;
                iconCanvas.FindChild("LoadingMini").gameObject.SetActive(true);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shows or hides the circle menu canvas, the contact image and the menu button, skipping
    /// either icon if GameObject.Find does not return it.
    /// </summary>
    void EnableAllMenu(bool enable) {
        enableAllMenu = false;
        var names = new string[]{ "CircleMenuCanvas" };
        if(menuObjectList==null){
            menuObjectList = new List<GameObject>();
            foreach (var n in names) {
              menuObjectList.Add(GetLayeredTransform(n).gameObject);
            }

        }
        {
            foreach (var obj in menuObjectList) {
                obj.SetActive(enable);
            }
            var PhysicalContactImageObject = GameObject.Find("IconCanvas/IconRoot");
            if(PhysicalContactImageObject!=null){


                PhysicalContactImageObject.transform.FindChild("PhysicalContactImage").GetComponent<Image>().enabled = enable;
            }
            var menuButtonIconImage = GameObject.Find("IconCanvas/MenuButton");
            if(menuButtonIconImage!=null){
                 menuButtonIconImage.gameObject.SetActive(enable);
            }

        }
    }
    /// <summary>
    /// バリエーションアイコンの消去アニメーション
    /// </summary>
    private void VariationIconEraseAnimation()
    {
        



        // Morning erases WakeUp and, when not asleep, Costume; Afternoon and Evening erase Date,
        // Omoide and Costume; Night and any other slot erase Secret and Costume.
        switch (this.timeSlotStatus)
        {

            case Timezone.Morning:
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.WakeUp);
                if (!isSleep) {
                    usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);
                }
                break;
            case Timezone.Afternoon:
            case Timezone.Evening:
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Date);
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Omoide);
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);
                break;
            default:
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Secret);
                usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);
                break;
        }
    }
    /// <summary>
    /// 固定アイコンの消去アニメーション
    /// </summary>
    private void FixingIconEraseAnimation()
    {
        // Erases the three icons that appear in every time slot.
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Profile);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Bye);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Dive);
    }




    // プレゼントボタン
    public void OnClickPresentButton()
    {

        // Refreshes the mailbox, allowing a cached result, before opening the present list.
        if(nowTutorialNo < 10) return;
        if (IsStoppingInput()) {
            return;
        }
        PlaySeTag("SCIcon");
        GameServer.Instance.RetrieveMailbox((mb) =>
        {
            PresentButton(true);


        }, true);

    }

    /// <summary>
    /// Only the first call while onButtonClicked is false opens the window; the flag stays set
    /// until the window closes.
    /// </summary>
    public void PresentButton(bool ispresent){
        
        if(!onButtonClicked){

            onButtonClicked = true;

            StartCoroutine(gotoPresent(ispresent));
        }
        
    }


    /// <summary>
    /// Touches are disabled and a 0.2 s delay passes before the window opens, so a quick second tap
    /// has no effect; on close the script resumes and the present badge is redrawn.
    /// </summary>
    IEnumerator gotoPresent(bool ispresent){

        //  プレゼントボタンの二連続クリック対策
        circleMenu.EnableAllTouches(false);
        onButtonClicked = true;

        yield return new WaitForSeconds(0.2f);
        LoginBonusWindow win  =  this.AddModalWindow<LoginBonusWindow>();

        ADVCmds.GetInstance().PauseScript(true);
        win.OnStartHook = () => {

            win.Make(ispresent);

        };
        win.OnCloseWindow = () => {
            ADVCmds.GetInstance().PauseScript(false);
            onButtonClicked = false;
            ClosedModalWindow();

            ShowMailBoxBatch(IconCanvas, true);

            circleMenu.EnableAllTouches(!GrandCircleEnableSync);

        };
        yield return null;
    }

    // ミッションボタン
    public void OnClickMissionButton() {
        // The onButtonClicked check comes first, so a mission tap during another action does
        // nothing, not even a sound.
        if (!onButtonClicked) {
            if(nowTutorialNo < 10) return;

            if (IsStoppingInput()) {
                return;
            }
            PlaySeTag("SCIcon");

            onButtonClicked = true;

            StartCoroutine(DispMissionWindow());
        }
    }
    
    /// <summary>
    /// Same delayed opening as the present window; on close the present badge is reloaded from the
    /// server and the mission badge redrawn.
    /// </summary>
    IEnumerator DispMissionWindow(){

        BackbuttonLock = true;


        //  二連続クリック対策
        circleMenu.EnableAllTouches(false);


        yield return new WaitForSeconds(0.2f);

        MissionWindowManager win = this.AddModalWindow<MissionWindowManager>();

        ADVCmds.GetInstance().PauseScript(true);
        win.OnStartHook = () => {

            win.Show();

        };
        win.OnCloseWindow = () => {
            ADVCmds.GetInstance().PauseScript(false);
            onButtonClicked = false;
            ClosedModalWindow();

            GameServer.Instance.RetrieveMailbox((mb) => {
                ShowMailBoxBatch(IconCanvas, true);
            },false);
            ShowMissionBadge(IconCanvas);
            circleMenu.EnableAllTouches(!GrandCircleEnableSync);

            BackbuttonLock = false;

        };
        yield return null;



    }

    // ごきげんボタンクリック
    public void OnClickGokigenButton()
    {

        // Hides SlideCanvas and the grand menu while the gokigen shop is open; the grand menu
        // returns in OnCloseWindow.
        if(nowTutorialNo < 10) return;

        if (IsStoppingInput()) {
            return;
        }

        PlaySeTag("SCIcon");



        circleMenu.EnableAllTouches(false);

        // Kept in a variable because GameObject.Find does not return inactive objects, so this
        // reference is the only way to show the canvas again.
        GameObject sCanvas = GameObject.Find("SlideCanvas");
        sCanvas.gameObject.SetActive(false);

        GrandMenu.Show(false);

        CommonWindow.GokigenShopWindow gokigenShop = this.AddModalWindow<CommonWindow.GokigenShopWindow>();
        gokigenShop.OnStartHook = delegate ()
        {

            gokigenShop.Make(() =>
            {
                UpdateJewelNum();

                circleMenu.EnableAllTouches(!GrandCircleEnableSync);


                sCanvas.gameObject.SetActive(true);
                ClosedModalWindow();
                DrawFixingObjectImage();
            });
        };
        gokigenShop.OnCloseWindow = delegate ()
        {
            GrandMenu.Show(true);
        };
    }

    // ジュエルボタンクリック
    public void OnClickJewelButton()
    {

        // Like the gokigen shop, but the script is paused while open and the grand menu stays
        // visible.
        if(nowTutorialNo < 10) return;

        if (IsStoppingInput()) {
            return;
        }

        PlaySeTag("SCIcon");


        circleMenu.EnableAllTouches(false);

        GameObject sCanvas = GameObject.Find("SlideCanvas");
        sCanvas.gameObject.SetActive(false);

        ADVCmds.GetInstance().PauseScript(true);
        CommonWindow.JewelShopWindow jewelShop = this.AddModalWindow<CommonWindow.JewelShopWindow>();
        jewelShop.OnStartHook = delegate ()
        {

            jewelShop.Make(() =>
            {
                UpdateJewelNum();
                circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                sCanvas.gameObject.SetActive(true);
                ClosedModalWindow();
                DrawFixingObjectImage();
                ADVCmds.GetInstance().PauseScript(false);
            });
        };
    }
    /// <summary>
    /// バイボタンクリック処理
    /// </summary>
    public void OnClickByeButton()
    {
        // Leaves detail mode: after StartTimer with 75 the circle menu returns; outside Morning
        // and Night the Idle script starts at once.
        if (IsStoppingInput()) {
            return;
        };
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;
        if (GrandMenu.busy()) {
            return;
        };

        usualDayUtil.isIconActive                   =  false;
        //アイコンを消すアニメーション
        PlaySeTag("ChrBtn_bye");
        usualDayUtil.OnClickByeButton();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Profile);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Dive);
        VariationIconEraseAnimation();
        usualDayUtil.StartTimer(() =>
        {
            SetDetailMenuMode(false);

        }, 75);
        if (!IsFixedCharacterPositionTime())
        {

            ChangeIdleScript(UsualDayUtility.HomeScriptKind.Idle);
        }
    }

    // アンドロイドの戻るキー可能。
    public void onClickHardByeButton() {
		// Menu scenes: ignored while the main menu is open, during the tutorial (which shows a
		// notice) or during a gacha performance; otherwise the default action returns home, and
		// any one-time HardButtonAction runs.
		var SceneType = GrandMenu.GetCurrentScene();
        Debuglogger.Log("############ : "+SceneType);
        switch (SceneType) {
            case SceneType.Clanmenu:
            case SceneType.Gacha:
            case SceneType.Shop:
                Debuglogger.Log("###################EXEC GACHA 1");

                if (CommonWindow.MainMenuWindow.isMainmenuOpen) {
                    return;
                }
                Debuglogger.Log("###################EXEC GACHA 2");

                if(!tutorialErrorDialog() && !GachaSceneBehaviour.nowPerformance){
                    Debuglogger.Log("###################EXEC GACHA 3");

                    if (CommonWindow.MainMenuWindow.isMainmenuOpen) {
                        return;
                    }
                    Debuglogger.Log("###################EXEC GACHA 4");

                    if (HardButtonDefaultAction) {
                        Debuglogger.Log("###################EXEC GACHA DEF : "+SceneType);
                        PlaySeTag("Cancel");
                        if (HasModalWindow()) {
                            ClosedModalWindow();
                        }
                        GrandMenu.OnSelectMenuHook(SceneType.Home);
                    }
                    if (BaseScene.HardButtonAction != null) {
                        // Cleared before it is called so the same action cannot run twice.
                        var hardButtonAction = BaseScene.HardButtonAction;
                        BaseScene.HardButtonAction = null;
                        Debuglogger.Log("###################EXEC GACHA 5");

                        hardButtonAction();
                    }

                }
                break;



            case SceneType.Home:


                // In Home, the back key is ignored under modals, button actions or a home event;
                // with icons visible it acts like the bye button, otherwise it asks to go back to
                // Title.
                if (HasModalWindow ()) {
                    return;
                }

                if (onButtonClicked) {
                    return;

                }

                if (isHomeEvent) {
                    return;
                }

                if (usualDayUtil.isIconActive) {
                    OnClickByeButton ();
                }else{

                    
					if (IsStoppingInput ()) {
						return;
					}

					circleMenu.EnableAllTouches (false);
                    // Forces the circle menu to treat input as stopped until the dialog is
                    // cancelled.
                    circleMenu.SetStopInputChecker(() => true);
                    if (tutorialErrorDialog ()) {
                        return;
                    }


                    var dialog              =  this.AddModalWindow<CommonWindow.Dialog>();
                    dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "Dialog_Information", "", "タイトル画面に戻りますか？", "DialogOpen");
                    dialog.SetOkEvent(() => {
                        PlaySeTag("SuperOk");
                        ChangeScene(SceneType.Title, 1f);
                    });
                    dialog.SetCancelEvent(() => {

                        circleMenu.SetStopInputChecker(()=>false);
                        PlaySeTag("Cancel");
                        circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                        ClosedModalWindow();


                    });
                }
                break;
        }
	}


    /// <summary>
    /// This shows a dialog window only during the tutorial (flag below 9).
    /// It returns true when it has shown the notice.
    /// </summary>
    private bool tutorialErrorDialog() {
        // Its OK button also resets the circle menu's forced stop set by the back-key path.
        var tutorialFlag = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);



        if (tutorialFlag < 9) {
            var d              =  AddModalWindow<CommonWindow.Dialog>();
            d.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", "", "チュートリアル中は\n戻るボタンは使えません。", "DialogOpen");
            d.SetOkEvent(() => {
                PlaySeTag("Cancel");
                circleMenu.SetStopInputChecker(() => false);
                circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                ClosedModalWindow();
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Main busy flag shared by the button handlers, scenario handlers and IsStoppingInput.
    /// </summary>
    private bool onButtonClicked = false;
    // ダイブ
    public void OnLongClickDiveButton() {

        // A long press calls DiveButton with goBattle true; a short press uses the default.
        DiveButton(true);
    }
    public void OnClickDiveButton() {
        DiveButton();
    }
    /// <summary>
    /// Does nothing without action points or during input stops; otherwise erases the other icons
    /// and, after StartTimer with 50, changes to the Battle scene with a 1 s fade.
    /// </summary>
    public void DiveButton(bool goBattle = false) {

        if (IsStoppingInput()) {
            return;
        }
        if (MyApplication.Instance.ActPoint == 0) {

            return;
        }
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;
        usualDayUtil.isIconActive                   =  false;
        onButtonClicked                             =  true;
        // アイコンを消すアニメーション
        PlaySeTag("ChrBtn_dive");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Dive);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Profile);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Bye);
        VariationIconEraseAnimation();
        usualDayUtil.StartTimer(() =>
        {
            ChangeScene(goBattle ? SceneType.Battle : SceneType.Battle, 1f);
            onButtonClicked = false;
        }, 50);
    }



    /// <summary>
    ///  プロフィールボタンクリック処理
    /// </summary>
    public void OnClickProfileButton()
    {
        // Locks grand menu buttons and marks an event running, then starts TimeUpProfile at once;
        // the profile window's close callback clears these flags.
        if (IsStoppingInput()) {
            return;
        }
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        if (GrandMenu.busy()) {
            return;
        };

        GrandMenu.DisableButton(true);
        usualDayUtil.isIconActive                   =  false;
        onButtonClicked                             =  true;
        usualDayUtil.isEventRunning                 =  true;
        //アイコンを消すアニメーション
        PlaySeTag("ChrBtn_profile");
			usualDayUtil.OnClickProfileButton();
			usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Bye);
			usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Dive);
			VariationIconEraseAnimation();
			StartCoroutine(TimeUpProfile());
		}
    /// <summary>
    /// デイドラシナリオ再生処理
    /// </summary>
    public void OnClickDaydraButton()
    {

        // After StartTimer with 70 it opens the story menu in omoide mode through
        // OnClickOmoideButton.
        if (IsStoppingInput()) {
            return;
        }
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        if (GrandMenu.busy()) {
            return;
        };

        GrandMenu.DisableButton(true);

        usualDayUtil.isIconActive                   =  false;
        onButtonClicked                             =  true;
        // アイコンを消すアニメーション
        PlaySeTag("ChrBtn_daydra");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Omoide);
        FixingIconEraseAnimation();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Date);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);

        usualDayUtil.StartTimer(OnClickOmoideButton, 70);
    }
    /// <summary>
    /// ミニデートシナリオ再生処理
    /// </summary>
    public void OnClickMiniDateButton(){

        // Sets isCosAndPresent, which holds back the info bar until the date scenario ends, and
        // calls OnMiniDate after StartTimer with 60.
        if (IsStoppingInput()) {
            return;
        }
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        if (GrandMenu.busy()) {
            return;
        };
		isCosAndPresent = true;
        GrandMenu.DisableButton(true);
        usualDayUtil.isIconActive = false;
        onButtonClicked = true;
        // アイコンを消すアニメーション
        PlaySeTag("ChrBtn_date");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Date);
        FixingIconEraseAnimation();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Omoide);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);


        usualDayUtil.StartTimer(OnMiniDate, 60);
    }
    /// <summary>
    /// コスチュームシナリオ再生処理
    /// </summary>
    public void OnClickCostumeButton(){

        // Same flow as the mini date button, ending in OnCostume after StartTimer with 60.
        if (IsStoppingInput()) {
            return;
        };
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        if (GrandMenu.busy()) {
            return;
        }
		isCosAndPresent = true;

        GrandMenu.DisableButton(true);
        usualDayUtil.isIconActive = false;
        onButtonClicked = true;
        // アイコンを消すアニメーション
        PlaySeTag("ChrBtn_costume");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Costume);
        FixingIconEraseAnimation();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Omoide);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Date);



        usualDayUtil.StartTimer(OnCostume, 60);
    }
    /// <summary>
    /// 秘め事シナリオ再生処理
    /// </summary>
    public void OnClickSeceretButton()
    {

        // Plays the secret icon animation and sets Tutorial.Instance.InHimegoto; unlike the other
        // icon buttons it does not set onButtonClicked.
        if (IsStoppingInput()) {
            return;
        };

        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        if (GrandMenu.busy()) {
            return;
        };


        GrandMenu.DisableButton(true);


        usualDayUtil.isIconActive                   =  false;

        PlaySeTag("ChrBtn_himegoto");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Secret);
        FixingIconEraseAnimation();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Date);

        Tutorial.Instance.InHimegoto = true;


    }
    /// <summary>
    /// 寝ているときに起こすボタンクリック
    /// </summary>
    public void OnClickSleepButton()
    {
    }
    /// <summary>
    /// 起こすボタンクリック
    /// </summary>
    public void OnClicWakeUpButton()
    {

        // Erases icons and clears isSleep, which lets OnUpdate hide the sleep panel.
        if (IsStoppingInput()) {
            return;
        };
        if (usualDayUtil.CheckButtonClick(HasModalWindow())) return;

        usualDayUtil.isIconActive                   =  false;

        PlaySeTag("ChrBtn_wakeup");

        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.WakeUp);
        FixingIconEraseAnimation();
        usualDayUtil.StartEraseIconAnimation(UsualDayUtility.IconKind.Costume);
        isSleep = false;
    }

    /// <summary>
    /// バカンスボタンクリック
    /// </summary>
    public void OnClickVacancesButton()
    {
        // Starts the vacation icon animation and erases both icon groups; no other state changes.
        if (IsStoppingInput()) {
            return;
        };      

        PlaySeTag("vacancesButton");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.Vacances);
        FixingIconEraseAnimation();
        VariationIconEraseAnimation();

    }

    /// <summary>
    /// バカンスボタンクリック
    /// </summary>
    public void OnClickGoVacancesButton()
    {
        if (IsStoppingInput()) {
            return;
        };

        PlaySeTag("vacancesButton");
        usualDayUtil.StartIconAnimation(UsualDayUtility.IconKind.GoVacances);
        FixingIconEraseAnimation();
        VariationIconEraseAnimation();
    }

    /// <summary>
    /// Recomputes FixTrinary on every menu flag change; flags set before OnStart finds the circle
    /// menu are skipped.
    /// </summary>
    protected override void OnSetMenuFlag(MenuControlFlags.Type t, int v)
    {
        base.OnSetMenuFlag(t, v);
        if(circleMenu == null) return;
        circleMenu.FixTrinary = MenuControlFlags.Get(MenuControlFlags.Type.RingMenuControl) == 0;
    }


    /// <summary>
    /// 時間帯の状態を取得
    /// </summary>
    private void GetTimeSlotStatus()
    {
        // Reads the time slot once; the scene keeps this value for the rest of its life.
        timeSlotStatus = MyApplication.Instance.GetTimeSlotStatus();

        if (timeSlotStatus == Timezone.Night || timeSlotStatus == Timezone.Morning)
        {
            isSleep = false;
            if (isSleep)
            {
                ChangeSleepPanelView(true);
            }
        }

    }
    /// <summary>
    /// キャラが固定位置かの判定
    /// </summary>
    /// <returns></returns>
    private bool IsFixedCharacterPositionTime()
    {

        // Morning and Night are the slots where the character keeps a fixed position.
        return timeSlotStatus == Timezone.Morning || timeSlotStatus == Timezone.Night;
    }
    /// <summary>
    /// ディテールメニューモードをoffにして、通常モードに上書きする
    /// </summary>
    /// <param name="go"></param>
    private void SetDetailMenuMode(bool go)
    {

        // Does nothing while UnControllablePanel is active; otherwise sets detail mode and keeps
        // circleMenuMode and the circle menu opposite to it.
        var ctrlObj = GameObject.Find("ControlCanvas");
         var unControllablePanel = ctrlObj.transform.FindChild("UnControllablePanel");
        if(unControllablePanel.gameObject.activeSelf){
            return;
        }

        circleMenuMode    = !go;
        detailMenuMode    = go;
        circleMenu.SetActive(!go);
    }
    /// <summary>
    /// 時限解禁アイコンの表示切り替え
    /// </summary>
    private void ChangeIconVisible()
    {

        // enable starts true and is updated only when the callback reports that name. Because the
        // second pass reuses the variable, JewelBuyButton keeps the GokigenShop value unless
        // JewelShop is also reported.
        bool enable = true;
        Transform iconCanvas = GameObject.Find("IconCanvas").transform;
        Tutorial.Instance.ButtonVisibleSetup((name, en) => {
            if (name == "GokigenShop") {enable = en;}
        });

        iconCanvas.FindChild("GokigenButton").gameObject.SetActive(enable);


        Tutorial.Instance.ButtonVisibleSetup((name, en) => {
            if (name == "JewelShop") {enable = en;}
        });

        iconCanvas.FindChild("JewelBuyButton").gameObject.SetActive(enable);

    }



    private void OnDaydra()
    {
        // Sets home_position to 1 even when no scenario is found; with a scenario, the scene
        // changes to it through DaydraFader.
        if (MyApplication.Instance.IsStoppingInput) { onButtonClicked = false; return; };

        var scenarioType = ScenarioType.Daydra;
        var list = homeScenario.GetScenarioList(scenarioType);
        var scenario = homeScenario.FindPriorityScenario(list);
        MenuControlFlags.Set(MenuControlFlags.Type.home_position, 1);
        if (scenario != null)
        {
            onButtonClicked = false;

			DaydraFader.ChangeSceneToScenario(this, UsualDayUtility.GetScenarioEngine, scenario.Scenario.ScenarioTag, scenario.Scenario.ScenarioName, null, StoryKind.Daydra);
            return;

        }

        onButtonClicked = false;
    }
    /// <summary>
    /// ミニデートシナリオ再生処理
    /// </summary>
    private void OnMiniDate()
    {
        // Hides the home and switches the engine to the date script; if it cannot switch, the end
        // handler runs at once. On success the scenario end event is replaced, so the idle script
        // choice from OnStart no longer runs.
        if (MyApplication.Instance.IsStoppingInput) { usualDayUtil.isEventRunning = false; return; };

        onButtonClicked = true;

        HideAllMenu();
        isPlayingStoryScenario = true;
        if (!UsualDayUtility.GetScenarioEngine().SwitchScript(ScenarioMode.Date))
        {
            OnEndMiniDate();

            isCosAndPresent=false;
            onButtonClicked = false;
			return;
        }
		isHomeEvent = true;

		ScenarioSelector.SetScenarioEndEvent(() => {
			isCosAndPresent=false;
			OnEndMiniDate();			
		});
        onButtonClicked = false;
    }
    /// <summary>
    /// コスチュームのシナリオ再生処理
    /// </summary>
    private void OnCostume()
    {
        // Same flow as OnMiniDate with the costume script and OnEndCostume.
        if (MyApplication.Instance.IsStoppingInput) { usualDayUtil.isEventRunning = false; return; };

        onButtonClicked = true;

        HideAllMenu();
        isPlayingStoryScenario = true;
        if (!UsualDayUtility.GetScenarioEngine().SwitchScript(ScenarioMode.Costume))
        {

            OnEndCostume();

            isCosAndPresent=false;
            onButtonClicked = false;
			return;
        }
		isHomeEvent = true;
				ScenarioSelector.SetScenarioEndEvent(() => {
					OnEndCostume();
					isCosAndPresent=false;
				});

        onButtonClicked = false;
    }
    /// <summary>
    /// ミニデートのシナリオ終了処理
    /// </summary>
    private void OnEndMiniDate()
    {

        // Refreshes both badges, shows the home again in detail mode, resets
        // nochange_home_position to 0 and starts the Menu script; onButtonClicked stays set until
        // the end of this method.
        GameServer.Instance.RetrieveMailbox((mb) => {
            ShowMailBoxBatch(IconCanvas, true);
        },false);

        GameServer.Instance.GetMissionClearBadgeCount((res) => {
            ShowMissionBadge(IconCanvas);
        });

        onButtonClicked            =  true;
        isPlayingStoryScenario     =  false;
        ShowAllMenu();
        ClosedModalWindow();
        circleMenu.SetActive(false);
        SetDetailMenuMode(true);
        usualDayUtil.isEventRunning = false;

            needRequestHome = true;

            GrandMenu.Show(true);
            MenuControlFlags.Set(MenuControlFlags.Type.nochange_home_position, 0);
            ChangeIdleScript(UsualDayUtility.HomeScriptKind.Menu);
        onButtonClicked            =  false;
		isHomeEvent = false;
    }
    /// <summary>
    /// コスチュームのシナリオ終了処理
    /// </summary>
    private void OnEndCostume()
    {
        // Same steps as OnEndMiniDate for the costume scenario.
        GameServer.Instance.RetrieveMailbox((mb) => {
            ShowMailBoxBatch(IconCanvas, true);
        },false);
        
        GameServer.Instance.GetMissionClearBadgeCount((res) => {
            ShowMissionBadge(IconCanvas);
        });

        onButtonClicked            =  true;
        isPlayingStoryScenario     =  false;
                ShowAllMenu();

        ClosedModalWindow();


        circleMenu.SetActive(false);
        SetDetailMenuMode(true);
        usualDayUtil.isEventRunning = false;

            needRequestHome = true;

            GrandMenu.Show(true);

            MenuControlFlags.Set(MenuControlFlags.Type.nochange_home_position, 0);
            ChangeIdleScript(UsualDayUtility.HomeScriptKind.Menu);
        onButtonClicked            =  false;
		isHomeEvent = false;
    }
    private void OnSleep(){

    }
    /// <summary>
    /// キャラがスライドしている最中かどうか
    /// </summary>
    /// <returns></returns>
    private bool IsMovingCharacter()
    {
        return isMovingCharacter;
    }
    /// <summary>
    /// シナリオ中にキャラを中央位置に移動する処理
    /// </summary>
    /// <param name="onEnd"></param>
    private void CharacterMoveToCenter(Action onEnd)
    {
        // A second call while moving returns without calling onEnd. Otherwise the scenario
        // executor stops and the flag stays set until the engine reports the character at "C0".
        if (IsMovingCharacter())
        {
            return;
    }
        var engine                                  = UsualDayUtility.GetScenarioEngine();
        engine.StopScenarioExecutor();
        string                     trinary          = MyApplication.Instance.GetCurrentTrinaryName(99);
        string                     position         = "C0";
        isMovingCharacter = true;
        engine.CallOverCharacterForHome(trinary, position, () =>
        {
            isMovingCharacter = false;
            onEnd();
        });
    }
    /// <summary>
    /// ホーム画面で再生するスクリプトを変更する
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="afterInitialize"></param>
    private void ChangeIdleScript(UsualDayUtility.HomeScriptKind kind, bool afterInitialize = false)
    {
        // With afterInitialize true nothing changes; otherwise the kind is stored and the engine
        // switches script without reloading.
        if (!afterInitialize) {
            idleSequenceNo = kind;
            UsualDayUtility.GetScenarioEngine().SwitchScriptNoReload();
        }
    }

    /// <summary>
    /// ホーム画面の初期化が終わった際に呼ばれるメソッド
    /// </summary>
    public void OnEndInitializeHomeScript()
    {
        // Called from the scenario end events so taps work again after initialization.
        isMovingCharacter                               =  false;
    }
    /// <summary>
    /// 物語のシナリオ終了
    /// </summary>
    private void OnEndHomeStoryScenario()
    {
        // Shows the home in detail mode, then after RequestHome starts the Menu script and,
        // following a 1 s wait and 1 s fade-in, clears isEventRunning.
        ShowAllMenu();
        ClosedModalWindow();


        circleMenu.SetActive(false);
        SetDetailMenuMode(true);

        RequestHome(() =>
        {
            isPlayingStoryScenario = false;
            ChangeIdleScript(UsualDayUtility.HomeScriptKind.Menu);
            StartCoroutine(OnEndHomeStoryScenario2());
        });
    }
    IEnumerator OnEndHomeStoryScenario2()
    {
        yield return new WaitForSeconds(1.0f);
        ScreenFadeManager.Instance.FadeIn(1f, Color.black, () =>
        {
            usualDayUtil.isEventRunning = false;
        });
    }

    /// <summary>
    /// Evening maps to "twilight", and any value outside the four slots falls back to "afternoon".
    /// </summary>
    public string scenarioTimeZoneName(Timezone tz){

        switch (tz) {
        case Timezone.Morning: return "morning";
        case Timezone.Afternoon: return "afternoon";
        case Timezone.Evening: return "twilight";
        case Timezone.Night: return "night";
        }
        return "afternoon";
    }

    /// <summary>
    /// Fades to black, then switches the character in the circle menu, app and top bar, resets to
    /// circle mode and restarts the home script. The new script's start event fades back in,
    /// releases input, marks initialization done and checks the login bonus. Callers set
    /// prevtrinary to the new index right after this returns, so their value wins.
    /// </summary>
    private void StartChangeTrinaryAnimation(int trinaryIndex, float fadeOutDuration = 0.5f) {
        prevtrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
        ScreenFadeManager.Instance.FadeOutDelayTime = 0f;
        ScreenFadeManager.Instance.FadeOut(fadeOutDuration, Color.black, () =>
        {
            circleMenu.SetCurrentTrinaryIndex(trinaryIndex);
            MyApplication.Instance.SetCurrentTrinary(trinaryIndex);

            TopBarSc.topBarChange(trinaryIndex);

            detailMenuMode = false;
            ShowDetailMenu(false);
            GrandMenu.Show(true);
            circleMenu.SetActive(true);

            OnChangeTrinary(trinaryIndex, () => {
                ScreenFadeManager.Instance.FadeIn(1.0f, Color.black, () =>{
                    sheld.SetActive(false);
                    circleMenu.EnableAllTouches(!GrandCircleEnableSync);
                    BackbuttonLock = false;
                    charaChangeBusy = false;

        InHomeTutorialCheck();
        
                    HomeSceneScenario.isEndInitializeHome = true;
        
                    RequestHome(()=>{
                        showLoginBonus(false);
                    });
    
                });
            });
        });
    }


    /// <summary>
    /// Leaves detail mode and hides the menus, toponym image and candy control for a scenario.
    /// </summary>
    private void HideAllMenu() {
        SetDetailMenuMode(false);
        EnableAllMenu(false);
        circleMenu.SetActive(false);
        Transform back = usualDayUtil.GetObjectImage(UsualDayUtility.CanvasKind.Fixing, "ToponymImage").transform;
        back.gameObject.SetActive(false);
        back.FindChild("Toponyms/ToponymPositionImage").gameObject.SetActive(false);
        ChangeTimeSlotView(false);
        this.usualDayUtil.ShowCandyControl(false);
    }
    /// <summary>
    /// Undoes HideAllMenu except the circle menu, which stays hidden; callers choose the mode
    /// afterwards.
    /// </summary>
    private void ShowAllMenu() {
        EnableAllMenu(true);
        circleMenu.SetActive(false);
        ChangeTimeSlotView(true);
        DrawFixingObjectImage();
        this.usualDayUtil.ShowCandyControl(true);
    }
    /// <summary>
    /// Clears the initialization flag so IsReady stays false until the new script starts, and
    /// replaces both scenario events; onStart runs from the start event.
    /// </summary>
    private void OnChangeTrinary(int index, Action onStart = null) {
        HomeSceneScenario.isEndInitializeHome = false;




        idleSequenceNo = UsualDayUtility.HomeScriptKind.Initialize;
        UsualDayUtility.GetScenarioEngine().ResetScript();
        STAGE_OPEN_isAlready = false;
        ADVCmds.GetInstance().PauseScript(false);
        ScenarioSelector.SetScenarioStartEvent(() => {
            if (onStart != null) onStart();
        });
        ScenarioSelector.SetScenarioEndEvent(() => {

            
            OnEndInitializeHomeScript();
            ChangeIdleScript(UsualDayUtility.HomeScriptKind.Idle);
        });
        StartCoroutine(arrival.SetData(MyApplication.Instance.GetCurrentTrinaryName(99), timeSlotStatus));
    }

    private void ChangeTimeSlotView(bool status) {
    }

    private void ChangeSleepPanelView(bool status)
    {
        GetPanel("Panel").transform.FindChild("SleepPanel").gameObject.SetActive(status);
	}

    /// <summary>
    /// Cycles the trinary count 3, 4, 5 and back to 3, treating counts outside 3 to 5 as 5.
    /// Example: 4 becomes 5, 5 becomes 3, and 7 also becomes 3.
    /// </summary>
    public void OnClickChangeButton() {
        if (IsStoppingInput()) {
            return;
        }
        int trinaryCount = MyApplication.Instance.GetTrinaryCount();
        if (trinaryCount < 3 || trinaryCount > 5) {
            trinaryCount = 5;
        }
        if (trinaryCount != 5) {
            MyApplication.Instance.SetTrinaryCount(trinaryCount + 1);
        } else {
            MyApplication.Instance.SetTrinaryCount(3);
        }
        circleMenu.SetShortcutTrinary();
    }
    /// <summary>
    /// Debug menu mode uses the sandbox banner address; closing the web view resumes the home.
    /// </summary>
    public void OnClickBanner() {
		if (BelririxDebug.ShowDebugMenuMode) {
			AllHomeStops(true);
			GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation")
				.OpenUrl(HomeBannerUrlSdbx, () => {AllHomeStops(false);});
		}else{
			GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation")
				.OpenUrl(HomeBannerUrl, () => {AllHomeStops(false);});
		}
	}

    /// <summary>
    /// Gathers loading screens with reason Changechara and a detail type, paired with every detail
    /// whose character matches the target's id or full name and whose chapter range contains the
    /// current chapter, bounds included. Example: 2 screens and 3 matching details give 6 pairs,
    /// and Random.Range(0, 6) picks 0 to 5. With no screens or no pairs, an empty panel tag is set.
    /// </summary>
    public void SetChangeTrinaryLoadingScreen(int trinaryIndex) {
        var loadingScreens = LoadingScreen.All();
        IEnumerable<LoadingScreen> all = loadingScreens.Where(ls => ls.Reason == SceneType.Changechara);
        if (all.Count() == 0) {
            ScreenFadeManager.Instance.SetLoadingPanel("");
            return;
        }
        // The index reads NameUtil.GetCids(), so an index outside that list throws.
        var cid = NameUtil.GetCids()[trinaryIndex];
		var fullname = NameUtil.GetFullName(cid);
        List<KeyValuePair<LoadingScreen, LoadingDetail>> screens = new List<KeyValuePair<LoadingScreen, LoadingDetail>>();
        foreach (var ls in all) {
            if (string.IsNullOrEmpty(ls.DetailType)) {
                continue;
            }
			Func<LoadingDetail, bool> match = ld => (ld.Character == cid || ld.Character == fullname) && MyApplication.Instance.GetCurrentChapter() >= ld.ChapterLow && MyApplication.Instance.GetCurrentChapter() <= ld.ChapterMax;
            IEnumerable<LoadingDetail> details = LoadingDetail.All().Where(match);
            foreach (var ld in details) {
                screens.Add(new KeyValuePair<LoadingScreen, LoadingDetail>(ls, ld));
            }
        }
        if (screens.Count == 0) {
            ScreenFadeManager.Instance.SetLoadingPanel("");
            return;
        }

        var id = UnityEngine.Random.Range(0, screens.Count());
        var set = screens.ElementAt(id);
        ScreenFadeManager.Instance.SetLoadingPanel(set.Key.Tag);
        ScreenFadeManager.Instance.SetLoadingPanelDetail(set.Key, set.Value);
    }


    /// <summary>
    /// Same selection as SetChangeTrinaryLoadingScreen, but for Chapter screens and the current
    /// character.
    /// </summary>
    public void SetChapterChangeLoadingScreen(int toChapter) {

        var loadingScreens = LoadingScreen.All();
        IEnumerable<LoadingScreen> all = loadingScreens.Where(ls => ls.Reason == SceneType.Chapter);
        if (all.Count() == 0) {
            ScreenFadeManager.Instance.SetLoadingPanel("");
            return;
        }
        var cid = MyApplication.Instance.GetCurrentCharacterObject().Character.Cid;
		var fullname = NameUtil.GetFullName(cid);
        List<KeyValuePair<LoadingScreen, LoadingDetail>> screens = new List<KeyValuePair<LoadingScreen, LoadingDetail>>();
        foreach (var ls in all) {
            if (string.IsNullOrEmpty(ls.DetailType)) {
                continue;
            }
			Func<LoadingDetail, bool> match = ld => (ld.Character == cid || ld.Character == fullname) && MyApplication.Instance.GetCurrentChapter() >= ld.ChapterLow && MyApplication.Instance.GetCurrentChapter() <= ld.ChapterMax;
            IEnumerable<LoadingDetail> details = LoadingDetail.All().Where(match);
            foreach (var ld in details) {
                screens.Add(new KeyValuePair<LoadingScreen, LoadingDetail>(ls, ld));
            }
        }
        if (screens.Count == 0) {
            ScreenFadeManager.Instance.SetLoadingPanel("");
            return;
        }

        var id = UnityEngine.Random.Range(0, screens.Count());
        var set = screens.ElementAt(id);
        ScreenFadeManager.Instance.SetLoadingPanel(set.Key.Tag);
        ScreenFadeManager.Instance.SetLoadingPanelDetail(set.Key, set.Value);
    }

	/// <summary>
	/// Pauses or resumes the script and turns the stage camera off or on when that object exists.
	/// </summary>
	private void AllHomeStops(bool tf){

		BranoTo.ADVCmds.GetInstance().PauseScript(tf);

		var bc = GameObject.Find("stage_0(Clone)/cam_bc");
		if(bc){
			GameObject.Find("stage_0(Clone)/cam_bc").GetComponent<Camera>().enabled = !tf;
		}
	}

	/// <summary>
	/// Pauses the home while the information page is open; onclose runs after the home resumes.
	/// </summary>
	private void showInformationWindow(Action onclose){

		PlayBgm("M12",true);
		AllHomeStops(true);
		if (BelririxDebug.ShowDebugMenuMode) {
			AllHomeStops(true);
			GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation")
				.OpenUrl(InformationUrlSdbx, () => {AllHomeStops(false); onclose();});
		}else{
			GetSceneBehaviour<BaseScene>().GetWebView("Information NEWS.", "拡張少女系トライナリー新着運営情報", "WebView_Infomation")
				.OpenUrl(InformationUrl, ()=>{ AllHomeStops(false); onclose();});
		}
	}



    /// <summary>
    /// true shows the area and starts a banner load only when none is running. false waits for
    /// server calls, stops the load and hides the area; clearing banCo lets the next true start a
    /// fresh load.
    /// </summary>
    private IEnumerator setBanner(bool tf){
        if(tf){

         Panel_BannerArea.gameObject.SetActive(tf);



        if(banCo==null){
            ban = Panel_BannerArea.GetComponent<Banner>();
        	banCo = StartCoroutine(ban.loadBanner());
        }
        }else {
            // wait
            while (GameServer.Instance.busy()) { yield return null; }
            if (banCo != null) {
        	    StopCoroutine(banCo);
            }
            Panel_BannerArea.gameObject.SetActive(tf);
            banCo = null;
        }
    }

    

    /// <summary>
    /// Posts a friend list request and counts friends in Applied status. A non-zero count queues an
    /// info bar message whose click opens the main menu; zero clears it; a failed request changes
    /// nothing. The request runs through a coroutine over the future's enumerator.
    /// </summary>
    private void getFriendList() {



        var x = Belririx.Api.Net.Friend.List.Post(
            new Belririx.Api.Net.Friend.List.Request());

        x.SetCallback((Future<Belririx.Api.Net.Friend.List.Response> future) => {

            if (!future.HasException) {
				var res = future.Result;
				var count = res.Friends.Count(friend => friend.Status == Belririx.Masterdata.Friend.Status.Applied);
				if (count != 0) {
					setInfobarStatus(string.Format("{0}件のフレンド承認待ちがあります。", count), () => GrandMenu.OnSelectMenuHook(SceneType.Homemenu));
				}else{

					setInfobarStatus(null, null); 
				}
			}
        });


        StartCoroutine(x.GetEnumerator());
    }



    /// <summary>
    /// Called every frame while text is pending, so old listeners are removed before the new one is
    /// added; clicking clears the text and runs the stored action.
    /// </summary>
    private void infoBarOpen(string words){
        infoBar.Find("Text").GetComponent<Text>().text = words;
        Button btn = infoBar.GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(()=>{
            infobarWords = null;
            PlaySeTag("Cancel");
            infoBar.gameObject.SetActive(false);
            if (infobarAction!=null) {
                infobarAction();
            }
        });
        infoBar.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null word also hides the bar at once; otherwise OnUpdate shows it when the home allows.
    /// </summary>
    private void setInfobarStatus(string word, System.Action act){
        infobarWords = word;
        infobarAction = act;
        if (word==null) {
            infobarActive (false);
        }
    }

    /// <summary>
    /// Only hides the bar; showing is left to OnUpdate, which reopens it while text is pending.
    /// </summary>
    private void infobarActive(bool tf){

        if (!tf){
            infoBar.gameObject.SetActive(false);
        }
    }

}
