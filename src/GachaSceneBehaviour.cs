/*
 * Runs the gacha screen: opens modal dialogs whose buttons are wired per DialogKind, opens legal
 * notice pages and per-gacha description pages in a web view, plays BGM, and handles the hardware
 * back button. It also refreshes the acquired clan ID list from the server and checks whether the
 * clan deck count exceeds the application limit. It toggles the home screen's background, camera,
 * canvas and menu toggles while the gacha screen is shown over it. Several static fields (isHome,
 * sceneKind, nowPerformance and the menu callbacks) hold state shared beyond one instance. OnStart
 * must run before showHomeCameraAndCanvas, because it caches the canvas and camera that method
 * toggles.
 */
#pragma warning disable 0067
#pragma warning disable 0414
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BranoTo;
using Entity;
using Belririx;
using Util;

public class GachaSceneBehaviour : BaseScene {

    /* 定数 */

    public enum ShortCutKind
    {
        Shop,
        Gacha,
        Clan,
        Point,
        Jewel,
        Candy,
    };
    public enum SceneKind
    {
        Home,
        Spiritual
    }
    /// <summary>
    /// Chooses both the prefab and the button wiring in DrawDialogMassage; NoticeInfo has no wiring
    /// case and keeps the prefab's own buttons.
    /// </summary>
    public enum DialogKind
    {
        ClanOver, //クラン上限
        WantJewel, //ジュエル不足
        WantPoint, //CP不足
        ClanPConfirmation,	/* クランポイントで引く時の確認 */
        ClanPFreeConfirmation,  //CP不足で無料引きができる建前
        Confirmation,	/* ジュエルで引く時の確認 */
        ClanWaku,
        NormalInfo,           //警告、オプション
        NoticeInfo,           //警告ダイアログ
        Store1,		/* お店へ移動してもよろしいですか？ */
        Store2,		/* お店へ移動！ */
    }
    
    /* メモ */
    public GrandMenu GrandMenu;
    Option option;

    CommonWindow.ShopWindow shopWindow;
    CommonWindow.ClanGachaWindow gachaWindow;
    CommonWindow.ClanMenuWindow clanWindow;
    CommonWindow.Dialog dialogWindow;

    public static Action<Action> onClickMenu;
    public static Action onCloseMenu;
    public static Action<Action> onClickClan;
    public static Action onCloseClan;

    public static bool StartGachaWindow = true;
    public GameObject GachaWindow;
    /// <summary>
    /// URL templates in which "$ID$" is replaced by the gacha ID; the second one is used while the
    /// debug menu mode is on.
    /// </summary>
    public string GachaDescriptionUrl;
    public string GachaDescriptionUrlSdbx;

    /// <summary>
    /// Loading indicator that GachaCutin switches off once a cutin animation has started.
    /// </summary>
    public GameObject loadingObject;

    public static SceneKind sceneKind;
    //演出を実行中
    public static bool nowPerformance;


    /// <summary>
    /// Cached because GameObject.Find does not return inactive objects; once showHomeBackground
    /// hides these, the cached references are the only way to show them again.
    /// </summary>
    private GameObject homeBackground;
    private GameObject homeStage0;
    private GameObject canvas;
    private GameObject mainCamera;
    // 待機関連
    Waiter waiter = new Waiter();
    /// <summary>
    /// Scene passed to ChangeScene when the back button takes its default action.
    /// </summary>
    Belririx.Masterdata.Scenario.SceneType scene = Belririx.Masterdata.Scenario.SceneType.Both;

    // クランデッキ
    public ClanDecks clanDecks = new ClanDecks();

    // 今クラン上限か
    public bool hasClanCountOver = false;

    public override string GetBgmName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Static, so the value outlives a single scene instance; it is read and written through
    /// SetIsHome and GetIsHome.
    /// </summary>
    static bool isHome = true;

    /// <summary>
    /// Caches the canvas and main camera that showHomeCameraAndCanvas later toggles.
    /// </summary>
    protected override void OnStart() {
        setupHomeCameraAndCanvas();
    }

