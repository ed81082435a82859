/*
 * Builds and drives the clan-point gacha screen. Make first starts a player-info refresh and, once
 * it completes, fetches the gacha list from the server and builds one banner for each single-draw
 * and ten-draw pair in the Point group. OnUpdate polls the waiter each frame and redraws the jewel
 * and clan point counters, showing a Processing overlay and locking the back button while a
 * refresh is pending. A draw button opens a confirmation dialog, then sends a server draw request,
 * reloads the clan decks and fades into a result window whose callbacks recolour the buttons and
 * re-enable gachaBtnList. The transition flag stops the navigation handlers from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using static Belririx.Api.Net.Gacha.List;
using static Belririx.Api.Net.Gacha.Draw;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Gacha;
using UI;

namespace CommonWindow {
    /// <summary>
    /// ポイントガチャウィンドウ系
    ///
    /// Make の中で Awake や Start でやる内容を集中して処理
    /// 
    /// </summary>
    public class PointGachaWindow : Window {

        /// <summary>
        /// Shared helper that draws the launcher menu and issues every draw request made from this
        /// window.
        /// </summary>
        private GachaShop gachaShop = new GachaShop();
        private GachaContentWindow contentWindow;
        private ClanGachaWindow clanGachaWindow;
        private ShopWindow shopWindow;
        private GetItemCatalogWindow getItemWindow;
        private Get10ItemCatalogWindow get10ItemWindow;
        public GrandMenu GrandMenu;
        private GachaSceneBehaviour scene;
        private System.Action onClickMenu;
        private System.Action onClickClan;
        private System.Action<int> newArrival;
        private System.Action onClose;
        private string title;
        private string description;
        private string data;
        private string probability;
        private bool isHome = true;
        /// <summary>
        /// True once today's free daily single draw has been used. It is read from the Daily
        /// consume entry of the list, and set after a single draw. It decides whether the single
        /// draw is free, which price frame the button shows and which consume type is sent to the
        /// server.
        /// </summary>
        private bool isDrawn = false;
        /// <summary>
        /// Starts as the value passed to Make. Once a refresh finishes, DrawPlayerData overwrites
        /// it every frame from scene.GetJewelNum.
        /// </summary>
        private int jewel;
        /// <summary>
        /// Reset to false by each playerDataUpdata call and set back to true in the server
        /// callback. It gates both DrawPlayerData and the deferred setup in Make.
        /// </summary>
        private bool playerDataUpdateFinish = false;
        private GameObject gachaList;
        /// <summary>
        /// Set by the navigation handlers to block repeat clicks. Of these, only the jewel shop's
        /// close callback resets it.
        /// </summary>
        private bool transition = false; // 画面遷移中か確認する
        /// <summary>
        /// Advanced every frame in OnUpdate. It runs the deferred part of Make once
        /// playerDataUpdateFinish turns true.
        /// </summary>
        private Util.Waiter playerDataUpdateWaiter = new Util.Waiter();
        /// <summary>
        /// Filled by SetButtonEvent and InitializePointGacha. It is toggled as a group through
        /// ButtonControl.ChangeButtonActive while dialogs, draws and the jewel shop are open.
        /// </summary>
        private List<Button> gachaBtnList = new List<Button>(); //!< ガチャ画面が閉じるまで押せなくするためのボタンリスト

        public override string GetWindowName() {
            return "PointGachaWindow";
        }

        /// <summary>
        /// Each frame first advances the waiter that holds Make's deferred setup, then redraws the
        /// counters.
        /// </summary>
        protected override void OnUpdate() {
            this.playerDataUpdateWaiter.Update();

            this.DrawPlayerData();
        }

        private void DrawPlayerData() {
            // While a refresh is in flight, the Processing overlay stays visible and the back
            // button stays locked. Both are undone further down only on a frame where the finished
            // flag is true.
            if (!this.playerDataUpdateFinish) {
                BaseScene.BackbuttonLock = true;
                this.GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
                return;
            }

            // The jewel label under BuyJewel is rewritten every frame from the scene, so any value
            // written elsewhere is replaced on the next frame.
            Text text = this.GetPanel("Panel").FindChild("GachaList/Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text>();
            this.jewel = scene.GetJewelNum();
            text.text = this.jewel.ToString();

            // 所持クランポイント
            int point = MyApplication.Instance.ClanPoint;
            // Only the displayed value is capped at eight nines. For example, 123456789 points
            // show as 99999999, and the stored clan point value is left unchanged.
            if (point > 99999999) {
                point = 99999999;
            }

            var textPoint = this.GetPanel("Panel").FindChild("GachaList/Point/Panel/CuranPoint/Text_Count").GetComponent<Text>();
            textPoint.text = point.ToString();

            this.GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
            BaseScene.BackbuttonLock = false;
        }

        /// <summary>
        /// Clears the finished flag, asks the server for player info, and in the callback sets the
        /// flag before running the optional onEnd. The response object is not read here;
        /// DrawPlayerData reads the counters from the scene and MyApplication afterwards.
        /// </summary>
        public void playerDataUpdata(System.Action onEnd = null)
        {
            this.playerDataUpdateFinish = false;
            Belririx.GameServer server = Belririx.GameServer.Instance;
            server.RetrievePlayerInfo(delegate(Belririx.Api.Net.Player.PlayerInfo.Response result)
            {
                this.playerDataUpdateFinish = true;
                if (onEnd != null)
                {
                    onEnd();
                }
            });
        }

        /// <summary>
        /// Entry point that does the window's setup. It clears any hardware-button override, shows
        /// the Loading panel and stores the close callback. Everything else waits for the player
        /// refresh started below, including storing the jewel argument.
        /// </summary>
        public void Make(System.Action _onClose, int jewel) {
            BaseScene.HardButtonAction = null;
            BaseScene.HardButtonDefaultAction = true;
            this.GetPanel("Panel").Find("Loading").gameObject.SetActive(true);

            // 画面遷移で一番上のメニューバー(GrandMenuCanvas)を初回のみ取得
            var grandMenu = GameObject.Find("GrandMenuCanvas");
            // GrandMenu is assigned only when a GrandMenuCanvas object exists. SetButtonEvent and
            // the draw handlers call it without a null check.
            if(grandMenu != null) {
                this.GrandMenu = grandMenu.GetComponent<GrandMenu>();
            }

            // ガチャ画面閉じるまで押せなくするボタンリストを初期化
            this.gachaBtnList.Clear();

            this.onClose = _onClose;
            // These locals are captured by the list callback and shared across its loop. A Repeat1
            // entry must come before its partner so that gachaNum, num1 and description are
            // already set when the ten-draw entry builds the banner.
            int? num1 = null, num10 = null;
            string description = null;
            int gachaNum = 0;

            this.playerDataUpdata();

            // The first delegate reports the flag set by the refresh started just above. The
            // second holds the setup that needs fresh player data.
            this.playerDataUpdateWaiter.StartWait(
                () => {
                    return playerDataUpdateFinish;
                },
                () => {
                    GachaObject repeat1 = null;
                    GachaObject repeat10 = null;
                    // Looked up by object name. This local shadows the field until it is stored a
                    // few lines below.
                    GachaSceneBehaviour scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
                    scene.SetGameObject(GameObject.Find("PointGachaWindow(Clone)"));
                    this.SetButtonEvent("GachaList/Buy/Shyoutorihiki", scene.OnClickShyoutorihikiButton, false);
                    this.SetButtonEvent("GachaList/Buy/Shikinkessai", scene.OnClickShikinkessaiButton, false);

                    // 利用制限ウィンドウがでるように追加
                    this.StartCoroutine(scene.isLimitHasClan(null));

                    this.scene = scene;
                    this.jewel = jewel;

                    // Loading is hidden as soon as the list response arrives, before any banner is
                    // built.
                    Belririx.GameServer.Instance.RetrieveGachaList((Belririx.Api.Net.Gacha.List.Response result) => {
                        bool flag = true;
                        this.GetPanel("Panel").Find("Loading").gameObject.SetActive(false);
                        foreach(GachaObject g in result.Gachas) {
                            // Only Point-group entries are used. Every entry that is not Repeat1
                            // is treated as the ten-draw half of a pair.
                            if (g.GroupType == GroupType.Point) {
                                if (g.RepeatType == RepeatType.Repeat1) {
                                    gachaNum = g.GroupNumber;
                                    // AlreadyDrawn is nullable. When it has no value, isDrawn
                                    // keeps whatever value it had before.
                                    var drawn = g.ConsumeDataList.FirstOrDefault(y => y.ConsumeType == ConsumeType.Daily).AlreadyDrawn;
                                    if(drawn.HasValue) {
                                        if(drawn.Value == flag && drawn.HasValue) {
                                            this.isDrawn = true;
                                        } else {
                                            this.isDrawn = false;
                                        }
                                    }
                                    // The single-draw cost is the Value of the entry's ClanPoint
                                    // consume record.
                                    num1 = g.ConsumeDataList.FirstOrDefault(p => p.ConsumeType == ConsumeType.ClanPoint).Value;
                                    description = g.Description;
                                    repeat1 = g;

                                } else {
                                    num10 = g.ConsumeDataList.FirstOrDefault(p => p.ConsumeType == ConsumeType.ClanPoint).Value;
                                    // The ten-draw description is appended on a new line. For
                                    // example, "A" and "B" become "A\nB" on the banner.
                                    description += '\n' + g.Description;
                                    repeat10 = g;
                                    // A banner is built only when this ten-draw entry's group
                                    // number equals the one stored from the last single-draw
                                    // entry.
                                    if (g.GroupNumber == gachaNum) {
                                        List<RandomGachaFrequencyObject> tmp_ls = g.RandomGacha.Frequencies.ToList();
                                        // The costs are passed as strings and parsed back with
                                        // int.Parse in InitializePointGacha and in both click
                                        // handlers.
                                        this.InitializePointGacha(description, g.Title, num1.ToString(), num10.ToString(), repeat1, repeat10, tmp_ls, () => {
                                            this.contentWindow = this.gameObject.AddComponent<GachaContentWindow>();
                                            StartWait("GachaContentWindow(Clone)", () => {
                                                contentWindow.Make(this.title, this.description, this.data, this.probability);
                                                contentWindow.DrawText();
                                            });
                                        });
                                    }
                                }
                            }
                        }
                    }, false);

                    // Draws the launcher menu, passing the static home flag from
                    // GachaSceneBehaviour.
                    gachaShop.DrawLuncherMenu("PointGachaWindow", GachaSceneBehaviour.GetIsHome());

                    this.SetButtonEvent();

                    // gachaList must be assigned before the list response is handled, because
                    // InitializePointGacha reads it to find the banner template.
                    this.gachaList = this.GetPanel("Panel").FindChild("GachaList").gameObject;

                    // 初回のローディングが動いていれば確実に終わらせる処置
                    ScreenFadeManager.Instance.SetLoadingPanel("");
                });
        }

        /// <summary>
        /// The stored callback receives the current clan point count when OnClose or OnClickMenu
        /// runs.
        /// </summary>
        public void SetNewArrival(System.Action<int> f) {
            this.newArrival = f;
        }

        public void SetMenuFunction(System.Action clickMenu) {
            this.onClickMenu = clickMenu;
        }
        
        public void SetClanFunction(System.Action clickClan) {
            this.onClickClan = clickClan;
        }

        /// <summary>
        /// Puts the point, clan and jewel buttons into gachaBtnList so they lock together with the
        /// draw buttons. Of these, only the clan and jewel buttons get click handlers here. It then
        /// marks Gacha as the current scene in the top menu bar.
        /// </summary>
        private void SetButtonEvent() {
            var tmpTransform = this.GetPanel("Panel").FindChild("GachaList/Point/Panel");

            this.gachaBtnList.Add(tmpTransform.FindChild("PointGachaButton").GetComponent<Button>());
            this.gachaBtnList.Add(tmpTransform.FindChild("ClanGachaButton").GetComponent<Button>());
            this.gachaBtnList.Add(this.GetPanel("Panel").FindChild("GachaList/Buy/BuyJewel").GetComponent<Button>());

            this.SetButtonEvent("GachaList/Point/Panel/ClanGachaButton", this.OnClickClanGacha, false);
            this.SetButtonEvent("GachaList/Buy/BuyJewel", this.OnClickJewel, false);
            this.GrandMenu.SetCurrentScene(SceneType.Gacha);
        }

        /// <summary>
        /// Fills the fields that the content window shows. Each frequency entry whose item type is
        /// one of the eight handled kinds adds a line tagged with its label, and entries of other
        /// types are skipped. The probability text gets only its header.
        /// </summary>
        private void SetContentData(List<RandomGachaFrequencyObject> ls, string title, string decription) {
            this.title = title;
            description = decription;
            this.data = "♦出現データ\n";
            this.probability = "♦出現確率\n";
            foreach (var data in ls) {
                if (data.ItemType == RandomGachaItemType.ClanN) {
                    this.data += this.SetListText(data, "N") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.ClanHn) {
                    this.data += this.SetListText(data, "HN") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.ClanR) {
                    this.data += this.SetListText(data, "R") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.ClanSr) {
                    this.data += this.SetListText(data, "SR") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.ClanSsr) {
                    this.data += this.SetListText(data, "SSR") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.ClanUr) {
                    this.data += this.SetListText(data, "UR") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.GachaTicket) {
                    this.data += this.SetListText(data, "チケット") + "\n";
                }
                if (data.ItemType == RandomGachaItemType.Item) {
                    this.data += this.SetListText(data, "アイテム") + "\n";
                }
            }
        }

        private string SetListText(RandomGachaFrequencyObject data, string rarity) {
            return null;
        }

        /// <summary>
        /// Returns true for a single draw while today's free draw is unused. Otherwise it returns
        /// true only when the clan points are at least num. For example, with 250 points, a cost of
        /// 300 and isDrawn true, it returns false and the button turns grey.
        /// </summary>
        private bool HasNeedNum(bool gacha1, int num) {
            if (gacha1 && this.isDrawn == false) {
                return true;
            }

            if (MyApplication.Instance.ClanPoint >= num) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clones the hidden Bannar template into the scroll content. It then loads the banner
        /// image, fills in the cost and description texts, and wires the single, ten and
        /// confirmation buttons to this pair's entries.
        /// </summary>
        private void InitializePointGacha(string description, string title, string num1, string num10, GachaObject repeat1, GachaObject repeat10, List<RandomGachaFrequencyObject> ls, System.Action ContentDataSet) {
            var clanPointNum = this.gachaList.transform.FindChild("Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text>();
            clanPointNum.text = this.jewel.ToString();

            // 横に出てくるバナー
            Transform bannarBase = this.gachaList.transform.FindChild("Scroll View/Viewport/Content");
            // SetParent keeps world-space transforms by default, so the local scale is set back to
            // 1 after reparenting.
            Transform bannar = GameObject.Instantiate(bannarBase.FindChild("Bannar"));
            bannar.SetParent(bannarBase);
            bannar.gameObject.SetActive(true);
            bannar.localScale = new Vector3(1f, 1f, 1f);

            // (バナー用の)バナー画像を変更
            RawImage image = bannar.FindChild("MaskPanel/BannarImage").GetComponent<RawImage>();
            Belririx.Masterdata.Gacha.Gacha[] gachaMaster = Belririx.Masterdata.Gacha.Gacha.All();
            AssetBundleManager.AssetLoadingActiveCount = 0;
            // Searches the master data for the ten-draw gacha id, or for the single-draw id when
            // repeat10 is null. Each match with an image name starts a banner texture download.
            // When the texture arrives, it is applied and the "kuru2" child is hidden if present.
            foreach (var master in gachaMaster) {
                if (repeat10 != null) {
                    if (repeat10.GachaId == master.Id.Get()) {
                        if (master.ImageName != null) {
                            StartCoroutine(AssetLoader.DownloadOperation<Texture2D>("BundleResources/Individual/Textures/GachaInfo/InfoBanner/" + master.ImageName + ".png",
                                (Texture2D tex) => {
                                    Transform hit = image.transform.Find("kuru2");
                                    if (hit != null) {
                                        hit.gameObject.SetActive(false);
                                    }
                                    image.texture = tex;
                                }));
                        }
                    }
                } else {
                    if (repeat1.GachaId == master.Id.Get()) {
                        if (master.ImageName != null) {
                            StartCoroutine(AssetLoader.DownloadOperation<Texture2D>("BundleResources/Individual/Textures/GachaInfo/InfoBanner/" + master.ImageName + ".png",
                                (Texture2D tex) => {
                                    Transform hit = image.transform.Find("kuru2");
                                    if (hit != null) {
                                        hit.gameObject.SetActive(false);
                                    }
                                    image.texture = tex;
                                }));
                        }
                    }
                }

            }
            
            // ガチャボタン取得
            var gacha1 = bannar.FindChild("Gacha01").GetComponent<Button>();
            var gacha10 = bannar.FindChild("Gacha10").GetComponent<Button>();

            // リストにボタンを追加(押せなくしたいため)
            if(gacha1 != null) {
                gachaBtnList.Add(gacha1);
            }

            if (gacha10 != null) {
                gachaBtnList.Add(gacha10);
            }

            // A button is tinted grey at half brightness when HasNeedNum fails. For example, a
            // single cost of 100 with 50 points is still white while the free draw is unused.
            bool hasNeedNum1 = this.HasNeedNum(true, int.Parse(num1));
            bool hasNeedNum10 = this.HasNeedNum(false, int.Parse(num10));
            gacha1.GetComponent<Image>().color = !hasNeedNum1 ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
            // Each listener captures this banner's entry, its cost string and the banner itself,
            // so it can recolour the banner after the draw.
            gacha1.onClick.AddListener(() => { this.OnClickGacha1Button(repeat1, num1, bannar); });
            gacha10.GetComponent<Image>().color = !hasNeedNum10 ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
            gacha10.onClick.AddListener(() => { this.OnClickGacha10Button(repeat10, num10, bannar); });

            Transform gacha1Point = gacha1.transform.FindChild("Point");
            // After today's draw, the paid frame with the single-draw cost is shown. Before it,
            // only the free frame is shown.
            if (this.isDrawn) {
                gacha1Point.FindChild("PointWakuFree").gameObject.SetActive(false);
                gacha1Point.FindChild("PointWaku").gameObject.SetActive(true);
                gacha1Point.FindChild("PointWaku/point").GetComponent<Text>().text = num1.ToString();
            } else {
                gacha1Point.FindChild("PointWaku").gameObject.SetActive(false);
                gacha1Point.FindChild("PointWakuFree").gameObject.SetActive(true);
            }

            Text pointGacha10 = gacha10.transform.FindChild("Point/PointWaku/point").GetComponent<Text>();
            pointGacha10.text = num10.ToString();

            // クランガチャ説明
            Text text = bannar.FindChild("TextInfo").GetComponent<Text>();
            text.text = description;
            // Stores the title, description, data and probability strings that are later passed to
            // GachaContentWindow.Make.
            this.SetContentData(ls, title, description);

            // ガチャ確認
            var confirmationBtn = bannar.FindChild("ButtonKakunin").GetComponent<Button>();

            // リストにボタンを追加(押せなくしたいため)
            gachaBtnList.Add(confirmationBtn);

            // RemoveAllListeners clears only listeners added from code on the cloned button.
            // Listeners set in the Inspector stay attached.
            confirmationBtn.onClick.RemoveAllListeners();

            // The description button uses the single-draw id, and falls back to the ten-draw id
            // when repeat1 is null.
            int gacyaid = repeat1 == null ? repeat10.GachaId : repeat1.GachaId;           

            confirmationBtn.onClick.AddListener(() => { 
                GachaSceneBehaviour scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
                if (scene != null) {
                    scene.OnClickDescriptionButton(gacyaid);
                }
            });
        }

        /// <summary>
        /// Shows the over-capacity dialog with three callbacks. The first re-enables the locked
        /// buttons. The second goes to the clan menu. The third adds a ClanDilationWindow that,
        /// once started, expands the clan slots and then reruns the limit check.
        /// </summary>
        private void DrawClanOverDialog() {
            // 所持クランがオーバーしているメッセージ
            string txt = "サーバントクランの所持数が最大数を超過しているため、" +
                "ガチャを利用することができません。\n" +
                "クラン所持枠の拡張や強化合成、売却で" +
                "お手持ちのクラン数を減らしてください。";
            this.scene.DrawDialogMassage(txt, GachaSceneBehaviour.DialogKind.ClanOver, () => {
                // 閉じるやクラン拡張ウィンドウが閉じたら動くようにする
                ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
            }, () => {
                this.PlaySeTag("Ok");
                this.OnClickClanMenu();
            }, () => {
                this.PlaySeTag("Ok");
                var dilation = this.gameObject.AddComponent<ClanDilationWindow>();
                dilation.OnStartedHook = () => {
                    dilation.OnClickDilationClan(() => {
                        // 最大数を超えているかどうかを確認
                        this.StartCoroutine(this.scene.isLimitHasClan(null));
                    });
                };
                // The dilation window gets this same list object, so it toggles the same gacha
                // buttons.
                dilation.ButtonList = this.gachaBtnList;

            }, "DialogOpen");
        }

        /// <summary>
        /// Shows the current clan points in the dialog's Before1 slot. The dialog's callback
        /// re-enables the locked buttons, and the NoEffectPanel is hidden right away.
        /// </summary>
        private void DrawShortagePointDialog() {
            const string message = "クランptが不足しているためガチャを利用することができません。\nバトル等でクランptを貯めてから再度ご利用ください。";
            Dictionary<string, string> argDic = new Dictionary<string, string> {
                {"PicArea/Jewels/Before1", MyApplication.Instance.ClanPoint.ToString("D")}
            };

            this.scene.DrawDialogMassage(message, GachaSceneBehaviour.DialogKind.WantPoint, null, null, () => {
                ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
            }, "DialogOpen", argDic);

            this.ChangeNoEffectPanel(false);
        }

        /// <summary>
        /// Single-draw flow: lock the buttons, run the shortage and clan-limit checks, confirm,
        /// send the draw request, reload the decks, then fade into GetItemCatalogWindow.
        /// </summary>
        private void OnClickGacha1Button(GachaObject repeat1, string numTxt, Transform bannar) {
            // ボタンを押したら押せなくする
            ButtonControl.ChangeButtonActive(this.gachaBtnList, false);

            // Shortage matters only after the free draw is used. For example, with a cost of 100
            // and 40 points, the draw goes ahead for free while isDrawn is false.
            if (int.Parse(numTxt) > MyApplication.Instance.ClanPoint && this.isDrawn) {
                this.DrawShortagePointDialog();

                this.ChangeNoEffectPanel(false);
                return;
            }

            // Blocks the draw while the scene reports too many clans. The isLimitHasClan
            // coroutines refresh that flag.
            if (this.scene != null && this.scene.hasClanCountOver) {
                this.DrawClanOverDialog();

                this.ChangeNoEffectPanel(false);
                return;
            }

            // The top menu is hidden here. It is shown again by the dialog's cancel callback or by
            // the result window's button check.
            GrandMenu.Show(false);
            
            this.SetDialogEvent(int.Parse(numTxt), 1, () => {
                this.PlaySeTag("GachaStart");

                BaseScene.HardButtonDefaultAction = false;

                bool isPoint = true;
                this.ChangeNoEffectPanel(true);

                Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future;
                // The free draw is sent as a Daily consume, and a paid draw as ClanPoint.
                if(this.isDrawn) {
                    future = this.gachaShop.GetDrawData(repeat1, ConsumeType.ClanPoint);
                } else {
                    future = this.gachaShop.GetDrawData(repeat1, ConsumeType.Daily);
                }

                future.SetCallback(delegate(Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future1) {
                    // On an error the buttons come back and the method returns before the deck
                    // reload, so no result window opens.
                    if (future1.HasException) {
                        this.ChangeNoEffectPanel(false);

                        // ガチャから先に進まなくする処理
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);

                        Debug.Log(future1);    
                        return;
                    }

                    // Marks the clan decks as stale and reloads them, so the result window opens
                    // only after the new clans are loaded. The limit check is restarted alongside.
                    this.scene.clanDecks.Initialized = false;
                    this.StartCoroutine(this.scene.isLimitHasClan(null));
                    this.StartCoroutine(this.scene.clanDecks.Initialize(() => {
                        this.ChangeNoEffectPanel(false);

                        // Only a paid draw lowers the local clan point count. The free draw costs
                        // nothing, and the refresh started later brings the server value.
                        if (this.isDrawn) {
                            MyApplication.Instance.SetClanPoint(MyApplication.Instance.ClanPoint - int.Parse(numTxt));
                        }

                        Belririx.Api.Net.Gacha.Draw.Response res = future1.Result;
                        // Three delegates go to the fade. The first sets up the scene and the
                        // close hooks, the second builds the result window, and the third is empty
                        // here.
                        FadeAnimation("GetItemCatalogWindow(Clone)", () => {
                            GachaSceneBehaviour g = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
                            if (g != null) {
                                PlayBgm("M40");
                                scene.loadingObject.SetActive(true);
                            }

                            this.scene.showHomeCameraAndCanvas(false, this.GetPanel("Panel"));
                            
                            GachaSceneBehaviour.nowPerformance = true;

                            this.getItemWindow = this.gameObject.AddComponent<GetItemCatalogWindow>();

                            // Restores the home camera and canvas every time the window closes.
                            // Only when the argument is true does it also run onClose and close
                            // this window.
                            getItemWindow.OnCloseAlwaysCB = delegate (bool GachaWindowClose) {
                                //ガチャ表示しない
                                scene.showHomeCameraAndCanvas(true, this.GetPanel("Panel"));

                                if (GachaWindowClose) {
                                    onClose();
                                    Close();
                                }
                            };

                            // Runs when the result window is done. It marks the free draw as used,
                            // recolours both buttons and switches the single button to the paid
                            // frame.
                            this.getItemWindow.SetButtonColorCheck(() => {
                                // 押せなくしたガチャを動かせるようにする
                                GrandMenu.Show(true);

                                Button btn1 = bannar.FindChild("Gacha01").GetComponent<Button>();
                                Button btn10 = bannar.FindChild("Gacha10").GetComponent<Button>();

                                if (!this.isDrawn) {
                                    this.isDrawn = true;
                                }

                                bool hasNeedNum1 = this.HasNeedNum(true, int.Parse(numTxt));
                                // The ten-draw cost is taken as ten times the single cost here.
                                // For example, "100" requires 1000 points.
                                bool hasNeedNum10 = this.HasNeedNum(false, int.Parse(numTxt) * 10);
                                btn1.GetComponent<Image>().color = !hasNeedNum1 ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
                                btn10.GetComponent<Image>().color = !hasNeedNum10 ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;

                                Transform gacha1Point = btn1.transform.FindChild("Point");
                                gacha1Point.FindChild("PointWakuFree").gameObject.SetActive(!this.isDrawn);
                                gacha1Point.FindChild("PointWaku").gameObject.SetActive(this.isDrawn);

                                // 単発だった場合は、新しく引けるようになっても１回しか引けない
                                if (repeat1.GroupType == GroupType.Onetime) {
                                    bannar.gameObject.SetActive(false);
                                }
                            });  

                            // This refresh clears the finished flag, so the Processing overlay and
                            // back-button lock return until the server answers.
                            this.playerDataUpdata();
                        }, () => {
                            this.PlaySeTag("Cancel");
                            // Activates the result window's NoEffectPanel by its full object path.
                            GameObject.Find("GetItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);

                            // fadeが終わったらボタンが戻るようにする
                            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);

                            this.getItemWindow.Make(res, numTxt, isPoint, () => {
                                this.playerDataUpdata();
                            });
                            this.getItemWindow.SetRepeat(repeat1, ConsumeType.ClanPoint, numTxt);
                            this.getItemWindow.SetCanvasName("PointGachaWindow");
                        }, () => { });                    
                    }));
                });
                // The callback is attached before the future's coroutine starts, so it is in place
                // when the request finishes.
                this.StartCoroutine(future.GetEnumerator());
            });
        }

        /// <summary>
        /// Ten-draw flow. There is no free path here, and the cost is always checked against the
        /// clan points regardless of isDrawn.
        /// </summary>
        private void OnClickGacha10Button(GachaObject repeat10, string numTxt, Transform bannar) {
            // 10回ガチャ用
            Util.Future<Belririx.Api.Net.Gacha.Draw.Response> draw;
            bool isPoint = true, isBonus = false;

            // ボタンを押したら押せなくする
            ButtonControl.ChangeButtonActive(this.gachaBtnList, false);

            // For example, a cost of 1000 with 800 points shows the shortage dialog. gachaBtnList
            // stays locked until that dialog's callback runs.
            if(int.Parse(numTxt) > MyApplication.Instance.ClanPoint) {
                this.DrawShortagePointDialog();
                return;
            }

            if (this.scene != null && this.scene.hasClanCountOver) {
                this.DrawClanOverDialog();

                return;
            }

            GrandMenu.Show(false);

            this.SetDialogEvent(int.Parse(numTxt), 10, () => {
                this.ChangeNoEffectPanel(true);
                draw = this.gachaShop.GetDrawData(repeat10, ConsumeType.ClanPoint);
                draw.SetCallback(delegate(Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future) {
                    // Unlike the single draw, the start sound and the hardware-button flag are set
                    // inside the server callback, before the error check.
                    this.PlaySeTag("GachaStart");
                    BaseScene.HardButtonDefaultAction = false;
                    if (future.HasException) {
                        Debuglogger.Log("OnClickGacha10 Draw Error!");
                        this.ChangeNoEffectPanel(false);

                        // ガチャから先に進まなくする処理
                        ButtonControl.ChangeButtonActive(this.gachaBtnList, true);

                        return;
                    }
                    this.ChangeNoEffectPanel(false);

                    this.scene.clanDecks.Initialized = false;
                    this.StartCoroutine(this.scene.isLimitHasClan(null));
                    this.StartCoroutine(this.scene.clanDecks.Initialize(() => {
                        var res = future.Result;
                        FadeAnimation("Get10ItemCatalogWindow(Clone)", () => {
                            GachaSceneBehaviour g = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
                            if (g != null) {
                                PlayBgm("M40");
                                this.scene.loadingObject.SetActive(true);
                            }

                            this.scene.showHomeCameraAndCanvas(false, this.GetPanel("Panel"));
                            
                            GachaSceneBehaviour.nowPerformance = true;

                            // 横に出てくるバナーのガチャボタンを取ってくる
                            Button btn1 = bannar.FindChild("Gacha01").GetComponent<Button>();
                            Button btn10 = bannar.FindChild("Gacha10").GetComponent<Button>();

                            // ガチャが押せない状態で始めるため
                            bool enableOneGacha = true;
                            bool enableTenGacha = true;

                            this.get10ItemWindow = this.gameObject.AddComponent<Get10ItemCatalogWindow>();

                            // クランptを減らす
                            MyApplication.Instance.SetClanPoint(MyApplication.Instance.ClanPoint - int.Parse(numTxt));

                            // クランptが足りているかどうかを判断                           
                            enableOneGacha = true;
                            // The single button is rechecked only after the free draw is used.
                            // Until then it stays white.
                            if (this.isDrawn) {
                                // The single cost is derived as the ten-draw cost divided by ten.
                                // For example, "1000" gives 100.
                                enableOneGacha = this.HasNeedNum(true, int.Parse(numTxt) / 10);
                            }
                            enableTenGacha = this.HasNeedNum(false, int.Parse(numTxt));

                            btn1.GetComponent<Image>().color = !enableOneGacha ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
                            btn10.GetComponent<Image>().color = !enableTenGacha ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;

                            this.playerDataUpdata();

                            // ウィンドウが閉じた際の処理を設定
                            this.get10ItemWindow.OnCloseAlwaysCB = delegate (bool GachaWindowClose) {
                                //ガチャ表示しない
                                this.scene.showHomeCameraAndCanvas(true, this.GetPanel("Panel"));

                                if (GachaWindowClose) {
                                    onClose();
                                    Close();
                                }
                            };

                            // ウィンドウが閉じた際に押せなくする処理を解除する
                            this.get10ItemWindow.SetButtonColorCheck(() => {
                                // 押せなくしたガチャを動かせるようにする
                                GrandMenu.Show(true);

                                // The buttons are looked up again from the banner when the result
                                // window finishes, and then recoloured with the same rules as
                                // above.
                                btn1 = bannar.FindChild("Gacha01").GetComponent<Button>();
                                btn10 = bannar.FindChild("Gacha10").GetComponent<Button>();

                                // クランptが足りているかどうかを判断                           
                                if (this.isDrawn) {
                                    enableOneGacha = this.HasNeedNum(true, int.Parse(numTxt) / 10);
                                }
                                enableTenGacha = this.HasNeedNum(false, int.Parse(numTxt));

                                btn1.GetComponent<Image>().color = !enableOneGacha ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;
                                btn10.GetComponent<Image>().color = !enableTenGacha ? new Color(0.5f, 0.5f, 0.5f, 1) : Color.white;

                                this.playerDataUpdata();

                                // 単発だった場合は、新しく引けるようになっても１回しか引けない
                                if (repeat10.GroupType == GroupType.Onetime) {
                                    bannar.gameObject.SetActive(false);
                                }
                            });
                        }, () => {
                            this.PlaySeTag("Cancel");
                            GameObject.Find("Get10ItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);

                            // fadeが終わったらボタンが戻るようにする
                            ButtonControl.ChangeButtonActive(this.gachaBtnList, true);

                            // The result window receives the response, the cost string, the bonus
                            // and point flags, and a callback that refreshes player data.
                            this.get10ItemWindow.Make(res, numTxt, isBonus, isPoint, () => {
                                this.playerDataUpdata();
                            });
                            this.get10ItemWindow.SetRepeat(repeat10, ConsumeType.ClanPoint, numTxt);
                            this.get10ItemWindow.SetCanvasName("PointGachaWindow");
                        }, () => {
                            // The third fade delegate starts the result window's gauge animation.
                            this.get10ItemWindow.StartGageAnimation();
                        });
                    }));
                });
                this.StartCoroutine(draw.GetEnumerator());
            });
        }

        /// <summary>
        /// While the free draw is unused, a single draw gets the free-confirmation dialog.
        /// Otherwise the cost dialog is shown with before and after points; for example, 800 points
        /// and a cost of 100 show 700 as After1. The confirm callback runs right, and the cancel
        /// callback restores the buttons and the top menu.
        /// </summary>
        private void SetDialogEvent(int needPointlNum, int drawNum, System.Action right) {
            string txt = null;
            if (!this.isDrawn && drawNum == 1) {
                txt = "本日1回目のご利用のため無料で引くことが可能です。\n" +
                      "利用しますか？";
                this.scene.DrawDialogMassage(txt, GachaSceneBehaviour.DialogKind.ClanPFreeConfirmation, null, () => {
                    right();
                }, () => {
                    this.ChangeNoEffectPanel(false);
                    this.GrandMenu.Show(true);
                    // 戻れるようにする
                    ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                }, "DialogOpen");
            } else {
                // The cost and draw count are shown in red through rich-text color tags.
                txt = string.Format("クランptを<color=red>{0}</color>pt消費して\nポイントガチャを<color=red>{1}</color>回引きます。\nよろしいですか？", needPointlNum, drawNum);
                Dictionary<string, string> argDic = new Dictionary<string, string> {
                    {"PicArea/Jewels/Before1", MyApplication.Instance.ClanPoint.ToString("D")},
                    {"PicArea/Jewels/After1", (MyApplication.Instance.ClanPoint - needPointlNum).ToString("D")}
                };

                this.scene.DrawDialogMassage(txt, GachaSceneBehaviour.DialogKind.ClanPConfirmation, null, () => {
                    right();
                }, () => {
                    this.ChangeNoEffectPanel(false);
                    this.GrandMenu.Show(true);
                    // 戻れるようにする
                    ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                }, "DialogOpen", argDic);
            }
        }

        /// <summary>
        /// Toggles the overlay inside GachaList that is shown while a draw request is pending.
        /// </summary>
        private void ChangeNoEffectPanel(bool visible) {
            this.GetPanel("Panel").FindChild("GachaList/NoEffectPanel").gameObject.SetActive(visible);
        }

        /// <summary>
        /// Static, so the name-to-index map is built once on first use and shared by every
        /// instance.
        /// </summary>
        private static Dictionary<string, int> dum;

        /// <summary>
        /// Ignores null and unknown names. Only "PointGacha1" and "PointGacha10" reach the
        /// visibility change, each mapped to its button in the cloned banner.
        /// </summary>
        public override void SetButtonVisible(string btnName, bool visible)
        {
            ButtonKind btnKind = ButtonKind.ClanGacha1;
            if (btnName == null)
            {
                return;
            }
            if (dum == null)
            {
                dum = new Dictionary<string, int>(2);
                dum.Add("PointGacha1", 0);
                dum.Add("PointGacha10", 1);
            }
            int num;
            if (dum.TryGetValue(btnName, out num))
            {
                switch (num)
                {
                    case 0:
                        btnKind = ButtonKind.PointGacha1;
                        break;
                    case 1:
                        btnKind = ButtonKind.PointGacha10;
                        break;
                }
            }
            else
            {
                return;
            }
            
            this.GetButtonTransform(btnKind).gameObject.SetActive(visible);
        }

        /// <summary>
        /// Both point kinds resolve inside the first object named "Bannar(Clone)" in the scroll
        /// content. Any other kind returns null.
        /// </summary>
        private Transform GetButtonTransform(ButtonKind kind) {
            Transform tr = null;

            switch (kind) {
                case ButtonKind.PointGacha1: // PointGacha1とPointGacha10はバナーの中のボタンから取ってくる(見つけにくいので)
                case ButtonKind.PointGacha10:
                    tr = this.GetPanel("Panel").FindChild("GachaList/Scroll View/Viewport/Content/Bannar(Clone)").transform;
                    if(kind == ButtonKind.PointGacha1) {
                        tr = tr.FindChild("Gacha01").transform;
                    } else {
                        tr = tr.FindChild("Gacha10").transform;
                    }
                    break;
            }

            return tr;
        }

        /// <summary>
        /// Closes this window and runs onClose before asking the home scene for gacha menu 0. The
        /// transition flag is never reset on this path.
        /// </summary>
        private void OnClickClanGacha() {
            if(this.transition == true) {
                return;
            }

            this.transition = true;

            this.PlaySeTag("CateButton");
            HomeSceneBehaviour scene = GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
            Close();
            onClose();
            scene.ShowGachaMenu(0);
        }

        /// <summary>
        /// The clan menu is opened before this window closes and onClose runs, which is the reverse
        /// of the clan gacha order.
        /// </summary>
        private void OnClickClanMenu() {
            if (this.transition == true) {
                return;
            }

            this.transition = true;

            this.PlaySeTag("MenuButton");
            HomeSceneBehaviour scene = GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
            scene.ShowCuranMenu();
            Close();
            onClose();
        }

        /// <summary>
        /// The only navigation handler that resets transition, which happens when the jewel shop
        /// window closes. The locked buttons are re-enabled at the same time.
        /// </summary>
        private void OnClickJewel() {
            if (this.transition == true) {
                return;
            }

            this.transition = true;

            // ボタンを押したら押せなくする
            ButtonControl.ChangeButtonActive(this.gachaBtnList, false);

            JewelShopWindow jewelShop = gameObject.AddComponent<JewelShopWindow>();
            jewelShop.OnStartHook = () => {
                jewelShop.Make(() => {
                    this.transition = false;
                    // 戻れるようにする
                    ButtonControl.ChangeButtonActive(this.gachaBtnList, true);
                });
            };
        }

        /// <summary>
        /// Notifies the close callback, then reports the current clan points to the newArrival
        /// callback. Either callback may be null.
        /// </summary>
        private void OnClose() {
            if (this.onClose != null) {
                this.onClose();
            }

            if(this.newArrival != null) {
                this.newArrival(MyApplication.Instance.ClanPoint);
            }
        }

        /// <summary>
        /// Same notifications as OnClose, but guarded by transition and preceded by closing this
        /// window.
        /// </summary>
        private void OnClickMenu() {
            if (this.transition == true) {
                return;
            }

            this.transition = true;

            this.Close();
            if(this.onClose != null) {
                this.onClose();
            }
            
            if (this.newArrival != null) {
                this.newArrival(MyApplication.Instance.ClanPoint);
            }
        }
    }
}
