/*
 * Runs the pre-battle setup screen. The player picks a battle from a list of cloned bars, then
 * picks a helper friend, then passes a deck and start check, with an optional reward panel, before
 * control goes to the battle logic. The private phase field records which step is shown, and
 * showMainBattle reads it to choose between the main and special lists. Back navigation stashes
 * the global hard-button action and installs a step-specific one; each back handler restores the
 * previous one with prevHardButton. Initialize must finish before IsReady reports true, and it can
 * jump straight to friend choice when a scene argument names a battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belririx;
using Belririx.Api.Models.Friend;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Util;

public class BattleSetupSceneBehaviour : BaseScene
{
    /// <summary>
    /// Panels for each setup step. The show helpers hide Panel_loading whenever they show one of
    /// these, so the loading cover never sits over a visible step.
    /// </summary>
    public Transform Panel_00_BattleStart_Check;
    public Transform Panel_01_Friend_Choice;
    public Transform Panel_02_SpecialBattle;
    public Transform Panel_03_MainBattle;
    public Transform Panel_04_Battle_Information;
    public Transform Panel_05_HOUSHU;
    public Transform Panel_loading;
    public Transform Panel_BannerArea;
    public Transform Panel_BannerArea2;
    public Panel_BOX Panel_BOX;
    public Text ActLeftTime;
    public Text ActNow;
    public Text ActMax;
    public Text PlayerName;
    public Text PlayerLevel;
    public Text TimeNow;
    public Text BatteryLife;
    public Text Location;
    public Image ActProgress;
    public Image ActOver;
    public Image PlayerExpProgress;
    public Button backButton;
    public Text ExpNumb;
    public GameObject loading;
    public string BattleInfoUrl;
    public GrandMenu GrandMenu;
    public Transform[] MainMenuTrinaryImage;
    public Transform[] SpecialMenuTrinaryImage;
    /// <summary>
    /// The Off buttons toggle their mode. The matching On transforms are overlays that stay active
    /// while the mode is enabled, kept in step with AppData by initAutoAndHighspeed and the two
    /// click handlers.
    /// </summary>
    public Button buttonAutoBattleOffSetup;
    public Transform transformAutoBattleOnSetup;
    public Button buttonHighSpeedBattleOffSetup;
    public Transform transformHighSpeedBattleOnSetup;
    public string AboutSpecialBattleUrl = "https://www.game-publisher.example/";

    /// <summary>
    /// Deck data handed to BattleStartCheck. It is loaded in Initialize and replaced by the deck
    /// read back from the clan menu window when that window closes.
    /// </summary>
    ClanDecks clanDecks = new ClanDecks();
    /// <summary>
    /// Master-data battle picked from a bar, the info button or the scene argument; the start
    /// check, the battle logic and the reward panel all read it.
    /// </summary>
    Belririx.Masterdata.Battle.Battle selectedBattle;
    /// <summary>
    /// Helper picked in friend choice; it is null when no candidate was found and the player goes
    /// on alone.
    /// </summary>
    FriendPlayerObject choicedFriend;
    /// <summary>
    /// Set when Initialize entered from a battle id argument. Back from friend choice or from the
    /// start check then leaves for HomeStory instead of returning to the battle list.
    /// </summary>
    bool fromStoryMenu;
    /// <summary>
    /// While false, the reward info button on the start-check panel returns at once and does
    /// nothing.
    /// </summary>
    bool enableButton = true;
    /// <summary>
    /// Set when the clan menu is opened from this scene; being static, it is shared across
    /// instances and outlives this scene object.
    /// </summary>
    public static bool GotoCuranMenufromBattleSetup;

    /// <summary>
    /// Current setup step. makeBattleBar and showMainBattle pick the main or special list from it,
    /// so it must be NormalBattleSelect or SpecialBattleSelect before bars are built or the list is
    /// shown.
    /// </summary>
    enum Phase
    {
        UnInitialized,
        NormalBattleSelect,
        SpecialBattleSelect,
        FriendChoice,
        DeckCheck,
        BattleInfo
    }
    /// <summary>
    /// Display name passed to BattleStartCheck.Setup; filled only from the second element of the
    /// scene argument.
    /// </summary>
    string battleName;
    // ボタン一覧作成に使用
    Phase phase = Phase.UnInitialized;
    /// <summary>
    /// Display label per area. makeBattleBar indexes this directly, so an area missing here throws
    /// KeyNotFoundException while the bar is being built.
    /// </summary>
    private Dictionary<BattleAreaType, string> areaName
         = new Dictionary<BattleAreaType, string>() {
                    { BattleAreaType.OuterLayer, "表層"},
                    { BattleAreaType.DeepLayer, "深層"},
                    { BattleAreaType.Special1, "初級"},
                    { BattleAreaType.Special2, "中級"},
                    { BattleAreaType.Special3, "上級"},
                    { BattleAreaType.Week1, "月曜限定" },
                    { BattleAreaType.Week2, "火曜限定" },
                    { BattleAreaType.Week3, "水曜限定" },
                    { BattleAreaType.Week4, "木曜限定" },
                    { BattleAreaType.Week5, "金曜限定" },
                    { BattleAreaType.Week6, "土曜限定" },
                    { BattleAreaType.Week7, "日曜限定" }
        };
        /// <summary>
        /// Supplies no BGM name of its own for this scene.
        /// </summary>
        public override string GetBgmName()
    {
        return null;
    }

        /// <summary>
        /// Clones the hidden template Panel_SPBattleBase inside the active list's scroll content
        /// and fills it for one battle. Main bars show the level (left out when chap is 0), the
        /// area label and the act number. Special bars show a weekday label for Week1 to Week7
        /// areas and a generic event title otherwise. Both kinds wire the bar to
        /// onClickBattleButton and the optional Panel_i to the reward panel.
        /// </summary>
        void makeBattleBar(int chap, string text,
                                   BattleAreaType area,
                                   TaggedInt32<BattleTag> battleId,
                                   int act)
    {
		var panel = (phase == Phase.NormalBattleSelect) ? Panel_03_MainBattle : Panel_02_SpecialBattle;
		var content = panel.FindChild("Scroll View/Viewport/Content");

        // The template lives in the same content it is cloned into. The clone is activated,
        // reparented, and given a local scale of one, because SetParent keeps world scale by
        // default.
        var _panel_obj = Instantiate(content.FindChild("Panel_SPBattleBase")) as Transform;
        _panel_obj.gameObject.SetActive(true);
        _panel_obj.SetParent(content);
        _panel_obj.localScale = Vector3.one;


        var Panel_SPBattle = _panel_obj.FindChild("Panel_SPBattle/Panel_SPBattle");
		if(phase == Phase.NormalBattleSelect)
		{
			if(chap!=0)
			{
                SetText(Panel_SPBattle.FindChild("Text_Title_a"), string.Format("Lv.{0}", chap));
			}
            SetText(Panel_SPBattle.FindChild("Text_Title_b"), string.Format("{0}", areaName[area]));
            SetText(Panel_SPBattle.FindChild("Text_Title_Num"), string.Format("{0}", act));

            SetText(Panel_SPBattle.FindChild("Text_contents"), text);
            int _trinaryIndex = MyApplication.Instance.GetCurrentTrinaryIndex();
            Transform ImageTritransform = Panel_SPBattle.FindChild("Image_SPBattle");
            // Children Image_0 to Image_4 must exist. For example, trinary index 2 leaves only
            // Image_2 active, and an index outside 0 to 4 hides all five.
            for (int i = 0; i < 5; i++)
            {
                ImageTritransform.FindChild("Image_" + i).gameObject.SetActive(i == _trinaryIndex);
            }
        }
		else
		{
            // 週ごとの文字を追加する
            if (area >= BattleAreaType.Week1 && area <= BattleAreaType.Week7)
            {
                SetText(Panel_SPBattle.FindChild("Text_Title"), string.Format("{0}バトル ACT: {1}", areaName[area], act));
            }
            else
            {
                SetText(Panel_SPBattle.FindChild("Text_Title"), string.Format("期間限定イベントバトル ACT: {0}", act));
            }
            SetText(Panel_SPBattle.FindChild("Text_contents"), text);
        }

        var button = _panel_obj.FindChild("Panel_SPBattle").GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        // battleId is captured per bar, so each bar's click opens its own battle after playing the
        // select sound.
        button.onClick.AddListener(() =>
        {
            PlaySeTag("btlsetup_selbtl");
            onClickBattleButton(battleId);
        });

        // 獲得率の表示 / クリックで報酬情報を開けるようにする
        var Panel_i = _panel_obj.FindChild("Panel_i");
        if (Panel_i != null)
        {
            // The integer returned by Panel_BOX.SetupAcquired is shown with a percent suffix, so
            // 40 becomes "40%".
            int _cptDomination = Panel_BOX.SetupAcquired(Belririx.Masterdata.Battle.Battle.Get(battleId));
            SetText(Panel_i.FindChild("TextPer"), _cptDomination.ToString() + "%");
            var _button_i = Panel_i.GetComponent<Button>();
            if (_button_i != null)
            {
                _button_i.onClick.RemoveAllListeners();
                _button_i.onClick.AddListener(() =>
                    {
                        onClickBattleInfoButton(battleId);
                    });
            }
        }
    }
        /// <summary>
        /// Restores ACT through the ReduceTime request. With at least 5 paid plus free jewels it
        /// posts at once. With fewer, it offers the jewel shop, recounts jewels when the shop's
        /// callback runs, and posts only if the total reached 5. For example, 3 paid plus 1 free is
        /// 4 and prompts the shop; buying 10 makes the recount 14, and the request runs.
        /// </summary>
        void FullActRequest()
    {
        int jewel = MyApplication.Instance.PaidJewel + MyApplication.Instance.FreeJewel;
        System.Action reduce = () =>
        {
            var request = Belririx.Api.Net.Scenario.ReduceTime.Post(
                new Belririx.Api.Net.Scenario.ReduceTime.Request(
                ScenarioType.Battle, MyApplication.Instance.GetCharacterObjects()[0].Character, Timezone.Afternoon, 5));
            // A null or failed future shows error 303 and returns without touching ActPoint. On
            // success, a notice opens and ActPoint is copied from the player object into
            // MyApplication.
            request.SetCallback((Future<Belririx.Api.Net.Scenario.ReduceTime.Response> future) =>
            {

                if (future == null || future.HasException)
                {
                    ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(ACTadd failed.)</size>", 303, null, null, false);
                    return;
                }

                var win = gameObject.AddComponent<CommonWindow.Dialog>();
                win.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Information", string.Empty, "ACTが回復しました。", "DialogOpen");
                // ウインドウを開いていた間にタイマーが経過して残り時間がクライアント側に反映されているとまずいので取得し直しておく
                var result = future.Result;
                var refreshActTime = result.RemainingSeconds;
                MyApplication.Instance.ActPoint = MyApplication.Instance.GetPlayerObject().ActPoint;
            });
            // The request is driven as a coroutine on this component, so Unity stops it if this
            // object is destroyed or deactivated.
            StartCoroutine(request.GetEnumerator());
        };
        if (jewel < 5)
        {
            var win = gameObject.AddComponent<CommonWindow.Dialog>();
            win.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_Information", string.Empty, "ジュエルが不足しています。\nジュエルを購入しますか？", "DialogOpen");
            win.SetYesEvent(() =>
            {
                var shop = gameObject.AddComponent<CommonWindow.JewelShopWindow>();
                // Make is called from OnStartHook, after the shop component has started. Its
                // callback recounts jewels because purchases in the shop change both totals.
                shop.OnStartHook = () => shop.Make(() =>
                {
                    jewel = MyApplication.Instance.PaidJewel + MyApplication.Instance.FreeJewel;
                    if (jewel >= 5)
                    {
                        reduce();
                    }
                });
            });
            win.SetNoEvent(() => { });
        }
        else
        {
            reduce();
        }
    }
        /// <summary>
        /// Opens the reward panel straight from the list, hiding both lists directly instead of
        /// through showMainBattle, and sets selectedBattle as a side effect. Phase is left
        /// unchanged, which OnClickHousyuBackButton relies on to bring the right list back.
        /// </summary>
        void onClickBattleInfoButton(TaggedInt32<BattleTag> battleId)
    {
        selectedBattle = Belririx.Masterdata.Battle.Battle.Get(battleId);
        Panel_03_MainBattle.gameObject.SetActive(false);
        Panel_02_SpecialBattle.gameObject.SetActive(false);
        Panel_05_HOUSHU.gameObject.SetActive(true);
        int _cpt = Panel_BOX.SetupAcquired(selectedBattle);
        SetText(Panel_05_HOUSHU.FindChild("Text_per"), _cpt.ToString());
        PlaySeTag("btlsetup_gotohensei");
    }
        /// <summary>
        /// Records the chosen battle and moves on to friend choice. Initialize also uses this entry
        /// when a scene argument names a battle.
        /// </summary>
        void onClickBattleButton(TaggedInt32<BattleTag> battleId)
    {
        selectedBattle = Belririx.Masterdata.Battle.Battle.Get(battleId);

        Debuglogger.Log("################GET_ACT : " + MyApplication.Instance.ActPoint);
        //お手伝い
        FriendChoice();
    }
        /// <summary>
        /// Showing hides Panel_loading first; hiding leaves Panel_loading as it is.
        /// </summary>
        void showHousyuMenu(bool show)
    {
        // ここでは同時に両方のスプライトを表示しないように気を配る
        if (show)
        {
            Panel_loading.gameObject.SetActive(false);
        }
        Panel_05_HOUSHU.gameObject.SetActive(show);
    }
        void showMainBattle(bool show)
    {
        // ここでは同時に両方のスプライトを表示しないように気を配る
        if (show)
        {
            Panel_loading.gameObject.SetActive(false);
        }
        // Only the list that matches phase is shown. In any other phase both lists stay hidden
        // even when show is true; in FriendChoice, for example, both are off.
        Panel_03_MainBattle.gameObject.SetActive(show && phase == Phase.NormalBattleSelect);
        Panel_02_SpecialBattle.gameObject.SetActive(show && phase == Phase.SpecialBattleSelect);
    }
        void showFriendChoice(bool show)
    {
        if (show)
        {
            Panel_loading.gameObject.SetActive(false);
        }
        Panel_01_Friend_Choice.gameObject.SetActive(show);
    }

        void showBattleStartCheck(bool show)
    {
        if (show)
        {
            Panel_loading.gameObject.SetActive(false);
        }
        Panel_00_BattleStart_Check.gameObject.SetActive(show);
    }

        /// <summary>
        /// Closes the reward panel opened from a battle bar. The list comes back only if phase is
        /// still one of the two list phases.
        /// </summary>
        public void OnClickHousyuBackButton()
    {
        showHousyuMenu(false);
        showMainBattle(true);
        PlaySeTag("btlsetup_ng");
    }

        // お手伝い選択場面へ遷移する
        public void FriendChoice()
    {
        // Phase is UnInitialized while the lists close, so showMainBattle hides both;
        // SetupFriendChoice then sets it to FriendChoice.
        phase = Phase.UnInitialized;
        showMainBattle(false);
        showHousyuMenu(false);
        showFriendChoice(true);
        PlaySeTag("btlsetup_page");
        StartCoroutine(SetupFriendChoice());
    }


        /// <summary>
        /// Waits frame by frame until the FriendChoice component reports Initialized, then fades
        /// in. It then shows either a dialog for the no-candidate case or installs the pick
        /// callback and the back action.
        /// </summary>
        IEnumerator SetupFriendChoice()
    {
        var back = new Action(onBackFriendChoice);
        phase = Phase.FriendChoice;


        // The menu canvas found and hidden in OnStart is activated here, before waiting, so the
        // friend panel can initialize.
        thisPrefab.SetActive(true);
        var fc = Panel_01_Friend_Choice.GetComponent<FriendChoice>();
        while (!fc.Initialized)
        {
            yield return null;
        }

        ScreenFadeManager.Instance.FadeIn(0.5f, Color.black, () =>
        {
            if (fc.NoFriendCandiate)
            {
                // フレンドの候補が見つからなかった
                var m = AddModalWindow<CommonWindow.Dialog>();
                m.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Information", string.Empty, "フレンドの候補が見つかりませんでした。", "DialogOpen");
                // With no candidate, OK proceeds with choicedFriend set to null, straight to the
                // start check.
                m.SetOkEvent(() =>
                {
                    PlaySeTag("Ok");
                    choicedFriend = null;
                    showFriendChoice(false);
                    battleStartCheck();
                });
                m.SetCancelEvent(() =>
                {
                    PlaySeTag("Cancel");
                });
                // Cancel on this dialog runs the same back action as the device back key.
                m.SetCancelEvent(back);
            }
            else
            {

                fc.OnChoiceFriend = friend =>
                {
                    PlaySeTag("btlsetup_selfriend");
                    choicedFriend = friend;
                    showFriendChoice(false);
                    battleStartCheck();

                };
                // The current hard-button action is stashed and replaced by back, which restores
                // it with prevHardButton. HardButtonDefaultAction is set false while this step is
                // shown.
                BaseScene.StashHardButton();
                BaseScene.HardButtonDefaultAction = false;
                BaseScene.HardButtonAction = back;
                fc.OnBackButton = back;

            }
        });

    }

    /// <summary>
    /// After a story-menu entry there is no list to return to, so this reinstalls the system back
    /// callback and changes to HomeStory. Otherwise the friend panel closes and the main list
    /// returns with phase reset to NormalBattleSelect.
    /// </summary>
    void onBackFriendChoice()
    {
        if (fromStoryMenu)
        {
            BaseScene.GetBaseScene().SetBackButtonCallback(onClickSystemBackButton, false);
            BaseScene.prevHardButton();
            PlaySeTag("btlsetup_ng");
            ChangeScene(SceneType.HomeStory, "back", 0.5f);
        }
        else
        {
            BaseScene.prevHardButton();
            PlaySeTag("btlsetup_ng");
            showFriendChoice(false);
            phase = Phase.NormalBattleSelect;
            showMainBattle(true);
        }
    }

    /// <summary>
    /// Non-null while the clan menu opened by DeckWindow is live; OnClickDeck ignores clicks until
    /// then, so only one window opens.
    /// </summary>
    CommonWindow.ClanMenuWindow clanMenuWindow = null;
    /// <summary>
    /// Set on the first successful start press and kept for the rest of this scene, so later
    /// presses do nothing.
    /// </summary>
    bool started;
    /// <summary>
    /// Set by Initialize. IsReady and the clock in OnUpdate depend on it, and a second Initialize
    /// call exits early.
    /// </summary>
    bool initialized;
    public void OnClickDeck()
    {
        if (clanMenuWindow == null)
        {
            PlaySeTag("btlsetup_gotohensei");
            DeckWindow();
        }
    }

    /// <summary>
    /// Opens the clan menu as a component on this object and hides its "Panel" child at start. When
    /// the menu closes, its deck replaces clanDecks and the start check reruns with that deck.
    /// clanMenuWindow is cleared last.
    /// </summary>
    public void DeckWindow()
    {
        showFriendChoice(false);
        GotoCuranMenufromBattleSetup = true;
        clanMenuWindow = gameObject.AddComponent<CommonWindow.ClanMenuWindow>();
        clanMenuWindow.firstView = false;
        clanMenuWindow.OnStartHook = () =>
        {
            clanMenuWindow.GetPanel("Panel").gameObject.SetActive(false);

        };


        clanMenuWindow.OnStartedHook = () =>
        {
            clanMenuWindow.MakeMenu(() =>
            {
                // A close that arrives after the field was cleared only logs a message.
                if (clanMenuWindow != null)
                {
                    BaseScene.prevHardButton();
                    clanDecks = clanMenuWindow.GetClanDeck();
                    ClosedModalWindow();
                    showFriendChoice(false);
                    battleStartCheck();
                    clanDecks = clanMenuWindow.GetClanDeck();
                    clanMenuWindow = null;
                }
                else
                {
                    Debuglogger.Log("ClanMenuWindow.OnCloseWindowが2回呼ばれた");
                }

            }, false, true);

            clanMenuWindow.OnClickOption = () =>
            {
                PlaySeTag("btlsetup_gotohensei");
                var win_option = AddModalWindow<CommonWindow.OptionWindow>();
                win_option.SetCloseEvent(ClosedModalWindow);
            };
        };
    }
    /// <summary>
    /// Opens the weapon list in sell mode on the current deck; no option handler is set, and
    /// closing just keeps the friend panel hidden.
    /// </summary>
    public void ClanSellWindow()
    {
        showFriendChoice(false);
        var window = gameObject.AddComponent<CommonWindow.ClanWeaponListWindow>();
        window.clanDecks = clanDecks;
        window.OnClickOption = null;
        window.OnStartedHook = () =>
        {
            window.OnSellMode();
        };
        window.OnCloseWindow = () =>
        {
            showFriendChoice(false);
        };
    }
        /// <summary>
        /// Enters the DeckCheck step: it shows the start-check panel, fills it with deck, battle,
        /// friend and name, and wires the start, back, auto, high-speed and reward info buttons.
        /// Setup runs again on each start press, so the check reflects any deck change made since
        /// the panel opened.
        /// </summary>
        void battleStartCheck()
    {
        phase = Phase.DeckCheck;
        showMainBattle(false);
        showBattleStartCheck(true);


        BattleStartCheck battleStartCheck = Panel_00_BattleStart_Check.GetComponent<BattleStartCheck>();
        battleStartCheck.initialize();
        var canStartBattle = battleStartCheck.Setup(clanDecks, selectedBattle, choicedFriend, battleName);
        battleStartCheck.OnStartBattle = () =>
                            {
                                canStartBattle = battleStartCheck.Setup(clanDecks, selectedBattle, choicedFriend, battleName);
                                if (canStartBattle == true)
                                {
                                    // started blocks a second launch while the first is still
                                    // loading.
                                    if (started) return;
                                    started = true;
                                    PlaySeTag("btlsetup_gotobtl");

                                    // Launch order is fixed: the battle logic is initialized with
                                    // the battle and friend, the stage is set up, and the
                                    // loading-panel coroutine runs. Only after that does the
                                    // screen fade out, the menu canvas hide and BattleSetupReady
                                    // get set.
                                    var bl = belririx.BattleLogic3.Instance;
                                    bl.Initialize(selectedBattle.Id, choicedFriend);
                                    bl.StageSteup();
                                    StartCoroutine(bl.SetupLoadingPanel(() =>
                                    {
                                        var panel = ScreenFadeManager.Instance.SetLoadingPanel("BattleLoadingCanvas");

                                        ScreenFadeManager.Instance.FadeOut(0.1f, Color.black, () =>
                                        {
                                            Debuglogger.Log("##########BATTLE START");

                                            BaseScene.HardButtonAction = null;
                                            GameObject.Find("Battle_Menu_Canvas").SetActive(false);
                                            Battle3SceneBehaviour.BattleSetupReady = true;
                                        });
                                    }));

                                }
                                else
                                {
                                    // ボタンが押されたらSEを鳴らす
                                    PlaySeTag("Cancel");
                                    // Failure reasons are checked in a fixed order and only the
                                    // first match is shown. The order is: CostCheck, then
                                    // DoubleCheck, then more clans than ClanMaxCount, otherwise
                                    // the incomplete-deck notice.
                                    if (clanDecks.CostCheck(MyApplication.Instance.GetCurrentTrinaryIndex(), -1))
                                    {
                                        var m = AddModalWindow<CommonWindow.Dialog>();
                                        m.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", null, "<color=red>デッキコスト超過の為\nバトルを開始できません。</color>\n\nクラン編成画面で\nパーティーを切り替えてください。", "DialogOpen");
                                    }
                                    else if (clanDecks.DoubleCheck())
                                    {
                                        var m = AddModalWindow<CommonWindow.Dialog>();
                                        m.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", null, "<color=red>デッキ内に同一クランが２体以上\n存在する為バトルを開始できません</color>\n\nクラン編成画面で\nパーティーを再編成してください。", "DialogOpen");
                                    }
                                    else
                                    {
                                        //クラン枠が満タンの場合はクラン増設を促せるようにした
                                        if (clanDecks.GetClanList().Count() > MyApplication.Instance.ClanMaxCount)
                                        {
                                            var win = AddModalWindow<CommonWindow.Dialog>();
                                            win.Make(CommonWindow.Dialog.Kind.Auto, "Dialog_NoticeCuranOverforButtle", null, null, "DialogOpen");
                                            win.OnStartHook = ()
                                                      =>
                                            {
                                                win.SetSelectEvent(sel =>
                                                {
                                                    // A choice of 1 opens ClanDilationWindow and calls
                                                    // OnClickDilationClan once it has started. A choice
                                                    // of 2 leaves for the clan menu scene. Any other
                                                    // value does nothing.
                                                    if (sel == 1)
                                                    {
                                                        CommonWindow.ClanDilationWindow win1 = gameObject.AddComponent<CommonWindow.ClanDilationWindow>();
                                                        win1.OnStartedHook = () =>
                                                        {
                                                            win1.OnClickDilationClan();
                                                        };
                                                    }

                                                    if (sel == 2)
                                                    {
                                                        ChangeScene(SceneType.Clanmenu, 1.0f);
                                                    }
                                                });
                                            };
                                        }
                                        else
                                        {
                                            PlaySeTag("Cancel");
                                            var m = AddModalWindow<CommonWindow.Dialog>();
                                            m.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Information", string.Empty, "クランが揃っていないためバトルを開始できません。\nクラン編成画面でパーティーを切り替えてください。", "DialogOpen");
                                        }
                                    }
                                }
                            };
        // The previous action is stashed before it is replaced, so onBackStartCheck and the reward
        // panel can restore it with prevHardButton.
        BaseScene.StashHardButton();
        BaseScene.HardButtonAction = onBackStartCheck;
        battleStartCheck.OnBack = onBackStartCheck;
        //auto battle and high speed
        initAutoAndHighspeed();
        // Listeners are cleared before adding because this method runs again each time the clan
        // menu closes. Two stacked listeners would toggle twice per click and cancel out.
        buttonAutoBattleOffSetup.onClick.RemoveAllListeners();
        buttonAutoBattleOffSetup.onClick.AddListener(() => { onClickAutoBattle(); });
        buttonHighSpeedBattleOffSetup.onClick.RemoveAllListeners();
        buttonHighSpeedBattleOffSetup.onClick.AddListener(onClickHighSpeed);

        Transform Panel_i = Panel_00_BattleStart_Check.FindChild("Panel_BattleTitle/Panel_MainBattleBase/Panel_i");
        if (Panel_i != null)
        {
            var _button_i = Panel_i.GetComponent<Button>();
            if (_button_i != null)
            {
                _button_i.onClick.RemoveAllListeners();
                _button_i.onClick.AddListener(() =>
                {
                    // The reward info button shown on the start-check panel; it switches phase to
                    // BattleInfo while the panel is open.
                    if (!enableButton) return;
                    // closeBattleInfo later waits for this counter to reach zero; it is reset to
                    // zero as the panel opens.
                    AssetBundleManager.AssetLoadingActiveCount = 0;
                    phase = Phase.BattleInfo;
                    PlaySeTag("DialogOpen");
                    Panel_05_HOUSHU.gameObject.SetActive(true);
                    int _cpt = Panel_BOX.SetupAcquired(Belririx.Masterdata.Battle.Battle.Get(selectedBattle.Id));
                    SetText(Panel_05_HOUSHU.FindChild("Text_per"), _cpt.ToString());
                    Button Button_OK = Panel_05_HOUSHU.FindChild("Button_OK").GetComponent<Button>();

                    // Closing puts phase back to DeckCheck and restores the stashed hard-button
                    // action. The OK button and the device back key both run this.
                    Action backButton = () =>
                        {
                            BaseScene.prevHardButton();
                            PlaySeTag("Cancel");
                            phase = Phase.DeckCheck;
                            StartCoroutine(closeBattleInfo());
                        };
                    Button_OK.onClick.RemoveAllListeners();
                    Button_OK.onClick.AddListener(() => { backButton(); });
                    BaseScene.StashHardButton();
                    BaseScene.HardButtonAction = backButton;
                  
                });
            }
        }
    }

    /// <summary>
    /// Sets forceCancelBundle, yields one frame, then shows the loading object until
    /// AssetLoadingActiveCount drops to zero. Only after that does it hide the reward panel.
    /// </summary>
    IEnumerator closeBattleInfo()
    {
        AssetBundleManager.forceCancelBundle = true;
        yield return null;
        loading.SetActive(true);
        while (AssetBundleManager.AssetLoadingActiveCount > 0)
        {
            yield return null;
        }
        loading.SetActive(false);
        Panel_05_HOUSHU.gameObject.SetActive(false);
    }
        /// <summary>
        /// With no friend candidate the friend step was skipped, so back goes one step further: to
        /// HomeStory after a story entry, otherwise to the main list with both step panels hidden.
        /// With candidates it returns to friend choice.
        /// </summary>
        void onBackStartCheck()
    {
        FriendChoice fc = Panel_01_Friend_Choice.GetComponent<FriendChoice>();
        if (fc.NoFriendCandiate)
        {
            if (fromStoryMenu)
            {

                BaseScene.GetBaseScene().SetBackButtonCallback(onClickSystemBackButton, false);
                BaseScene.prevHardButton();
                PlaySeTag("btlsetup_ng");
                ChangeScene(SceneType.HomeStory, "back", 0.5f);
            }
            else
            {
                BaseScene.prevHardButton();
                PlaySeTag("btlsetup_ng");
                showFriendChoice(false);
                showBattleStartCheck(false);
                phase = Phase.NormalBattleSelect;
                showMainBattle(true);
            }
        }
        else
        {
            StartCoroutine(backToFriend());
        }
    }

        IEnumerator backToFriend()
    {
        // AssetBundleが取得途中であれば、それが終わるまで待つ
        while (BattleStartCheck.isEnemyPicLoading)
        {
            yield return null;
        }
        // Runs only after the enemy picture load ends. It then restores the hard-button action and
        // switches the visible panel back to friend choice.
        BaseScene.prevHardButton();
        PlaySeTag("btlsetup_ng");
        showBattleStartCheck(false);
        showFriendChoice(true);
        phase = Phase.FriendChoice;
    }

        /// <summary>
        /// Runs once. It loads common assets if needed, fetches player info for the header,
        /// allocates four partInitialized flags, loads clanDecks, sets BattleLoadingReady, and
        /// after 0.1 s adds a TopBar bound to the ACT widgets. initialized is set before the scene
        /// argument is read, so IsReady turns true even when the scene then jumps to friend choice.
        /// </summary>
        IEnumerator Initialize()
    {
        if (initialized) yield break;
        if (!LoadCommonAssetsDone)
        {
            yield return LoadCommonAssets();
        }

        yield return GameServer.Instance.RetrievePlayerInfoCoroutine((result) =>
        {
            PlayerName.text = result.Player.Player.Name;
            PlayerLevel.text = result.Player.Level.ToString();
            double crntCap = result.Player.Exp;
            double crntLv = result.Player.Level;
            double lowerLimit = 0;
            if (crntLv > 1)
            {
                // Total EXP for level L is 1.5 × (L^1.7 + 3)^2, and the bar spans from the
                // previous level's total to this one's. Below level 2 the lower bound is 0 rather
                // than the formula's 13.5. For example, level 1 spans 0 to 1.5 × 16 = 24, so 12
                // EXP fills half the bar.
                lowerLimit = Math.Pow(Math.Pow(crntLv - 1, 1.7) + 3, 2) * 1.5;
            }
            double toBeCap = Math.Pow(Math.Pow(crntLv, 1.7) + 3, 2) * 1.5;

            double progress = (crntCap - lowerLimit) / (toBeCap - lowerLimit);
            // The fraction scales the bar's x directly, with no clamp to the 0 to 1 range.
            PlayerExpProgress.transform.localScale = new Vector3((float)progress, 1.0f, 1.0f);
            // Both figures are truncated toward zero, so 12.7 of 24 shows as "12 / 24".
            ExpNumb.text = string.Format("{0} / {1}", (int)(crntCap - lowerLimit), (int)(toBeCap - lowerLimit));
        });
        partInitialized = new bool[4];

        if (!clanDecks.Initialized)
        {
            yield return StartCoroutine(clanDecks.Initialize());
        }
        // Set only after the decks are initialized.
        Battle3SceneBehaviour.BattleLoadingReady = true;

        yield return new WaitForSeconds(0.1f);
        var topBarSc = gameObject.AddComponent<CommonWindow.TopBar>();

        topBarSc.actText = ActNow;
        topBarSc.actMax = ActMax;
        topBarSc.actTime = ActLeftTime;

        topBarSc.actGauge = ActProgress.transform;
        topBarSc.actOverGauge = ActOver.transform;

        topBarSc.StartCountdownDiveLockTime();
        initialized = true;
        // The argument is a JSON string array. Element 0 is a battle id, parsed as float and
        // truncated, so "12.0" matches id 12; element 1 is the battle name. An id with no matching
        // battle leaves the scene as it is.
        string arg = MyApplication.Instance.GetAndResetSceneArgment();
        if (arg != null)
        {
            List<string> jsonPairs = JsonMapper.ToObject<List<string>>(arg);
            //拾ってきた引数を代入
            var battle = Belririx.Masterdata.Battle.Battle.All().FirstOrDefault(b => b.Id.Get() == (int)float.Parse(jsonPairs[0]));
            if (battle != null)
            {
                // Marks the story entry, so back from the following steps leaves for HomeStory.
                fromStoryMenu = true;
                battleName = jsonPairs[1];
                showBattleStartCheck(false);
                phase = Phase.FriendChoice;
                onClickBattleButton(battle.Id);
            }
        }
    }

    public override bool IsReady()
    {

        return initialized;
    }
    bool[] partInitialized;
    /// <summary>
    /// The scene's Battle_Menu_Canvas. It is hidden in OnStart, shown again when friend choice is
    /// set up, and hidden once more by the battle launch.
    /// </summary>
    GameObject thisPrefab;
    // Use this for initialization
    protected override void OnStart()
    {
        // The back button starts disabled, and OnUpdate enables it while BattleSetupStart is true.
        // The canvas is found before it is hidden, because GameObject.Find cannot return inactive
        // objects.
        backButton.interactable = false;
        thisPrefab = GameObject.Find("Battle_Menu_Canvas");
        thisPrefab.SetActive(false);
        // If another scene is current, only the hiding above happens: no initialization, banners
        // or back callback.
        if (MyApplication.Instance.currentScene != SceneType.Battlesetup)
        {
            return;
        }
        phase = Phase.UnInitialized;
        StartCoroutine(Initialize());
        // 広告バナー表示（チュートリアル完了後）
        bool willShowAd = MyApplication.Instance.GetCurrentChapter() >= 5;
        Panel_BannerArea.gameObject.SetActive(willShowAd);
        Panel_BannerArea2.gameObject.SetActive(willShowAd);
        BaseScene.GetBaseScene().SetBackButtonCallback(onClickSystemBackButton, true);
    }

    // Update is called once per frame
    protected override void OnUpdate()
    {
        if (initialized)
        {
            // Local time as two-digit hour and minute, so 9:05 shows "09:05".
            TimeNow.text = string.Format("{0:00}:{1:00}", DateTime.Now.Hour, DateTime.Now.Minute);
        }

        // Each frame the back button follows BattleSetupStart, so it cannot be pressed before the
        // battle side signals that setup may be left.
        if (!Battle3SceneBehaviour.BattleSetupStart)
        {
            backButton.interactable = false;
        }
        else
        {
            backButton.interactable = true;
        }
    }

    /// <summary>
    /// The device back key runs the back action of the step shown (friend choice, start check,
    /// reward panel); the action is cleared first, since it restores the previous one itself.
    /// With none, back leaves as OnClose does.
    /// </summary>
    void onClickSystemBackButton()
    {
        if (BaseScene.HardButtonAction != null)
        {
            var local = BaseScene.HardButtonAction;
            BaseScene.HardButtonAction = null;
            local();
        }
        else
        {
            OnClose();
        }
    }

    public void OnClose()
    {
        //ゲーム開始前以外はバックボタンで戻れるようにする
        if (Battle3SceneBehaviour.BattleSetupStart)
        {
            // When BattleSetupStart is false the call does nothing.
            ChangeScene(SceneType.HomeStory, "back", 1f);
        }
    }

    public void OnShopButton()
    {
    }
        /// <summary>
        /// Opens AboutSpecialBattleUrl in a web view; the URL is a public field and can be set per
        /// component.
        /// </summary>
        public void OnAboutSpecialBattle()
    {
        GetWebView("Battle Information", "バトル概要", "WebView_Battle").OpenUrl(
		  AboutSpecialBattleUrl
		);
    }

       /// <summary>
       /// Copies the two AppData flags into the local toggle fields and the On overlays, so each
       /// start check begins from the stored state.
       /// </summary>
       private void initAutoAndHighspeed()
    {
        if (AppData.isBattleAutoMode)
        {
            transformAutoBattleOnSetup.gameObject.SetActive(true);
            autoBattleButton = true;
        }
        else
        {
            transformAutoBattleOnSetup.gameObject.SetActive(false);
            autoBattleButton = false;
        }

        if (AppData.isHighSpeedMode)
        {
            transformHighSpeedBattleOnSetup.gameObject.SetActive(true);
            highSpeedButton = true;
        }
        else
        {
            transformHighSpeedBattleOnSetup.gameObject.SetActive(false);
            highSpeedButton = false;
        }
    }

      bool autoBattleButton;
      /// <summary>
      /// Flips the local flag, writes it to AppData and updates the overlay, so
      /// initAutoAndHighspeed shows the new state the next time the start check opens.
      /// </summary>
      private void onClickAutoBattle()
    {
        PlaySeTag("Ok");
        autoBattleButton = !autoBattleButton;

        AppData.isBattleAutoMode = autoBattleButton;
        transformAutoBattleOnSetup.gameObject.SetActive(autoBattleButton);
    }
       bool highSpeedButton;
        /// <summary>
        /// Same toggle as auto battle, applied to AppData.isHighSpeedMode and its overlay.
        /// </summary>
        private void onClickHighSpeed()
    {
        PlaySeTag("Ok");
        highSpeedButton = !highSpeedButton;
        AppData.isHighSpeedMode = highSpeedButton;
        transformHighSpeedBattleOnSetup.gameObject.SetActive(highSpeedButton);
    }
}