    /// <summary>
    /// Back-button handler. It is ignored while the main menu is open. During the tutorial
    /// (tutorial_flag below 10) it shows a notice and stops, unless nowPerformance is set; for
    /// example, stage 5 with nowPerformance false gives the notice. Otherwise any pending
    /// HardButtonAction runs once, and then the default action may follow.
    /// </summary>
    void onClickHardButton()
    {
        Debuglogger.Log("###################EXEC GACHA 1");
        // メインメニューが表示されているとき無効
        if (CommonWindow.MainMenuWindow.isMainmenuOpen)
            return;

        Debuglogger.Log("###################EXEC GACHA 2");
        // チュートリアル中に表示すると困るので、メッセージを出して終了
        int tutorialStage = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
        if (tutorialStage < 10 && !nowPerformance)
        {
            // The notice uses sort order 100, so it sits above dialogs drawn at the default order
            // of 16.
            this.DrawDialogMassage("チュートリアル中は\n戻るボタンは使えません。", DialogKind.NoticeInfo, () => { }, () => { this.PlaySeTag("Cancel"); }, () => { this.PlaySeTag("Cancel"); }, "DialogOpen", null, 100);
            return;
        }

        Debuglogger.Log("###################EXEC GACHA 3");
        if (CommonWindow.MainMenuWindow.isMainmenuOpen)
            return;

        Debuglogger.Log("###################EXEC GACHA 3.5");
        // Pending actions run only while no ADV hard-button handler is active.
        if (ADVCmds.isADVHardButtonActive == false)
        {
            Debuglogger.Log("###################EXEC GACHA 4");
            // アクションがあったら呼んで、なくなるまでループ（中で新しいアクションかけるため）
            if (HardButtonAction != null)
            {
                // The field is cleared before the call, so the action can register a new
                // HardButtonAction for the next press without having it wiped afterwards.
                var local = HardButtonAction;
              HardButtonAction = null;
                Debuglogger.Log("###################EXEC GACHA 5");
                local();
            }
        }
        
        // Checked whether or not a pending action just ran: plays the cancel sound, closes any
        // modal window, then changes scene over 0.5 s.
        if (HardButtonDefaultAction)
        {
            PlaySeTag("Cancel");

            if (HasModalWindow())
            {
                ClosedModalWindow();
            }

            ChangeScene(scene, 0.5f);
        }
    }
        

    // クランデッキの一覧を取得する初期化コルーチン
    public IEnumerator isLimitHasClan(Action onEnd = null)
    {
        // Polls once per frame until the deck list is ready; if it never becomes initialized,
        // onEnd is never called.
        while (!this.clanDecks.Initialized)
        {
            yield return null;
        }

        var clanSetList = this.clanDecks.GetClanList();

        List<Belririx.Api.Models.Clan.ClanObject> clanObject = clanSetList;

        int clanCount = clanObject.Count();

        int maxClanCount = MyApplication.Instance.ClanMaxCount;

        // Only a strict excess sets the flag: with a limit of 100, 101 clans gives true and
        // exactly 100 gives false. Either branch waits one frame before onEnd runs.
        if (clanCount > maxClanCount)
        {
            this.hasClanCountOver = true;
            yield return null;
        }
        else
        {
            this.hasClanCountOver = false;
            yield return null;
        }
        if (onEnd != null)
        {
            onEnd();
        }   
    }

    //HTTP通信でplayerのデータを更新
    void playerDataUpdata()
    {
        Belririx.GameServer.Instance.RetrievePlayerInfo();
    }


