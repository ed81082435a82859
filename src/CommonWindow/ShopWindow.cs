/*
 * Runs a shop window over the current scene, routing its menu to sub-windows and hosting two
 * in-window shops of its own. The sub-windows are the jewel, point, limited and costume shops, the
 * clan gacha and clan menu windows, and clan dilation, each added as a component on the same
 * GameObject. The two built-in shops are a candy shop paid in jewels and an exchange paid in clan
 * jewels. Make or Make2 must run first: they wire buttons and the hardware back action and start
 * coroutines that fetch player info and gacha tickets. Chosen quantities live only as text in each
 * row's SetCountText label, which the total and purchase code parse back. Purchases post one
 * request per row, in order, and then show one combined result dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Util;
using UI;
using Belririx;
using Belririx.Api;
using Belririx.Api.Net;
using Belririx.Api.Net.Shop;
using Belririx.Api.Models.Candy;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Shop;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Shop;
using Belririx.Masterdata.Item;
using Belririx.Masterdata.Candy;
using Belririx.Masterdata.Reward;
using Belririx.Masterdata.Clan;
using CandyShop = Belririx.Masterdata.Shop.CandyShop;
using ClanjewelShop = Belririx.Masterdata.Shop.ClanjewelShop;

namespace CommonWindow {
	public class ShopWindow : Window {
		/// <summary>
		/// Helper used to fade out to, and back in from, the clan gacha and clan menu windows, and
		/// to draw the main menu window.
		/// </summary>
		private GachaShop gachaShop = new GachaShop();
		private ClanGachaWindow clanGachaWindow;
		private PointGachaWindow pointGachaWindow;
		private Dialog dialogWindow;
		public GrandMenu GrandMenu;
		/// <summary>
		/// Callbacks passed in through SetMenuFunction, SetClanFunction and SetNewArrival, then
		/// forwarded to the gacha windows opened from this shop.
		/// </summary>
		private System.Action onClickMenu = null;
		private System.Action onClickClan = null;
		private System.Action<int> newArrival = null;
		/// <summary>
		/// The caller's close callback. Make2 replaces it with a wrapper that first re-shows the
		/// bars it hid.
		/// </summary>
		private System.Action onClose = null;
		/// <summary>
		/// Set from Player.Clanjewel each time playerDataUpdate returns. The on-screen labels read
		/// MyApplication.Instance.ClanJewel instead.
		/// </summary>
		private int clanJewel = 0;
		/// <summary>
		/// True while a sub-window or scene transition is open. The OnClick handlers that open one
		/// return early while it is set, and each sub-window's back action clears it.
		/// </summary>
		private bool transition = false;
		private Belririx.CutinTutorial tutorial = new Belririx.CutinTutorial();
		private Waiter waiter = new Waiter();
		/// <summary>
		/// Ticked once per frame in OnUpdate.
		/// </summary>
		private Waiter playerDataUpdateWaiter = new Waiter();
		private bool isHome = true;
		/// <summary>
		/// False while RetrievePlayerInfo is in flight. DrawPlayerData leaves the labels untouched
		/// until the reply sets it back to true.
		/// </summary>
		private bool playerDataUpdateFinish = true;
		/// <summary>
		/// One cart per candy row built by OnClickCandy, keyed by candy id. Only candies that
		/// passed the Make2 filters have an entry.
		/// </summary>
		private Dictionary<int, cart> candies = new Dictionary<int, cart>();
		/// <summary>
		/// Blocks a second candy purchase popup. It is cleared on cancel, on a zero total, on
		/// insufficient jewels, and once addCandy has shown its result.
		/// </summary>
		private bool disableButton = false;
		/// <summary>
		/// Starts true for each purchase run, and any failed response sets it false. It picks which
		/// result dialog addCandy or TradeItemToClanJewel shows.
		/// </summary>
		private bool BuySucceed;
		/// <summary>
		/// Set when the jewel shop was opened from the candy screen. EraseShopMenuDisplay then
		/// reopens the candy shop once the jewel shop is dismissed.
		/// </summary>
		private bool isCandyToJewel = false;
		/// <summary>
		/// Candy rows and the OK listener are built once. Later OnClickCandy calls only re-show the
		/// panel.
		/// </summary>
		private bool isCandySetup = false;
		/// <summary>
		/// Child panels of "Panel" that EraseShopMenuDisplay hides together.
		/// </summary>
		private List<string> shopDisplayList = new List<string> { "Costume", "Candy", "ClanJewel" };
		private bool first = true;
		/// <summary>
		/// Buttons locked while a candy purchase dialog is up. OnClickBuyCandy appends buttonList
		/// to it on every purchase.
		/// </summary>
		private List<Button> candyBtnList = new List<Button>();
		private List<BuyData> listBuyData = new List<BuyData>();
		/// <summary>
		/// Clan jewel rows keyed by shop id. The list is cleared and rebuilt each time the clan
		/// jewel shop loads.
		/// </summary>
		private Dictionary<int, cart> cjItems = new Dictionary<int, cart>();
		/// <summary>
		/// Top-level shop buttons. They are disabled while a sub-screen is open and re-enabled by
		/// EraseShopMenuDisplay.
		/// </summary>
		public List<Button> buttonList = new List<Button>();
		private List<Button> clanJewelButtonList = new List<Button>();
		/// <summary>
		/// Set once RetrieveGachaTicket has answered. CostumeMenuOpen waits on it before opening.
		/// </summary>
		private bool isTicketSetup = false;
		/// <summary>
		/// Tickets the player owns, from the server, and the master list of all tickets.
		/// SetClanJewelButtonData reads both to fill the ticket rows.
		/// </summary>
		private GachaTicketObject[] hasTickets;
		private GachaTicket[] tickets;
		/// <summary>
		/// Back actions for each sub-screen. The candy and clan jewel ones also become
		/// BaseScene.HardButtonAction when those shops open.
		/// </summary>
		private System.Action BB_jewel;
		private System.Action BB_gokigenShop;
		private System.Action BB_limitedShop;
		private System.Action BB_candy;
		private System.Action BB_curanJewel;
		private System.Action BB_costume;
		/// <summary>
		/// Filters set by Make2. needCandyNow limits the shop to one candy and gives its target
		/// quantity; needCandyList limits it to the listed kinds.
		/// </summary>
		private List<CandyEnum> needCandyList;
		private KeyValuePair<CandyEnum, int>? needCandyNow;
		/// <summary>
		/// Scene behaviour cached by OnFinishedHewelShopData. Its clanDecks provides the list of
		/// owned clans used by the clan jewel shop.
		/// </summary>
		private GachaSceneBehaviour gacha;

		/// <summary>
		/// Resolved on every access. Supplies the jewel count, web views and scene changes.
		/// </summary>
		private BaseScene scene {
			get { return GetSceneBehaviour<BaseScene>(); }
		}
		public override string GetWindowName() {
			return "ShopWindow";
		}
		protected override void OnStart() {}

		protected override void OnUpdate() {
			playerDataUpdateWaiter.Update();

			DrawPlayerData();
		}
		/// <summary>
		/// Refreshes three labels every frame: the gacha list jewel count, the candy shop's
		/// owned-jewel line and the clan jewel shop's owned-clan-jewel line. Jewels come from the
		/// scene; clan jewels come from MyApplication.Instance.ClanJewel.
		/// </summary>
		private void DrawPlayerData() {
			if (!playerDataUpdateFinish) return;
			if (!isReady) return;

			var textJewel = GetPanel("Panel").FindChild("GachaList/Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text>();
			textJewel.text = scene.GetJewelNum().ToString();

			var textJewelCandy = GetPanel("Panel").FindChild("Candy/Jewel/Text_Count").GetComponent<Text>();
			if (textJewelCandy != null) {
				textJewelCandy.text = string.Format("所持ジュエル：{0} 個", scene.GetJewelNum());
			}

			var textJewelClan = GetPanel("Panel").FindChild("ClanJewel/HvJewel/Text_Count").GetComponent<Text>();
			if (textJewelClan != null) {
				textJewelClan.text = string.Format("所持クランジュエル：{0} 個", MyApplication.Instance.ClanJewel);
			}
		}

		/// <summary>
		/// Waits one frame, then requests player info. The reply stores the clan jewel count, lets
		/// the labels draw again and runs onEnd, which Make2 uses to open the candy shop only after
		/// fresh data has arrived.
		/// </summary>
		private IEnumerator playerDataUpdate(System.Action onEnd = null) {
			yield return null;

			playerDataUpdateFinish = false;
			GameServer.Instance.RetrievePlayerInfo((_) => {
				clanJewel = _.Player.Clanjewel;
				playerDataUpdateFinish = true;

				if (onEnd != null) onEnd();
			});
		}

		/// <summary>
		/// Loads the ticket master list at once and the owned tickets asynchronously. isTicketSetup
		/// stays false until the reply lands, and CostumeMenuOpen waits on it.
		/// </summary>
		private IEnumerator GachaDataUpdate(System.Action onEnd = null) {
			yield return null;

			isTicketSetup = false;
			tickets = GachaTicket.All();
			GameServer.Instance.RetrieveGachaTicket((_) => {
				isTicketSetup = true;
				hasTickets = _.GachaTickets;

				if (onEnd != null) onEnd();
			});
		}

		/// <summary>
		/// Entry point for the full shop. It shows GrandMenu and calls DisableButton(true) on it,
		/// resets the hardware back button to its default, and starts both data coroutines.
		/// </summary>
		public void Make(System.Action close, int jewelnum, GachaSceneBehaviour.ShortCutKind kind) {
			var prehome = GameObject.Find("GrandMenuCanvas");
			if (prehome != null) {
				this.GrandMenu = prehome.GetComponent<GrandMenu>();
				this.GrandMenu.Show(true);
				this.GrandMenu.DisableButton (true);
			}

			BaseScene.ResetHardButton();
			BaseScene.HardButtonAction = null;
			BaseScene.HardButtonDefaultAction = true;

			onClose = close;
			StartCoroutine(playerDataUpdate());
			StartCoroutine(GachaDataUpdate());
			//オブジェクト生成位置決定の為、関数をここにも呼んでいる
			GachaSceneBehaviour gacha = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
			isHome = GachaSceneBehaviour.GetIsHome ();
			// The Point, Jewel and Candy shortcut kinds jump straight to that shop. Only the
			// default case sets up the limited-shop entry and wires the menu buttons.
			switch(kind) {
			case GachaSceneBehaviour.ShortCutKind.Point : {OnClickGokigen(); break;}
			case GachaSceneBehaviour.ShortCutKind.Jewel : {OnClickJewel(); break;}
			case GachaSceneBehaviour.ShortCutKind.Candy : {OnClickCandy(); break;}
			default : {SetLimitedShop(Constants.Instance.LimitedShopOpen); SetButtonEvent(); break;}
			}

			// enable starts true, so the GokigenPoint entry is hidden only when the tutorial setup
			// reports false for "GokigenShop".
			var enable = true;
			Tutorial.Instance.ButtonVisibleSetup((name, en) => {
				if(name == "GokigenShop") {
					enable = en;
				}
			});
			if(!enable) GetPanel("Panel").FindChild("ShopMenu/ShopList/Scroll View/Viewport/GokigenPoint").gameObject.SetActive(false);
		}

		/// <summary>
		/// Entry point used as a candy shortcut. It pauses the script and hides the gacha list, the
		/// shop menu and the background so that only the candy panel shows. A non-null needCandyNow
		/// takes precedence over needCandy, and an empty needCandy list means no filter.
		/// </summary>
		public void Make2(KeyValuePair<CandyEnum, int>? needCandyNow, System.Action close, int jewelnum, GachaSceneBehaviour.ShortCutKind kind, List<CandyEnum> needCandy = null) {
			BranoTo.ADVCmds.GetInstance ().PauseScript (true);
			GetPanel("Panel").FindChild("GachaList").gameObject.SetActive(false);
			GetPanel("Panel").FindChild("ShopMenu").gameObject.SetActive(false);
			GetPanel("Panel").parent.FindChild("Background").gameObject.SetActive(false);

			if (needCandyNow != null) {
				this.needCandyNow = needCandyNow;
				needCandyList = null;
			}

			else if (needCandy != null && needCandy.Count > 0) {
				needCandyList = needCandy;
			} else {
				needCandyList = null;
			}
				
			// 戻した時にHomeBarImage他、FixingObjectCanvasにある物が全部戻っていたので、隠す前の状態を覚えておく
			GameObject FixingCanvas = GameObject.Find ("FixingObjectCanvas");
			// A bar that was not active is set back to null here. The wrapped onClose therefore
			// re-activates only the bars this method actually hid.
			Transform homeBar = null;
			Transform topBar = null;
			if (FixingCanvas != null) {
				homeBar = FixingCanvas.transform.FindChild ("HomeBarImage");
				topBar = FixingCanvas.transform.FindChild ("TopBar");
				if( homeBar != null && homeBar.gameObject.activeSelf ) {
					homeBar.gameObject.SetActive (false);
				} else {
					homeBar = null;
				}
				if (topBar != null && topBar.gameObject.activeSelf) {
					topBar.gameObject.SetActive (false);
				} else {
					topBar = null;
				}
			}

			onClose = () => {
				if (homeBar != null) {
					homeBar.gameObject.SetActive (true);
				}
				if (topBar != null) {
					topBar.gameObject.SetActive (true);
				}
				close.Invoke();
			};
			StartCoroutine(GachaDataUpdate());
			// The candy shop is opened from the player-info callback, so rows and owned counts are
			// built from refreshed data.
			StartCoroutine(playerDataUpdate(() => {
				OnClickCandy();
			}));
			SetButtonEvent("PlugIn_Buy/BuyJewel", OnClickJewelByCandy, false);
			// In this mode, backing out of the candy shop closes the whole window. It resumes the
			// script, hides the panels, runs the wrapped onClose and calls Close.
			BB_candy = () => {
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();
				BranoTo.ADVCmds.GetInstance ().PauseScript (false);
				EraseShopMenuDisplay();
				onClose.Invoke();
				Close();
			};
			SetButtonEvent("Candy/BackButton",BB_candy, false);
		}

		public void SetNewArrival(System.Action<int> f) {
			newArrival = f;
		}

		public void SetMenuFunction(System.Action clickMenu) {
			onClickMenu = clickMenu;
		}

		public void SetClanFunction(System.Action clickClan) {
			onClickClan = clickClan;
		}

		/// <summary>
		/// When tf is true, shows the LimitedPoint entry and enlarges the scroll view by 60 and the
		/// list by 40 in height, then turns on vertical scrolling. Each call with true grows them
		/// again.
		/// </summary>
		private void SetLimitedShop(bool tf)
		{
			if (tf) {
				GetPanel("Panel").Find("ShopMenu/ShopList/Scroll View/Viewport/LimitedPoint").gameObject.SetActive(true);
				RectTransform rect = GetPanel("Panel").Find("ShopMenu/ShopList/Scroll View").GetComponent<RectTransform>();
				rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y + 60.0f);
				rect.GetComponent<ScrollRect> ().vertical = true;
				rect = GetPanel("Panel").Find ("ShopMenu/ShopList").GetComponent<RectTransform>();
				rect.sizeDelta = new Vector2 (rect.sizeDelta.x, rect.sizeDelta.y + 40.0f);
			}
		}

		private void SetButtonEvent() {
			// シーン遷移で開いたのか、ショートカットなのか
			if (!GetPanel("Panel").FindChild("GachaList").gameObject.activeSelf) {
				// When GachaList is hidden, only the jewel panel's back button is wired, and it
				// closes the whole window. Otherwise every menu entry is wired and added to
				// buttonList so all of them can be locked together.
				SetButtonEvent("Jewel/BackButton", () => {
					ButtonControl.ChangeButtonActive (buttonList, true);
					EraseShopMenuDisplay();
					Close();
				},false);
				buttonList.Add (GetPanel ("Panel").FindChild ("Jewel/BackButton").GetComponent<Button> ());
				return;
			}

			SetButtonEvent("GachaList/Buy/BuyJewel", OnClickJewel, false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/Costume", OnClickCostume,false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/GokigenPoint", OnClickGokigen, false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/LimitedPoint", () => {OnClickLimited (1);}, false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/Candy", OnClickCandy, false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/ClanJewel", OnClickClanJewel, false);
			SetButtonEvent("ShopMenu/ShopList/Scroll View/Viewport/Clan", OnClickDilationClan,false);
			buttonList.Add(GetButton("GachaList/Buy/BuyJewel"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/Costume"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/GokigenPoint"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/LimitedPoint"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/Candy"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/ClanJewel"));
			buttonList.Add (GetButton ("ShopMenu/ShopList/Scroll View/Viewport/Clan"));
			// Default back actions. OnJewelShop replaces BB_jewel when the jewel shop opens.
			// OnClickGokigen and OnClickLimited pass their own local actions to the sub-windows
			// rather than these fields.
			BB_jewel = () => {
				EraseShopMenuDisplay ();
			};

			BB_gokigenShop = () => {
				BaseScene.prevHardButton();
				EraseShopMenuDisplay();
				this.GrandMenu.Show(true);
			};
			BB_limitedShop = () => {
				BaseScene.prevHardButton();
				EraseShopMenuDisplay();
				this.GrandMenu.Show(true);
			};
			BB_candy = () => {
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();
				EraseShopMenuDisplay();
			};
			BB_curanJewel = () => {
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();
				EraseShopMenuDisplay();
				this.GrandMenu.Show(true);
			};

			BB_costume = () => {
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();
				EraseShopMenuDisplay();
				this.GrandMenu.Show(true);
			};

			SetButtonEvent("Costume/BackButton", BB_costume, false);
			SetButtonEvent("Candy/BackButton", BB_candy, false);
			SetButtonEvent("ClanJewel/BackButton",BB_curanJewel, false);
			SetButtonEvent("PlugIn_Buy/BuyJewel", OnClickJewelByCandy, false);
			buttonList.Add (GetButton ("Costume/BackButton"));
			buttonList.Add (GetButton ("ClanJewel/BackButton"));
			buttonList.Add (GetButton ("PlugIn_Buy/BuyJewel"));
		}

		/// <summary>
		/// Returns to the top menu. It hides the purchase strip and the Costume, Candy and
		/// ClanJewel panels, re-enables buttonList and shows GrandMenu.
		/// </summary>
		private void EraseShopMenuDisplay() {
			GetPanel("Panel").Find("PlugIn_Buy").gameObject.SetActive(false);
			ButtonControl.ChangeButtonActive(buttonList, true);
			if (this.GrandMenu != null) {
				this.GrandMenu.Show (true);
			}

			foreach (var shopmenu in shopDisplayList) {
				GetPanel("Panel").Find(shopmenu).gameObject.SetActive(false);
			}

			// The flag is cleared before OnClickCandy runs. OnClickCandy calls this method again,
			// and a still-set flag would keep reopening the candy shop without end.
			if (isCandyToJewel) {
				isCandyToJewel = false;
				OnClickCandy();
			}
		}

		public override void SetButtonVisible(string btnName, bool visible)
		{
			// The initial kind is never used: any name other than the two handled ones returns
			// before the lookup.
			ButtonKind kind = ButtonKind.ClanGacha1;
			switch(btnName)
			{
			case "GokigenPoint": kind = ButtonKind.GokigenPoint; break;
			case "LimitedPoint": kind = ButtonKind.LimitedPoint; break;
			default: return;
			}
			GetButtonTransform(kind).gameObject.SetActive(visible);
		}
		// ボタンの取得
		private Transform GetButtonTransform(Window.ButtonKind kind)
		{
			// Looks the button up by absolute scene path under "ShopWindow(Clone)", so this
			// depends on the window's instantiated name. Any other kind returns null.
			Transform btn = null;
			switch (kind) {
			case Window.ButtonKind.GokigenPoint: 	btn = GameObject.Find("ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/GokigenPoint").transform; break;
			case Window.ButtonKind.LimitedPoint:	btn = GameObject.Find("ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/LimitedPoint").transform; break;
			}
			return btn;
		}

		/// <summary>
		/// Fades out through gachaShop, then adds a ClanGachaWindow. In its start hook it forwards
		/// the callbacks, builds the new window with this shop's OnClose and closes this window.
		/// Fade-in runs once the new window has started. transition is not cleared because this
		/// window closes.
		/// </summary>
		private void OnClickClanGacha() {
			if (transition) return;
			transition = true;

			gachaShop.StartFadeOutAnimation(() => {
				clanGachaWindow = gameObject.AddComponent<ClanGachaWindow>();
				clanGachaWindow.OnStartHook = () => {
					clanGachaWindow.SetClanFunction(() => {
						onClickClan();
					});
					clanGachaWindow.SetMenuFunction(() => {
						onClickMenu();
					});
					clanGachaWindow.Make(() => {
						OnClose();
					}, scene.GetJewelNum(), isHome);
					Close();
					clanGachaWindow.SetNewArrival(newArrival);
				};
				clanGachaWindow.OnStartedHook = () => {
					gachaShop.StartFadeInAnimation();
				};
			}, SceneType.Shop, SceneType.Gacha);
		}

		/// <summary>
		/// Same hand-over as the clan gacha button, but for PointGachaWindow, behind a 0.5 second
		/// black screen fade from ScreenFadeManager.
		/// </summary>
		private void OnClickPointGacha() {
			if (transition) return;
			transition = true;

			PlaySeTag("CateButton");
			ScreenFadeManager.Instance.FadeOut (0.5f, Color.black, () => {
				pointGachaWindow = gameObject.AddComponent<PointGachaWindow>();
				pointGachaWindow.OnStartHook = () => {
					pointGachaWindow.SetClanFunction(() => {
						onClickClan();
					});
					pointGachaWindow.SetMenuFunction(() => {
						onClickMenu();
					});
					pointGachaWindow.Make(() => {
						OnClose();
					}, scene.GetJewelNum());
					Close();
					pointGachaWindow.SetNewArrival(newArrival);
				};
				pointGachaWindow.OnStartedHook = () => {
					gachaShop.StartFadeInAnimation();
				};
			});
		}

		private void OnClickEpisodeGacha() {
		}

		private void OnClickArmGacha() {
		}

		/// <summary>
		/// Fades from the shop scene to a ClanMenuWindow built with the current home flag, closing
		/// this window in the start hook.
		/// </summary>
		private void OnClickClanMenu() {
			if (transition) return;
			transition = true;
			GachaSceneBehaviour gachaScene = GameObject.Find ("SceneBehaviour").GetComponent<GachaSceneBehaviour>();

			gachaShop.StartFadeOutAnimation(() => {
				var menu = gameObject.AddComponent<ClanMenuWindow>();
				menu.OnStartHook = () => {
					menu.MakeMenu(()=> {
						OnClose();
					}, GachaSceneBehaviour.GetIsHome(), false);
					Close();
				};
				menu.OnStartedHook = () => {
					gachaShop.StartFadeInAnimation();
				};
			}, SceneType.Shop, SceneType.Clanmenu);
		}

		/// <summary>
		/// Draws the menu window synchronously, so transition is set and cleared within this single
		/// call.
		/// </summary>
		private void OnClickMainMenu() {
			if (transition) return;
			transition = true;

			gachaShop.DrawMenuWindow (isHome);
			transition = false;
		}

		/// <summary>
		/// EraseShopMenuDisplay runs before the transition check, so a repeat click still resets
		/// the panels. The sub-window's back action clears transition, restores the previous
		/// hardware back action and re-enables the menu buttons.
		/// </summary>
		private void OnClickGokigen() {
			EraseShopMenuDisplay ();
			if (transition) return;
			transition = true;
			ButtonControl.ChangeButtonActive (buttonList, false);
			this.GrandMenu.Show (false);
			PlaySeTag("WindowOpen");
			GokigenShopWindow gokigenShop = gameObject.AddComponent<GokigenShopWindow>();
			gokigenShop.OnStartHook = () => {
				System.Action BB_gokigenShop = () => {
					transition = false;
					BaseScene.prevHardButton();
					ButtonControl.ChangeButtonActive (buttonList, true);
					EraseShopMenuDisplay();
				};
				gokigenShop.Make(BB_gokigenShop);
			};
		}
		/// <summary>
		/// Same flow as the Gokigen button, but opening LimitedShopWindow.
		/// </summary>
		private void OnClickLimited (int no) {
			EraseShopMenuDisplay ();
			if (transition) return;
			transition = true;
			ButtonControl.ChangeButtonActive (buttonList, false);
			this.GrandMenu.Show (false);
			PlaySeTag("WindowOpen");
			LimitedShopWindow limitedShop = gameObject.AddComponent<LimitedShopWindow>();
			limitedShop.OnStartHook = () => {
				System.Action BB_limitedShop = () => {
					transition = false;
					BaseScene.prevHardButton();
					ButtonControl.ChangeButtonActive (buttonList, true);
					EraseShopMenuDisplay();
				};
				limitedShop.Make(BB_limitedShop);
			};
		}

		/// <summary>
		/// The flag is set after EraseShopMenuDisplay so that this erase does not reopen the candy
		/// shop. It is the later erase, from the jewel shop's back action, that brings the candy
		/// shop back.
		/// </summary>
		private void OnClickJewelByCandy() {
			ButtonControl.ChangeButtonActive (buttonList, false);
			EraseShopMenuDisplay();
			isCandyToJewel = true;
			OnJewelShop();
		}

		private void OnClickJewel() {
			EraseShopMenuDisplay();
			isCandyToJewel = false;
			ButtonControl.ChangeButtonActive (buttonList, false);
			OnJewelShop();
		}

		/// <summary>
		/// Opens the jewel shop as a sub-window, guarded by transition.
		/// </summary>
		private void OnJewelShop() {
			if (transition == true) return;
			transition = true;

			PlaySeTag("WindowOpen");
			JewelShopWindow jewelShop = gameObject.AddComponent<JewelShopWindow>();
			jewelShop.OnStartHook = () => {
				// Restores the previous hardware back action only when the shop was entered from
				// the candy screen, which had stashed one. transition is cleared before the erase,
				// which may reopen the candy shop.
				BB_jewel = () => {
					if (isCandyToJewel) {
						BaseScene.prevHardButton();
					}
					transition = false;
					EraseShopMenuDisplay();
					ButtonControl.ChangeButtonActive (buttonList, true);
				};

				jewelShop.Make(BB_jewel);
			};
		}

		//特定商取引法に基づく表示を表示する
		private void OnClickShyoutorihikiButton(){
			// Opens one of two pages in the standard web view, chosen by
			// BelririxDebug.ShowDebugMenuMode.
			PlaySeTag("GachaInfo");
			if (BelririxDebug.ShowDebugMenuMode) {
				GetSceneBehaviour<BaseScene>().GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard").OpenUrl ("http://203.0.113.10/kiyaku/tokushohou.html");
			} else {
				GetSceneBehaviour<BaseScene>().GetWebView("Important Information", "特定商取引法に基づく表示", "WebView_Standard").OpenUrl ("https://www.game.example/kiyaku/tokushohou.html");
			}

		}

		//資金決済法に基づく表示を表示する
		private void OnClickShikinkessaiButton(){
			// Same pattern as the other legal-notice button, with its own pair of pages.
			PlaySeTag("GachaInfo");
			if (BelririxDebug.ShowDebugMenuMode) {
				GetSceneBehaviour<BaseScene>().GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard").OpenUrl ("http://203.0.113.10/kiyaku/kessaihou.html");
			} else {
				GetSceneBehaviour<BaseScene>().GetWebView("Important Information", "資金決済法に基づく表示", "WebView_Standard").OpenUrl ("https://www.game.example/kiyaku/kessaihou.html");
			}
		}

		/// <summary>
		/// Shows the Candy and PlugIn_Buy panels and installs BB_candy as the hardware back action
		/// after stashing the current one. The notice, buy-jewel and back buttons are appended to
		/// the lists on every call.
		/// </summary>
		private void OnClickCandy() {
			ButtonControl.ChangeButtonActive (buttonList, false);
			EraseShopMenuDisplay();
			if (this.GrandMenu != null) {
				this.GrandMenu.Show(false);
			}
			PlaySeTag("WindowOpen"); 
			GetPanel("Panel").Find("Candy").gameObject.SetActive(true);
			GetPanel("Panel").Find("PlugIn_Buy").gameObject.SetActive(true);
			SetButtonEvent("PlugIn_Buy/Shyoutorihiki",OnClickShyoutorihikiButton,false);
			SetButtonEvent("PlugIn_Buy/Shikinkessai",OnClickShikinkessaiButton,false);
			candyBtnList.Add(GetButton("PlugIn_Buy/Shyoutorihiki"));
			candyBtnList.Add(GetButton("PlugIn_Buy/Shikinkessai"));
			buttonList.Add (GetButton ("PlugIn_Buy/BuyJewel"));
			buttonList.Add (GetButton ("Candy/BackButton"));

			BaseScene.StashHardButton ();
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = BB_candy;

			// Built on the first call only. Each master candy that passes the Make2 filters gets a
			// clone of the template row, registered in candies under its id. isCandySetup turns
			// true only once at least one row has been built.
			Belririx.Masterdata.Candy.Candy[] items = Belririx.Masterdata.Candy.Candy.All();
			if (isCandySetup == false) {
				foreach (var item in items) {
					if (needCandyNow != null) {
						if ((int)needCandyNow.Value.Key != item.Id.Get ()) {
							continue;
						}
					}
					if (needCandyList != null) {
						if (!needCandyList.Contains ((CandyEnum)item.Id.Get ())) {
							continue;
						}
					}

					Transform candyPanel = GetPanel("Panel").FindChild("Candy/ShopList/Scroll View/Viewport");
					// Clones the hidden template row named "Candy" into the same viewport.
					// localScale is reset after reparenting because SetParent keeps world scale
					// and can leave the row scaled.
					Transform candy = Object.Instantiate (candyPanel.FindChild ("Candy"));
					candies.Add(item.Id.Get(), new cart());
					candies[item.Id.Get()].name = candy;
					candy.SetParent(candyPanel);
					candy.gameObject.SetActive(true);
					candy.localScale = new Vector3(1,1,1);

					// With needCandyNow set, the target quantity is passed on; otherwise 0, which
					// starts the row empty and dimmed.
					SetCandyButtonData (item, candy, needCandyNow == null ? 0 : needCandyNow.Value.Value);
					isCandySetup = true;
				}

				{ // OKボタンのイベント
					// Added only during the first setup, so repeated visits do not stack OK
					// handlers.
					var button = GetPanel("Panel").FindChild("Candy/OKButton").GetComponent<Button>();
					candyBtnList.Add(button);
					button.onClick.AddListener(() => {
						OnClickBuyCandy();
					});
				}
			}

			{ // ジュエルの数を更新
				var textJewel = GetPanel("Panel").FindChild("PlugIn_Buy/BuyJewel/Icon_Jewel/Text").GetComponent<Text>();
				textJewel.text = scene.GetJewelNum().ToString();
			}

			StartCoroutine (tutorial.TutorialStart(() => {}, GetPanel("Panel").FindChild ("Candy"), "TutorialCandy11A"));
		}

		//キャンディ購入画面の
		private void SetCandyButtonData(Belririx.Masterdata.Candy.Candy c, Transform candy, int initialCount) {
			// Fills one candy row from the CandyShop entry whose id matches the candy: id label,
			// name, price per pack and pack size (Reward). It then attaches the plus and minus
			// handlers, which share this row and the total label.
			Transform item = candy.FindChild("BuyButton/ButtonImage");
			Button button = candy.FindChild("BuyButton/Button").GetComponent<Button>();
			Button buttonPlus = candy.FindChild ("PlusButton").GetComponent<Button> ();
			Button buttonMinus = candy.FindChild ("MinusButton").GetComponent<Button> ();
			Text itemName = item.FindChild("ItemNameText").GetComponent<Text>();
			Text haveNum = item.FindChild("HaveNumText").GetComponent<Text>();
			Transform smallIcon = item.FindChild ("ItemSmallIcon");
			Transform bigIcon   = item.FindChild ("ItemBigIcon");
			Text itemNum = item.FindChild ("ItemSmallIcon/ItemNum").GetComponent<Text> ();
			Text needJewel = item.FindChild("NeedJewelText").GetComponent<Text>();
			Text needJewelTxt = GetPanel("Panel").FindChild("Candy/OKButton/Jewel_SUM/NeedJewelText").GetComponent<Text>();
			Text itemID = candy.FindChild ("CandyID").GetComponent<Text> ();
			Text setCount = candy.FindChild ("SetCountText").GetComponent<Text> ();

			var shop = CandyShop.All();
			var candyData = MyApplication.Instance.GetCandyData();

			// 1A表示の設定
			foreach (var cc in shop) {
				if (cc.Id.Get() == c.Id.Get()) {
					itemID.text = cc.Id.Get().ToString("D");
					itemName.text = c.Name;
					needJewel.text = cc.Price.ToString();
					itemNum.text = cc.Reward.ToString();
					var targetcandy = candyData.FirstOrDefault(_ => _.Candy.Id.Get() == c.Id.Get());

					// With a target quantity, the amount still needed is rounded up to whole
					// packs. For example, target 25, owned 7, pack 10 gives 18, then (18+9)/10 = 2
					// packs, so 20. If the player already owns more than the target, this comes
					// out 0.
					if (initialCount == 0) {
						setCount.text = "0";
						setBoardColor (candy, false);
					} else {
						int	sumcount = initialCount - targetcandy.Quantity;
						int	i = sumcount + cc.Reward - 1;
						setCount.text = (cc.Reward * (i / cc.Reward)).ToString();
						setBoardColor (candy, true);
						needJewelTxt.text = SumNeedJewel().ToString();
					}
					haveNum.text = string.Format("所持数{0}個",targetcandy.Quantity);

					Transform icon = null;
					var id = cc.Id.Get();
					// Ids 1 to 4 use the small icon and show the pack size. Higher ids use the big
					// icon, with 4 subtracted so they land on CandyKind names (id 6 gives 2,
					// "Red"). Their pack-size label is deactivated but its text is still read by
					// the totals.
					if (id <= 4) {
						icon = smallIcon;
					} else {
						icon = bigIcon;
						id -= 4;
						itemNum.gameObject.SetActive(false);
					}

					// Activates the icon child named after the CandyKind entry.
					var name = System.Enum.GetName(typeof(CandyKind), id);
					var pic = icon.transform.FindChild(name).GetComponent<Image>();
					pic.gameObject.SetActive(true);
				}
			}

		#region ボタンイベント付与
			buttonPlus.onClick.AddListener(() => {
				var  num = candy.FindChild ("BuyButton/ButtonImage/ItemSmallIcon/ItemNum").GetComponent<Text> ().text;
				// 999個でMaxにしたい
				string  id = candy.FindChild ("CandyID").GetComponent<Text> ().text;
				Belririx.Api.Models.Candy.CandyObject [] candyData2 = MyApplication.Instance.GetCandyData();
				var now = candyData2.FirstOrDefault(_ => _.Candy.Id.Get() == int.Parse(id));
				// The upper limit passed on is 999 minus the quantity already owned, and each step
				// is one pack size taken from the row's ItemNum label.
				int	sumcount = 999 - now.Quantity;
				SetCountUpDate (true, candy, int.Parse(num), sumcount);
				needJewelTxt.text = SumNeedJewel().ToString();
			});

			buttonMinus.onClick.AddListener(() => {
				var num = candy.FindChild("BuyButton/ButtonImage/ItemSmallIcon/ItemNum").GetComponent<Text>().text;
				SetCountUpDate (false, candy, int.Parse (num));
				needJewelTxt.text = SumNeedJewel().ToString();
			});
		#endregion
		}

		/// <summary>
		/// Moves the count stored in SetCountText by one step. Increases need the new value to be
		/// at most maxCount and at most 100; for example, pack 10, owned 950 gives max 49, so 40
		/// cannot rise to 50. Decreases clamp at 0 and ignore maxCount.
		/// </summary>
		private void SetCountUpDate(bool isGrowing, Transform btnObject,  int itemCount, int maxCount = 0, string shoptype = "candy"){
			Text setCount = btnObject.FindChild ("SetCountText").GetComponent<Text>();
			int pileNow = int.Parse (setCount.text);
			if (isGrowing) {
				if ( pileNow + itemCount <= maxCount && pileNow + itemCount <= 100) {
					PlaySeTag ("IncDecBtn");
					pileNow += itemCount;
					setCount.text = string.Format ("{0}", pileNow);
				}else{
					PlaySeTag ("IncDecBtnDisable");
				}
				// A count equal to one step means the row just left zero, so the row is
				// brightened.
				if (pileNow == itemCount) {
					setBoardColor (btnObject,true,shoptype);
				}
			} else {
				if (pileNow > 0) {
					PlaySeTag ("IncDecBtn");
					pileNow -= itemCount;
					if (pileNow < 0) {
						pileNow = 0;
					}
					setCount.text = string.Format ("{0}", pileNow);
				} else {
					PlaySeTag ("IncDecBtnDisable");
				}
				// At zero the row is dimmed again.
				if (pileNow == 0) {
					setBoardColor (btnObject, false,shoptype);
				}
			}
		}

		/// <summary>
		/// An active row is white. An inactive row is light blue for "candy", light violet for
		/// "curanJewel", and white for any other type. The colour is applied to the background,
		/// both buttons and the count label.
		/// </summary>
		private void setBoardColor(Transform btnObject, bool actives, string shoptype = "candy"){
			Color c = new Color (1,1,1,1);
			if (!actives) {
				if (shoptype == "candy") {
					c = new Color32(187, 240, 249, 255);
				} else if (shoptype == "curanJewel") {
					c = new Color(0.9f, 0.8f, 1, 1);
				}
			}
			Text setCount = btnObject.FindChild ("SetCountText").GetComponent<Text>();
			Image btn_bg = btnObject.FindChild ("BuyButton/ButtonImage").GetComponent<Image>();
			Image btn_plus = btnObject.FindChild ("PlusButton").GetComponent<Image>();
			Image btn_minus = btnObject.FindChild ("MinusButton").GetComponent<Image>();
			btn_bg.color = c;
			btn_plus.color = c;
			btn_minus.color = c;
			setCount.color = c;

		}

		/// <summary>
		/// Totals the cost of all candy rows by parsing their labels: (count / pack size) × price.
		/// For example, count 20, pack 10, price 50 gives 100.
		/// </summary>
		private int SumNeedJewel() {
			var returnValue = 0;
			foreach (var candy in candies) {
				// 購入する個数（1A個or10A個の10）
				var setCount = candy.Value.name.FindChild ("SetCountText").GetComponent<Text> ().text;

				var item = candy.Value.name.FindChild("BuyButton/ButtonImage");
				// 1A(or10A)あたりの必要ジュエル
				var needJewel = item.FindChild ("NeedJewelText").GetComponent<Text> ().text;
				// 1A(or10A)あたりのキャンディ数
				var itemNum = item.FindChild ("ItemSmallIcon/ItemNum").GetComponent<Text> ().text;
				var num = (int.Parse (setCount) / int.Parse (itemNum)) * int.Parse (needJewel);
				// 購入する個数が0なら足さない
				if (setCount != "0") {
					returnValue += num;
				}
			}
			return returnValue;
		}
		// 購入ボタン
		private void OnClickBuyCandy() {
			// ポップアップの二重起動を防ぐ
			if (disableButton == true) return;
			// Appending buttonList lets the whole screen lock with candyBtnList while the dialog
			// is open.
			disableButton = true;

			foreach (var button in buttonList) {
				candyBtnList.Add (button);
			}

			var jewel = scene.GetJewelNum();

			// 残ジュエル不足時にポップアップ表示する文言
			string msg = null;

			var detailMsg = string.Empty;

			// Each row's pack count, candy count, owned-count label and jewel cost are copied into
			// its cart, found by the row's id label. addCandy works only from these stored values.
			foreach (var candy in candies) {
				if (candy.Value.name != null) {

					// 購入する個数（1A個or10A個の10）
					var setCount = candy.Value.name.FindChild ("SetCountText").GetComponent<Text> ().text;
					var setID = candy.Value.name.FindChild ("CandyID").GetComponent<Text> ().text;
					var item = candy.Value.name.FindChild("BuyButton/ButtonImage");
					var itemName = item.FindChild("ItemNameText").GetComponent<Text>().text;

					var needJewel = item.FindChild("NeedJewelText").GetComponent<Text>().text;
					var itemNum = item.FindChild("ItemSmallIcon/ItemNum").GetComponent<Text>().text;

					var price = (int.Parse(setCount) / int.Parse(itemNum)) * int.Parse(needJewel);
					var count = int.Parse(setCount) / int.Parse(itemNum);

					candies[int.Parse(setID)].counts = count;
					candies[int.Parse(setID)].nums = int.Parse (setCount);
					candies[int.Parse(setID)].has = item.FindChild ("HaveNumText");
					candies[int.Parse(setID)].jewels = price;

					if (int.Parse (setCount) != 0) {
						detailMsg += string.Format("<size=24><color=green>【{0}】 {1} 個</color></size>\n", itemName, setCount);
					}
				}
			}
				
			// Nothing selected: play the cancel sound, unlock and stop.
			if (SumNeedJewel () == 0) {
				PlaySeTag("Cancel");
				disableButton = false;
				return;
			}
			ButtonControl.ChangeButtonActive (candyBtnList, false);
			// 足りているか
			if (jewel >= SumNeedJewel())
			{
				// If paid jewels cover the total, the preview leaves free jewels unchanged and
				// lowers paid jewels. Otherwise paid jewels drop to 0 and free jewels cover the
				// rest.
				if (MyApplication.Instance.PaidJewel >= SumNeedJewel ())
				{
					msg = string.Format("ジュエルを{0}個消費して\n{1}を購入します。\n",
						SumNeedJewel (), detailMsg);
					msg = string.Format("{0}よろしいですか？", msg);
					var optionParam = new Dictionary<string, string> {
						{"PicArea/Jewels/Before1",	MyApplication.Instance.FreeJewel.ToString("D")},
						{"PicArea/Jewels/After1",	MyApplication.Instance.FreeJewel.ToString("D")},
						{"PicArea/Jewels/Before2",	MyApplication.Instance.PaidJewel.ToString("D")},
						{"PicArea/Jewels/After2",	(MyApplication.Instance.PaidJewel - SumNeedJewel()).ToString("D")},
					};

					DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Info_Jewel", "DialogOpen", optionParam);
				}else{
					// For example, total 100, paid 30, free 200: the shortfall 70 comes from free
					// jewels, leaving 130.
					int	calcJewelNums = SumNeedJewel ();
					calcJewelNums = calcJewelNums - MyApplication.Instance.PaidJewel;
					calcJewelNums = MyApplication.Instance.FreeJewel - calcJewelNums; 
					msg = string.Format("ジュエルを{0}個消費して\n{1}を購入します。\n",
						SumNeedJewel (), detailMsg);
					msg = string.Format("{0}よろしいですか？", msg);
					var optionParam = new Dictionary<string, string> {
						{"PicArea/Jewels/Before1",	MyApplication.Instance.FreeJewel.ToString("D")},
						{"PicArea/Jewels/After1",	calcJewelNums.ToString("D")},
						{"PicArea/Jewels/Before2",	MyApplication.Instance.PaidJewel.ToString("D")},
						{"PicArea/Jewels/After2",	"0"},
					};
					DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Info_Jewel", "DialogOpen", optionParam);
				}

				// dialogWindow is the dialog just created by DrawDialogMassage, so its handlers
				// must be set after that call.
				dialogWindow.SetOkEvent(() => {
					PlaySeTag("Ok");
					StartCoroutine(addCandy());
				});

				dialogWindow.SetCancelEvent(() => {
					PlaySeTag("Cancel");
					disableButton = false;
					ButtonControl.ChangeButtonActive (candyBtnList, true);
				});
			} else {
				// Not enough jewels: show a notice and unlock at once, with no purchase.
				msg = "ジュエルが不足しています。";
				DrawDialogMassage(msg, Dialog.Kind.Ok, "Dialog_Notice");
				disableButton = false;
				ButtonControl.ChangeButtonActive (candyBtnList, true);
			}
		}

		/// <summary>
		/// Walks the CandyShop master entries and posts one purchase per row with a nonzero pack
		/// count. Each request finishes before the next is sent, and per-response callbacks build
		/// the success and failure lists. The back button stays locked and the Processing overlay
		/// stays up until the result dialog closes.
		/// </summary>
		private IEnumerator addCandy() {
			var jewel = scene.GetJewelNum();
			var item = CandyShop.All();
			var candyData = MyApplication.Instance.GetCandyData();
			// ボタン操作不可
			var failedMsg = string.Empty;
			var scceedMsg = string.Empty;
			string msg;
			BuySucceed = true;
			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").FindChild ("Processing").gameObject.SetActive (true);
			foreach (var x in item) {
				// 購入する商品があるなら
				cart exists = null;
				// TryGetValue is used because candies holds only the rows that were built, which
				// may be a filtered subset.
				candies.TryGetValue(x.Candy.Id.Get(), out exists);
				if (exists != null) {	
					if (candies[x.Candy.Id.Get()].counts != 0 ) {
						var kokoro = Belririx.Api.Net.Shop.CandyShop.Post (new Belririx.Api.Net.Shop.CandyShop.Request(x.Candy.Id.Get(),candies[x.Candy.Id.Get()].counts));
						// The cart is captured before the callback so its name and quantity belong
						// to this request.
						cart nowCandy = candies[x.Candy.Id.Get()];
						kokoro.SetCallback(future => {
							// 1つずつ返信が来る
							var result = future.Result;
							Transform item2 = nowCandy.name.FindChild("BuyButton/ButtonImage");
							var itemName = item2.FindChild("ItemNameText").GetComponent<Text>().text;

							msg = string.Format("<size=24><color=green>【{0}】 {1} 個</color></size>\n", itemName, nowCandy.nums);
							if (result.IsError) {
								failedMsg += msg;
								BuySucceed = false;
							} else {
								scceedMsg += msg;

								// On success, the local candy count grows by the quantity ordered
								// and the row shows the server's quantity. The running jewel total
								// shown in the purchase strip is reduced by this row's cost.
								var id = result.Candy.Candy.Id.Get();
								MyApplication.Instance.AddCandy(TaggedInt32<CandyTag>.Make(id), candies[id].nums);
								UI.Window.SetText(candies[id].has, string.Format("所持数 {0}個",result.Candy.Quantity));
								jewel -= candies[id].jewels;
								UI.Window.SetText(GetPanel("Panel").FindChild("PlugIn_Buy/BuyJewel/Icon_Jewel/Text"), string.Format("{0}",jewel));
							}
						});
						yield return StartCoroutine(kokoro.GetEnumerator());
					}
				}
			}
				
			string dialogtype;
			// 購入した後にキャンディショップ画面を表示
			if (BuySucceed) {
				msg = string.Format("購入完了！\n{0}", scceedMsg);
				dialogtype = "Dialog_Information";
			} else {
				if (scceedMsg == string.Empty) scceedMsg = "　なし";
				msg = string.Format("<color=red>以下のキャンディを\n購入できませんでした。\n{0}再度購入をお試しください。</color>\n\n<color=blue>【購入できたキャンディ】\n{1}</color>", failedMsg, scceedMsg);
				dialogtype = "Dialog_Notice";
			}

			// Every row is set back to 0 and dimmed, and the total cost label is reset, before the
			// result dialog appears.
			foreach (var candy in candies) {
				if (candy.Value.name != null) {
					Text setCount = candy.Value.name.FindChild ("SetCountText").GetComponent<Text> ();
					setCount.text = "0";
					// ボタンの色の処理も
					setBoardColor (candy.Value.name, false);
				}
			}
			GetPanel("Panel").FindChild("Candy/OKButton/Jewel_SUM/NeedJewelText").GetComponent<Text>().text = "0";

			// Closing the dialog unlocks the screen. When the shop was opened for one specific
			// needed candy, it also resumes the script and closes the whole window.
			DrawDialogMassage(msg, Dialog.Kind.Ok, dialogtype, "UrtlaOk",null,()=> {
				{
					PlaySeTag("Cancel");
					ButtonControl.ChangeButtonActive (candyBtnList, true);
					GetPanel ("Panel").FindChild ("Processing").gameObject.SetActive (false);
					BaseScene.BackbuttonLock = false;
					// キャンディ不足時にショップ画面へ遷移後、プレゼント一覧に戻った時にウインドウを閉じて戻る処理
					if(needCandyNow != null){
						BranoTo.ADVCmds.GetInstance ().PauseScript (false);
						EraseShopMenuDisplay();
						onClose.Invoke();
						Close();
					}
				}
			});
			// disableButton is cleared here, while the candyBtnList buttons stay disabled until
			// the dialog closes.
			StartCoroutine(playerDataUpdate());
			disableButton = false;
		}

		/// <summary>
		/// Per-row state shared by both shops. name is the row transform, and has is its
		/// owned-count label. exchange, rType, exchangedCount, id and lastBuyDate are used only by
		/// clan jewel rows. counts holds packs for candy but the owned count for clan jewel rows.
		/// </summary>
		private class cart {
			public Transform name;
			public Transform has;
			public Transform exchange;
			public int counts;
			public int nums;
			public int jewels;
			public RewardType rType;
			public int exchangedCount;
			public int id;
			public System.DateTime lastBuyDate;

		}

		/// <summary>
		/// Replaces listBuyData with one BuyData per ClanjewelShop master entry, all using the same
		/// fixed count and reset date.
		/// </summary>
		private void DummyCreateClanJewelShopData() {
			listBuyData.Clear();
			var shop = ClanjewelShop.All();
			foreach (var c in shop) {
				listBuyData.Add(SetBuyData(99, "2017/8/31 00:00:00"));
			}
		}

		private BuyData SetBuyData(int num, string date) {
			BuyData bd = new BuyData ();
			bd.buy_count = num;
			bd.reset_date = date;
			return bd;
		}
		// クランジュエル交換ボタン
		System.DateTime serverTime;
		/// <summary>
		/// Installs the clan jewel back action first; the panel itself opens only after the async
		/// load completes.
		/// </summary>
		private void OnClickClanJewel() {
			BaseScene.StashHardButton();
			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = BB_curanJewel;
			StartCoroutine (InitializeClanJewelShop());
		}
	
		/// <summary>
		/// Polls each frame until the server time arrives, so serverTime is set before
		/// SetLimitedData uses it. It then posts the exchange list and drains its enumerator so the
		/// callback runs inside this coroutine.
		/// </summary>
		private IEnumerator InitializeClanJewelShop() {
			bool isGetServerTime = false;
			GameServer.Instance.ForceGetServerTime((now) => {
				serverTime = now;
				isGetServerTime = true;
			});

			while (!isGetServerTime) {
				yield return null;
			}

			var response = ClanjewelList.Post(new ClanjewelList.Request ());
			response.SetCallback ((res) => {
				OnFinishedHewelShopData (res);
			});
			foreach (var v in response) {
				yield return v;
			}
			yield return null;
		}

		/// <summary>
		/// Opens the clan jewel panel and reloads clanDecks, forced by clearing Initialized. Rows
		/// are built in the reload's callback so owned clan counts are current. Old rows are
		/// destroyed and cjItems cleared first, so repeat visits do not duplicate entries.
		/// </summary>
		private void OnFinishedHewelShopData(Future<ClanjewelList.Response> response) {
			ButtonControl.ChangeButtonActive (buttonList, false);
			EraseShopMenuDisplay();
			PlaySeTag("WindowOpen");
			this.GrandMenu.Show (false);
			GetPanel("Panel").Find("ClanJewel").gameObject.SetActive(true);
			StartCoroutine (TutorialStart (() => {}, "ClanJewel"));
			gacha = GameObject.Find ("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
			gacha.clanDecks.Initialized = false;
			StartCoroutine (gacha.clanDecks.Initialize (() => {
				/****Prefab読み込み部分♪****/
				GameObject prefab = (GameObject)Resources.Load("UI/ClanJewelItem");
				var shop = ClanjewelShop.All ();
				cjItems.Clear();
				clanJewelButtonList.Clear();
				var cjPanel = GetPanel("Panel").FindChild("ClanJewel/ShopList/Scroll View/Viewport");
				BaseScene.DestroyAllChildlen(cjPanel);

				foreach (var c in shop) {
					// Entries with IsListUp 0 are not shown.
					if (c.IsListUp == 0)
						continue;
					var cItemPanel = Instantiate (prefab).transform;
					cjItems.Add(c.Id.Get(), new cart());
					cjItems[c.Id.Get()].name = cItemPanel;
					cjItems[c.Id.Get()].rType = c.RewardType;
					cjItems[c.Id.Get()].id = c.Id.Get();
					cItemPanel.SetParent(cjPanel);
					cItemPanel.gameObject.SetActive(true);
					cItemPanel.localScale = new Vector3(1,1,1);
					SetClanJewelButtonData (c, cItemPanel);
					bool init = false;
					// A matching server record supplies the last use date and the count exchanged
					// this period. Items never exchanged start at 0 with a default lastBuyDate.
					foreach (var item in response.Result.Items) {
						if (item.Item.Id.Get() == c.Id.Get()) {
							cjItems[c.Id.Get()].lastBuyDate = item.LastUsedDate;
							cjItems[c.Id.Get()].exchangedCount = item.PeriodGetCount;
							SetLimitedData(cjItems[c.Id.Get()],c,cItemPanel);
							init = true;
							break;
						}
					}
					if(!init)
					{
						cjItems[c.Id.Get()].exchangedCount = 0;
						SetLimitedData(cjItems[c.Id.Get()],c,cItemPanel);
					}
					Debuglogger.Log(string.Format("-------- ID:{0}, 現在交換数:{1}",c.Id.Get(),cjItems[c.Id.Get()].exchangedCount));
				}
				{
					// The OK listener and tutorial are set up only once, until
					// DrawDefaultClanJewelShop clears the flag.
					if (!isClanJewelSetup)
					{
						Button button = GetPanel ("Panel").FindChild ("ClanJewel/OKButton").GetComponent<Button> ();
						clanJewelButtonList.Add (button);
						button.onClick.AddListener (() => {
							OnClickBuyButton ();
						});
						isClanJewelSetup = true;
						StartCoroutine (tutorial.TutorialStart (() => {}, GetPanel ("Panel").FindChild ("ClanJewel"), "TutorialCuranJewel11A"));
					}
				}
			}));
		}

		/// <summary>
		/// Works out when the item's exchange period ends, resets the exchanged count if the period
		/// has already ended, and writes the days-left and remaining-exchanges labels.
		/// </summary>
		private void SetLimitedData(cart cartItem,ClanjewelShop master,Transform item){
			Transform button = item.FindChild ("BuyButton");
			Text resetText = button.FindChild ("ButtonImage/LimitText").GetComponent<Text> ();
			// 次回のリセット日
			System.DateTime nextDate = System.DateTime.Today;

			bool isLimited = true;
			bool isReset = false;
			switch (master.ClanjewelResetType) {
			// Monthly items reset at the end of the last purchase's month. Once server time passes
			// that point, the count resets and the next end-of-month becomes the target.
			case ClanjewelResetType.Month:
				nextDate = AppData.GetEndOfTheMonth (cartItem.lastBuyDate.Year, cartItem.lastBuyDate.Month);
				if (serverTime >= nextDate) {
					nextDate = AppData.GetEndOfTheMonth (serverTime.Year, serverTime.Month);
					isReset = true;
				}
				break;
			// Weekly items follow the same rule using the week end.
			case ClanjewelResetType.Week:
				nextDate = AppData.GetWeekEnd (cartItem.lastBuyDate);
				if (serverTime >= nextDate) {
					nextDate = AppData.GetWeekEnd (serverTime);
					isReset = true;
				}
				break;
			case ClanjewelResetType.Day:
				nextDate = serverTime;
				// Daily items reset whenever the last purchase fell on a different calendar date
				// from server time. nextDate equals server time, so the label reads 1 day.
				if ((cartItem.lastBuyDate.Day == nextDate.Day && (cartItem.lastBuyDate.Year != nextDate.Year || cartItem.lastBuyDate.Month != nextDate.Month)) || (cartItem.lastBuyDate.Day != nextDate.Day ) ){
					isReset = true;
				}
				break;
			// Any other reset type has no limit: the days label is hidden and the count is never
			// reset.
			default:
				isLimited = false;
				break;
			}
			resetText.gameObject.SetActive (isLimited);
			// For example, server date on the 10th and month end on the 31st gives 21 + 1 = 22
			// days.
			resetText.text = string.Format ("リセットまで{0}日", (nextDate.Date - serverTime.Date).Days + 1);

			if (isReset) {
				if (isLimited) {
					Debuglogger.Log (string.Format ("---------- 交換数リセット:{0} --------------", cartItem.id));
					cartItem.exchangedCount = 0;
				}
			}
			Text limitText = button.FindChild ("ButtonImage/CountBack/CountText").GetComponent<Text> ();
			// Remaining = master ExchangeCount − exchanged count.
			limitText.text = string.Format ("残り{0}回",  (master.ExchangeCount - cartItem.exchangedCount));
		}

		/// <summary>
		/// Fills a clan jewel row from its master entry and starts it at 0 and dimmed. Needs gacha,
		/// tickets and hasTickets to be loaded already.
		/// </summary>
		private void SetClanJewelButtonData(ClanjewelShop data, Transform item) {
			Transform buttonCj = item.FindChild("BuyButton");
			Button button = item.FindChild("BuyButton/ButtonImage").GetComponent<Button>();
			Button buttonPlus = item.FindChild("PlusButton").GetComponent<Button>();
			Button buttonMinus = item.FindChild("MinusButton").GetComponent<Button>();
			Text itemName = buttonCj.FindChild("ButtonImage/ItemNameText").GetComponent<Text>();
			Image bigIcon = buttonCj.FindChild("ButtonImage/ItemBigIcon/Icon").GetComponent<Image>();
			Text needJewel =buttonCj. FindChild("ButtonImage/NeedJewelText").GetComponent<Text>();
			Text haveNum = buttonCj.FindChild("ButtonImage/HaveNumText").GetComponent<Text>();
			Text itemID = item.FindChild ("ItemID").GetComponent<Text> ();
			Text setCount = item.FindChild ("SetCountText").GetComponent<Text> ();

			var shop = ClanjewelShop.All();
			var itemData = MyApplication.Instance.GetPlayerItemList();
			var item2 = Belririx.Masterdata.Item.Item.All ();
			var gTicket = GachaTicket.All ();

			var itemList = gacha.clanDecks.GetClanList ();

			var clan = Clan.All();
			var cDummy = clan [0];
			var limit = shop [1];

			foreach (var c in shop) {
				if (c.Id.Get() == data.Id.Get()) {
					itemID.text = c.Id.Get().ToString("D");
					needJewel.text = c.Price.ToString();
					setCount.text = "0";
					setBoardColor (item, false,"curanJewel");
					Texture2D customIcon = null;
					switch (c.RewardType) {
					// Clan rewards take their name from the matching Clan, their owned count from
					// clanDecks, and their icon from KuranIcon. Without a match, the first clan's
					// icon is used.
					case RewardType.Clan:
						foreach (var cli in clan) {
							if (cli.Id.Get () == c.RewardId) {
								itemName.text = cli.Name;
								cDummy = cli;
								break;
							}
						}
						var countClan = itemList.Where (_ => _.Clan.Id.Get() == c.RewardId).Count ();
						haveNum.text = countClan.ToString ();
						bigIcon.sprite = KuranIcon.LoadClanIcon (cDummy);
						break;
					// Ticket rewards show the ticket's name and the owned quantity (0 when the
					// player has none) with a shared ticket texture made into a sprite.
					case RewardType.GachaTicket:
						// 現在の所持数
						int currentTicketCount = 0;

						foreach (var ticket in tickets) {
							if (ticket.Id.Get () == c.RewardId) {
								itemName.text = ticket.Name;

								// ユーザーデータの gachaTicket から 現在の所持数を取得する
								foreach (var ticketObject in hasTickets) {
									if (ticketObject.GachaTicket.Id == ticket.Id) {
										currentTicketCount = ticketObject.Quantity;
									}
								}
							}
						}
						haveNum.text = currentTicketCount.ToString ();
						customIcon = Resources.Load("Textures/GachaTicketImage") as Texture2D;
						bigIcon.sprite = Sprite.Create (customIcon, new Rect (0, 0, customIcon.width, customIcon.height), new Vector2 (0, 0));
						break;
					default:
						break;
					}
					bigIcon.gameObject.SetActive (true);
				}
			}
				// 交換ボタン

				button.onClick.AddListener(() => {
				});

				buttonPlus.onClick.AddListener(() => {
					int	id = int.Parse(item.FindChild("ItemID").GetComponent<Text>().text);
					// Step 1, capped at the remaining exchanges for this period and at 100.
					int	count = ClanjewelShop.Get(TaggedInt32<ClanjewelShopTag>.Make(id)).ExchangeCount - cjItems[id].exchangedCount;
					SetCountUpDate (true, item, 1, count,"curanJewel");
				});

				buttonMinus.onClick.AddListener(() => {
					SetCountUpDate (false, item, 1, 0,"curanJewel");
				});
		}

		private bool isClanJewelSetup = false;
		/// <summary>
		/// Collects every row's quantity, owned count and cost (price × quantity, e.g. 30 × 3 =
		/// 90). It then runs the checks in order: nothing selected, too few clan jewels, clan
		/// capacity. Only after those does it ask for confirmation.
		/// </summary>
		private void OnClickBuyButton() {
			// ポップアップの二重起動を防ぐ
			foreach (var button in buttonList) {
				clanJewelButtonList.Add (button);
			}
			ButtonControl.ChangeButtonActive (clanJewelButtonList, false);

			var needJewel = 0;

			string msg = null;
			var num = 0;
			var detailMsg = string.Empty;
			var clanNumAdd = 0;
			foreach (var cItem in cjItems) {
				if (cItem.Value.name != null) {
					// 購入する個数（1A個or10A個の10）
					Transform item = cItem.Value.name;
					num = int.Parse(item.FindChild("SetCountText").GetComponent<Text>().text);
					var setID =item.FindChild ("BuyButton/ButtonImage/HaveNumText").GetComponent<Text> ().text;
					var id = item.FindChild ("ItemID").GetComponent<Text> ().text;
					// 1A(or10A)あたりの必要ジュエル
					var itemNeedJewel = item.FindChild ("BuyButton/ButtonImage/NeedJewelText").GetComponent<Text> ().text;
					itemNeedJewel = (int.Parse (itemNeedJewel) * num).ToString();

					var itemName = item.FindChild("BuyButton/ButtonImage/ItemNameText").GetComponent<Text>().text;
					needJewel += int.Parse (itemNeedJewel);
					cjItems [int.Parse (id)].counts = int.Parse (setID);
					cjItems [int.Parse (id)].nums = num;
					cjItems [int.Parse (id)].has = item.FindChild ("BuyButton/ButtonImage/HaveNumText");
					cjItems [int.Parse (id)].exchange = item;
					cjItems [int.Parse (id)].jewels = int.Parse (itemNeedJewel);
					if (num > 0) {
						detailMsg += string.Format ("<size=24><color=green>【{0}】 {1} 個</color></size>\n", itemName, num);
					}

					// nums was set just above, so this counts the clans being added.
					if( num > 0 && cItem.Value.rType == RewardType.Clan) {
						clanNumAdd += cItem.Value.nums;
					}
				}
			}
			if (needJewel == 0) {
				PlaySeTag ("Cancel");
				ButtonControl.ChangeButtonActive (clanJewelButtonList, true);
				return;
			}
			if (needJewel > MyApplication.Instance.ClanJewel) {
				msg = "クランジュエルが不足しているため交換することができません。\nクランジュエルはＳＲ以上のサーバントクランを売却することで手に入れることが可能です。";
				DrawDialogMassage(msg, Dialog.Kind.Ok, "Dialog_Alert");
				ButtonControl.ChangeButtonActive (clanJewelButtonList, true);
				return;
			}
			var itemList = gacha.clanDecks.GetClanList ();
			if (clanNumAdd > 0) {
				// Refused when the owned clans already exceed ClanMaxCount, or when adding would
				// pass that maximum plus 10. For example, max 100, owned 95, adding 16 gives 111 >
				// 110.
				if (itemList.Count () > MyApplication.Instance.ClanMaxCount || (itemList.Count () + clanNumAdd) > (MyApplication.Instance.ClanMaxCount + 10))
			        {
			            msg = "サーバントクランの所持数が最大数を超過しているため、クランジュエル交換所を利用することができません。";
			            DrawDialogMassage(msg, Dialog.Kind.Ok, "Dialog_Alert");
			            ButtonControl.ChangeButtonActive(clanJewelButtonList, true);
			            return;
			        }
			}
			msg = string.Format("クランジュエルを{0}個消費して\n{1}と交換します。よろしいですか？", needJewel, detailMsg); 
			DrawDialogMassage(msg, Dialog.Kind.OkCancel, "Dialog_Information");

			// OK runs the exchange coroutine; Cancel only unlocks.
			dialogWindow.SetOkEvent(() => {
				PlaySeTag("Ok");
				StartCoroutine(TradeItemToClanJewel());
			});

			dialogWindow.SetCancelEvent(() => {
				PlaySeTag("Cancel");
				ButtonControl.ChangeButtonActive (clanJewelButtonList, true);
			});
		}

		/// <summary>
		/// Posts one exchange per row with a nonzero quantity, each finishing before the next, then
		/// shows a combined dialog. The back button stays locked and the Processing overlay stays
		/// up until that dialog closes.
		/// </summary>
		private IEnumerator TradeItemToClanJewel() {
			/****サーバのエラーを拾う独自変数****/
			var failedMsg = string.Empty;
			var scceedMsg = string.Empty;
			/****残クランジュエルが最新の状態になる****/
			var clanjewel = MyApplication.Instance.ClanJewel;
			BuySucceed = true;
			/****ボタン操作不可****/
			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").FindChild ("Processing").gameObject.SetActive (true);
				/****商品の購入依頼リクエスト処理****/
				foreach (var item in cjItems) {
					cart exists = null;
					cjItems.TryGetValue(item.Value.id, out exists);
					if (exists != null) {
						if (cjItems[item.Value.id].nums != 0 ) {
							var kokoro = Belririx.Api.Net.Shop.ClanjewelShop.Post (new Belririx.Api.Net.Shop.ClanjewelShop.Request(item.Value.id ,item.Value.nums));
							cart cjItem = cjItems[item.Value.id];
							kokoro.SetCallback(future => {
								// 商品名の取り出し
								Transform itps = cjItem.name.FindChild("BuyButton/ButtonImage");
								var itemName = itps.FindChild("ItemNameText").GetComponent<Text>().text;
									// A thrown exception or the specific error code "POH010"
									// counts as a failure for this row.
									if (future.HasException || future.Result.ErrorCode == "POH010") {
										failedMsg += string.Format("<size=24><color=green>【{0}】 {1} 個</color></size>\n", itemName, cjItem.nums);
										BuySucceed = false;
									} else {
										scceedMsg += string.Format("<size=24><color=green>【{0}】 {1} 個</color></size>\n", itemName, cjItem.nums);

										// After success, home data and clanDecks are refreshed and
										// the clan limit check runs again.
										GameServer.Instance.RequestHome(null);
										gacha.clanDecks.Initialized = false;
										StartCoroutine(gacha.clanDecks.Initialize(null));
										StartCoroutine(gacha.isLimitHasClan(null));

										cjItem.lastBuyDate = serverTime;
										var res = future.Result;
										// The owned label becomes the count read at order time
										// plus the quantity ordered.
										var count = cjItem.counts + cjItem.nums;
										UI.Window.SetText (cjItem.has, count.ToString ());
										Debuglogger.Log(string.Format("-------- 現在交換数:{0},　交換数:{1}",cjItem.exchangedCount,res.Goods.Value.Value));
										// The server's returned goods value is added to the period
										// count, and SetLimitedData recalculates the remaining
										// exchanges with lastBuyDate set to serverTime.
										cjItem.exchangedCount += res.Goods.Value.Value;
					    				SetLimitedData(cjItem,ClanjewelShop.Get(TaggedInt32<ClanjewelShopTag>.Make(cjItem.id)),cjItem.exchange);
										clanjewel -= cjItem.jewels;
									UI.Window.SetText(GetPanel("Panel").FindChild("PlugIn_Buy/BuyJewel/Icon_Jewel/Text"), string.Format("{0}",clanjewel));
										StartCoroutine(gacha.isLimitHasClan(null));
									}
							});
							yield return StartCoroutine(kokoro.GetEnumerator());

							
							UI.Window.SetText(GetPanel("Panel").FindChild("PlugIn_Buy/BuyJewel/Icon_Jewel/Text"), string.Format("{0}",clanjewel));
						}
					}
				}

				/****成功失敗時のダイアログ表示****/
				string msg;
				string dialogtype;
				// 購入した後にクランジュエルショップ画面を表示
				if (BuySucceed) {
					msg = string.Format("交換完了！\n{0}", scceedMsg);
					dialogtype = "Dialog_Information";
				} else {
				if (scceedMsg == string.Empty) scceedMsg = "　なし";
				msg = string.Format("<color=red>以下のアイテムを\n交換できませんでした。\n{0}再度交換をお試しください。</color>\n\n<color=blue>【交換できたアイテム】\n{1}</color>", failedMsg, scceedMsg);
				dialogtype = "Dialog_Notice";
				}
							// All rows are reset to 0 and dimmed before the result dialog appears.
							foreach (var containsJewel in cjItems) {
								if (containsJewel.Value.name != null) {
									Text setCount = containsJewel.Value.name.FindChild ("SetCountText").GetComponent<Text> ();
									setCount.text = "0";
									setBoardColor (containsJewel.Value.name, false,"curanJewel");
								}
							}

							// Closing the dialog unlocks the buttons and the back button and hides
							// Processing.
							DrawDialogMassage(msg, Dialog.Kind.Ok, dialogtype, "UrtlaOk",null,()=> {
								{
									PlaySeTag("Cancel");
									ButtonControl.ChangeButtonActive (clanJewelButtonList, true);
									GetPanel ("Panel").FindChild ("Processing").gameObject.SetActive (false);
								BaseScene.BackbuttonLock = false;
								}
							});
			// Refreshes player info so the clan jewel label reflects the server's value.
			StartCoroutine(playerDataUpdate());
		}

		private void DrawDefaultClanJewelShop() {
			var cPanel = GetPanel("Panel").FindChild("ClanJewel/ShopList/Scroll View/Viewport");
			// Detaches the rows and clears the setup flag so that OnClickClanJewel re-adds the OK
			// listener while it rebuilds the shop.
			cPanel.DetachChildren();
			isClanJewelSetup = false;
			OnClickClanJewel();
		}

		// クラン拡張ボタン
		private void OnClickDilationClan()
		{
		    // Hands buttonList to the dilation window. When the dilation finishes, the clan limit
		    // check runs again.
		    ButtonControl.ChangeButtonActive(buttonList, false);
		    var gachaScene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();
		    var dilation = gameObject.AddComponent<ClanDilationWindow>();
            dilation.ButtonList = buttonList;
			dilation.OnStartedHook = () => {
		        dilation.OnClickDilationClan(() => {
		            StartCoroutine(gachaScene.isLimitHasClan(null));
		        });
	        };
		}

		// コスチューム購入ボタン
		private void OnClickCostume()
		{
			// EraseShopMenuDisplay runs before the transition check, so repeat clicks still reset
			// the panels.
			EraseShopMenuDisplay();
			if (transition) return;
			transition = true;
			ButtonControl.ChangeButtonActive (buttonList, false);

			StartCoroutine (CostumeMenuOpen());
		}

		// コスチューム購入画面スタート前に  ガチャデータをダウンロードを待つ必要がなある（コルーチン）
		private IEnumerator CostumeMenuOpen()
		{
			// transition is already set, so further clicks are ignored while this waits for the
			// tickets.
			while( !isTicketSetup) {
				yield return null;
			}

			this.GrandMenu.Show (false);
			PlaySeTag("WindowOpen");
			CostumeShopWindow costumeShop = gameObject.AddComponent<CostumeShopWindow>();
			costumeShop.OnStartHook = () => {
				System.Action BB_limitedShop = () => {
					transition = false;
					BaseScene.prevHardButton();
					ButtonControl.ChangeButtonActive (buttonList, true);
					EraseShopMenuDisplay();
				};
				costumeShop.Make(BB_limitedShop);
			};
		}

		/// <summary>
		/// Adds a new Dialog component on each call and stores it in dialogWindow, so the OK and
		/// Cancel handlers set right after apply to this dialog. The onClose parameter here is the
		/// dialog's close callback, not the window field.
		/// </summary>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, System.Action onClose = null) {
			dialogWindow = gameObject.AddComponent<Dialog>();
			dialogWindow.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			dialogWindow.OnCloseWindow = onClose;
		}

		private void OnClose() {
			onClose();
		}

		/// <summary>
		/// Closes this window and runs onClose. It changes to the Home scene over 1.0 only when
		/// SceneBehaviour has no HomeSceneBehaviour.
		/// </summary>
		private void OnClickMenu() {
			if (transition) return;
			transition = true;

			Close();
			onClose();
			// ホーム
			HomeSceneBehaviour home = GameObject.Find ("SceneBehaviour").GetComponent<HomeSceneBehaviour>();
			if (home == null) {
				scene.ChangeScene (SceneType.Home, 1.0f);
			}
		}

		/// <summary>
		/// Looked up by numeric value to find icon children: values 1 to 4 match candy ids 1 to 4,
		/// and ids 5 to 8 after subtracting 4.
		/// </summary>
		private enum CandyKind {
			Yellow = 1,
			Red = 2,
			Green = 3,
			Blue = 4,
		}

		private enum GokigenShopIconKind {
			unknown = 0,
			tsubame = 1,
			ayami = 2,
			gabriella = 3,
			miyabi = 4,
			kagura = 5,
		}
	}
}
