/*
 * Shows the jewel-priced items from a shop list as a scrolling board, split by chapter, with one
 * toggle per chapter. Make fetches the list once, SetChapterButton builds the toggles, and turning
 * on the lowest chapter's toggle calls onClickChapBtn, which checks for an unfinished reward for
 * that chapter, clears the board and redraws it through execLimited. Clicking an item leads to
 * GetPointItem, which shows a confirmation with before and after jewel counts and, on OK, posts an
 * exchange. Costume items also post a scenario start and finish, wrapped in an ArrivalMark record
 * so checkTransaction can replay it. The fields result, NowButtonChapter, itemIdList, tags,
 * noTouch and dialogWindow carry state between these callbacks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;
using Belririx;
using Belririx.Api.Models.Scenario;
using Belririx.Api.Net;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Item;
using Entity;
using UI;
using Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Belririx.Api.Models.Shop;
using Belririx.Masterdata.Shop;
using ListItemObject = Belririx.Api.Models.Shop.ListItemObject;
using ProductType = Belririx.Masterdata.Shop.ProductType;

namespace CommonWindow
{

    public class LimitedShopWindow : Window
    {
        /// <summary>
        /// Holds the Dialog most recently created by DrawDialogMassage. Callers attach their OK or
        /// Cancel events to it right after drawing, so those events always go to the newest dialog.
        /// </summary>
        private Dialog dialogWindow;
        /// <summary>
        /// Used both to fetch the list and in the exchange request, so listing and buying target
        /// the same shop.
        /// </summary>
        private ShopType shopType = ShopType.GokigenPointShop;
        private int ChapterBlock = 1;       // ゴキゲンポイント初期状態では１
        /// <summary>
        /// Selections sent to the scenario finish request and saved as JSON in the ArrivalMark
        /// record. Cleared before each costume reward and before each restore.
        /// </summary>
        private List<SelectionObject> tags = new List<SelectionObject>();

        /// <summary>
        /// Replaced by every list fetch. execLimited, SetChapterButton and the purchase OK handler
        /// all read the current value.
        /// </summary>
        private Belririx.Api.Net.Shop.List.Response result;        // リストから取得したレスポンス
        /// <summary>
        /// Zero means no chapter toggles have been built yet. Once set, SetChapterButton returns
        /// early, so toggles are built once per window, and Make skips the fetch.
        /// </summary>
        private int firstChapter;       // 最初に選択するチャプターの特定用
        /// <summary>
        /// Parsed from the active toggle's name. It filters the board and forms the "LimitedShop"
        /// tag for scenario rewards.
        /// </summary>
        private int NowButtonChapter;   // 今押したボタンのチャプターを格納
        /// <summary>
        /// Set when an item is clicked and cleared when its flow ends (cancel, error, missing
        /// entry, too few jewels, or the list refresh after success), so only one purchase runs at
        /// a time.
        /// </summary>
        private bool noTouch;
        /// <summary>
        /// Optional callback from Make, run after Close in BackButtonCor.
        /// </summary>
        private Action close;

        /// <summary>
        /// Labels for chapter buttons by display position, starting at 1, so index 0 is never
        /// shown. Positions past the end show the number itself; the fourth chapter button reads
        /// "4".
        /// </summary>
        List<string> CateName = new List<string>() { string.Empty, "アイテム", "シナリオ", "衣装"};
        /// <summary>
        /// 複数回リロードされた際に同一アイテムを複数回描画してしまうので対策
        /// </summary>
        List<int> itemIdList = new List<int>();

        /// <summary>
        /// Set after the first board draw. tutorialReady reports the step "TutorialGShop1B" ready
        /// only after that.
        /// </summary>
        bool LimitedButtonReady01 = false;

        // ウィンドウ名を取得
        public override string GetWindowName()
        {
            return "LimitedShopWindow";
        }

        //Update関数
        protected override void OnUpdate()
        {
            // プレイヤー
            DrawPlayerData();
        }

        protected override void OnStart()
        {
            // Resets the shared loading counter that BackButtonCor waits on before closing.
            AssetBundleManager.AssetLoadingActiveCount = 0;
            SetIsReadyToTutorial(tutorialReady);
            // Player info is fetched after a 0.2 second delay. DrawPlayerData draws nothing until
            // that fetch calls back.
            StartCoroutine(DelayedStart(0.2f));
        }

        IEnumerator DelayedStart(float delay)
        {
            yield return new WaitForSeconds(delay);
            playerDataUpdate();
        }

        int tutorialReady(string tutorial)
        {
            // Returns 1 for ready and 0 for not ready. Every tutorial other than the one listed is
            // ready at once.
            switch (tutorial)
            {
                case "TutorialGShop1B":
                    return (LimitedButtonReady01) ? 1 : 0;

                default:
                    return 1;
            }
        }

        // プレイヤー情報更新
        private bool playerDataUpdateFinish;
        public void playerDataUpdate(Action onEnd = null)
        {
            GameServer.Instance.RetrievePlayerInfo((result) =>
            {
                // Never set back to false, so after the first fetch OnUpdate redraws the jewel
                // total on every frame from the values MyApplication holds.
                playerDataUpdateFinish = true;
                if (onEnd != null) onEnd();
            });
        }

        // プレイヤー情報の描画
        private void DrawPlayerData()
        {
            if (playerDataUpdateFinish == false)
                return;

            Text jewelText = GetPanel("Panel").FindChild("LimitedPoint/LimitedPoint/Text").GetComponent<Text>();
            // Shows the sum of free and paid jewels; the purchase code spends these two balances
            // separately.
            int tempJewel = MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
            jewelText.text = string.Format("所持ジュエル：{0} 個", tempJewel);
        }

        private void buttonClose()
        {
            PlaySeTag("Cancel");
            StartCoroutine(BackButtonCor());
        }

        private IEnumerator BackButtonCor()
        {
            // Shows the Processing overlay and waits frame by frame until AssetLoadingActiveCount
            // reaches zero, then closes.
            GetPanel("Panel").Find("Processing").gameObject.SetActive(true);

            while (AssetBundleManager.AssetLoadingActiveCount > 0)
            {
                yield return null;
            }

            GetPanel("Panel").Find("Processing").gameObject.SetActive(false);

            NetAccessCanvas.addRetCount(0);
            BaseScene.GetBaseScene().ShowLoadingIcon(false);
            // Close runs before the caller's close callback.
            Close();
            if (close != null) close();
            yield break;
        }

        // UIを作る
        public void Make(Action close = null)
        {
            this.close = close;
            // Saves the current hard-button setup and sends the device back button to buttonClose,
            // so it behaves like the on-screen back button.
            BaseScene.StashHardButton();
            BaseScene.HardButtonDefaultAction = false;
            BaseScene.HardButtonAction = buttonClose;

            SetButtonEvent("LimitedPoint/BackButton", () =>
            {
                buttonClose();
            });

            PlaySeTag("WindowOpen");

            // レスポンスからデータを受けるために
            if (firstChapter == 0)
            {
                // 一覧のデータ受け取り
                GameServer.Instance.RetrieveShopList(shopType, (result) =>
                {
                    this.result = result;
                    // Builds the chapter toggles and returns the lowest chapter id, or 0 if no
                    // jewel item has a nonzero chapter.
                    int chap = SetChapterButton();  // 振り分けたボタンの中で最もチャプター番号が低い物を取得
                    if (chap != 0)
                    {
                        // Turning the toggle on fires its onValueChanged listener, onClickChapBtn,
                        // which sets NowButtonChapter and draws the board. The first draw
                        // therefore goes through the toggle.
                        GetPanel("Panel").Find("LimitedPoint/ChapterButton/Chapter" + chap).GetComponent<Toggle>().isOn = true;
                    }
                    else
                    {
                        // With no chapter, NowButtonChapter is still 0, so the board lists jewel
                        // items whose chapter id is 0.
                        execLimited();
                    }
                });

                // Starts the "LimitedPoint" tutorial alongside the list request, with an empty
                // completion action.
                StartCoroutine(TutorialStart(() =>
                {
                }, "LimitedPoint"));

            }
            else
            {
                // On a repeat call, the board is redrawn from the cached list for the current
                // chapter without fetching again.
                DestroyBoard();

                if (this.result != null)
                {
                    execLimited();
                }
            }

        }

        void execLimited()
        {
            // Counts items that match the money type and chapter, including items skipped below as
            // already drawn. NoList appears only when this stays 0.
            int cnt = 0;

            // Hidden first, because the redraw may find items this time.
            GetPanel("Panel").FindChild("NoList").gameObject.SetActive(false);

            // itemIdでソートするクエリを発行
            var sorted = from s in result.Items
                         orderby s.Item.Id
                         select s;

            // 反映処理
            foreach (ListItemObject ls in sorted)
            {
                if (ls.MoneyType != MoneyType.Jewel)
                {
                    continue;
                }

                // Only items whose chapter id equals the selected chapter pass.
                if (chapterFilter(ls.Chapter.Id.Get(), NowButtonChapter) == false)
                {
                    continue;
                }

                ++cnt;

                // 既に取得しているアイテムは以後の処理を通さない
                if (itemIdList.Contains(ls.Item.Id.Get()))
                {
                    // itemIdList holds ids drawn since the last DestroyBoard, so redrawing without
                    // clearing adds no second copy of an item.
                    continue;
                }

                // ボード用のオブジェクトの親となるオブジェクトをFindChildで取得
                Transform attachPoint = GetPanel("Panel").FindChild("LimitedPoint/ShopList/Scroll View/Viewport");

                // LimitedPointItem(Clone)をInstantiateで複製 (テンプレート型)
                Transform LimitedItem = Instantiate(attachPoint.FindChild("LimitedPointItem"));

                // 複製したアイテムをLimitedPointのインスタンスを置いた親(attachPoint)の子として設定
                LimitedItem.SetParent(attachPoint);

                // アクティブ化
                LimitedItem.gameObject.SetActive(true);

                //スケールをリセット
                LimitedItem.localScale = new Vector3(1, 1, 1);

                itemIdList.Add(ls.Item.Id.Get());

                Text needJewelText = LimitedItem.FindChild("TitleBase/NeedPointText").GetComponent<Text>();
                Text itemNameText = LimitedItem.FindChild("TitleBase/ItemNameText").GetComponent<Text>();
                Text InformationText = LimitedItem.FindChild("TitleBase/InformationText").GetComponent<Text>();
                Image itemImage = LimitedItem.Find("TitleBase/ItemImage").GetComponent<Image>();

                // The image loads in the background. Its callback hides the "kuru2" loading mark
                // if present, then sets the sprite or, if none came back, shows noImage.
                StartCoroutine(AssetLoader.DownloadOperation<Sprite>(
                    "BundleResources/Individual/Textures/Item/" + ls.Item.ImageName + ".png", (s) =>
                {
                    Transform kuru = itemImage.transform.Find("kuru2");
                    if (kuru != null)
                    {
                        kuru.gameObject.SetActive(false);
                    }

                    if (s != null)
                    {
                        itemImage.sprite = s;
                    }
                    else
                    {
                        itemImage.transform.Find("noImage").gameObject.SetActive(true);
                    }

                },false, true, 10));

                needJewelText.text = ls.Price.ToString();
                itemNameText.text = ls.Item.Name;
                // Strips carriage returns, line feeds and "default=" markers so the description
                // fits on one line.
                InformationText.text = ls.Item.Description.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("default=", string.Empty);

                // Captured here so the click handler can show or hide this item's SoldOut mark
                // later.
                Transform soldOut = LimitedItem.FindChild("SoldOut");
                // Buyable when consumable, or outright and still under the possession limit. With
                // a limit of 1, GetCount 0 gets a click handler and GetCount 1 shows SoldOut.
                // Other product types get neither.
                if (ls.ProductType == ProductType.Consume ||
                    (ls.ProductType == ProductType.Outright && ls.GetCount < ls.Item.PossessionLimit))
                {
                    if (ls.IsNew)
                    {
                        LimitedItem.FindChild("NEW").gameObject.SetActive(true);
                    }

                    Button button = LimitedItem.FindChild("TitleBase").GetComponent<Button>();
                    // Clears listeners first so the cloned button has only the handler added
                    // below.
                    button.onClick.RemoveAllListeners();

                    // Copied into a local so each button's handler keeps its own item id.
                    var btnItemId = ls.Item.Id;
                    button.onClick.AddListener(delegate ()
                    {
                        if (noTouch)
                            return;

                        noTouch = true;
                        // Goes through a coroutine so GetPointItem runs after a 0.05 second delay.
                        StartCoroutine(GetPointCorutine(button, ls, soldOut, btnItemId));
                    });
                }
                else if (ls.ProductType == ProductType.Outright && ls.GetCount >= ls.Item.PossessionLimit)
                {
                    soldOut.gameObject.SetActive(true);
                }
            }

            // Marks the tutorial step "TutorialGShop1B" ready (see tutorialReady).
            LimitedButtonReady01 = true;

            // Shows the list and hides the Loading panel only after the board is filled.
            GetPanel("Panel").Find("LimitedPoint").gameObject.SetActive(true);
            GetPanel("Panel").Find("Loading").gameObject.SetActive(false);

            if (cnt == 0)
            {
                GetPanel("Panel").FindChild("NoList").gameObject.SetActive(true);
            }
        }

        private IEnumerator GetPointCorutine(Button button, ListItemObject x, Transform soldOut, TaggedInt32<ItemTag> itemId)
        {
            yield return new WaitForSeconds(0.05f);
            GetPointItem(button, x, soldOut, itemId);
            yield return null;
        }

        // ゴキゲンポイントアイテム取得
        private void GetPointItem(Button button, ListItemObject ls, Transform soldOut, TaggedInt32<ItemTag> itemId)
        {
            // Name and price are read back from the clicked item's text, not from the list entry.
            // The price string is then parsed as an int, and the OK handler uses both to find the
            // entry.
            string itemTxt = button.transform.FindChild("ItemNameText").GetComponent<Text>().text;
            string needPoint = button.transform.FindChild("NeedPointText").GetComponent<Text>().text;
            int PayPaidJewel = 0;
            int PayFreeJewel = 0;
            string dialogMsg = null;

            // Checks the combined balance; the branches below decide how the cost is split between
            // paid and free jewels.
            if ((MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel) >= int.Parse(needPoint))
            {
                int needJewel = int.Parse(needPoint);
                dialogMsg = string.Format("ジュエルを<color=red>{0}</color>個消費して\n<color=green>『{1}』</color>を取得します。よろしいですか？", needJewel, itemTxt);

                // Paid jewels are spent first. With a cost of 100, paid 150 and free 200, the
                // result is paid 50 and free 200.
                if (needJewel <= MyApplication.Instance.PaidJewel)
                {
                    // PayPaidJewel and PayFreeJewel hold the balances after the purchase. They are
                    // written into MyApplication only when the exchange succeeds.
                    PayPaidJewel = MyApplication.Instance.PaidJewel - needJewel;
                    PayFreeJewel = MyApplication.Instance.FreeJewel;
                    // Keys name text objects in the dialog prefab: suffix 1 is the free jewel
                    // count, suffix 2 the paid count, before and after.
                    Dictionary<string, string> OptionParam = new Dictionary<string, string>()
                    {
                        // {目印となるテキストオブジェクトの名称, 消費前のまな}
                        { "PicArea/Jewels/Before1", MyApplication.Instance.FreeJewel.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費後のまな}
                        { "PicArea/Jewels/After1", MyApplication.Instance.FreeJewel.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費前のまな}
                        { "PicArea/Jewels/Before2", MyApplication.Instance.PaidJewel.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費後のまな}
                        { "PicArea/Jewels/After2", (MyApplication.Instance.PaidJewel - needJewel).ToString("D") }
                    };

                    DrawDialogMassage(dialogMsg, Dialog.Kind.OkCancel, "Dialog_Info_Jewel", "DialogOpen", OptionParam);
                }
                else
                {
                    // The free balance covers what paid can't. With a cost of 100, paid 30 and
                    // free 200, the shortage is 70, free ends at 130 and paid at 0.
                    var goldShortage = (needJewel - MyApplication.Instance.PaidJewel);
                    var tmpFreeVaue = (MyApplication.Instance.FreeJewel - goldShortage);

                    PayPaidJewel = 0;
                    PayFreeJewel = tmpFreeVaue;
                    Dictionary<string, string> OptionParam = new Dictionary<string, string>()
                    {
                        // {目印となるテキストオブジェクトの名称, 消費前のまな}
                        { "PicArea/Jewels/Before1", MyApplication.Instance.FreeJewel.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費後のまな}
                        { "PicArea/Jewels/After1", tmpFreeVaue.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費前のまな}
                        { "PicArea/Jewels/Before2", MyApplication.Instance.PaidJewel.ToString("D") },

                        // {目印となるテキストオブジェクトの名称, 消費後のまな}
                        { "PicArea/Jewels/After2", "0" }
                    };

                    DrawDialogMassage(dialogMsg, Dialog.Kind.OkCancel, "Dialog_Info_Jewel", "DialogOpen", OptionParam);
                }

                // Attached to the confirmation dialog drawn just above.
                dialogWindow.SetOkEvent(() =>
                {
                    // 処理中にボタンを触られると残念なことになるので強制終了させないように
                    BaseScene.BackbuttonLock = true;

                    GetPanel("Panel").Find("Processing").gameObject.SetActive(true);

                    // Searches the current list for the entry whose name, price and id all match
                    // the clicked item.
                    ListItemObject[] listItemObject = result.Items;

                    for (int c = 0; c < listItemObject.Length; ++c)
                    {
                        var x = listItemObject[c];

                        if ((x.Item.Name == itemTxt) && (x.Price == int.Parse(needPoint)) && (x.Item.Id == itemId))
                        {
                            // Requests an exchange of exactly one unit of the matched item.
                            Future<Belririx.Api.Net.Shop.Exchange.Response> buy = Belririx.Api.Net.Shop.Exchange.Post(new Belririx.Api.Net.Shop.Exchange.Request(shopType, x.Item.Id.Get(), 1));

                            Action onEnd = delegate ()
                            {
                                // Local balances take the precomputed values before the player
                                // info is fetched again.
                                MyApplication.Instance.SetPaidJewel(PayPaidJewel);
                                MyApplication.Instance.SetFreeJwel(PayFreeJewel);

                                // プレイヤー情報更新
                                playerDataUpdate();

                                // ゴーストのID更新
                                GameServer.Instance.RequestHome();

                                // Sets this item's SoldOut mark from the entry's counts. The board
                                // is then rebuilt anyway from the refreshed list below.
                                if (x.ProductType == ProductType.Outright &&
                                    x.GetCount >= x.Item.PossessionLimit)
                                {
                                    soldOut.gameObject.SetActive(true);
                                }
                                else
                                {
                                    soldOut.gameObject.SetActive(false);
                                }

                                // 購入成功したならダイアログ表示して購入完了させる
                                dialogMsg = string.Format("新しいアイテム\n<color=green><size=30>『{0}』</size></color>\nをゲットしました！", itemTxt);
                                DrawDialogMassage(dialogMsg, Dialog.Kind.Ok, "Dialog_Information", "UrtlaOk");

                                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                                BaseScene.BackbuttonLock = false;

                                // After success the list is fetched again, the board is cleared,
                                // SetChapterButton returns early because firstChapter is set (so
                                // toggles and Complete marks stay as they were), and the board is
                                // redrawn. noTouch is released only after that.
                                GameServer.Instance.RetrieveShopList(shopType, (result) =>
                                {
                                    this.result = result;
                                    DestroyBoard();
                                    SetChapterButton();
                                    execLimited();
                                    noTouch = false;
                                }, false);
                            };

                            Action<Exception> onError = delegate (Exception ex)
                            {
                                // Releases the click lock and the overlay, then shows a failure
                                // notice.
                                noTouch = false;

                                DrawDialogMassage("購入できませんでした。", Dialog.Kind.Ok, "Dialog_Notice", "DialogOpen");
                                GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                                BaseScene.BackbuttonLock = false;
                                throw new System.ArgumentException();
                            };

                            buy.SetCallback(a =>
                            {
                                Belririx.Api.Net.Shop.Exchange.Response response = buy.Result;
                                // An error response goes to onError with the future's exception;
                                // otherwise the reward path follows.
                                if (response.IsError)
                                {
                                    onError(buy.Exception);
                                }
                                else
                                {
                                    // Costume items add a scenario step: tags is reset to this one
                                    // item, the reward is recorded, a scenario start and finish
                                    // are posted, and a story reload is requested before onEnd
                                    // runs.
                                    if (x.Item.Category == Category.Costume)
                                    {
                                        tags.Clear();
                                        setReward(x.Item.Id.Get());
                                        getScenarioItem(onError, () =>
                                        {
                                            StoryProgressCheck.Instance.needLoadStory = true;
                                            StartCoroutine(StoryProgressCheck.Instance.SetNewStory(GameServer.StoryGroup.Both, () =>
                                            {
                                            }));
                                            onEnd();
                                        });
                                    }
                                    else
                                    {
                                        onEnd();
                                    }
                                }
                            });
                            // The exchange future is driven as a coroutine; its callback above
                            // runs when it completes.
                            StartCoroutine(buy.GetEnumerator());

                            // Stops at the first matching entry, so the not-found dialog below is
                            // skipped.
                            return;
                        }
                    }

                    // No entry matched. The failure dialog's OK clears the overlay and the locks.
                    DrawDialogMassage("購入できませんでした。", Dialog.Kind.Ok, "Dialog_Notice", "DialogOpen");
                    dialogWindow.SetOkEvent(() =>
                    {
                        PlaySeTag("Cancel");
                        GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                        BaseScene.BackbuttonLock = false;
                        noTouch = false;
                    });
                });

                dialogWindow.SetCancelEvent(() =>
                {
                    // Cancelling only releases the click lock. The back button was not locked
                    // before OK, so nothing else needs undoing.
                    noTouch = false;
                });
            }
            else
            {
                // Not enough jewels in total. No request is sent, and OK just releases the click
                // lock.
                DrawDialogMassage("ジュエルが足りません", Dialog.Kind.Ok, "Dialog_Notice");

                dialogWindow.SetOkEvent(() =>
                {
                    PlaySeTag("Cancel");
                    noTouch = false;
                });
            }
        }

        /// <summary>
        /// タイトルバーの描画
        /// </summary>
        /// <param name="MinChap"></param>
        private void SetTitleBar(double MinChap)
        {
            // A chapter of 0 shows "NO ITEM" in place of the chapter heading.
            if (MinChap != 0)
            {
                GetPanel("Panel").FindChild("LimitedPoint/ShopList/Text").GetComponent<Text>().text = "カテゴリ【" + string.Format("No.{0}", MinChap) + "】のアイテム一覧";
            }
            else
            {
                GetPanel("Panel").FindChild("LimitedPoint/ShopList/Text").GetComponent<Text>().text = "NO ITEM";
            }
        }

        // true = 差異を出す安全装置
        private bool chapterFilter(int chap, int nowBtn)
        {
            return chap == nowBtn;
        }

        // 章を抽出
        private void onClickChapBtn(bool value)
        {
            // Only the toggle turning on acts. The off event of the toggle being left is ignored,
            // so each switch redraws once.
            if (value)
            {
                PlaySeTag("ChapterToggle");
                var toggleGroup = GetPanel("Panel").FindChild("LimitedPoint/ChapterButton").GetComponent<ToggleGroup>();
                Toggle activeToggle = toggleGroup.ActiveToggles().FirstOrDefault();

                // If no toggle in the group is on, it falls back to the lowest chapter found by
                // SetChapterButton.
                if (toggleGroup.AnyTogglesOn())
                {
                    // Toggle clones are named "Chapter" plus the chapter id, so "Chapter3" gives
                    // 3.
                    NowButtonChapter = int.Parse(activeToggle.name.Replace("Chapter", string.Empty));
                }
                else
                {
                    NowButtonChapter = firstChapter;
                }

                // Replays any unfinished reward for the new chapter before the board is redrawn.
                checkTransaction();

                DestroyBoard();
                SetTitleBar(NowButtonChapter);
                execLimited();
            }
        }

        private int SetChapterButton()
        {
            // After the first build this only returns the stored chapter, so a refresh adds no
            // second set of toggles.
            if (firstChapter != 0)
            {
                return firstChapter;
            }

            Dictionary<int, int> chapterValueComp = new Dictionary<int, int>();       // ソールドアウトの中で特に購入などの操作が必要のない物
            Dictionary<int, int> chapterValue = new Dictionary<int, int>();           // 全アイテム数
            foreach (var ls in result.Items)
            {
                // Counts only jewel-priced items with a nonzero chapter, the same set the board
                // can show under a toggle.
                if (ls.MoneyType != MoneyType.Jewel)
                {
                    continue;
                }
                if (ls.Chapter.Id.Get() == 0)
                {
                    continue;
                }

                int value = 0;
                // The first item of a chapter creates matching entries in both dictionaries, so
                // the Complete check can index either with any key.
                if (chapterValue.TryGetValue(ls.Chapter.Id.Get(), out value) == false)
                {
                    chapterValue.Add(ls.Chapter.Id.Get(), 0);
                    chapterValueComp.Add(ls.Chapter.Id.Get(), 0);
                }
                chapterValue[ls.Chapter.Id.Get()] += 1;

                // Consumables and unowned outright items never count toward completion, so a
                // chapter containing any can't show Complete.
                if (ls.ProductType == ProductType.Consume ||
                    (ls.ProductType == ProductType.Outright && ls.GetCount == 0))
                {
                    continue;
                }
                // Counts outright items held exactly at their possession limit.
                if (ls.ProductType == ProductType.Outright && ls.GetCount == ls.Item.PossessionLimit)
                {
                    chapterValueComp[ls.Chapter.Id.Get()] += 1;
                }
            }

            // Display position of the next button, starting at 1; it picks the label from
            // CateName.
            int cnt = 1;

            // Chapter番号を昇順でソート
            var chapNumSort = from chapter in chapterValue
                              orderby chapter.Key
                              select chapter;

            foreach (var chap in chapNumSort)
            {
                if (chap.Key == 0)
                {
                    continue;
                }

                // Chapters are visited in ascending order, so firstChapter becomes the lowest
                // chapter id.
                if (firstChapter == 0)
                {
                    firstChapter = chap.Key;
                }
                Transform attachPoint = GetPanel("Panel").FindChild("LimitedPoint/ChapterButton");
                // The inactive "Chapter" object is the template. Each clone is renamed "Chapter"
                // plus its id, and Make and onClickChapBtn depend on that name.
                GameObject chapBtn = GetPanel("Panel").FindChild("LimitedPoint/ChapterButton/Chapter").gameObject;



                //チャプター選択ボタンをインスタンス化
                Transform chapterBtn = Instantiate(chapBtn).transform;

                //選択ボタンを親の子として配置(LimitedPointのChapterButton)
                chapterBtn.SetParent(attachPoint);

                //オブジェクト名の設定
                chapterBtn.name = "Chapter" + chap.Key;

                //インスタンス化するとスケールが変わるのでリセットする
                chapterBtn.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                //インスタンス化したボタンを有効化する
                chapterBtn.gameObject.SetActive(true);

                //ボタンイベントの設定
                chapterBtn.GetComponent<Toggle>().onValueChanged.AddListener(onClickChapBtn);

                //チャプターの番号をセットする
                chapterBtn.Find("TextNum").GetComponent<Text>().text = (CateName.Count <= cnt) ? cnt.ToString() : CateName[cnt];

                // 現状取得できるアイテムが無いなら
                if (chapterValueComp[chap.Key] == chap.Value)
                {
                    // Complete is shown when every counted item in the chapter is outright at its
                    // limit. Three such items out of three show it; one consumable among them
                    // prevents it.
                    chapterBtn.Find("Complete").gameObject.SetActive(true);
                }

                ++cnt;
            }

            return firstChapter;
        }

        /// <summary>
        /// ボードのアイテムオブジェクトを全削除
        /// </summary>
        private void DestroyBoard()
        {
            // Passing false excludes inactive children, so the inactive template is kept and only
            // the active clones are destroyed.
            Transform[] objList = GetPanel("Panel").Find("LimitedPoint/ShopList/Scroll View/Viewport").GetComponentsInChildren<Transform>(false);

            foreach (Transform item in objList)
            {
                if (item.name.Contains("LimitedPointItem"))
                {
                    Destroy(item.gameObject);
                }
            }

            // 現在処理しているアイテムIDの記録をクリア
            itemIdList.Clear();
        }

        //ダイアログ生成
        private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
        {
            // Each call adds a new Dialog component to this object and points dialogWindow at it.
            dialogWindow = gameObject.AddComponent<Dialog>();
            dialogWindow.SetSortOrder(8);	// 一段重ねる
            dialogWindow.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
            dialogWindow.OnCloseWindow = onClose;
        }

        private void setReward(int itemID)
        {
            // Each reward selection is named "item" followed by the item id, for example "item42".
            tags.Add(new SelectionObject(SelectionType.Sel, string.Format("item{0}", itemID), string.Empty, string.Empty));
        }

        private void getScenarioItem(Action<Exception> onError, Action onEnd)
        {
            // The chapter is padded to four digits, so chapter 12 gives "LimitedShop0012". The
            // same string names the scenario and the ArrivalMark record.
            string evtag = string.Format("LimitedShop{0:0000}", NowButtonChapter);
            ArrivalMark tr = new ArrivalMark();
            // The selections are saved before any request. endTransaction runs only after both
            // scenario posts succeed, so a failure leaves the record for checkTransaction to
            // replay.
            tr.startTransaction(evtag, JsonMapper.ToJson(tags));
            StartCoroutine(getScenarioItemCore(ex =>
            {
                onError(ex);
            }, () =>
            {
                tr.endTransaction(evtag);
                onEnd();
            }));
        }

        private IEnumerator getScenarioItemCore(Action<Exception> onError, Action onEnd)
        {
            string evtag = string.Format("LimitedShop{0:0000}", NowButtonChapter);

            // Posts the scenario start for the scenario found by the chapter tag. A start failure
            // reports the exception and ends before finish is sent.
            var req1 = new Belririx.Api.Net.Scenario.Start.Request(Scenario.GetByTag(evtag));
            var scenarioStartF = Belririx.Api.Net.Scenario.Start.Post(req1);
            scenarioStartF.SetCallback(r =>
            {
            });
            // Yields the future's steps until its request completes.
            foreach (var v in scenarioStartF)
            {
                yield return v;
            }
            if (scenarioStartF.HasException)
            {
                if (onError != null)
                {
                    onError(scenarioStartF.Exception);
                }
                yield break;
            }
            // Finish sends empty costume and log arrays; only the selections in tags carry the
            // reward.
            CostumeObject[] changeCostumeState = new CostumeObject[0];
            SelectionLogObject[] selection_logs = new SelectionLogObject[0];
            var req2 = new Belririx.Api.Net.Scenario.Finish.Request(Scenario.GetByTag(evtag), tags.ToArray(), changeCostumeState, selection_logs);

            var scnarioFinishF = Belririx.Api.Net.Scenario.Finish.Post(req2);
            scnarioFinishF.SetCallback(r =>
            {
            });
            foreach (var v in scnarioFinishF)
            {
                yield return v;
            }
            if (scnarioFinishF.HasException)
            {
                if (onError != null)
                {
                    onError(scnarioFinishF.Exception);
                }
                yield break;
            }
            // onEnd runs only when both start and finish ended without an exception.
            if (onEnd != null)
            {
                onEnd();
            }
        }

        private void checkTransaction()
        {
            string evtag = string.Format("LimitedShop{0:0000}", NowButtonChapter);
            ArrivalMark tr = new ArrivalMark();
            // A non-null result is the saved JSON from a reward whose record was never ended.
            string tag = tr.checkTransaction(evtag);

            if (tag != null)
            {
                tags.Clear();
                // The saved JSON is an array; each element's TagName becomes a selection in tags
                // again.
                JsonData _scenarioLog = JsonMapper.ToObject(tag);
                for (int i = 0; i < _scenarioLog.Count; ++i)
                {
                    tags.Add(new SelectionObject(SelectionType.Sel, _scenarioLog[i]["TagName"].ToString(), string.Empty, string.Empty));
                }

                // Locks the back button and shows Processing while the saved reward is posted
                // again.
                BaseScene.BackbuttonLock = true;
                GetPanel("Panel").Find("Processing").gameObject.SetActive(true);

                StartCoroutine(getScenarioItemCore(ex =>
                {
                    // The record stays on failure, so the restore is tried again on the next
                    // chapter click.
                    GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                    BaseScene.BackbuttonLock = false;
                }, () =>
                {
                    // On success the story is reloaded, the record ended, and a notice shown; its
                    // OK releases the overlay and locks.
                    StoryProgressCheck.Instance.needLoadStory = true;
                    StartCoroutine(StoryProgressCheck.Instance.SetNewStory(GameServer.StoryGroup.Both, () =>
                    {
                    }));
                    tr.endTransaction(evtag);
                    DrawDialogMassage("前回ショップアイテム付与で異常終了が発生したため、データの復元をしました。", Dialog.Kind.Ok, "Dialog_Notice");
                    dialogWindow.SetOkEvent(() =>
                    {
                        PlaySeTag("Cancel");
                        GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                        BaseScene.BackbuttonLock = false;
                        noTouch = false;
                    });

                }));
            }
        }
    }

}