    /// <summary>
    /// Opens the commercial transactions notice in the standard web view; debug menu mode switches
    /// to a different host.
    /// </summary>
    public void OnClickShyoutorihikiButton()
    {
        PlaySeTag("GachaInfo");

        if (BelririxDebug.ShowDebugMenuMode)
        {
            GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard")
                .OpenUrl("http://203.0.113.10/kiyaku/tokushohou.html");
        }
        else
        {
            GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard")
                .OpenUrl("https://terms.example/kiyaku/tokushohou.html");
        }
        return;
    }
    /// <summary>
    /// Same flow as the previous handler, for the payment services notice.
    /// </summary>
    public void OnClickShikinkessaiButton()
    {
        PlaySeTag("GachaInfo");

        if (BelririxDebug.ShowDebugMenuMode)
        {
            GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard")
                .OpenUrl("http://203.0.113.10/kiyaku/kessaihou.html");
        }
        else
        {
            GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard")
                .OpenUrl("https://terms.example/kiyaku/kessaihou.html");
        }
        return;
    }
    /// <summary>
    /// Builds the description URL by replacing "$ID$" with the gacha ID, e.g. 42 turns ".../$ID$"
    /// into ".../42". In debug menu mode the GachaDescriptionUrlSdbx template replaces the result.
    /// </summary>
    public void OnClickDescriptionButton(int gacyaid)
    {
        PlaySeTag("GachaInfo");
        string Url = GachaDescriptionUrl.Replace("$ID$", gacyaid.ToString());
        if (BelririxDebug.ShowDebugMenuMode)
        {
            Url = GachaDescriptionUrlSdbx.Replace("$ID$", gacyaid.ToString());
        }
        GetWebView("GACHA Information", "ガチャイベント概要/排出確率情報", "WebView_Infomation")
                .OpenUrl(Url);

    }
    /// <summary>
    /// Reads the option data on every call, so the current BGM volume applies; the track path is
    /// "BGM/" plus the given name.
    /// </summary>
    public void SetBgm(string bgmName)
    {
        option = MyApplication.Instance.GetOptionData();

        PlayBgm("BGM/" + bgmName,option.BgmVolume, true, false);
    }
    
