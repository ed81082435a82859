/*
 * Shows the player's clans as a scrolling grid of icons. Depending on Mode, the player can browse
 * them, pick one for a deck slot, pick targets or seeds for strengthening and evolving, choose a
 * helper, or sell several at once. OnStart reads the saved filter and sort, lays out the panels
 * for the mode and starts SetupClanIcons. That rebuilds every icon from GetClanList and then runs
 * RefreshClanList, which greys out clashing choices. Taps flow through onClickClan into
 * selectedClan and selectedClans, and OnOk or OnClose hand the result back through the public
 * delegates; those invoked without a null check must be set by the opener. Every icon lookup
 * relies on kuranIcons[i] matching position i of GetClanList, which iconNumDict records per clan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Belririx;
using Belririx.Api.Net;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Item;
using Belririx.Masterdata.Character;

namespace CommonWindow
{
	public class ClanWeaponListWindow : UI.Window
	{
		/// <summary>
		/// Chosen by the opener before the window starts. OnSellMode later switches Viewer to
		/// SellSelect, and its cancel action switches it back.
		/// </summary>
		public enum ModeType
		{
			Viewer,
			DeckSelect,
			StrengthningTarget,
			StrengthningSeed,
			EvorutionTarget,
			EvorutionSeed,
			SellSelect,
			Sort,
			SelectHelper
		}
		/// <summary>
		/// Read on nearly every step: OnStart lays out the panels by it, SetClanIcon decides
		/// activity by it, and onClickClan routes taps by it.
		/// </summary>
		public ModeType Mode;
		public Action OnClickOption;
		public Action<ClanObject> OnClickClan;
		/// <summary>
		/// The decks and owned clans the list is built from. In DeckSelect it is replaced by
		/// GetClanDeck() when that delegate is set.
		/// </summary>
		public ClanDecks clanDecks;
		/// <summary>
		/// Reference to the decks taken at start. Closing and completing put clanDecks back to it
		/// before saving, so it is the object whose SaveDecks runs.
		/// </summary>
		public ClanDecks oldDecks;
		/// <summary>
		/// Slot position passed to SetExchangeClan. In DeckSelect every SetClanIcon call overwrites
		/// it with GetExchangeOrigin().
		/// </summary>
		public int clanIndex;
		/// <summary>
		/// Not read or written by the code here; callers may use it.
		/// </summary>
		public ClanObject[] slotClans;

		/// <summary>
		/// Clans picked for selling or as strengthening seeds, or the committed target.
		/// SetupClanIcons and OnClickSortButton empty it.
		/// </summary>
		public List<ClanObject> selectedClans = new List<ClanObject>();
		private BaseScene baseScene;
		private ClanMenuSetting setting;
		private Transform ScrolLView;
		/// <summary>
		/// Index into the Character.All() array that picks the deck's character. In DeckSelect it
		/// follows GetCurrentTrinary, and otherwise the application's current index.
		/// </summary>
		private int currentTrinary;
		public ClanObject targetClan;
		/// <summary>
		/// One entry per clan icon, in GetClanList order. The remove icon is not added, so index i
		/// here is item i of the sorted, filtered list.
		/// </summary>
		private List<KuranIcon> kuranIcons = new List<KuranIcon>();

		private CuranSortWindow.ClanSortType sortKind;

		/// <summary>
		/// Position in GetClanList of the clan now in the exchanged slot. It stays -1 when that
		/// slot is empty or its clan is filtered out.
		/// </summary>
		private int selectIndex = -1;

		/// <summary>
		/// True from the moment a sale request is sent until the player info reply arrives; OnClose
		/// returns early while it is set.
		/// </summary>
		private bool connectionSts;

		/// <summary>
		/// Indices of icons that RefreshClanList made non-interactable, so the next refresh can
		/// switch exactly those back on.
		/// </summary>
		private List<int> kuranIconIndexList = new List<int>();
		/// <summary>
		/// Last value seen from GetExchangeOrigin. OnUpdate compares against it to notice that the
		/// deck screen moved to another slot.
		/// </summary>
		private int exchangeOrigin;

		/// <summary>
		/// Maps each shown clan to its icon's index in kuranIcons. SetClanIcon fills it with
		/// sortCnt as icons are made.
		/// </summary>
		private Dictionary<ClanObject, int> iconNumDict = new Dictionary<ClanObject, int>();

		/// <summary>
		/// One flag per ClanSortFilter value, indexed by the enum's integer value. GetClanList
		/// applies only the filters whose flag is on.
		/// </summary>
		private List<bool> filterList = new List<bool>();
		/// <summary>
		/// Filter predicates keyed by filter kind; it is handed to the sort window along with
		/// filterList.
		/// </summary>
		private Dictionary<CuranSortWindow.ClanSortFilter, Func<ClanObject, bool>> filterKindList = new Dictionary<CuranSortWindow.ClanSortFilter, Func<ClanObject, bool>>();
		/// <summary>
		/// Display text for each sort kind, read when the sort button label is refreshed.
		/// </summary>
		private Dictionary<CuranSortWindow.ClanSortType, string> sortKindNameDict = new Dictionary<CuranSortWindow.ClanSortType, string>();

		public Action<int> ChangeDisplayKind;
		public Action EraseClanSelected;
		public Action ListUpdate;
		public Func<int> GetExchangeOrigin;
		public Action<int> SetExchangeClan;
		public Action UpdateTrinaryStatus;
		public Action setStatusValue;
		public Action<string> SetSelectClanUniqueId;
		public Action<ClanDecks> SetClanDeck;
		public Func<ClanDecks> GetClanDeck;
		public Func<Character[]> GetChars;
		public Action<List<ClanObject>> UpdateClanBar;
		public Func<int> GetCurrentTrinary;
		public Func<bool> CheckCostOver;
		public Action onClose;
		public Action onStart;

		/// <summary>
		/// Set while a detail window opened by a long press is showing, so that further presses do
		/// not stack a second one.
		/// </summary>
		private bool longClickProcess;
		/// <summary>
		/// Running icon index while SetClanIcon builds the list; it restarts at 0 in
		/// SetupClanIcons.
		/// </summary>
		private int sortCnt;
		/// <summary>
		/// The clan currently picked in DeckSelect, StrengthningTarget, EvorutionTarget or
		/// seed/sell mode. OnOk commits it and does nothing while it is null (except for seeds).
		/// </summary>
		private ClanObject selectedClan;
		public Action OnClickDeckSelectClan;

		public override string GetWindowName ()
		{
			return "Curan/ClanListWindow3";
		}

		/// <summary>
		/// Indexed by currentTrinary, so a deck entry counts only when its character's Cid equals
		/// that of chars[currentTrinary].
		/// </summary>
		Character[] chars = Character.All();

		/// <summary>
		/// The current deck's four slot clans, filled in place by UpdateClanList at start.
		/// Cancelling or completing with no change puts it back on the clan bar.
		/// </summary>
		private List<ClanObject> oldClans = new List<ClanObject>();
		/// <summary>
		/// Refilled by OnOk after a deck change. If it is non-empty, the complete button puts it on
		/// the clan bar instead of oldClans.
		/// </summary>
		private List<ClanObject> newClans = new List<ClanObject>();

		protected override void OnUpdate()
		{
			// The deck screen can change which slot is being exchanged while this window is open.
			// Polling each frame lets the greyed-out icons follow the new slot without rebuilding
			// them.
			if (Mode == ModeType.DeckSelect && exchangeOrigin != GetExchangeOrigin() && clanDecks != null) {
				exchangeOrigin = GetExchangeOrigin ();
				RefreshClanList ();
			}
		}

		public void SetSortOrder(int order)
		{
			// Expects a Canvas on this window's own transform; the same holds for GetSortOrder.
			transform.GetComponent<Canvas>().sortingOrder = order;
		}

		public int GetSortOrder()
		{
			return transform.GetComponent<Canvas>().sortingOrder;
		}

		protected override void OnStart()
		{
			var a = new Entity.ArrivalMark();
			// Saved filter flags for this mode, kept separately per Mode.
			filterList = a.LoadFilterVd(Mode);
			// With nothing saved, defaults are written first: every filter off (one false per
			// ClanSortFilter value) and the OldGet sort. They are then reloaded, so filterList
			// always comes from storage.
			if (filterList == null) {
				var list = new List<bool>();
				for (int i = 0; i < Enum.GetNames (typeof(CuranSortWindow.ClanSortFilter)).Length; i++) {
					list.Add (false);
				}
				a.SaveSortVd (CuranSortWindow.ClanSortType.OldGet, list, Mode);
				filterList = a.LoadFilterVd (Mode);
			}
			sortKind = a.LoadSortVd(Mode);

			// Added as a component on this window. Its start hook prepares the sort state, and the
			// callback rebuilds the icons whenever the sort or filter changes.
			var prewindow = gameObject.AddComponent<CommonWindow.CuranSortWindow>();
			prewindow.OnStartHook = () =>
				prewindow.PreMake(filterList, filterKindList, sortKindNameDict, () => {
					// ソートの更新
					SortCompere = prewindow.SortCompere;
					sortKind = prewindow.sortKind;
					// リストの更新
					iconNumDict.Clear();
					StartCoroutine(SetupClanIcons());
					// ボタンのテキスト変更
					var sbut = GetPanel("Panel").FindChild("SortButton").gameObject.transform;
					if (!sbut.gameObject.activeSelf)
					{
						sbut = GetPanel("Panel").FindChild("SortButton2").gameObject.transform;
					}
					// visibleが切れてると変更できないので確認
					if (sbut.gameObject.activeSelf)
					{
						sbut.FindChild("Text").GetComponent<Text>().text = sortKindNameDict[sortKind];
					}
				}, Mode);

			// Expects an object named SceneBehaviour carrying a BaseScene; it is used later to
			// show an error dialog.
			baseScene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();

			kuranIcons.Clear();

			if (SetSelectClanUniqueId != null)
			{
				SetSelectClanUniqueId(string.Empty);
			}

			BaseScene.StashHardButton();

			// Shared by the back button and the hardware back key. In DeckSelect the slot edits
			// are dropped, oldClans goes back on the bar and the decks are saved before closing.
			// Back stays locked and the Processing panel shows until the save's callback runs.
			Action CloseWindow = () => {
				connectionSts = false;
				if(Mode == ModeType.DeckSelect){
					UpdateClanBar(oldClans);
					clanDecks = oldDecks;
					BaseScene.BackbuttonLock = true;
					GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
					StartCoroutine(clanDecks.SaveDecks(()=>{
						GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
						BaseScene.BackbuttonLock = false;
						OnClose();
					}));
					UpdateTrinaryStatus();
				}
				else{
					OnClose();
				}
			};

			SetButtonEvent("BackButton", CloseWindow, false);

			BaseScene.HardButtonDefaultAction = false;
			BaseScene.HardButtonAction = CloseWindow;

			SetButtonEvent("TradeListInfo/CompleteButton", () =>
				{
					// A deck over its cost cannot be completed. Only an alert is shown, and the
					// window stays open.
					if (CheckCostOver()) {
						var message = "コストが超過しています。編成を変更してください。";
						var g = gameObject.AddComponent<Dialog>();
						g.SetSortOrder (8);
						g.Make (Dialog.Kind.Ok, "Dialog_Alert", null, message, "DialogOpen", null);
						g.SetOkEvent (() => {
							PlaySeTag ("UrtlaOk");
						});
						return;
					}

					// newClans stays empty until OnOk has run at least once, so an untouched deck
					// restores the slots read at start.
					if(newClans.Count != 0){
						UpdateClanBar(newClans);
					}
					else{
						UpdateClanBar(oldClans);
					}

					clanDecks = oldDecks;
					BaseScene.BackbuttonLock = true;
					GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
					// OnClose runs only from the save callback, so the window stays up until
					// saving finishes.
					StartCoroutine(clanDecks.SaveDecks(()=>{
						GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
						BaseScene.BackbuttonLock = false;
						OnClose();
					}));
					UpdateTrinaryStatus();
				}, false);

			SetButtonEvent("SortButton", OnClickSortButton, false);
			SetButtonEvent("SortButton2", OnClickSortButton, false);
			SetButtonEvent("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON", OnOk, false);

			// Without GetClanDeck, clanDecks must already have been set by the opener, because
			// DrawClanCount and SetupClanIcons read it.
			if(GetClanDeck != null)
				clanDecks = GetClanDeck ();
			oldDecks = clanDecks;
				
			if (OnClickOption != null)
				OnClickOption ();

			setting = this.GetWindowComponent<ClanMenuSetting>();

			// A missing icon prefab shows an error dialog but does not stop the start sequence.
			if (setting.ClanIconFrame == null)
			{
				baseScene.ShowErrorDialog("can't load KuranIconFrame");
			}

			// 現在の三連符を見るようにしないと表示がおかしくなる
			if (GetCurrentTrinary != null)
			{
				// The value read here is overwritten again in the non-deck branch below.
				currentTrinary = GetCurrentTrinary();
			}
			else
			{
				currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
			}

			if (Mode == ModeType.DeckSelect) 
			{
				// Pairs with ChangeDisplayKind(1) in OnClose, which restores the caller's display
				// when the window goes away.
				ChangeDisplayKind(2);
				ScrolLView = GetPanel("Panel").FindChild("ScrollView2");
				ScrolLView.gameObject.SetActive(true);
				GetPanel("Panel").FindChild("ScrollView").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("Panel_TAB").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("SortButton").gameObject.SetActive(false);

				GetPanel("Panel").FindChild("Panel_TAB2").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("SortButton2").gameObject.SetActive(true);
				// Looks up the window by its instantiated name, so the first object named
				// ClanListWindow3(Clone) in the scene is the one changed.
				GameObject.Find("ClanListWindow3(Clone)").transform.FindChild("Background").gameObject.SetActive(false);
				GameObject.Find("ClanListWindow3(Clone)").transform.FindChild("Background2").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("TopBar").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("System").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("TrinaryIconGuardPanel").gameObject.SetActive(true);
				// Fills oldClans with the four slot clans as they are before any exchange.
				UpdateClanList(oldClans);
			} 
			else 
			{
				currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
				ScrolLView = GetPanel("Panel").FindChild("ScrollView");
				GetPanel("Panel").FindChild("ScrollView2").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("Panel_TAB2").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("SortButton2").gameObject.SetActive(false);
				GameObject.Find("ClanListWindow3(Clone)").transform.FindChild("Background").gameObject.SetActive(true);
				GameObject.Find("ClanListWindow3(Clone)").transform.FindChild("Background2").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("TopBar").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("System").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("TrinaryIconGuardPanel").gameObject.SetActive(false);
			}

			GetPanel("Panel").FindChild("Panel_SELL_UNDER").gameObject.SetActive(false);
			GetPanel("Panel").FindChild("BackButton").gameObject.SetActive(true);

			DrawClanCount ();

			GetPanel("Panel").FindChild("TradeListInfo").gameObject.SetActive(false);

			switch (Mode)
			{
			case ModeType.DeckSelect:
				// デッキから来た場合はスロット指定します。
				var deck = clanDecks.GetDeck(currentTrinary, null).ToList();
				// The slot's current clan is preselected only if the deck has an entry whose
				// InDeckOrder is clanIndex; otherwise selectedClan stays null.
				var slot = deck.FirstOrDefault(d => d.InDeckOrder == clanIndex);
				// If the slot's clan is not in the list, selectedClan stays null as well, and an
				// immediate OnOk does nothing.
				if (slot != null)
				{
					var c = clanDecks.GetClanList().FirstOrDefault(clan => clan.UniqueId == slot.PlayerClanUniqueId);
					if (c != null)
					{
						// Re-finds the same clan by unique id in the list and keeps that list
						// entry as selectedClan.
						for (var d = 0; d < clanDecks.GetClanList().Count(); d++)
						{
							if (clanDecks.GetClanList()[d].UniqueId == c.UniqueId)
							{
								selectedClan = clanDecks.GetClanList()[d];
								break;
							}
						}
					}
				}
				// Tells the deck screen which slot is being exchanged and refreshes its status
				// values.
				updateStatus();
				GetPanel("Panel").FindChild("TradeListInfo").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("TradeListInfo/DTapInfo").gameObject.SetActive(false);
				break;

			case ModeType.Viewer:
			case ModeType.SellSelect:
				// 許可しない場合は非選択にしなければならない
				GetPanel("Panel").FindChild("PANEL_SELECT_OK").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("PANEL_TO_SellingMode").gameObject.SetActive(true);
				SetButtonEvent("PANEL_TO_SellingMode/PANEL_TO_SellingMode", OnSellMode, false);
				break;

			case ModeType.StrengthningTarget:
			case ModeType.EvorutionTarget:
				//　強化先の場合は選択許可しない
				GetPanel("Panel").FindChild("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("PANEL_SELECT_OK").gameObject.SetActive(true);
				break;

			case ModeType.StrengthningSeed:
				// 素材の場合は選択できない状態で許可が出来る
				GetPanel("Panel").FindChild("PANEL_SELECT_OK").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON").GetComponent<Button>().interactable = false;
				break;

			case ModeType.SelectHelper:
				GetPanel("Panel").FindChild("PANEL_TO_SellingMode").gameObject.SetActive(false);
				break;

			default:
				GetPanel("Panel").FindChild("PANEL_SELECT_OK").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("PANEL_TO_SellingMode").gameObject.SetActive(false);
				break;
			}

			// default sort
			switch (Mode){
			// Only EvorutionTarget applies a forced default sort before the first build.
			case ModeType.EvorutionTarget:
				OnSort();
				break;
			}

			// The first icon build; the sort window's callback starts later rebuilds.
			StartCoroutine(SetupClanIcons());

			switch (Mode)
			{
			case ModeType.DeckSelect:
				StartCoroutine(TutorialStart (() => {}, "Deck"));
				break;
			case ModeType.EvorutionSeed:
				break;
			case ModeType.EvorutionTarget:
				StartCoroutine(TutorialStart (() => {}, "Evolution"));
				break;
			case ModeType.StrengthningTarget:
				StartCoroutine(TutorialStart (() => {}, "Strange"));
				break;
			case ModeType.StrengthningSeed:
				StartCoroutine(TutorialStart (() => {}, "StrangeSeed"));
				break;
			default:
				StartCoroutine(TutorialStart (() => {}, "Viewer"));
				break;
			}
			if (onStart != null) {
				onStart();
			}
		}

		/// <summary>
		/// Rewrites the caller's list in place rather than returning a new one, so oldClans or
		/// newClans keep their identity.
		/// </summary>
		private void UpdateClanList(List<ClanObject> clans)
		{
			// 今の三連符を更新されていないので
			currentTrinary = GetCurrentTrinary ();
			// Deck entries of the current deck number whose character matches the current trinary.
			var deck = clanDecks.GetDecks().Where (x => x.DeckNumber == clanDecks.CurrentDeckNumber && x.Character.Cid == chars[currentTrinary].Cid).ToArray ();

			var b = clans.Count ();
			// Removes the head b times, where b is the starting count, which leaves the list
			// empty.
			for (var a = 0; a < b; a++) {
				clans.Remove (clans [0]);
			}
			// With no matching entries the list is left empty, not filled with four nulls.
			if (deck.Count () == 0) {
				return;
			}
			// Slot i takes the clan of the entry whose InDeckOrder is i. A slot with no entry or a
			// missing clan adds null.
			for (int i = 0; i < 4; i++) {
				// Always adds exactly four entries, so index i is slot i. For example, entries
				// with InDeckOrder 0 and 2 give clan, null, clan, null.
				clans.Add (clanDecks.GetClanList ().FirstOrDefault (clan => deck.Any (d => d.InDeckOrder == i && d.PlayerClanUniqueId == clan.UniqueId)));
			}
		}

		private void DrawClanCount()
		{
			// The count goes on whichever tab panel is active. Panel_TAB2 is used in DeckSelect,
			// where Panel_TAB is hidden.
			var basePanel = GetPanel("Panel").FindChild("Panel_TAB");
			var basePanel2 = GetPanel("Panel").FindChild("Panel_TAB2");

			var clanList = clanDecks.GetClanList();

			var dummyPanel = basePanel.gameObject.activeSelf ? basePanel : basePanel2;

			var countText = dummyPanel.FindChild("Text_PRM").GetComponent<Text>();

			// Both numbers are capped at 9999 so they fit the label. For example, 10500 owned out
			// of 12000 allowed shows as 9999/9999.
			countText.text = string.Format("{0}/{1}", Math.Min(clanList.Count(), 9999), Math.Min(MyApplication.Instance.ClanMaxCount, 9999));
		}

		/// <summary>
		/// Icons that show InDeck, a lock, a trinary mark or the support clan become untappable and
		/// are deselected. The cancel and sell buttons are then wired for the selling state.
		/// </summary>
		public void OnSellMode()
		{
			PlaySeTag("ChangeMode");
			Mode = ModeType.SellSelect;

			GetPanel("Panel").FindChild("PANEL_TO_SellingMode").gameObject.SetActive(false);
			GetPanel("Panel").FindChild("Panel_SELL_UNDER").gameObject.SetActive(true);
			GetPanel("Panel").FindChild("BackButton").gameObject.SetActive(false);

			foreach (var ki in kuranIcons) {
				Transform inDeck = ki.transform.FindChild ("InDeck");
				if (inDeck.gameObject.activeSelf || ki.LockImage.gameObject.activeSelf) {
					ki.IconButton.interactable = false;
					ki.Selected (false);
				}
				foreach (var trinary in ki.TrinaryIcon) {
					if (trinary.gameObject.activeSelf) {
						ki.IconButton.interactable = false;
					}
				}
				// The support clan gets the same treatment as deck clans. The application's
				// support id is checked only when it is not empty.
				if (!string.IsNullOrEmpty (MyApplication.Instance.SupportClanUniqueId) &&
					ki.GetUniqueId () == MyApplication.Instance.SupportClanUniqueId) {
					ki.IconButton.interactable = false;
					ki.Selected (false);
					ki.SetVisibleSuportClan (true);
				}
			}

			// Stashes the hardware back action so that cancelling can restore it with
			// prevHardButton.
			BaseScene.StashHardButton ();

			// Local cancel action: it returns to Viewer, clears the selection and totals, and
			// makes tappable again the icons that OnSellMode switched off.
			Action OnOk = () =>{
				PlaySeTag("Cancel");
				BaseScene.prevHardButton();

				Mode = ModeType.Viewer;
				var Ok = GetPanel("Panel").FindChild("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
				Ok.GetComponent<Button> ().interactable = false;

				GetPanel("Panel").FindChild("PANEL_TO_SellingMode").gameObject.SetActive(true);
				GetPanel("Panel").FindChild("Panel_SELL_UNDER").gameObject.SetActive(false);
				GetPanel("Panel").FindChild("BackButton").gameObject.SetActive(true);

				DrawSellValue(0, 0);

				// マスクになっても大丈夫なように、見えてるないだけでActiveには変更しない
				foreach (var item in kuranIcons.Where(x => x.LockImage.gameObject.activeSelf || x.SelectedImage.gameObject.activeSelf))
				{
					item.IconButton.interactable = true;
					item.Selected(false);
				}
				foreach (var ki in kuranIcons) {
					Transform inDeck = ki.transform.FindChild ("InDeck");
					if (inDeck.gameObject.activeSelf) {
						ki.IconButton.interactable = true;
					}
					foreach (var trinary in ki.TrinaryIcon) {
						if (trinary.gameObject.activeSelf) {
							ki.IconButton.interactable = true;
						}
					}
					selectedClans.Clear ();
					if (!string.IsNullOrEmpty (MyApplication.Instance.SupportClanUniqueId) &&
						ki.GetUniqueId () == MyApplication.Instance.SupportClanUniqueId) {
						ki.IconButton.interactable = true;
					}
				}
			};

			SetButtonEvent("Panel_SELL_UNDER/PanelMask/PANEL_TO_Cancel", OnOk, false);
			BaseScene.HardButtonAction = OnOk;

			// Sums the money and clan jewel gain of every selected clan and shows a confirmation
			// with the before and after values.
			SetButtonEvent("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling", () =>
				{
					// 値段計算
					float sumValue = 0;
					var title = "選択されたサーバントクランを\n売却します。よろしいですか？\n";
					bool isSr = false;
					bool isReinforce = false;
					var sellClanJewel = 0;
					foreach (var clan in selectedClans)
					{	
						sumValue = sumValue + SumSellValue(clan);
						sellClanJewel = sellClanJewel + clan.Clan.SellClanjewel;	
						// Warning1 shows when any selected clan has rarity 3 or higher, and
						// Warning2 when any has level 2 or higher.
						if (clan.Clan.Rarity >= 3) 
						{
							isSr = true;
						}

						if (clan.Level >= 2) 
						{
							isReinforce = true;
						}
					}
					// ダイアログ
					var addition = new Dictionary<string, string>
					{
						{ "PicArea/Jewels/Before2", MyApplication.Instance.GetPlayerObject().Player.Money.ToString()},
						{ "PicArea/Jewels/After2", (MyApplication.Instance.GetPlayerObject().Player.Money + (int)sumValue).ToString()},
						{ "PicArea/Jewels/Before1", MyApplication.Instance.GetPlayerObject().Clanjewel.ToString()},
						{ "PicArea/Jewels/After1", (MyApplication.Instance.GetPlayerObject().Clanjewel + sellClanJewel).ToString()},
					};

					var g = gameObject.AddComponent<Dialog>();
					g.SetSortOrder (8);
					g.Make(Dialog.Kind.OkCancel, "Dialog_Info_Baikyaku", null, title, "DialogOpen", addition);
					g.SetGameObject("Warning1",isSr);
					g.SetGameObject("Warning2",isReinforce);

					g.SetOkEvent(() =>
					{
						PlaySeTag("UrtlaOk");

						// Sends the sale request once the dialog is confirmed.
						BuyClan();
					});

					g.SetCancelEvent(() =>
					{
						PlaySeTag("Cancel");
					});
				}, false);
		}

		/// <summary>
		/// Posts the unique ids of selectedClans to the Clan.Sell API. The request runs as a
		/// coroutine over r.GetEnumerator(), and back stays locked until the player info refresh
		/// that follows it completes.
		/// </summary>
		private void BuyClan()
		{
			List<string> ids = new List<string>();
			foreach(var x in selectedClans)
			{
				ids.Add(x.UniqueId);
			}
			var r = Belririx.Api.Net.Clan.Sell.Post (new Belririx.Api.Net.Clan.Sell.Request (ids.ToArray ()));

			// Blocks OnClose until the player info callback clears the flag.
			connectionSts = true;

			var ok = GetPanel ("Panel").FindChild ("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
			ok.GetComponent<Button> ().interactable = false;
			BaseScene.BackbuttonLock = true;
			GetPanel ("Panel").Find ("Processing").gameObject.SetActive (true);

			// Runs whether the request failed or succeeded. The player info refresh is always
			// requested, so the Processing panel and back lock are always released.
			r.SetCallback (future =>
				{
					BaseScene.prevHardButton();
					if (future.HasException) {
						Debuglogger.Log ("ClanSellPost Erorr");
					}

					// Refreshes the player's money and jewels after the sale. This happens even on
					// failure, so the UI unlocks.
					Belririx.GameServer.Instance.RetrievePlayerInfo (resp => 
						{
							connectionSts = false;
							GetPanel ("Panel").Find ("Processing").gameObject.SetActive (false);
							BaseScene.BackbuttonLock = false;
						}
					);
					// A failed sale has no clan list to read; the list stays as it was.
					if (future.HasException) return;

					var sellRes = future.Result;

					// The response's clan list replaces the local one, and the count, selection,
					// totals and icons are then rebuilt from it.
					clanDecks.UpdateClanList(sellRes.Clans);

					DrawClanCount();

					selectedClans.Clear();
					
					DrawSellValue(0, 0);

					StartCoroutine(SetupClanIcons());

				});

			StartCoroutine (r.GetEnumerator ());
		}

		/// <summary>
		/// Multiplies the master ratio and base value by 1 + (Level - 1) * 0.5. For example, ratio
		/// 2, base 100 and level 3 give 2 * 100 * 2.0 = 400, while level 1 gives 200.
		/// </summary>
		private float SumSellValue(ClanObject clan)
		{
			// ===============================================
			// 売却価格
			// 
			// 1.売却価格 = （売却倍率×基礎値）×（1＋（等級 - 1）×0.5）
			// ===============================================
			var ratio = clan.Clan.SellMoneyRatio;
			var basevalue = clan.Clan.SellBaseValue;
			var grade = (1 + (clan.Level - 1) * 0.5);
			var sum = ratio * basevalue * (float)grade;

			return sum;
		}

		private void DrawSellValue(int gold, int clanJewel){
			var panel = GetPanel ("Panel").FindChild ("Panel_SELL_UNDER/PanelMask/Panel_BOTTOM_GOLD/Panel_OUTLINE");
			var goldText = panel.FindChild ("Panel_PRM_GOLD/Text_PRM").GetComponent<Text> ();
			var jewelText = panel.FindChild ("Panel_PRM_ClanJewel/Text_PRM").GetComponent<Text> ();

			// Groups thousands with the current culture's separator; for example, 12345 shows as
			// 12,345.
			goldText.text = string.Format ("{0:#,0}", gold);
			jewelText.text = clanJewel.ToString ();
		}

		private void updateStatus()
		{
			// Both delegates are invoked without a null check.
			SetExchangeClan (clanIndex);
			setStatusValue();
		}

		/// <summary>
		/// Rebuilds the grid from scratch: old icons are destroyed, a remove icon comes first
		/// outside DeckSelect, then one icon per clan in GetClanList order, then the disabling pass
		/// runs. It yields once, so it must be started with StartCoroutine.
		/// </summary>
		private IEnumerator SetupClanIcons()
		{
			// Destroy is deferred to the end of the frame by Unity, so old children still exist
			// while the new ones are added.
			foreach (Transform child in ScrolLView.FindChild("Viewport").FindChild("Content"))
			{
				Destroy(child.gameObject);
			}

			// The remove icon is not placed in kuranIcons, so icon indices still match the clan
			// list.
			if (Mode != ModeType.DeckSelect)
				SetRemoveIcon();

			kuranIcons.Clear();
			// The disabled-icon indices name icons of the list being destroyed.
			kuranIconIndexList.Clear();
			sortCnt = 0;

			// Any earlier selection is dropped on every rebuild.
			selectedClans.Clear();

			foreach (var clan in GetClanList())
			{
				SetClanIcon(clan);
			}

			// RefreshClanList reads kuranIcons, so it runs once the new icons exist.
			RefreshClanList();

			yield return null;
		}

		/// <summary>
		/// リストの更新
		/// </summary>
		private void RefreshClanList()
		{
			// Icons disabled by the last pass are re-enabled first, or in DeckSelect all of them.
			// The pass then recomputes which icons clash with the current deck, disables those,
			// and keeps the slot's own clan tappable.
			selectIndex = -1;
			if (kuranIconIndexList.Count > 0)
			{
				SetKuranIconsActive(true);
			}
			else if (Mode == ModeType.DeckSelect)
			{
				foreach (var i in kuranIcons)
				{
					i.transform.FindChild("Panel_Curan/Image_Curan_Icon").GetComponent<Button>().interactable = true;
				}
			}

			// With no deck entries for the current character, nothing is disabled after the
			// re-enable step.
			var deck = clanDecks.GetDecks().Where (x => x.DeckNumber == clanDecks.CurrentDeckNumber && x.Character.Cid == chars[currentTrinary].Cid).ToArray ();
			var deckClanIds = new List<int> ();
			if (deck.Count () == 0) {
				return;
			}
			// Master clan ids of the four slots, skipping empty slots and clans not in the
			// filtered list.
			for (int i = 0; i < 4; i++) {
				var clan = GetClanList ().FirstOrDefault (x => deck.Any (d => d.InDeckOrder == i && d.PlayerClanUniqueId == x.UniqueId));
				if (clan != null) {
					deckClanIds.Add(clan.Clan.Id.Get());
				}
			}
			// 選択したクランのアイコンを非活性にしていく
			var deckClan = deck.FirstOrDefault (d => d.InDeckOrder == exchangeOrigin);
			// The clan in the slot being exchanged, or null if that slot is empty.
			var selectClan = clanDecks.GetClanList ().FirstOrDefault (x => deckClan != null && x.UniqueId == deckClan.PlayerClanUniqueId);
			var equalClan1 = (Func<ClanObject,int,bool>)((clan, clanId) => clan.Clan.Id.Get() == clanId);

			kuranIconIndexList.Clear();

			// Index i lines up with kuranIcons[i] because both come from GetClanList with the same
			// filter and sort.
			for (int i = 0; i < GetClanList().Count(); i++) {
				var c1 = GetClanList().ToArray()[i];
				bool trueorfalse = false;

				// 現在選択してるクランアイコンの位置を保存
				if (selectClan != null && c1.UniqueId == selectClan.UniqueId) {
					selectIndex = i;
				} else {
					// 現在編成してないアイコンのトリアドの色が現在選択してるクランのトリアドの色と同じなら処理
					for (int j = 0; j <= MyApplication.Instance.GetTrinaryCount(); j++) {
						// Loops j from 0 to GetTrinaryCount() inclusive, reading each TrinaryIcon.
						// An active mark for a trinary other than the current one disables the
						// icon.
						if (j != currentTrinary && kuranIcons[i].TrinaryIcon [j].gameObject.activeSelf) {
							trueorfalse = true;
						}
					}
					// 他のコストダウンを考慮する
					if (!trueorfalse) {
						foreach (var id in deckClanIds) {
							// Also disables a clan whose master id matches another slot's clan.
							// The exchanged slot's own master id is exempt, so a swap for the same
							// kind stays possible.
							if ((selectClan == null || id != selectClan.Clan.Id.Get()) && equalClan1 (c1, id)){
								trueorfalse = true;
							}
						}
					}
				}

				if (trueorfalse) {
					kuranIconIndexList.Add (i);
				}
			}

			// Disables every index collected above.
			SetKuranIconsActive(false);
		}

		private void SetKuranIconsActive(bool sts)
		{
			// When disabling, a currently selected icon among them loses its selection, and the
			// deck screen is told that nothing is picked.
			foreach (var num in kuranIconIndexList)
			{
				kuranIcons[num].transform.FindChild("Panel_Curan/Image_Curan_Icon").GetComponent<Button>().interactable = sts;
				if(!sts && kuranIcons[num].SelectedImage.gameObject.activeSelf){
					kuranIcons [num].Selected (sts);
					GetPanel ("Panel").FindChild ("TradeListInfo/DTapInfo").gameObject.SetActive (sts);
					selectedClan = null;
					SetSelectClanUniqueId(null);
					updateStatus();
				}
			}
			// The exchanged slot's own clan is switched back on after disabling, so tapping it can
			// commit.
			if (!sts && selectIndex != -1) {
					kuranIcons [selectIndex].transform.FindChild ("Panel_Curan/Image_Curan_Icon").GetComponent<Button> ().interactable = true;
			}
		}

		/// <summary>
		/// Builds the remove entry with a null clan. Tapping it sends null through onClickClan,
		/// which clears seed or sell selections and reports null.
		/// </summary>
		private void SetRemoveIcon()
		{
			var iconFrame = Instantiate(setting.ClanIconFrame);
			var iconFrameMenu = iconFrame.GetComponent<KuranIcon>();
			iconFrameMenu.UpdateClan((Belririx.Masterdata.Clan.Clan)null, true);
			iconFrameMenu.OnButtonClick = () => onClickClan(null);
			iconFrameMenu.IconText.text = "外す";
			var scrollRectView = ScrolLView.FindChild("Viewport").FindChild("Content");
			iconFrame.transform.SetParent(scrollRectView);
			iconFrame.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Creates one icon for a clan. Mode decides whether it is tappable, preselected and which
		/// affinity it shows; it is then tagged with deck, lock and status marks. Finally it is
		/// registered in kuranIcons and iconNumDict under the next sortCnt.
		/// </summary>
		private void SetClanIcon(ClanObject clan)
		{
			var scrollRectView = ScrolLView.FindChild("Viewport").FindChild("Content");
			var iconFrame = Instantiate(setting.ClanIconFrame);
			var isActive = true;
			var isSelected = false;
			int? trinaryNumber = null;
			var iconFrameMenu = iconFrame.GetComponent<KuranIcon>();
			iconFrameMenu.SetUniqueId(clan.UniqueId);

			switch (Mode)
			{
			case ModeType.DeckSelect:
				// The deck screen's current slot decides which clans count as free for it.
				clanIndex = GetExchangeOrigin();
				isActive = clanDecks.IsFreeClan(clan, currentTrinary, clanIndex);
				trinaryNumber = clan.Affinity(currentTrinary);
				break;
				
			case ModeType.StrengthningSeed:
				isSelected = false;
				// The target itself shows as selected but cannot be tapped, so it cannot be its
				// own seed.
				isActive = clan.UniqueId != targetClan.UniqueId;
				if (!isActive)
				{
					isSelected = true;
				}

				if (clan.InDeck (clanDecks.GetDecks().ToArray ())) {
					isActive = false;
				}

				// お気に入りはできない
				if(clan.Favorite == true)
				{
					isActive = false;
				}

				// Since SetupClanIcons empties selectedClans first, this marks nothing during a
				// normal rebuild.
				if (selectedClans.Any(s => s == clan && s != targetClan))
				{
					isSelected = true;
				}

				// お手伝いが設定されてればそちらを優先する
				if(!string.IsNullOrEmpty(MyApplication.Instance.SupportClanUniqueId)){
					// If the application has a support clan id set, only that clan is marked and
					// blocked. Otherwise the deck's support clan is marked but stays tappable.
					if (clan.UniqueId == MyApplication.Instance.SupportClanUniqueId){
						isSelected = false;
						isActive = false;
						iconFrameMenu.SetVisibleSuportClan (true);
					}
				}
				else 
				{
					if (clan.UniqueId == clanDecks.GetSupportClanUniqueId()){
						iconFrameMenu.SetVisibleSuportClan(true);
					}
				}
				break;

			case ModeType.StrengthningTarget:
				
				isSelected = false;
				if (selectedClans.Any(s7 => s7 == clan && s7 != targetClan))
				{
					isSelected = true;
					isActive = false;
				}

				if (selectedClans.Any(s7 => s7 == targetClan))
				{
					isSelected = true;
				}
				//強化先が上限だった場合はアクティブにしない
				if(clan.Level == clan.Clan.MaxLevel && clan.Limitbreak == 4)
				{
					// A clan at its master max level with Limitbreak 4 cannot be picked as a
					// strengthen target.
					isActive = false;
				}
				break;
				
			case ModeType.EvorutionTarget:
				//進化後が無い場合はアクティブにしない
				isActive = clan.Clan.EvolvedClan != null;
				// Clans with no evolved form are hidden entirely, not just greyed out.
				iconFrameMenu.gameObject.SetActive (isActive);
				//レベルが上限なら進化後を光らせるために文字の色を変える
				if (isActive && clan.Level == clan.Clan.MaxLevel) { // 進化後が無い場合は光らせない
					var text = iconFrame.transform.FindChild("Status").GetComponent<Text>();
					text.color = new Color32(255, 255, 51, 255);
					//進化素材が揃ってたら光らせる
					bool canEvo = true;
					// The Evolution marker shows only for a max-level clan whose required items
					// are all held.
					if (!CheckEvolutionItem (clan)) {
						canEvo = false;
					}
					iconFrame.transform.FindChild("Evolution").gameObject.SetActive(canEvo);
				}
				break;
				
			case ModeType.Viewer:
			case ModeType.SellSelect:
				// This icon's own lock (a favourite) and trinary marks are set below, so its clan is
				// read: such a unit, like the support clan below, takes no tap while selling, as
				// OnSellMode leaves it.
				if (clan.Favorite || clan.InDeck (clanDecks.GetDecks ().ToArray ()))
				{
					// Favourites and deck members stay tappable in Viewer, where a tap opens
					// details, but not in SellSelect.
					isActive = Mode == ModeType.Viewer;
				}
				if(!string.IsNullOrEmpty(MyApplication.Instance.SupportClanUniqueId)){
					if (clan.UniqueId == MyApplication.Instance.SupportClanUniqueId){
						isActive = Mode == ModeType.Viewer;
						iconFrameMenu.SetVisibleSuportClan (true);
					}
				}
				else 
				{
					if (clan.UniqueId == clanDecks.GetSupportClanUniqueId()){
						iconFrameMenu.SetVisibleSuportClan(true);
					}
				}
				break;
				
			}


			// deck設定
			var tris = clanDecks.GetDecks().ToArray ();
			// The InDeck marker shows if the clan is in trinary 0, 1, 2 or 3 of any deck.
			if (clan.InTrinary (tris, 0) != null || clan.InTrinary (tris, 1) != null ||
				clan.InTrinary (tris, 2) != null || clan.InTrinary (tris, 3) != null) {
				var inDeck = iconFrame.transform.FindChild ("InDeck");
				if (inDeck != null)
					inDeck.gameObject.SetActive (true);
			}

			iconFrame.GetComponent<KuranIcon>().UpdateClan(clan, isActive,trinaryNumber);

			switch (Mode)
			{
			case ModeType.Viewer:
			case ModeType.StrengthningTarget:
			case ModeType.StrengthningSeed:
			case ModeType.EvorutionTarget:
			case ModeType.SellSelect:
				// Tries trinary 0 to 3 in turn and stops at the first one that leaves a character
				// mark visible on the icon.
				for (int i = 0; i < 4; i++) {
					iconFrame.GetComponent<KuranIcon> ().SetTrinary (clan.InTrinary (clanDecks.GetDecks ().ToArray (), i));
					if (CheckTrinaryIcon (iconFrame)) {
						break;
					}
				}
				break;
			default:
				// Remaining modes (DeckSelect, SelectHelper, EvorutionSeed, Sort) pass
				// CurrentDeckNumber to InTrinary instead.
				iconFrame.GetComponent<KuranIcon> ().SetTrinary (clan.InTrinary (clanDecks.GetDecks ().ToArray (), clanDecks.CurrentDeckNumber));
				break;
			}


			var clanImage = iconFrame.transform.FindChild("Image");
			var isLock = iconFrame.transform.FindChild("Lock");

			var statusText = iconFrame.transform.FindChild("Status").GetComponent<Text>();
			var selectImage = iconFrame.transform.FindChild("Selected");
			var rank = iconFrame.transform.FindChild("Panel_Curan/Image_Curan_Rank");
			// The status text replaces the rank image except under the two rarity sorts, for which
			// CheckIconData returns false.
			var showsStatus = CheckIconData(statusText, clan);

			var clanGeneId = iconFrame.transform.FindChild("InDeck/Text").GetComponent<Text>();

			statusText.gameObject.SetActive(showsStatus);
			rank.gameObject.SetActive(!showsStatus);

			// The unique id is stored in a hidden text label, which is how ChangeLockImage finds
			// the icon again.
			clanGeneId.text = clan.UniqueId;
			isLock.gameObject.SetActive(clan.Favorite);
			// 必要かどうかはわからない
			iconFrame.transform.SetParent(scrollRectView);
			selectImage.gameObject.SetActive(isSelected);
			iconFrame.transform.localScale = Vector3.one;
			clanImage.localScale = Vector3.one;
			isLock.localScale = Vector3.one;

			kuranIcons.Add(iconFrame.GetComponent<KuranIcon>());
			// Records the icon's position. Taps and favourite changes use it to reach the right
			// entry in kuranIcons.
			iconNumDict[clan] = sortCnt;
			sortCnt++;

			// The lambda captures this icon's clan and lock transform, so each icon reports its
			// own clan.
			iconFrame.GetComponent<KuranIcon>().OnButtonClick = () => onClickClan(clan, isLock);
			iconFrame.GetComponent<KuranIcon>().OnButtonLongClick = () => onLongClickClan(clan, isLock);
			if (selectedClans.Count > 1) {
				GetPanel ("Panel").FindChild ("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON").GetComponent<Button> ().interactable = true;
			}
		}

		/// <summary>
		/// Shows or hides the lock image on every icon whose stored unique id equals the clan's.
		/// </summary>
		public void ChangeLockImage(ClanObject clan, bool drawSts)
		{
			foreach (var s in kuranIcons) {
				if (clan.UniqueId == s.transform.FindChild ("InDeck/Text").GetComponent<Text> ().text) {
					s.LockImage.gameObject.SetActive (drawSts);
				}
			}
		}
		
		/// <summary>
		/// True if any of the five character mark images under Panel_Curan is active on the icon.
		/// </summary>
		private bool CheckTrinaryIcon(GameObject iconFrame)
		{
			var trinaryIcon = iconFrame.transform.FindChild("Panel_Curan");
			if (trinaryIcon.FindChild ("Image_Tsubame").gameObject.activeSelf) {
				return true;
			}
			if (trinaryIcon.FindChild ("Image_Ayame").gameObject.activeSelf) {
				return true;
			}
			if (trinaryIcon.FindChild ("Image_Gabriella").gameObject.activeSelf) {
				return true;
			}
			if (trinaryIcon.FindChild ("Image_Miyabi").gameObject.activeSelf) {
				return true;
			}
			if (trinaryIcon.FindChild ("Image_Kagura").gameObject.activeSelf) {
				return true;
			}
			return false;
		}

		private bool CheckEvolutionItem(ClanObject clan)
		{
			bool can = true;
			// Checks every required item row for this clan's master entry. Rows with no match
			// leave the result true, and one short row makes it false.
			foreach (var ni in Belririx.Masterdata.Clan.EvolutionNeedItem.All().Where(ni => ni.Clan == clan.Clan)) {
				Belririx.Masterdata.Item.Item itemimage = Belririx.Masterdata.Item.Item.Get(TaggedInt32<Belririx.Masterdata.Item.ItemTag>.Make(ni.NeedEvolutionItem.Id.Get()));
				// Adds up all stacks of the needed item. For example, stacks of 2 and 1 against a
				// need of 4 give 3, which is less than 4, so the result is false.
				var n = MyApplication.Instance.GetPlayerItemList().Sum(i => {
					if(i.Item != itemimage){
					return 0;
					}
					return i.Quantity;
				});
				if (ni.Value > n) {
					can = false;
				}

			}
			return can;
		}

		private bool CheckIconData(Text stsTxt, ClanObject clan)
		{
			// Stat sorts write that stat into the text. Rarity sorts return false without writing,
			// and every other sort falls through to a level/max text such as 12/40.
			switch(sortKind){
			case CuranSortWindow.ClanSortType.Atk:
				stsTxt.text = clan.Attack.ToString();
				return true;
			case CuranSortWindow.ClanSortType.Def:
				stsTxt.text = clan.Defense.ToString();
				return true;
			case CuranSortWindow.ClanSortType.Energy:
				stsTxt.text = clan.Energy.ToString();
				return true;
			case CuranSortWindow.ClanSortType.Heal:
				stsTxt.text = clan.Heal.ToString();
				return true;
			case CuranSortWindow.ClanSortType.Dex:
				stsTxt.text = clan.Dex.ToString();
				return true;
			case CuranSortWindow.ClanSortType.Hp:
				stsTxt.text = clan.Hp.ToString();
				return true;
			case CuranSortWindow.ClanSortType.HighLevel:
				break;
			case CuranSortWindow.ClanSortType.LowLevel:
				break;
			case CuranSortWindow.ClanSortType.HighRarity:
				return false;
			case CuranSortWindow.ClanSortType.LowRarity:
				return false;
			case CuranSortWindow.ClanSortType.IdFirst:
				break;
			case CuranSortWindow.ClanSortType.IdLast:
				break;
			case CuranSortWindow.ClanSortType.NewGet:
				break;
			case CuranSortWindow.ClanSortType.OldGet:
				break;
			default:
				break;
			}
			stsTxt.text = string.Format("{0}/{1}", clan.Level, clan.Clan.MaxLevel);
			return true;
		}

		//tapListener

		private void onLongClickClan(ClanObject clanObject, Transform isLock = null)
		{
			// A detail window opened by a long press blocks further ones until its close event
			// clears the flag.
			if (longClickProcess) { return; }
			longClickProcess = true;

			var clan = clanObject;
			var wsInfo = this.gameObject.AddComponent<ClanDetailWindow>();
			wsInfo.SetClanObject(clan);
			// On close the lock icon is synced with whatever favourite state the detail window
			// left.
			wsInfo.SetCloseEvent(() => { if (isLock != null) { isLock.gameObject.SetActive (clan.Favorite); } longClickProcess = false; });
			// Marking a clan as favourite deselects its icon and, in sell or seed mode, makes it
			// untappable. If it was selected, it leaves selectedClans and the sell totals are
			// recomputed without it.
			wsInfo.onChangeFavorite = (bool isOn) => {
				clan.Favorite = isOn;
				var num = iconNumDict[clan];
				kuranIcons[num].Selected(false);
				if (Mode == ModeType.SellSelect  || Mode == ModeType.StrengthningSeed) {
					kuranIcons[num].IconButton.interactable = !isOn;
				}

				if (selectedClans.Any (s => s == clan)) {
					selectedClans.Remove (clan);
					kuranIcons [iconNumDict [clan]].Selected (false);
					kuranIcons [iconNumDict [clan]].IconButton.interactable = false;
					if (Mode == ModeType.SellSelect && selectedClans.Count() < 1) {
					var Ok = GetPanel ("Panel").FindChild ("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
					Ok.GetComponent<Button> ().interactable = false;
					}
					float sumValue = 0;
					var sellClanJewel = 0;
					foreach (var ci in selectedClans) {	
						sumValue = sumValue + SumSellValue (ci);
						sellClanJewel = sellClanJewel + ci.Clan.SellClanjewel;	
					}
					DrawSellValue ((int)sumValue, sellClanJewel);
				}
			};
		}

		/// <summary>
		/// Routes a tap by Mode. Deck picks are single and repeat taps commit; target modes commit
		/// at once; seed and sell modes toggle membership and redraw the totals; helper mode
		/// forwards the clan. Any other mode opens the detail window, as a long press does.
		/// </summary>
		private void onClickClan(ClanObject clanObject, Transform isLock = null)
		{
			ClanObject clan = clanObject;
			PlaySeTag("ClickCuran");
			print ("OnClickClan:" + (clan == null ? "NULL" : clan.ToString ()));

			if (Mode == ModeType.DeckSelect) {
				// You are not able to select same clan. If you touch the clan, then go back to deck edit page.
				if(clan == selectedClan){
					// Tapping the already chosen clan commits it through OnOk.
					OnOk ();
					return;
				}
				// DeckSelect builds no remove icon, so the clan here always comes from an icon
				// registered in iconNumDict.
				var a = iconNumDict [clan];
				foreach (var ki in kuranIcons) {
					ki.Selected (false);
					ki.SelectedImage.gameObject.SetActive (false);
				}
				if (OnClickDeckSelectClan != null){
					OnClickDeckSelectClan ();
				}
				selectedClan = clan;
				SetSelectClanUniqueId (clan.UniqueId);
				kuranIcons [a].Selected (true);
				kuranIcons [a].SelectedImage.gameObject.SetActive (true);
				GetPanel ("Panel").FindChild ("TradeListInfo/DTapInfo").gameObject.SetActive (true);
				UpdateTrinaryStatus ();
				updateStatus ();
				return;
			}

			// A target choice is committed at once, and selectedClans then holds the target.
			if (Mode == ModeType.StrengthningTarget || Mode == ModeType.EvorutionTarget)
			{
				selectedClan = clan;
				selectedClans.Add(clan);
				OnOk();
				return;
			}

			if (Mode == ModeType.StrengthningSeed || Mode == ModeType.SellSelect)
			{
				// 素材として選択出来る数の上限
				var count = 6;

				// Sell mode uses a bound of 9 on the current count; seed mode uses 6.
				if (Mode == ModeType.SellSelect) {
					count = 9;
				}
				// 決定できるように設定
				if(Mode == ModeType.StrengthningSeed){
					GetPanel("Panel").FindChild("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON").GetComponent<Button>().interactable = true;
				}
				if(Mode == ModeType.SellSelect){
					GetPanel("Panel").FindChild("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling").GetComponent<Button>().interactable = true;
				}

				// Tapping a selected clan removes it. In sell mode both buttons switch off when
				// none remain, and in seed mode when one or none remains.
				if (selectedClans.Any(s => s == clan))
				{
					selectedClans.Remove(clan);
					kuranIcons[iconNumDict[clan]].Selected(false);
					//選択数が1
					if ((Mode == ModeType.SellSelect && selectedClans.Count() < 1) || (Mode == ModeType.StrengthningSeed && selectedClans.Count() <= 1)) {
						GetPanel("Panel").FindChild("PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON").GetComponent<Button>().interactable = false;
						var Ok = GetPanel("Panel").FindChild("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
						Ok.GetComponent<Button> ().interactable = false;
					}
				}
				else
				{
					selectedClan = clan;
					if (clan == null)
					{
						// The null case comes from the remove icon: all selections are cleared and
						// null is reported to the caller.
						foreach (var ci in selectedClans)
						{	kuranIcons[iconNumDict[ci]].Selected(false);}
						selectedClans.Clear();
						OnClickClan(null); // 無し選択の時はやる
					}
					else if (selectedClans.Count() <= count)
					{
						selectedClans.Add(clan);
						kuranIcons[iconNumDict[selectedClan]].Selected(true);
					}
				}

				var Ok1 = GetPanel ("Panel").FindChild ("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling").GetComponent<Button>();
				// The sell button follows whether any icon still shows as selected, so it switches
				// off after the last deselection.
				if (kuranIcons.Where(x => x.SelectedImage.gameObject.activeSelf == true).Count() == 0) {
					Ok1.GetComponent<Button> ().interactable = false;
				} else {
					Ok1.GetComponent<Button> ().interactable = true;
				}

				// Recomputes the totals from the whole selection on every tap, not incrementally.
				float sumValue = 0;
				var sellClanJewel = 0;
				foreach (var ci in selectedClans) {
					// ===============================================
					// 売却価格
					// 
					// 1.売却価格 = （売却倍率×基礎値）×（1＋（等級 - 1）×0.5）
					// ===============================================
					sumValue = sumValue + SumSellValue(ci);
					sellClanJewel = sellClanJewel + ci.Clan.SellClanjewel;	
				}
				DrawSellValue((int)sumValue, sellClanJewel);
				return;
			}

			// Helper mode reports the clan straight away and does not track a selection.
			if (Mode == ModeType.SelectHelper)
			{
				if (OnClickClan != null){
					OnClickClan(clan);
				}
				return;
			}
			// Remaining modes open the detail window, the same as a long press.
			onLongClickClan(clan, isLock);
			return;
		}

		/// <summary>
		/// Commits selectedClan to the caller. In seed mode, favourites are first stripped and the
		/// selection is reported. In deck mode the deck, status and list are then refreshed, and
		/// newClans is refilled for the complete button.
		/// </summary>
		private void OnOk()
		{
			// Without an OnClickClan handler nothing is committed.
			if (OnClickClan == null) { return; }

			// A seed commit with nothing picked reports null.
			if (Mode == ModeType.StrengthningSeed && selectedClan == null) {
				OnClickClan(null);
				return;
			}
				
			if (selectedClan == null) { return; }
			// 外すがある場合はスロットが生まれます
			if (EraseClanSelected != null)
				EraseClanSelected ();

			if (Mode == ModeType.StrengthningSeed){
				CheckStrengthningSeedLock ();
				//強化素材の場合はここで即座にダイアログを出すので,OnCloseはしない
			}else{
				OnClickClan(selectedClan);
			}

			if (Mode == ModeType.DeckSelect){
				UpdateTrinaryStatus ();
				updateStatus ();
				SetClanDeck (clanDecks);
				ListUpdate();
				// newClans now holds the four slot clans after the exchange.
				UpdateClanList (newClans);

				if (OnClickOption != null){
					OnClickOption();
				}
			}
		}

		/// <summary>
		/// Closes the window unless a sale is still in flight. Deck mode clears the selection and
		/// restores the display kind; seed mode reports the current seeds once more before closing.
		/// </summary>
		private void OnClose()
		{
			if(connectionSts){
				return;
			}
			BaseScene.prevHardButton();
			if (Mode == ModeType.DeckSelect) {
				EraseClanSelected ();
				ChangeDisplayKind (1);
				if (onClose != null) {
					onClose ();
				}
			}
			if (Mode == ModeType.StrengthningSeed){
				CheckStrengthningSeedLock ();
			}
			PlaySeTag ("Cancel");
			Close();

			if (OnCloseWindow != null){
				OnCloseWindow();
			}
		}

		/// <summary>
		/// お気に入りの素材はここではずしておかないと、Target側にもそれが含まれてしまいます
		/// </summary>
		private void CheckStrengthningSeedLock()
		{
			// Favourites are dropped from the seed list, and selectedClan is reported to the
			// caller.
			selectedClans.RemoveAll(x => x.Favorite);
			OnClickClan(selectedClan);
		}


		/// <summary>
		/// フィルターしてソートしてくクランリスト
		/// </summary>
		/// <returns>The clan list.</returns>
		public IOrderedEnumerable<ClanObject> GetClanList()
		{
			// Keeps a clan only if every filter whose flag is on accepts it; with all flags off
			// every owned clan passes. The result is then ordered by sortKind.
			IOrderedEnumerable<ClanObject> clans = null;
			var playerClanList = clanDecks.GetClanList ();

			var filteredClanList =  playerClanList.Where( c =>
				{
					// Only kinds that have an entry in filterKindList are tested, so a flag with
					// no predicate filters nothing.
					foreach (var kv in filterKindList.Where(kl => filterList[(int)kl.Key]).Select(kl => kl.Value))
					{
						if (!kv(c)) { return false; }
					}
					return true;
				}).ToList();
			
			clans = curanSort (filteredClanList);

			return clans;
		}

		/// <summary>
		/// クラン配列を渡してソートして渡します
		/// </summary>
		/// <returns>ソート済みクラン配列</returns>
		/// <param name="filterdlist">Filterdlist.</param>
		private IOrderedEnumerable<ClanObject> curanSort(List<ClanObject> filterdlist)
		{
			// Stat sorts run highest first. Level, rarity, id and acquisition time each have both
			// directions, and an unknown kind falls back to oldest first. LINQ ordering is stable,
			// so ties keep the order of clanDecks.GetClanList().
			switch (sortKind)
			{
			case CuranSortWindow.ClanSortType.Atk:
				return filterdlist.OrderByDescending(a => a.Attack);
			case CuranSortWindow.ClanSortType.Def:
				return filterdlist.OrderByDescending(a => a.Defense);
			case CuranSortWindow.ClanSortType.Dex:
				return filterdlist.OrderByDescending(a => a.Dex);
			case CuranSortWindow.ClanSortType.Energy:
				return filterdlist.OrderByDescending(a => a.Energy);
			case CuranSortWindow.ClanSortType.Heal:
				return filterdlist.OrderByDescending(a => a.Heal);
			case CuranSortWindow.ClanSortType.HighLevel:
				return filterdlist.OrderByDescending(a => a.Level);
			case CuranSortWindow.ClanSortType.LowLevel:
				return filterdlist.OrderBy(a => a.Level);
			case CuranSortWindow.ClanSortType.HighRarity:
				return filterdlist.OrderByDescending(a => a.Clan.Rarity);
			case CuranSortWindow.ClanSortType.LowRarity:
				return filterdlist.OrderBy(a => a.Clan.Rarity);
			case CuranSortWindow.ClanSortType.Hp:
				return filterdlist.OrderByDescending(a => a.Hp);
			case CuranSortWindow.ClanSortType.IdFirst:
				return filterdlist.OrderBy(a => a.Clan.Id.Get());
			case CuranSortWindow.ClanSortType.IdLast:
				return filterdlist.OrderByDescending(a => a.Clan.Id.Get());
			case CuranSortWindow.ClanSortType.NewGet:
				return filterdlist.OrderByDescending(a => a.CreatedAt);
			case CuranSortWindow.ClanSortType.OldGet:
				return filterdlist.OrderBy(a => a.CreatedAt);
			default:
				return filterdlist.OrderBy(a => a.CreatedAt);
			}
		}

		/// <summary>
		/// Assigned from the sort window's callback; the ordering itself comes from sortKind in
		/// curanSort.
		/// </summary>
		private Func<ClanObject, ClanObject, int> SortCompere;

		/// <summary>
		/// ソートプレハブの親WindowのStart()オーバーライドで呼び出してソートプレハブの設定を行っています。
		/// </summary>
		public void OnSort()
		{
			//選択したいものの企画によってソート初期値が異なる
			CuranSortWindow.ClanSortType defaultSortKind = CuranSortWindow.ClanSortType.HighLevel;
			// Sets up the sort window with HighLevel as the default kind. The callback adopts the
			// chosen sort and rebuilds the icons.
			var window = new CommonWindow.CuranSortWindow();
			window.OnSortButton(filterList, filterKindList, sortKindNameDict, () => {
				// ソートの更新
				SortCompere = window.SortCompere;
				sortKind = window.sortKind;
				// リストの更新
				StartCoroutine (SetupClanIcons());
				// ボタンのテキスト変更
				var sbut = GetPanel("Panel").FindChild("SortButton").gameObject.transform;
				if (!sbut.gameObject.activeSelf)
				{
					sbut = GetPanel("Panel").FindChild("SortButton2").gameObject.transform;
				}
			}, defaultSortKind, true, Mode);
		}

		/// <summary>
		/// Opening the sort window drops any sell selection and totals, and in deck mode the
		/// current pick. The window's callback later rebuilds the icons under the new sort and
		/// relabels the visible sort button.
		/// </summary>
		private void OnClickSortButton()
		{
			// ソートボタンの挙動がNGというためいったんここでSE追加?
			PlaySeTag("OpenCuranSort");
			var ok = GetPanel ("Panel").FindChild ("Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
			ok.GetComponent<Button> ().interactable = false;
			DrawSellValue (0, 0);
			// Cleared here because the rebuild that follows would discard the selected icons
			// anyway.
			selectedClans.Clear ();

			if (Mode == ModeType.DeckSelect) {
				GetPanel ("Panel").FindChild ("TradeListInfo/DTapInfo").gameObject.SetActive (false);
				if (SetSelectClanUniqueId != null) {
					SetSelectClanUniqueId (string.Empty);
				}
				if (setStatusValue != null) {
					setStatusValue ();
				}
			}

			var window2 = gameObject.AddComponent<CommonWindow.CuranSortWindow>();
			window2.OnStartHook = () =>
				window2.Make(filterList, filterKindList, sortKindNameDict, () => {
					// ソートの更新
					SortCompere = window2.SortCompere;
					sortKind = window2.sortKind;
					// リストの更新
					iconNumDict.Clear();
					StartCoroutine (SetupClanIcons());
					// ボタンのテキスト変更
					var sbut = GetPanel("Panel").FindChild("SortButton").gameObject.transform;
					if (!sbut.gameObject.activeSelf)
					{
						sbut = GetPanel("Panel").FindChild("SortButton2").gameObject.transform;
					}
					if (sbut.gameObject.activeSelf)
					{
						sbut.FindChild("Text").GetComponent<Text>().text = sortKindNameDict[sortKind];
					}
				}, Mode);
		}
	}
}
