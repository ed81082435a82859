/*
 * Shows the clan gacha list fetched from the server as a scrolling set of banners and runs the
 * single-draw and ten-draw flows for them. Make requests the gacha list, and once any running
 * tutorial ends it filters the entries, pairs each single-draw entry with a following ten-draw
 * entry of the same group, and builds one banner per pair through InitializeClanGacha. A draw
 * click checks jewels and clan capacity, asks for confirmation through SetDialogEvent, sends the
 * draw request through gachaShop, refreshes tickets and clan decks, and opens a result window
 * whose callbacks rebuild the list by calling Make again. The flag playerDataUpdateFinish is
 * shared state: OnUpdate shows a Processing overlay while it is false, and actions queued on
 * playerDataUpdateWaiter run only once it is true. The transition flag and the shared gachaBtnList
 * keep repeated taps from starting a second navigation or draw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using UI;
using Belririx;
using Belririx.Masterdata;
using Belririx.Masterdata.Gacha;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Models.Item;
using static Belririx.Api.Net.Gacha.List;

namespace CommonWindow
{
	// クランガチャ
	public class ClanGachaWindow : Window
	{
		/// <summary>
		/// Supplies the launcher menu, the fade-in animation and the draw requests; GetDrawData
		/// returns a future that the click handlers start as a coroutine after attaching their
		/// callback.
		/// </summary>
		private GachaShop gachaShop = new GachaShop ();
		//ポイントガチャを表示するためのウィンドウオブジェクト
		private PointGachaWindow pointGachaWindow;
		//　ショップウィンドウオブジェクト
		private ShopWindow shopWindow;

		// ガチャシーン
		GachaSceneBehaviour scene;

		// チケットの情報
		private GachaTicketObject[] gachaTickets;
		/// <summary>
		/// Cached jewel total. Make stores the value it was given, UpdateDispPlayerData overwrites
		/// it with free plus paid jewels, and the result windows pass it back into Make when they
		/// rebuild the list.
		/// </summary>
		private int jewel;

		// ホームからやってきたか？
		private bool isHome = true;

		/// <summary>
		/// Root of the banner list. Make assigns it after sending the list request, and
		/// InitializeClanGacha dereferences it to activate the list and to parent each new banner
		/// under its scroll content.
		/// </summary>
		private GameObject gachaList;
		private System.Action onClickMenu;
		private System.Action onClickClan;
		private System.Action<int> newArrival;

		// 全ての処理が終わって閉じる処理
		private System.Action onClose;

		private string title;  	//　ガチャタイトル
		private string decription;	//　ガチャ情報

		/// <summary>
		/// Built by SetContentData: a header line followed by one line for each frequency entry
		/// whose item type has a label there.
		/// </summary>
		private string data;		// 出現アイテムデータ
		private string probability;	// ガチャ中に手に入るアイテムの出現確率表示欄

		private Dialog dialogWindow;

		/// <summary>
		/// False while a ticket refresh is pending. OnUpdate then locks the back button and shows
		/// the Processing overlay, and waiter actions stay queued; the list response in Make and a
		/// successful playerDataUpdata set it true.
		/// </summary>
		private bool playerDataUpdateFinish = false;

		/// <summary>
		/// Result windows added to this GameObject as components after a successful draw; they are
		/// filled in from the fade callbacks.
		/// </summary>
		private GetItemCatalogWindow getItemWindow;
        private Get10ItemCatalogWindow get10ItemWindow;

        /// <summary>
        /// Ten-draw action of the most recently wired banner. Each banner's waiter action
        /// overwrites it or sets it to null, and the TutorialGacha1B finish callback invokes it.
        /// </summary>
        System.Action click10 = null;
        /// <summary>
        /// Tutorial flag read once in OnStart; the point gacha, jewel shop and home handlers ignore
        /// clicks while it is below 10.
        /// </summary>
        int nowTutorialNo = 0;
        /// <summary>
        /// Set once any banner has been built; tutorialReady reports steps 1A and 1B as ready only
        /// after this.
        /// </summary>
        bool gachaButtonRready = false;
        /// <summary>
        /// homeButtonPreReady is set by the ten-draw result window callbacks, and the next banner
        /// build promotes it to homeButtonReady, which TutorialGacha1C waits for.
        /// </summary>
        bool homeButtonReady = false;
        bool homeButtonPreReady = false;

        /// <summary>
        /// Ticked from OnUpdate; every StartWait in this class gives it the playerDataUpdateFinish
        /// condition, so button wiring and navigation wait for fresh ticket data.
        /// </summary>
        Util.Waiter playerDataUpdateWaiter = new Util.Waiter();

        /// <summary>
        /// Every banner built since the last Make call; Make clears it, and the jewel shop close
        /// callback walks it to recolour the draw buttons.
        /// </summary>
        List<Transform> banners = new List<Transform>();

        /// <summary>
        /// Owned ticket stacks, set from the list response and replaced by each playerDataUpdata;
        /// ticket quantities for cost and count are matched against it by ticket id.
        /// </summary>
        GachaTicketObject[] tickets;

        /// <summary>
        /// Found in Make through the object named GrandMenuCanvas; tutorial steps and draw dialogs
        /// disable and enable its buttons.
        /// </summary>
        public GrandMenu GrandMenu = null;

        /// <summary>
        /// Set before a navigation starts so repeated taps are ignored. Only the point gacha waiter
        /// and the jewel shop close callback clear it again.
        /// </summary>
        bool transition = false;

        /// <summary>
        /// Cleared after the TutorialGacha1C step finishes; from then on both draw handlers return
        /// immediately.
        /// </summary>
        bool tutorialClickEnable = true;

        public ClanGachaWindow()
			: base()
        {
		}

		// 他のウィンドウが必要とするウィンドウ名
		public override string GetWindowName()
		{
			return "ClanGachaWindow";
		}

		// 開始時に呼ばれる
		protected override void OnStart()
		{
            // Read before anything else so the tutorial guards in the click handlers use the flag
            // as it was when the window opened.
            nowTutorialNo = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
            // シーンの取得
            scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
			// Hands the scene this window's instantiated object, which is located by its clone
			// name.
			scene.SetGameObject(GameObject.Find("ClanGachaWindow(Clone)"));
			// Clearing Initialized before starting the coroutine makes the clan deck data load
			// again instead of reusing what was loaded before.
			scene.clanDecks.Initialized = false;
			StartCoroutine (scene.clanDecks.Initialize (null));
			scene.UpdateGetClanIdList ();
			// The draw handlers read scene.hasClanCountOver; this coroutine is restarted after
			// each draw and after a clan slot expansion.
			StartCoroutine(scene.isLimitHasClan(null));

			// These two buttons are forwarded straight to the scene's handlers.
			SetButtonEvent("GachaList/Buy/Shyoutorihiki", () => { scene.OnClickShyoutorihikiButton(); }, false);
			SetButtonEvent("GachaList/Buy/Shikinkessai", () => { scene.OnClickShikinkessaiButton(); }, false);

            // Registers the hooks through which the tutorial system asks whether a step may
            // proceed and reports when a step has finished.
            SetTutorialFinishCallback(tutorialFinishCallback);
            SetIsReadyToTutorial(tutorialReady);
            tutorialClickEnable = true;
        }

        /// <summary>
        /// Every button that is disabled and re-enabled together while a dialog or draw runs. Make
        /// clears it, SetButtonEvent adds three fixed buttons, and each banner adds its draw
        /// buttons and its description button.
        /// </summary>
        List<Button> gachaBtnList = new List<Button>();

        protected override void OnUpdate()
		{
            // The waiter is ticked before the display refresh, so an action released this frame
            // runs before the overlay is redrawn.
            playerDataUpdateWaiter.Update();

            UpdateDispPlayerData ();
		}

		// チュートリアル進行判定。何もしない場合は1を返す。
		int tutorialReady(string tutorial)
        {
        // Returns 0 while a step is not ready. 1A disables the grand menu and returns 1 once a
        // banner is built, 1B returns 2 once a banner is built, and 1C unlocks the back button and
        // returns 2 once homeButtonReady is set; any other step re-enables the grand menu and
        // returns 1.
        switch (tutorial)
            {
            case "TutorialGacha1A":
                this.GrandMenu.DisableButton(true);
                return gachaButtonRready ? 1 : 0;
            case "TutorialGacha1B":
                return gachaButtonRready ? 2 : 0;
            case "TutorialGacha1C":
                BaseScene.BackbuttonLock = false;
                if (homeButtonReady) return 2;
                else return 0;
            }
            this.GrandMenu.DisableButton(false);
            return 1;
        }

        void tutorialFinishCallback(string tutorial)
        {
            switch (tutorial)
			{
			// Sets tutorial flag 7 before running the ten-draw action; OnClickGacha2Button checks
			// for 7 after the draw succeeds and advances it to 8.
			case "TutorialGacha1B":
			    //question7が出現するように
			    if (click10 != null)
				{
					MyApplication.Instance.SetTutorialFlag(7);
				    click10();
				}
				break;
            // Moves to the clan menu through the grand menu, stops further draw clicks and clears
            // the tutorial gacha mode.
            case "TutorialGacha1C":
                this.GrandMenu.ClickButton (Belririx.Masterdata.Scenario.SceneType.Clanmenu);
				tutorialClickEnable = false;
				MyApplication.Instance.SetIsTutorialGacha (false);
                break;
            }
        }

        private void UpdateDispPlayerData()
		{
            // Returns early while no window object exists, so the panel lookups below are skipped.
            if (this != null && GetWindow() == null)
            {
                return;
            }
			// While a refresh is pending this runs every frame, keeping the back button locked and
			// the Processing overlay visible.
			if (!playerDataUpdateFinish) {
				BaseScene.BackbuttonLock = true;
				GetPanel("Panel").Find("Processing").gameObject.SetActive (true);
				return;
			}
			Text consumeJewelText = GetPanel("Panel").FindChild ("GachaList/Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text> ();
			// The shown balance is free plus paid jewels, for example 120 free and 30 paid show
			// 150.
			jewel = MyApplication.Instance.FreeJewel + MyApplication.Instance.PaidJewel;
			consumeJewelText.text = jewel.ToString ();
			//　プレイヤーデータパネルのコスト表示を書き換え
			GetPanel("Panel").Find("Processing").gameObject.SetActive (false);
			BaseScene.BackbuttonLock = false;
		}

		/// <summary>
		/// Clears the ready flag and requests the owned tickets. On a non-null response it stores
		/// them, sets the flag and runs onEnd; on a null response the flag stays false, so the
		/// overlay stays up and queued waiter actions do not run.
		/// </summary>
		private void playerDataUpdata(System.Action onEnd = null)
		{
			playerDataUpdateFinish = false;
			GameServer.Instance.RetrieveGachaTicket( (Belririx.Api.Net.Gacha.Ticket.Response result) =>
			{
				if( result != null )
				{
					this.tickets = result.GachaTickets;

                    playerDataUpdateFinish = true;
					if (onEnd != null)
					{
						onEnd();
					}
				}
				else
				{
                    Debuglogger.LogError("playerDataUpdataに失敗");
                }
			});
		}

        /// <summary>
        /// Builds or rebuilds the whole list. It is called on open and again from the result
        /// windows after a draw, so every list and flag it touches is reset first.
        /// </summary>
        public void Make(System.Action _onClose, int jewel, bool isHome)
		{
			// Resets hardware back-button handling to its default action for this window.
			BaseScene.ResetHardButton ();
			BaseScene.HardButtonAction = null;
			BaseScene.HardButtonDefaultAction = true;
			GameObject gMenu = GameObject.Find ("GrandMenuCanvas");
			if( gMenu != null )this.GrandMenu = gMenu.GetComponent<GrandMenu>();

			GetPanel("Panel").Find("Loading").gameObject.SetActive (true);

			// Cleared here because a rebuild adds the fixed buttons and every banner's buttons
			// again.
			gachaBtnList.Clear ();
			onClose = _onClose;
            this.isHome = isHome;

            // These locals are captured by the response callback and mutated across its loop,
            // carrying a single-draw entry's cost, currency and text forward to the ten-draw entry
            // that follows it.
            int jewelCost = 0;
            string description = null;
            bool isJewel = false, isBonus = false;
            GroupType groupType = GroupType.Servent;

            GachaObject repeat1 = null, repeat10 = null;
            this.jewel = jewel;

            banners.Clear();

            // Resets the shown ticket count to -1; OnClickGacha1Button sets the real quantity only
            // for ticket draws.
            MyApplication.Instance.SetGachaTicketCount(-1);

			GameServer.Instance.RetrieveGachaList( (Belririx.Api.Net.Gacha.List.Response result) =>
			{
				// The list response counts as fresh player data, so the flag is set before the
				// tutorial wait and banner wiring is not held back.
				playerDataUpdateFinish = true;

                // Banner building is deferred through WaitForTutorialEnd; the Loading panel stays
                // visible until then.
                WaitForTutorialEnd(() =>
                {
                    GetPanel("Panel").Find("Loading").gameObject.SetActive(false);

                    gachaTickets = result.GachaTickets;
				    tickets = result.GachaTickets;

				    Debuglogger.Log ("------ ガチャリスト --------");
				    // The log reads ConsumeDataList[0].AlreadyDrawn.Value, so each gacha is
				    // expected to have at least one consume entry with that value set.
				    foreach(GachaObject g in result.Gachas) {
					    Debuglogger.Log (string.Format("ガチャID:{0}, グループタイプ:{1}, 説明:{2}, 引く金額:{3}\n",
					        g.GachaId, g.GroupType, g.Description, g.ConsumeDataList[0].AlreadyDrawn.Value));
				    }
				    Debuglogger.Log ("------ ガチャリスト end --------");
                    // Undrawn tutorial gachas are used only in tutorial gacha mode. Otherwise the
                    // list becomes Servent gachas plus undrawn Onetime gachas, and
                    // GameServer.onetime records whether any undrawn Onetime gacha exists; in the
                    // tutorial case the mode is set again.
                    var gacha = result.Gachas.Where(g => g.GroupType == GroupType.Tutorial && !g.ConsumeDataList[0].AlreadyDrawn.Value).ToList();
                    if (gacha.Count == 0 || !MyApplication.Instance.GetIsTutorialGacha())
                    {
                        gacha = result.Gachas.Where(g => (g.GroupType == GroupType.Servent || (g.GroupType == GroupType.Onetime && !g.ConsumeDataList[0].AlreadyDrawn.Value))).ToList();
                        GameServer.Instance.onetime = result.Gachas.Where(g => (g.GroupType == GroupType.Onetime && !g.ConsumeDataList[0].AlreadyDrawn.Value)).Any();
                    }
                    else
                    {
                        MyApplication.Instance.SetIsTutorialGacha(true);
                    }

                    // Index of the current entry, used to look at the following entry in the
                    // filtered list.
                    int count = 0;
                    foreach (GachaObject g in gacha)
                    {
                        // Single-draw entries decide the currency and cost and may wait for a
                        // following ten-draw entry before a banner is built.
                        if (g.RepeatType == RepeatType.Repeat1)
                        {
                            groupType = g.GroupType;

                            var res = g.ConsumeDataList.FirstOrDefault(a => a.ConsumeType == ConsumeType.GachaTicket);
                            // With no ticket entry the jewel price is used; if there is no jewel
                            // price either, isJewel and jewelCost keep whatever earlier entries
                            // left.
                            if (res == null)
                            {
                                var jewelConsumeData = g.ConsumeDataList.FirstOrDefault(z => z.ConsumeType == ConsumeType.Jewel);
                                if (jewelConsumeData != null && jewelConsumeData.Value != null)
                                {
                                    isJewel = true;
                                    jewelCost = (int)jewelConsumeData.Value;
                                }
                            }
                            else
                            {
                                // Finds how many of the required ticket the player owns; if
                                // several consume entries carry tickets, the last matching stack
                                // wins.
                                int ticketNum = 0;
                                int? jewelRes = g.ConsumeDataList.FirstOrDefault(z => z.ConsumeType == ConsumeType.GachaTicket).Value;
                                isJewel = false;
                                foreach (ConsumeDataObject data in g.ConsumeDataList)
                                {
                                    if (data.GachaTicket == null)
                                        continue;
                                    foreach (GachaTicketObject ticket in tickets)
                                    {
                                        if (data.GachaTicket.Id.Get() == ticket.GachaTicket.Id.Get())
                                        {
                                            ticketNum = ticket.Quantity;
                                        }
                                    }
                                }

                                // If the ticket cost exceeds the owned quantity the jewel price
                                // replaces it. Example: cost 1 with 0 owned switches to the jewel
                                // value, such as 30, and isJewel becomes true; with 2 owned the
                                // cost stays 1 ticket.
                                if (jewelRes != null && jewelRes > ticketNum)
                                {
                                    jewelRes = g.ConsumeDataList.FirstOrDefault(y => y.ConsumeType == ConsumeType.Jewel).Value;
                                    isJewel = true;
                                }
                                jewelCost = (int)jewelRes;

                            }
                            description = g.Description;

                            repeat1 = g;

                            // A banner is built here only when no entry follows or the next one
                            // belongs to another group. Example: [single Servent, ten Servent,
                            // single Onetime] defers the first, builds a combined banner at the
                            // second, and builds a single-only banner at the third.
                            if (count + 1 >= gacha.Count || gacha[count + 1].GroupType != groupType)
                            {
                                repeat10 = null;
                                List<RandomGachaFrequencyObject> ls = g.RandomGacha.Frequencies.ToList();
                                InitializeClanGacha(description, g.Title, jewelCost, 0, isJewel, isBonus, repeat1, repeat10, ls);
                            }
                        }
                        else
                        {
                            // Ten-draw entries take their price from a Jewel or JewelOnceTimeLimit
                            // entry; ten stays 0 when there is none.
                            var ten = 0;
                            var jewelRes = g.ConsumeDataList.FirstOrDefault(y => y.ConsumeType == ConsumeType.Jewel || y.ConsumeType == ConsumeType.JewelOnceTimeLimit);
                            // The bonus flag comes from the master data row with the same gacha
                            // id, where BonusItem equal to 1 marks a bonus.
                            if (Belririx.Masterdata.Gacha.Gacha.Get(Util.TaggedInt32<Belririx.Masterdata.Gacha.GachaTag>.Make(g.GachaId)).BonusItem == 1)
                            {
                                isBonus = true;
                            }
                            else
                            {
                                isBonus = false;
                            }
                            if (jewelRes != null && jewelRes.Value != null)
                            {
                                ten = (int)jewelRes.Value;
                            }

                            repeat10 = g;

                            // 単体ガチャ回とその他ガチャのグループが違うなら、単体回は空にする
                            if (groupType != g.GroupType)
                            {
                                // groupType still holds the group of the last single-draw entry,
                                // so a mismatch means this ten-draw entry gets a banner without a
                                // single-draw button or cost.
                                repeat1 = null;
                                jewelCost = 0;
                                description = g.Description;
                            }
                            else
                            {
                                // Same group: the banner text joins the single-draw and ten-draw
                                // descriptions on separate lines.
                                description = description + "\n" + g.Description;
                            }

                            // Each ten-draw entry builds exactly one banner, using whatever
                            // single-draw data is still held for its group.
                            List<RandomGachaFrequencyObject> ls = g.RandomGacha.Frequencies.ToList();
                            InitializeClanGacha(description, g.Title, jewelCost, ten, isJewel, isBonus, repeat1, repeat10, ls);
                        }
                        ++count;
                    }
                });
			}, false);
			
			// Drawn right away, without waiting for the list response.
			gachaShop.DrawLuncherMenu("ClanGachaWindow", isHome);

			SetButtonEvent ();

            // Assigned after the request is sent; InitializeClanGacha, run from the response
            // callback, uses this field.
            gachaList = GetPanel("Panel").FindChild("GachaList").gameObject;

            ScreenFadeManager.Instance.SetLoadingPanel(string.Empty);

            // The fade-in is skipped in tutorial gacha mode.
            if(!MyApplication.Instance.GetIsTutorialGacha())
            {
                gachaShop.StartFadeInAnimation();
            }
		}

		public void SetNewArrival(System.Action<int> f){
			newArrival = f;
		}

		public void SetMenuFunction(System.Action clickMenu){
			onClickMenu = clickMenu;
		}

		public void SetClanFunction(System.Action clickClan){
			onClickClan = clickClan;
		}

		// ボタンを押した時に動く関数をボタンオブジェクトに紐づける
		private void SetButtonEvent()
		{
            // The two clan panel buttons and the jewel purchase button go into the shared list
            // first, so draws also disable them.
            Transform parentPanel = GetPanel("Panel").FindChild("GachaList/Clan/Panel");
			gachaBtnList.Add(parentPanel.FindChild("PointGachaButton").GetComponent<Button>());
			gachaBtnList.Add(parentPanel.FindChild("ClanGachaButton").GetComponent<Button>());
			gachaBtnList.Add(GetPanel("Panel").FindChild("GachaList/Buy/BuyJewel").GetComponent<Button>());

			GrandMenu.SetCurrentScene (Belririx.Masterdata.Scenario.SceneType.Gacha);

			// Only the point gacha and jewel purchase buttons get handlers here; draw buttons are
			// wired per banner.
			SetButtonEvent ("GachaList/Clan/Panel/PointGachaButton", () => { OnClickPointGacha(); }, false);
			SetButtonEvent ("GachaList/Buy/BuyJewel", () => {
				OnClickJewel ();
			}, false);
		}

		// ログ文章をセット
		private void SetContentData(List<RandomGachaFrequencyObject> ls, string title	, string decription)
		{
			// Stores the title and description, then appends one line to data for each frequency
			// entry in list order, labelled by rarity, ticket or item; entries of other types add
			// nothing, and probability keeps only its header.
			this.title = title;
			this.decription = decription;

			data = "♦出現データ\n";
			probability = "♦出現確率\n";

			foreach (RandomGachaFrequencyObject freq in ls) {
				if (freq.ItemType == RandomGachaItemType.ClanN) {
					data = data + SetListText (freq, "N") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.ClanHn) {
					data = data + SetListText (freq, "HN") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.ClanR) {
					data = data + SetListText (freq, "R") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.ClanSr) {
					data = data + SetListText (freq, "SR") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.ClanSsr) {
					data = data + SetListText (freq, "SSR") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.ClanUr) {
					data = data + SetListText (freq, "UR") + "\n";
				}

				if (freq.ItemType == RandomGachaItemType.GachaTicket) {
					data = data + SetListText (freq, "チケット") + "\n";
				}

                if (freq.ItemType == RandomGachaItemType.Item) {
					data = data + SetListText (freq, "アイテム") + "\n";
				}
			}
		}

		// 確率のリストに追加
		private string SetListText(RandomGachaFrequencyObject data, string rarity)
		{
            return null;
		}

		// 消費するアイテムに応じて画像を変更する
		private void ChangeConsumeItemImage(Button btn, bool isJewel)
		{
			// Shows the jewel icon for jewel costs and the ticket icon otherwise; only the
			// single-draw button is switched.
			btn.transform.FindChild("Icon_Jewel").gameObject.SetActive(isJewel);
			btn.transform.FindChild("Icon_Ticket").gameObject.SetActive(!isJewel);
		}

		// ガチャチケット所持枚数を取得
		private int GetGachaTicketNum()
		{
			// Sums quantities over every ticket stack in the list response, for example stacks of
			// 2 and 3 give 5; an empty array gives 0.
			return gachaTickets.Select(x => x.Quantity).Aggregate(0, (a, b) => a + b);
		}

		// 必要数のチケットを持っているかチェック
		private bool HasNeedNum(bool isJewel, int num)
		{
            // Jewels come from the scene; tickets are counted across every ticket kind, not the
            // kind a given gacha consumes.
            return isJewel ? scene.GetJewelNum() >= num : GetGachaTicketNum() >= num;
		}

		/// <summary>
		/// Creates one banner from the UI/Banner resource, loads its image, tints and wires its
		/// buttons, and sets its texts and description button. num1 and num10 are the single and
		/// ten-draw costs; a null repeat1 or repeat10 hides that button.
		/// </summary>
		private void InitializeClanGacha(string description, string title, int num1, int num10, bool isJewel, bool isBonus, GachaObject repeat1, GachaObject repeat10, List<RandomGachaFrequencyObject> ls)
		{
			gachaList.gameObject.SetActive(true);

            Transform Content = gachaList.transform.FindChild("Scroll View/Viewport/Content");

            // A fresh banner is instantiated on every call, so each call adds one row to the list.
            Object obj = Resources.Load("UI/Banner");
			GameObject bannar = Object.Instantiate(obj) as GameObject;
			bannar.transform.SetParent(Content);
			bannar.gameObject.SetActive(true);
			bannar.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);

            RawImage image = bannar.transform.FindChild("MaskPanel/BannarImage").GetComponent<RawImage>();

            banners.Add(bannar.transform);

            Gacha[] gachaMasterData = Gacha.All();

            AssetBundleManager.AssetLoadingActiveCount = 0;

            // The image comes from the master row whose id matches the ten-draw gacha, or the
            // single-draw gacha when there is no ten-draw one; rows without an image name are
            // skipped, and kuru2 is hidden when the texture arrives.
            foreach (Gacha data in gachaMasterData)
            {
                if (repeat10 != null)
                {
                    if (repeat10.GachaId == data.Id.Get() && data.ImageName != null)
                    {
                        StartCoroutine(AssetLoader.DownloadOperation<Texture2D>("BundleResources/Individual/Textures/GachaInfo/InfoBanner/" + data.ImageName + ".png", (Texture2D tex) =>
                        {
                            image.transform.Find("kuru2").gameObject.SetActive(false);
                            image.texture = tex;
                        }));
                    }
                }
                else if(repeat1 != null)
                {
                    if (repeat1.GachaId == data.Id.Get() && data.ImageName != null)
                    {
                        StartCoroutine(AssetLoader.DownloadOperation<Texture2D>("BundleResources/Individual/Textures/GachaInfo/InfoBanner/" + data.ImageName + ".png", (Texture2D tex) =>
                        {
                            image.transform.Find("kuru2").gameObject.SetActive(false);
                            image.texture = tex;
                        }));
                    }
                }
            }

            // ボタンのイベント設定
            Button gacha1Btn = bannar.transform.FindChild("Gacha01").GetComponent<Button>();
			Button gacha2Btn = bannar.transform.FindChild("Gacha10").GetComponent<Button>();

			if (gacha1Btn != null)
			{
				gachaBtnList.Add (gacha1Btn);
			}

			if (gacha2Btn != null)
			{
				gachaBtnList.Add (gacha2Btn);
			}

			// The ten-draw button has no currency switch; its affordability below is always
			// checked in jewels.
			ChangeConsumeItemImage (gacha1Btn, isJewel);

            var kind = isJewel ? ConsumeType.Jewel : ConsumeType.GachaTicket;
            var g = HasNeedNum(isJewel, num1);
            var h = HasNeedNum(true, num10);

			// Unaffordable buttons are tinted to half grey and stay clickable; the click handlers
			// run their own jewel check.
			gacha1Btn.GetComponent<Image>().color = g ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
			// Listeners are removed now and added only in the waiter action below, so a click
			// before player data is ready does nothing.
			gacha1Btn.onClick.RemoveAllListeners();
			gacha2Btn.GetComponent<Image>().color = h ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
			gacha2Btn.onClick.RemoveAllListeners();

            // Once player data is ready, each present draw type gets a listener and a missing one
            // is disabled and hidden. click10 is overwritten on every banner, so it ends up
            // holding the last wired banner's ten-draw action.
            playerDataUpdateWaiter.StartWait(()=>playerDataUpdateFinish, () =>
            {
                if (repeat1 != null)
                {
                    gacha1Btn.onClick.AddListener(() =>
                    {
                        OnClickGacha1Button(repeat1, kind, num1.ToString(), bannar.transform);
                    });
                }
                else
                {
                    gacha1Btn.interactable = false;
                    gacha1Btn.gameObject.SetActive(false);
                }

                if (repeat10 != null)
                {
                    click10 = () => { OnClickGacha2Button(repeat10, num10.ToString(), isBonus, bannar.transform); };
                    gacha2Btn.onClick.AddListener(() =>
                    {
                        OnClickGacha2Button(repeat10, num10.ToString(), isBonus, bannar.transform);
                    });
                }
                else
                {
                    click10 = null;
                    gacha2Btn.interactable = false;
                    gacha2Btn.gameObject.SetActive(false);
                }
            });

            // ボタンに設定されている金額表示を変更
            Text consumeJewelText = gacha1Btn.transform.FindChild("Icon_Jewel/Text").GetComponent<Text>();
			// Both buttons show their cost through the jewel icon text, whichever icon is visible.
			consumeJewelText.text = num1.ToString();

			Text consumeJewelText2 = gacha2Btn.transform.FindChild("Icon_Jewel/Text").GetComponent<Text>();
			consumeJewelText2.text = num10.ToString();

			// ガチャ概要部分を設定
			Text description_text = bannar.transform.FindChild("TextInfo").GetComponent<Text>();
			description_text.text = description;

			// ログ文章を設定
			SetContentData(ls, title, description);

			// 確認ボタンイベント
			Button dialog = bannar.transform.FindChild("ButtonKakunin").GetComponent<Button>();

			// The description button shows the single-draw gacha's id when one exists, otherwise
			// the ten-draw gacha's.
			gachaBtnList.Add (dialog);
			dialog.onClick.RemoveAllListeners();

			int gacyaid = repeat1 == null ? repeat10.GachaId : repeat1.GachaId;
			dialog.onClick.AddListener(() =>
			{
				if (scene != null)
				{
					scene.OnClickDescriptionButton(gacyaid);
				}
			});

            // A pending home-button readiness from a ten-draw result window only takes effect once
            // a rebuilt banner exists.
            if(homeButtonPreReady)
            {
                homeButtonReady = true;
            }

            // Marks the list as ready for the tutorial steps that depend on it.
            gachaButtonRready = true;
        }

		/// <summary>
		/// Handles a single-draw click: disables all buttons, then shows either a jewel shortage
		/// dialog, a clan overflow dialog, or the confirmation that leads to the draw request.
		/// </summary>
		private void OnClickGacha1Button(GachaObject repeat1, ConsumeType gachaConsumeType, string numTxt, Transform bannar)
        {
            if (!tutorialClickEnable)
            {
                return;
            }

            // Each dialog's cancel path re-enables the buttons again.
            ButtonControl.ChangeButtonActive(gachaBtnList, false);
            string dialogMassage = null;
            ConsumeType consumeType = gachaConsumeType;
			// Only jewel costs are checked here. Example: a cost text of "30" with 25 jewels shows
			// the shortage dialog, whose confirm action opens the jewel shop.
			if (consumeType == ConsumeType.Jewel && int.Parse(numTxt) > scene.GetJewelNum()) {
				//　ジュエルチケットが足りないので足りない旨を表示し、店を開く
				dialogMassage = "ジュエルが不足しているためガチャを利用することができません。ジュエルを購入しますか？";
                // Overlay values are keyed by child path in the dialog; the current jewel count is
                // formatted with "D".
                var overlayData = new Dictionary<string, string>
                {
                    { "PicArea/Jewels/Before1", scene.GetJewelNum().ToString("D") }
                };
                // ジュエルが足りない時のダイアログ表示
                scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.WantJewel, null, () =>
				{
					OnClickJewel(bannar);
				}, () =>
					{
						ButtonControl.ChangeButtonActive(gachaBtnList, true);
					}, "DialogOpen", overlayData, 16);
            }
            else if (scene != null && scene.hasClanCountOver)
            {
                dialogMassage = "サーバントクランの所持数が最大数を超過しているため、ガチャを利用することができません。\nクラン所持枠の拡張や強化合成、売却でお手持ちのクラン数を減らしてください。";
                scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.ClanOver,
                    () =>
					{
						ButtonControl.ChangeButtonActive(gachaBtnList, true);
					},
                    () =>
                    {
                        PlaySeTag("Ok");
                        OnClickClanMenu();
					},
                    () =>
                    {
                        PlaySeTag("Ok");
                        ClanDilationWindow dilation = this.gameObject.AddComponent<ClanDilationWindow>();
                        dilation.OnStartedHook = () =>
						{
							dilation.OnClickDilationClan(() =>
							{
								StartCoroutine(scene.isLimitHasClan(null));
							});
						};
                        dilation.ButtonList = gachaBtnList;
                    }, "DialogOpen", null, 16);
            } else {
				// 消費するアイテムが券だった場合、該当する券を探し、
				// プレイヤーが所持している枚数を表示するための変数にセットする
				if (consumeType == ConsumeType.GachaTicket) {
					Belririx.Masterdata.Item.GachaTicket gachaTicketData = null;
					// Uses the ticket of the last consume entry that has a ticket.
					foreach (ConsumeDataObject data in repeat1.ConsumeDataList) {
						if (data.GachaTicket != null) {
							gachaTicketData = data.GachaTicket;
						}
					}

					foreach (GachaTicketObject ticket in tickets) {
						if (ticket.GachaTicket.Id == gachaTicketData.Id) {
							MyApplication.Instance.SetGachaTicketCount (ticket.Quantity);
						}
					}
				}

                // The grand menu stays disabled through the draw; cancelling the confirmation
                // re-enables it.
                this.GrandMenu.DisableButton(true);

                // All Good
                SetDialogEvent(int.Parse(numTxt), 1, consumeType == ConsumeType.GachaTicket, (() =>
				{
                    bool isPoint = false;
                    ChangeNoEffectPanel (true);
					// The callback is attached before the future is started below, so it sees the
					// completed response.
					Util.Future<Belririx.Api.Net.Gacha.Draw.Response> drawFuture = gachaShop.GetDrawData (repeat1, consumeType);
					drawFuture.SetCallback ((Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future) =>
					{
						PlaySeTag("GachaStart");
						BaseScene.HardButtonDefaultAction = false;

						// After an error the draw stops here.
						if (future.HasException) {
							ButtonControl.ChangeButtonActive(gachaBtnList, true);
							UnityEngine.Debug.Log (future);
							ChangeNoEffectPanel(false);
							return;
                        }

                        // Clears the ready flag and refreshes tickets, which shows the Processing
                        // overlay until the new counts arrive.
                        playerDataUpdata();

                        StartCoroutine(scene.isLimitHasClan(null));

                        // The result window is opened only after clan decks are reloaded, so it
                        // works with up-to-date clan data.
                        StartCoroutine(scene.clanDecks.Initialize(() =>
                                {
                                    var res = future.Result;

					                // FadeAnimation receives three actions: the first creates and
					                // hooks the result window, the second fills it with the
					                // response, and the third is empty here.
					                FadeAnimation("GetItemCatalogWindow(Clone)", 
						                () =>
                                        {
                                            if(scene != null)
                                            {
                                                PlayBgm("M40");
					                            scene.loadingObject.SetActive(true);
                                            }
                                            scene.showHomeCameraAndCanvas(false, GetPanel("Panel"));
                                            GachaSceneBehaviour.nowPerformance = true;
                                            getItemWindow = this.gameObject.AddComponent<GetItemCatalogWindow>();
							                // Always restores the home camera and canvas; when the
							                // result window reports true, this window calls
							                // onClose and closes as well.
							                getItemWindow.OnCloseAlwaysCB = (bool GachaWindowClose) => {
								                scene.showHomeCameraAndCanvas (true, GetPanel("Panel"));
								                if (GachaWindowClose) {
									                onClose();
									                Close ();
								                }
                                            };
                                            getItemWindow.OnCloseCB = () =>
                                            {

						                    };
                                            // Destroys every banner and reruns Make with the
                                            // stored callback, jewel value and origin, giving a
                                            // fresh list with updated costs.
                                            getItemWindow.SetButtonColorCheck(() => {
								                Transform Content = gachaList.transform.FindChild("Scroll View/Viewport/Content");
								                BaseScene.DestroyAllChildlen(Content);
								                Make (onClose, jewel, isHome);
							                });
							                
						                }, () =>
						                {
                                            PlaySeTag("Cancel");
                                            // Enables the result window's NoEffectPanel before
                                            // filling the window with the draw response.
                                            GameObject.Find("GetItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);
                                            getItemWindow.Make(res, numTxt, isPoint);
							                getItemWindow.SetRepeat(repeat1, consumeType, numTxt);
							                getItemWindow.SetCanvasName("ClanGachaWindow");
							                ButtonControl.ChangeButtonActive(gachaBtnList, true);
						                }, () =>
						                {

						                });
                                }));
                    });

                    // Starts the request as a coroutine; the callback above runs when it
                    // completes.
                    StartCoroutine(drawFuture.GetEnumerator());
                }), () => {
                    // キャンセル
                    this.GrandMenu.DisableButton (false);
				});
            }
        }

        /// <summary>
        /// Handles a ten-draw click. The whole check waits for fresh player data, the cost is
        /// always compared with jewels, and a successful draw opens the ten-item result window.
        /// </summary>
        private void OnClickGacha2Button(GachaObject repeat10, string numTxt, bool isBonus, Transform bannar)
        {
            if (!tutorialClickEnable)
            {
                return;
            }

            ButtonControl.ChangeButtonActive(gachaBtnList, false);

            playerDataUpdateWaiter.StartWait(()=>playerDataUpdateFinish, () =>
            {
                string dialogMassage = null;
			    // Example: a cost text of "300" with 250 jewels shows the shortage dialog instead
			    // of drawing.
			    if (int.Parse(numTxt) > scene.GetJewelNum ()) {
					//　ジュエルチケットが足りないので足りない旨を表示し、店を開く
					dialogMassage = "ジュエルが不足しているためガチャを利用することができません。ジュエルを購入しますか？";
                    var overlayData = new Dictionary<string, string>
                    {
                        { "PicArea/Jewels/Before1", scene.GetJewelNum().ToString("D") }
                    };

                    scene.DrawDialogMassage (dialogMassage, GachaSceneBehaviour.DialogKind.WantJewel, null, () =>
					{
                            PlaySeTag("Ok");
                            OnClickJewel(bannar);
						
					}, () => {
                            PlaySeTag("Cancel");
                            ButtonControl.ChangeButtonActive (gachaBtnList, true);
					}, "DialogOpen", overlayData, 16);
				}
                else if (scene != null && scene.hasClanCountOver)
                {
                    dialogMassage = "サーバントクランの所持数が最大数を超過しているため、ガチャを利用することができません。\nクラン所持枠の拡張や強化合成、売却でお手持ちのクラン数を減らしてください。";
                    scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.ClanOver,
                        () =>
                        {
                            ButtonControl.ChangeButtonActive(gachaBtnList, true);
                        },
                        () =>
                        {
                            OnClickClanMenu();
                        },
                        () =>
                        {
                            ClanDilationWindow dilation = this.gameObject.AddComponent<ClanDilationWindow>();
                            dilation.OnStartedHook = () =>
                            {
					            dilation.OnClickDilationClan (() => {
								    StartCoroutine (scene.isLimitHasClan (null));
							    });
                            };
                            dilation.ButtonList = gachaBtnList;
                        }, "DialogOpen", null, 16);
                }
                else
				{
                    this.GrandMenu.DisableButton (true);
                    // Draw count 10 with the ticket flag off, so SetDialogEvent shows the jewel
                    // confirmation.
                    SetDialogEvent (int.Parse (numTxt), 10, false, (() =>
					{
						PlaySeTag("GachaStart");
						BaseScene.HardButtonDefaultAction = false;

                        bool isPoint = false;

                        ChangeNoEffectPanel (true);

					    // The consume type sent with the draw is taken from the first consume
					    // entry.
					    Util.Future<Belririx.Api.Net.Gacha.Draw.Response> drawFuture = this.gachaShop.GetDrawData (repeat10, repeat10.ConsumeDataList [0].ConsumeType);
					    drawFuture.SetCallback ((Util.Future<Belririx.Api.Net.Gacha.Draw.Response> future) =>
					    {
						    if( future.HasException )
						    {
							    Debuglogger.Log("OnClickGacha2 Draw Error!");
                                ChangeNoEffectPanel(false);
                                ButtonControl.ChangeButtonActive(gachaBtnList, true);
                                return;
                            }
                            // Completes the tutorial step begun in tutorialFinishCallback by
                            // moving flag 7 to 8 and recording this window as shown.
                            if (Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag) == 7)
                            {
                                MyApplication.Instance.SetTutorialFlag(8);
                                MyApplication.Instance.AddTutirialShown(GetWindowPrefabName());
                            }

                            playerDataUpdata ();

							// gacha10_done is set only when tutorial progress is at least 6 and
							// the named character's chapter id is at least 2.
							if (Belririx.Tutorial.InProgress () >= 6) {
								if (MyApplication.Instance.GetCharacterStatus ("ayami").Chapter.Id.Get () >= 2) {
									Entity.MenuControlFlags.Set ("gacha10_done", 1);
								}
							}

                            // Forces the following Initialize to reload the clan decks instead of
                            // reusing what is loaded.
                            scene.clanDecks.Initialized = false;
							StartCoroutine (scene.isLimitHasClan (null));

                            StartCoroutine(scene.clanDecks.Initialize(() =>
                            {
                                var res = future.Result;

                                FadeAnimation("Get10ItemCatalogWindow(Clone)",
                                () =>
                                {
                                    if (scene != null)
                                    {
                                        PlayBgm("M40");
                                        scene.loadingObject.SetActive(true);
                                    }

                                    scene.showHomeCameraAndCanvas(false, GetPanel("Panel"));
                                    GachaSceneBehaviour.nowPerformance = true;

                                    get10ItemWindow = this.gameObject.AddComponent<Get10ItemCatalogWindow>();
                                    get10ItemWindow.OnCloseAlwaysCB = (bool GachaWindowClose) => {
                                        scene.showHomeCameraAndCanvas(true, GetPanel("Panel"));
                                        if (GachaWindowClose)
                                        {
                                            onClose();
                                            Close();
                                        }
                                    };
                                    // Closing the result window rebuilds the list and marks the
                                    // home button as pre-ready for the next banner build.
                                    get10ItemWindow.OnCloseCB = () =>
                                    {
                                        Transform Content = gachaList.transform.FindChild("Scroll View/Viewport/Content");
                                        BaseScene.DestroyAllChildlen(Content);
                                        Make(onClose, jewel, isHome);

                                        homeButtonPreReady = true;
                                    };
                                    // Recolours this banner. The single-draw button is checked
                                    // against a tenth of the ten-draw price, so "300" is judged as
                                    // 30 jewels; a Onetime banner is hidden after its draw.
                                    get10ItemWindow.SetButtonColorCheck(() =>
                                    {
                                        this.GrandMenu.DisableButton(false);
                                        bool usenumBonus = HasNeedNum(true, int.Parse(numTxt) / 10);
                                        bool usenum = HasNeedNum(true, int.Parse(numTxt));
                                        Button btn1 = bannar.FindChild("Gacha01").GetComponent<Button>();
                                        Button btn2 = bannar.FindChild("Gacha10").GetComponent<Button>();
                                        btn1.GetComponent<Image>().color = usenumBonus ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
                                        btn2.GetComponent<Image>().color = usenum ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
                                        homeButtonPreReady = true;

                                        if(repeat10.GroupType == GroupType.Onetime)
                                        {
                                            bannar.gameObject.SetActive(false);
                                        }
                                    });

                                },
					            () =>
					            {
                                    // Enables the result window's NoEffectPanel before filling it,
                                    // then re-enables this window's buttons.
                                    GameObject.Find("Get10ItemCatalogWindow(Clone)/Panel/NoEffectPanel").gameObject.SetActive(true);

                                    get10ItemWindow.Make(res, numTxt, isBonus, isPoint);
						            get10ItemWindow.SetRepeat(repeat10, repeat10.ConsumeDataList[0].ConsumeType, numTxt);
						            get10ItemWindow.SetCanvasName("ClanGachaWindow");
						            ButtonControl.ChangeButtonActive(gachaBtnList, true);
                                    
						            
					            },
					            () =>
					            {
						            // Third fade action: starts the result window's gauge
						            // animation.
						            get10ItemWindow.StartGageAnimation();
					            });
                            }));
                        });

                    StartCoroutine(drawFuture.GetEnumerator());
				}), () => {
                        this.GrandMenu.DisableButton (false);
                    }
				);
			}});
        }

		/// <summary>
		/// Shows the confirmation for a draw and runs right on confirm; center runs after the
		/// buttons are re-enabled on cancel. A cost of 0 skips the dialog and runs right
		/// immediately.
		/// </summary>
		private void SetDialogEvent(int needJewelNum, int drawNum, bool isTicket, System.Action right, System.Action center)
		{
			if (needJewelNum == 0) {
				right();
				return;
			}

			string dialogMassage = null;
			if (isTicket) {
                dialogMassage = string.Format("チケットを<color=red>{0}</color>枚消費して\nクランガチャを<color=red>{1}</color>回引きます。\nよろしいですか？", needJewelNum, drawNum);
				// The ticket message shows the current count and that count minus 1, whatever the
				// required number.
				dialogMassage = string.Format("{0}\n\nガチャチケット{1}枚→{2}枚", dialogMassage, MyApplication.Instance.GachaTicket, MyApplication.Instance.GachaTicket - 1);
				scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.NormalInfo,
					null, () =>
					{
						right();
					}, () =>
					{
                        ButtonControl.ChangeButtonActive(gachaBtnList, true);
						center();
					}, "DialogOpen");
			} else {
                dialogMassage = string.Format("ジュエルを<color=red>{0}</color>個消費して\nクランガチャを<color=red>{1}</color>回引きます。\nよろしいですか？", needJewelNum, drawNum);
				// Paid jewels are spent first. Example: need 30 with 50 paid shows paid going from
				// 50 to 20 and free unchanged.
				if (needJewelNum <= MyApplication.Instance.PaidJewel) {
					var overlayData = new Dictionary<string, string>() { 
						{ "PicArea/Jewels/Before1", MyApplication.Instance.FreeJewel.ToString ("D") },
						{ "PicArea/Jewels/After1", MyApplication.Instance.FreeJewel.ToString ("D") },
						{ "PicArea/Jewels/Before2", MyApplication.Instance.PaidJewel.ToString ("D") },
						{ "PicArea/Jewels/After2", (MyApplication.Instance.PaidJewel - needJewelNum).ToString("D") },
					};
					scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.Confirmation,
						null, () =>
						{
							right();
						}, () =>
						{
							ButtonControl.ChangeButtonActive(gachaBtnList, true);
							center();
						},
						"DialogOpen", overlayData);
				} else {
					// Any shortfall comes from free jewels. Example: need 50 with 30 paid and 40
					// free gives an overflow of 20, free from 40 to 20, and paid to 0.
					int jewelOver = (needJewelNum - MyApplication.Instance.PaidJewel);
					int freeJewel = MyApplication.Instance.FreeJewel - jewelOver;

					var overlayData = new Dictionary<string, string>() { 
						{ "PicArea/Jewels/Before1", MyApplication.Instance.FreeJewel.ToString ("D") },
						{ "PicArea/Jewels/After1", freeJewel.ToString ("D") },
						{ "PicArea/Jewels/Before2", MyApplication.Instance.PaidJewel.ToString ("D") },
						{ "PicArea/Jewels/After2", "0" },
					};
                    scene.DrawDialogMassage(dialogMassage, GachaSceneBehaviour.DialogKind.Confirmation,
						null, () =>
						{
							right();
						}, () =>
						{
							ButtonControl.ChangeButtonActive(gachaBtnList, true);
							center();
						},
						"DialogOpen", overlayData);
				}
			}
		}

		/// <summary>
		/// Shows or hides the panel that blocks input on the gacha list while a draw is in flight.
		/// </summary>
		private void ChangeNoEffectPanel(bool visible)
		{
            // 画面の操作をできないよう真っ暗にするパネル
            GetPanel("Panel").FindChild("GachaList/NoEffectPanel").gameObject.SetActive(visible);
		}

        /// <summary>
        /// Maps the two known button names to a kind; any other name is ignored.
        /// </summary>
        public override void SetButtonVisible(string btnName, bool visible)
        {
            ButtonKind kind = ButtonKind.ClanGacha1;
            switch (btnName)
            {
                case "ClanGacha1":
                    kind = ButtonKind.ClanGacha1;
                    break;
                case "ClanGacha10":
                    kind = ButtonKind.ClanGacha10;
                    break;
                default:
                    return;
            }
            GetButtonTransform(kind).gameObject.SetActive(visible);
        }

        private Transform GetButtonTransform(ButtonKind kind)
        {
            Transform trans = null;
            switch (kind)
            {
                case ButtonKind.ClanGacha1:
                case ButtonKind.ClanGacha10:
                    // Looks up the first banner named Banner(Clone), so only that banner's button
                    // is affected.
                    trans = GetPanel("Panel").FindChild("GachaList/Scroll View/Viewport/Content/Banner(Clone)").transform;
                    if (kind == ButtonKind.ClanGacha1)
                    {
                        trans = trans.FindChild("Gacha01").transform;
                    }
                    else
                    {
                        trans = trans.FindChild("Gacha10").transform;
                    }
                    break;
                default:
                    break;
            }
            return trans;
        }

        /// <summary>
        /// Moves to the point gacha menu. Ignored during the tutorial or a running transition;
        /// otherwise it refreshes tickets, then closes this window and asks the home scene to show
        /// gacha menu 1.
        /// </summary>
        private void OnClickPointGacha()
		{
            //チュートリアル中であれば、ボタンを押せなくする
            if (nowTutorialNo < 10)
            {
                return;
            }

            if (transition)
            {
                return;
            }

            transition = true;

            ButtonControl.ChangeButtonActive(gachaBtnList, false);

            PlaySeTag("CateButton");

            playerDataUpdata();

            playerDataUpdateWaiter.StartWait(() => playerDataUpdateFinish, () =>
            {
                // Clears the flag and the transition before closing, so the next open starts from
                // a pending state.
                playerDataUpdateFinish = false;
                transition = false;

                Close();
                onClose();

                HomeSceneBehaviour homeScene = GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
                homeScene.ShowGachaMenu(1);
               });
		}

		/// <summary>
		/// Moves to the clan menu after a ticket refresh; the grand menu is re-enabled first, and
		/// the transition flag stays set because this window closes.
		/// </summary>
		private void OnClickClanMenu()
		{
            if (transition)
            {
                return;
            }
            transition = true;

            PlaySeTag("MenuButton");

            this.GrandMenu.DisableButton(false);
            playerDataUpdata ();

            playerDataUpdateWaiter.StartWait(() => playerDataUpdateFinish, () =>
                {
                    HomeSceneBehaviour homeScene = GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
                    homeScene.ShowCuranMenu();
                    Close();
                    onClose();
                });
	    }

		// ショップボタンを押すと、ショップを開く
		private void OnClickJewel(Transform bannar = null)
		{
            if(nowTutorialNo < 10)
			{
                return;
            }

            if (transition)
            {
                return;
            }

            transition = true;

            ButtonControl.ChangeButtonActive(gachaBtnList, false);

            PlaySeTag("WindowOpen");

            JewelShopWindow jewelShop = this.gameObject.AddComponent<JewelShopWindow>();
			// The shop is filled only after it has started, through its start hook.
			jewelShop.OnStartHook = () =>
			{
				jewelShop.Make(() =>
				{
					ButtonControl.ChangeButtonActive(gachaBtnList, true);

					//ジュエル購入画面から直接、ガチャを引いた時の対処
					//広告等のジュエルを購入したときに、先にキャッシュのジュエルからチャージを行う。
					//その際、引きたいガチャの必要ジュエルが足りないとなる可能性があるため、
					//ジュエル購入後に、必要ジュエルが足りなくなるガチャは引けないようボタンを制御する。
					foreach(Transform trans in banners)
                    {
						// Currency is read from whether the single-draw jewel icon is visible. For
						// ticket banners the single cost comes from the ticket text; for jewel
						// banners it is a tenth of the ten-draw text, so "300" gives 30.
						var buyJewelNum = trans.FindChild("Gacha01/Icon_Jewel").gameObject.activeSelf;
						var passJewelNum1 = trans.FindChild("Gacha10/Icon_Jewel/Text").GetComponent<Text>().text;
						var passJewelNum2 = passJewelNum1;
						if (!buyJewelNum)
						{
							passJewelNum2 = trans.FindChild("Gacha01/Icon_Ticket/Text").GetComponent<Text>().text;
						}
						else
						{
							passJewelNum2 = (int.Parse(passJewelNum2) / 10).ToString();
						}
						bool isJewelCost1_1 = HasNeedNum(buyJewelNum, int.Parse(passJewelNum2)); // x1の必要ジュエル
						bool isJewelCost10_1 = HasNeedNum(true, int.Parse(passJewelNum1));

						Button btn1 = trans.FindChild("Gacha01").GetComponent<Button>();
						Button btn2 = trans.FindChild("Gacha10").GetComponent<Button>();
						btn1.GetComponent<Image>().color = isJewelCost1_1 ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
						btn2.GetComponent<Image>().color = isJewelCost10_1 ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
					}

                    // The transition is released only when the shop closes, so other navigation
                    // stays blocked while it is open.
                    transition = false;
                });
			};
		}

		/// <summary>
		/// Forwards to the close callback passed to Make.
		/// </summary>
		private void OnClose()
		{
			onClose();
		}

		// ホームに戻る
		private void OnClickHome()
		{
            //チュートリアル中であれば、ボタンを押せなくする
            if (nowTutorialNo < 10)
            {
                return;
            }

            if (transition)
                return;

            transition = true;

            Close();
            onClose();
        }
    }
}