    /**
     * メッセージウィンドウを表示
     */
    public void DrawDialogMassage(string msg, DialogKind kind, Action left, Action right, Action center, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null,int sortOrder = 16)
    {
        // Builds the dialog in two stages. The switch below picks the prefab, an optional image
        // key and the button kind, and the component is then added and made. Button events are
        // attached later in OnStartHook, which looks up PicArea under the dialog's Panel when it
        // runs.
        string prefab = null;
        Transform picArea = null;
        // Stays Auto unless a case below sets Ok or OkCancel.
        var kindOk = CommonWindow.Dialog.Kind.Auto;
        string imageKey = string.Empty;
        switch (kind)
        {
        //クランが満タンの場合表示
        case DialogKind.ClanOver: prefab = ("Dialog_NoticeCuranOverforGacha"); break;
        //ジュエルが足りない時表示
        case DialogKind.WantJewel: prefab = ("Dialog_NoticeShortageJewel"); break;
        //CPが足りない時表示
        case DialogKind.WantPoint: prefab = ("Dialog_NoticeShortageClanP"); kindOk = CommonWindow.Dialog.Kind.Ok; break;
        //ジュエルで引くダイアログ
        case DialogKind.Confirmation: prefab = ("Dialog_Info_Jewel"); break;
        //CPで引くダイアログ
        case DialogKind.ClanPConfirmation: prefab = ("Dialog_Info_ClanP"); break;
        //CPで無料を引くダイアログ
        case DialogKind.ClanPFreeConfirmation: prefab = ("Dialog_ConfirmUseGacha"); imageKey = "Img_ChiharuInfo"; break;
        //ラインナップを見るダイアログ
        case DialogKind.ClanWaku: prefab = ("Dialog_Info_Waku"); break;

        case DialogKind.NormalInfo: prefab = ("Dialog_Information"); kindOk = CommonWindow.Dialog.Kind.OkCancel; break;
        case DialogKind.NoticeInfo: prefab = ("Dialog_Notice"); kindOk = CommonWindow.Dialog.Kind.Ok; break;

        case DialogKind.Store1:
            {
                    // A stored navigator value of "erika" selects an alternate Store prefab; any
                    // other value, including the default, uses the plain prefab.
                    var navigatorname = MyApplication.Instance.GetPlayerVariable("navigator", "chiharu");
                    prefab = (navigatorname == "erika") ? "Dialog_Store1_erika" : ("Dialog_Store1");
                    kindOk = CommonWindow.Dialog.Kind.OkCancel;
            }
            break;
        case DialogKind.Store2:
            {
                    var navigatorname = MyApplication.Instance.GetPlayerVariable("navigator", "chiharu");
                    prefab = (navigatorname == "erika") ? "Dialog_Store2_erika" : ("Dialog_Store2");
                    kindOk = CommonWindow.Dialog.Kind.Ok;
            }
            break;
        default: prefab = ("Dialog_ConfirmUseGacha"); break;
        }

        if (prefab == null)
            return;

        // Each call adds a new Dialog component to this GameObject and overwrites dialogWindow
        // with it.
        dialogWindow = gameObject.AddComponent<CommonWindow.Dialog>();
        dialogWindow.SetSortOrder(sortOrder);
        dialogWindow.Make(kindOk, prefab, imageKey, msg, setag, OptionParam);
        dialogWindow.OnStartHook = () =>
        {
            picArea = dialogWindow.GetPanel("Panel").FindChild("PicArea");
            switch (kind)
            {
            case DialogKind.ClanOver:
                // Selection 1 runs center and selection 2 runs right; cancel runs left only when
                // it is non-null.
                dialogWindow.SetSelectEvent((n) =>
                {
                    if (n == 1)
                        center();
                    //クラン整理へ
                    if (n == 2)
                        right();
                });
                dialogWindow.SetCancelEvent(() =>
                {
                    if(left != null)
                        left();
                });
                break;
            // For two-button kinds, right is bound to Yes, and No and cancel both go to center;
            // left is not used.
            case DialogKind.Confirmation:
            case DialogKind.ClanPConfirmation:
            case DialogKind.ClanPFreeConfirmation:
                picArea.FindChild("RightButton").gameObject.SetActive(true);
                picArea.FindChild("LeftButton").gameObject.SetActive(true);
                picArea.FindChild("CenterButton").gameObject.SetActive(false);
                dialogWindow.SetYesEvent(right);
                dialogWindow.SetNoEvent(center);
                dialogWindow.SetCancelEvent(center);
                break;
            case DialogKind.WantJewel:
                picArea.FindChild("RightButton").gameObject.SetActive(true);
                picArea.FindChild("LeftButton").gameObject.SetActive(true);
                picArea.FindChild("CenterButton").gameObject.SetActive(false);
                dialogWindow.SetYesEvent(right);
                dialogWindow.SetNoEvent(center);
                dialogWindow.SetCancelEvent(center);
                break;
            // Single-button kinds show only the center button and bind OK to center when one is
            // given.
            case DialogKind.WantPoint:
                picArea.FindChild("RightButton").gameObject.SetActive(false);
                picArea.FindChild("LeftButton").gameObject.SetActive(false);
                picArea.FindChild("CenterButton").gameObject.SetActive(true);
                if (center != null)
                    dialogWindow.SetOkEvent(center);
                break;
            case DialogKind.Store2:
                picArea.FindChild("RightButton").gameObject.SetActive(false);
                picArea.FindChild("LeftButton").gameObject.SetActive(false);
                picArea.FindChild("CenterButton").gameObject.SetActive(true);
                if (center != null)
                    dialogWindow.SetOkEvent(center);
                break;
            case DialogKind.Store1:
                picArea.FindChild("RightButton").gameObject.SetActive(true);
                picArea.FindChild("LeftButton").gameObject.SetActive(true);
                picArea.FindChild("CenterButton").gameObject.SetActive(false);
                dialogWindow.SetYesEvent(right);
                dialogWindow.SetNoEvent(center);
                dialogWindow.SetCancelEvent(center);
                break;
            case DialogKind.ClanWaku:
                picArea.FindChild("RightButton").gameObject.SetActive(true);
                picArea.FindChild("LeftButton").gameObject.SetActive(true);
                picArea.FindChild("CenterButton").gameObject.SetActive(false);
                dialogWindow.SetYesEvent(right);
                dialogWindow.SetNoEvent(center);
                dialogWindow.SetCancelEvent(center);
                break;
            case DialogKind.NormalInfo:
                picArea.FindChild("RightButton").gameObject.SetActive(true);
                picArea.FindChild("LeftButton").gameObject.SetActive(true);
                picArea.FindChild("CenterButton").gameObject.SetActive(false);
                dialogWindow.SetYesEvent(right);
                dialogWindow.SetNoEvent(center);
                dialogWindow.SetCancelEvent(center);
                break;
            default:
                break;
            }
        };
    }
    
    /**
     * メニュー系Canvas中のGrandMenuを操作可能に変更
     */
    public void ChangeGrandMenuEnable(bool sts)
    {
        // Returns quietly when the menu canvas is absent. Otherwise all six toggles under
        // Panel/Buttons get the same interactable state.
        var cvsObj = GameObject.Find("GrandMenuCanvas");
        if (cvsObj == null)
            return;

        var panel = cvsObj.transform.FindChild("Panel/Buttons");
        var b = panel.FindChild("Home").GetComponent<Toggle>();
        b.interactable = sts;
        b = panel.FindChild("Story").GetComponent<Toggle>();
        b.interactable = sts;
        b = panel.FindChild("Gacha").GetComponent<Toggle>();
        b.interactable = sts;
        b = panel.FindChild("Shop").GetComponent<Toggle>();
        b.interactable = sts;
        b = panel.FindChild("Curan").GetComponent<Toggle>();
        b.interactable = sts;
        b = panel.FindChild("Menu").GetComponent<Toggle>();
        b.interactable = sts;

    }

    //クランID更新
    public void UpdateGetClanIdList()
    {
        // Requests the acquired clan IDs. The coroutine started below drives the request, and the
        // callback stores the list in MyApplication. On error the callback only logs, leaving the
        // stored list as it was.
        var future = Belririx.Api.Net.Clan.Acquired.Post(new Belririx.Api.Net.Clan.Acquired.Request());

        future.SetCallback(
            (future2) =>
            {
                if (future2.HasException)
                {
                    // サプレス
                    Debuglogger.LogError("Clan Acquired Post Error");
                    return;
                }

                var result = future2.Result;
            
                MyApplication.Instance.SetGetClanIdList(result.ClanIds.ToList());

            });

        StartCoroutine(future.GetEnumerator());
    }


    /**
    * アタッチ処理
    */
    public void SetGameObject(GameObject window) 
    {
        GachaWindow = window;
    }
    /**
    * ゲームオブジェクト取得
    */
    public GameObject GetGameObject()
    {
        return GachaWindow;
    }

    public static void SetIsHome(bool isHome)
    {
        GachaSceneBehaviour.isHome = isHome;
    }

    public static bool GetIsHome()
    {
        return GachaSceneBehaviour.isHome;
    }

    /// <summary>
    /// Hands the waiter a predicate that becomes true once the scene is ready and a GameObject with
    /// the given name exists; the waiter decides when endFunc runs.
    /// </summary>
    private void StartWait(string objectName, Action endFunc)
    {
        Func<bool> isOpen = () =>
        {
            if (IsReady() && GameObject.Find(objectName) != null)
            {
                return true;
            }
            return false;
        };

        waiter.StartWait(isOpen, endFunc);
    }
    
    /// <summary>
    /// Finds and caches the background canvas and stage, then shows or hides them; the stage is
    /// switched only through its cam_bc camera. It also toggles loadingStandard on the
    /// HomeSceneBehaviour of the SceneBehaviour object, so that object must exist.
    /// </summary>
    public void showHomeBackground(bool tf)
    {
        var b = GameObject.Find("BackgroundCanvas");
        var s = GameObject.Find("stage_0(Clone)");
        if (b != null)
        {
            homeBackground = b;
        }
        if (s != null)
        {
            homeStage0 = s;
        }
        if (homeBackground != null)
        {
            homeBackground.SetActive(tf);
        }
        if (homeStage0 != null)
        {
            homeStage0.transform.Find("cam_bc").GetComponent<Camera>().enabled = tf;
        }
        var scene = GameObject.Find("SceneBehaviour");
        var sceneScript = scene.GetComponent<HomeSceneBehaviour>();
        sceneScript.loadingStandard.SetActive(tf);
    }

    private void setupHomeCameraAndCanvas()
    {
        canvas = GameObject.Find("Canvas");
        mainCamera = GameObject.Find("Main Camera");
    }

    /// <summary>
    /// Relies on OnStart having cached canvas and mainCamera. It toggles them together with the
    /// Background sibling found under panel's parent.
    /// </summary>
    public void showHomeCameraAndCanvas(bool tf, Transform panel) {
        //ぐだぐだガチャ画面とホーム画面カメラ並行出力対策でガチャ画面タップ時にホーム画面カメラを出す。
        var homeBackground = panel.parent.Find("Background");
        homeBackground.gameObject.SetActive(tf);

        canvas.SetActive(tf);
        mainCamera.GetComponent<Camera>().enabled = tf;
    }
}
