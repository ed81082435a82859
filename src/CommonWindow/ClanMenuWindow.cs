/*
 * Runs the clan menu screen. On start it waits for the clan deck data to load, then wires the main
 * menu buttons, builds one toggle per trinary and four clan bars per trinary, and shows the
 * current trinary's deck. Shared state (currentTrinary, exchangeOrigin, selectClanUid, displayKind
 * and the clanDecks instance) is handed to the child deck and list windows as delegates, so those
 * windows drive the stat previews and bar updates here. Redrawing goes through the updateClanList
 * coroutine, which waits for both the deck data and the bar views before filling bars and stats. A
 * tutorial number read at start blocks most buttons until it reaches 10.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI;
using Entity;
using Belririx;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Gacha;
using Belririx.Masterdata.Item;
using Belririx.Api.Net;
using Belririx.Api.Models.Clan;

namespace CommonWindow
{

	internal class ClanMenuWindow : Window
	{
		/// <summary>
		/// Chooses what a clan bar click does in OnClickClan and whether OnTrinaryChanged shows the
		/// parameter area. Child windows set it through ChangeDisplayKind, which casts an int, so
		/// member order matters.
		/// </summary>
		public enum DisplayKind
		{
			Menu,
			Deck,
			List
		}
		/// <summary>
		/// The int value of each member indexes tnames, trinaryName, charas, clanTab and the
		/// four-bar block in clanBars. The member names are also used through ToString as child
		/// object names under TrinaryList, so renaming a member breaks those lookups.
		/// </summary>
		public enum Trinaries
		{
			Tsubame,
			Ayami,
			Gabriella,
			Miyabi,
			Kagura
		}

		/// <summary>
		/// Root transform of each trinary's tab, indexed by trinary number and filled in initDeck.
		/// The cost header and status texts are found under it.
		/// </summary>
		private Transform[] clanTab = new Transform[5];
		/// <summary>
		/// Deck and owned-clan data shared with child windows. A child window may swap the instance
		/// through SetClanDeck, so every method reads the field at the time it runs instead of
		/// keeping its own copy.
		/// </summary>
		private ClanDecks clanDecks = new ClanDecks();
		public GrandMenu GrandMenu;
		public Action              OnClickOption;
		private Action             onClickMenu;
		private Action             onClickClan;
		private ClanMenuSetting    setting;
		private PointGachaWindow   pointGachaWindow;
		private ClanGachaWindow    clanGachaWindow;
		private ShopWindow         shopWindow;
		private ClanWeaponListWindow clanListWindow;
		private GachaSceneBehaviour scene;
		private GachaShop            gachaShop = new GachaShop();
		/// <summary>
		/// The three fields below stay zero until the RetrievePlayerInfo reply in playerDataUpdate
		/// arrives. GetJewelNum adds the free and paid jewel counts.
		/// </summary>
		private int  freeJewel;
		private int  paidJewel;
		private int  clanPoint;
		private bool isHome = true;

		/// <summary>
		/// While true, checkDeckCost runs its one check and then clears the flag, so the cost
		/// warning appears only once per window instance.
		/// </summary>
		public bool firstView = true;
		/// <summary>
		/// Cleared when a Deck-mode bar click opens the clan list and set again by that list's
		/// close callback, so a second list window cannot open on top of the first.
		/// </summary>
		private bool isControl = true;

		/// <summary>
		/// Set by UpdateTrinaryStatus for the current trinary only. Child windows read it through
		/// CheckCostOver.
		/// </summary>
		private bool costOver;
		private Trinaries currentTrinary;
		private Character[] charas;
		/// <summary>
		/// Unique id of the candidate clan chosen in the list window. Null means no candidate, and
		/// every preview diff is then zero.
		/// </summary>
		private string selectClanUid;

		/// <summary>
		/// Tutorial progress captured once in OnStartCorutine. Values below 10 make most handlers
		/// return early, while OnClickClanDeck reads the flag again when called.
		/// </summary>
		private int nowTutorialNo;

		public DisplayKind displayKind;

		private bool deckViewInitialized = false;
		/// <summary>
		/// Five trinaries times four slots. A bar's index is trinary * 4 + slot.
		/// </summary>
		private Transform[] clanBars = new Transform[20];
		/// <summary>
		/// Scene object names of the per-trinary panels, indexed by trinary number.
		/// </summary>
		private string[] tnames =
		{
			"CuranFormation_TSUBAME",
			"CuranFormation_AYAMI",
			"CuranFormation_Gabriella",
			"CuranFormation_Miyabi",
			"CuranFormation_Kagura"
		};
		/// <summary>
		/// Display names used in the cost-over dialog, in the same order as Trinaries.
		/// </summary>
		private List<string> trinaryName = new List<string>()
		{
			"つばめ",
			"アーヤ",
			"ガブリエラ",
			"みやび",
			"神楽"
		};

		/// <summary>
		/// Reported to the tutorial system by tutorialReady. The first flag is set once the deck
		/// data has loaded, and the second when the deck window closes.
		/// </summary>
		private bool curanMenuButtonReady01 = false;
		private bool curanMenuButtonReady02 = false;
		private bool curanMenuButtonReady04 = false;
		/// <summary>
		/// Keeps at most one clan detail window open at a time. Each detail window's close event
		/// clears it, as does a failed clan lookup.
		/// </summary>
		private bool longClickProcess;
		private int selectedClanSlot;
		/// <summary>
		/// Slot 0 to 3 within the current trinary that is being replaced. Stat previews and deck
		/// writes read it.
		/// </summary>
		private int exchangeOrigin;
		private int exchangeClan;
		private ClanDeckWindow clandeckWindow;
		private bool transition;

		/// <summary>
		/// Following:
		/// 0:Tsubame
		/// 1:Ayami
		/// 2:Gabriella
		/// 3:Miyabi
		/// 4:Kagura
		/// </summary>
		/// <value>The force current trinary.</value>
		public static int forceCurrentTrinary = -1;
		private Character[] GetCharas() { return charas; }

		/// <summary>
		/// ウィンドウ名取得
		/// </summary>
		/// <returns>ウィンドウ名</returns>
		public override string GetWindowName()
		{
			return "Curan/CuranMenuCanvas";
		}

		/// <summary>
		/// 起動
		/// </summary>
		protected override IEnumerator OnStartCorutine()
		{
			// Captured before any button is wired, so every gate in Initialize compares against
			// this value.
			this.nowTutorialNo = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);
			System.GC.Collect();

			//明示的にメニューを表示
			GameObject gmcanvas = GameObject.Find("GrandMenuCanvas");
			// The menu bar is found by object name and hidden during loading, then shown again in
			// Initialize.
			if (gmcanvas != null)
			{
				GrandMenu = gmcanvas.GetComponent<GrandMenu>();
			}
			//メニューを表示しない
			if (GrandMenu != null)
			{
				GrandMenu.Show(false);
			}

			// Waits for the deck data coroutine to finish before any button or bar is built,
			// because every handler checks or reads clanDecks.
			yield return this.clanDecks.Initialize(null);
			this.curanMenuButtonReady01 = true;

			this.Initialize();
		}

		/// <summary>
		/// Initialize
		/// </summary>
		void Initialize()
		{
			//パネルを表示
			this.GetPanel("Panel").gameObject.SetActive(true);

			//明示的にメニューを表示
			if (GrandMenu != null)
			{
				GrandMenu.Show(true);
			}
			// Indexed by trinary number in UpdateClanBar and DrawClanList to find the character
			// that owns a deck entry.
			this.charas = Character.All();

			this.setting = GetWindowComponent<ClanMenuSetting>();
			this.scene = GameObject.Find("SceneBehaviour").GetComponent<GachaSceneBehaviour>();

			var fc = GameObject.Find("FixingObjectCanvas/HomeBarImage");
			if (fc != null)
			{
				fc.SetActive(false);
			}

			var sta = new AuthOperate();
			sta.LoadState(string.Empty);
			// When arriving from battle setup, the hard-button state is left as it is and the flag
			// is cleared, so the next normal entry resets it.
			if (BattleSetupSceneBehaviour.GotoCuranMenufromBattleSetup == false)
			{
				BaseScene.ResetHardButton();
				BaseScene.HardButtonAction = null;
				BaseScene.HardButtonDefaultAction = true;
			}
			else
			{
				BattleSetupSceneBehaviour.GotoCuranMenufromBattleSetup = false;
			}
			// クランボタンを押した時の処理
			SetButtonEvent("Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_curanlist", () =>
			{
				// Tutorial gate: the button does nothing before tutorial 10.
				if (this.nowTutorialNo < 10) return;
				if (clanDecks.Initialized)
				{
					OnClickClanWeaponList();
				}
			});

			// 編成ボタンを押した時の処理
			SetButtonEvent("Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_hensei", () =>
			{
				if (clanDecks.Initialized)
				{
					//	編成チュートリアルではここには入らない
					//  クラン強化チュートリアルからはここに入る
					if (nowTutorialNo == 8 || (nowTutorialNo >= 10))
					{
						OnClickClanDeck();
					}
				}
			});

			// 強化ボタンを押した時の処理
			SetButtonEvent("Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_strengthning", () =>
			{
				if (this.nowTutorialNo < 10) return;
				PlaySeTag("CuranMenuButton");
				System.GC.Collect();
				if (clanDecks.Initialized)
				{
					// Opens the strengthening window as a modal and hides this panel and the menu
					// bar. Once the window has started, the background, the loading indicator and
					// the scene canvas are hidden as well. The close handler restores them in
					// reverse and redraws the bars from clanDecks.
					var window = GetSceneBehaviour<BaseScene>().AddModalWindow<ClanStrengthningWindow>();
					var canvas = GameObject.Find("Canvas");
					window.isStrengthing = true;
					window.clanDecks = clanDecks;
					window.OnStartHook = () => { };
					window.OnStartedHook = () => { };
					this.GetPanel("Panel").gameObject.SetActive(false);
					GrandMenu.Show(false);
					window.OnStartedHook = () =>
					{
						GetPanel("Panel").parent.Find("Background").gameObject.SetActive(false);
						GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>().loadingStandard.SetActive(false);
						canvas.SetActive(false);
					};
					window.OnCloseWindow = () =>
					{
						StartCoroutine(updateClanList());
						GetPanel("Panel").parent.Find("Background").gameObject.SetActive(true);
						GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>().loadingStandard.SetActive(true);
						canvas.SetActive(true);
						this.GetPanel("Panel").gameObject.SetActive(true);
						GrandMenu.Show(true);
					};
				}
			});

			// 進化
			SetButtonEvent("Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_evolution", () =>
			{
				if (this.nowTutorialNo < 10) return;
				var canvas = GameObject.Find("Canvas");
				PlaySeTag("CuranMenuButton");
				if (clanDecks.Initialized)
				{
					// Evolution is added as a component on this object, not as a modal. Its close
					// handler also calls checkDeckCost, which does nothing after the first view.
					var window = this.gameObject.AddComponent<ClanEvolutionWindow>();
					window.isStrengthing = false;
					window.clanDecks = clanDecks;
					this.GetPanel("Panel").gameObject.SetActive(false);
					GrandMenu.Show(false);
					window.OnStartedHook = () =>
					{
						GetPanel("Panel").parent.Find("Background").gameObject.SetActive(false);
						GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>().loadingStandard.SetActive(false);
						canvas.SetActive(false);
					};
					window.OnCloseWindow = () =>
					{
						GetPanel("Panel").parent.Find("Background").gameObject.SetActive(true);
						GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>().loadingStandard.SetActive(true);
						canvas.SetActive(true);
						StartCoroutine(updateClanList());
						this.GetPanel("Panel").gameObject.SetActive(true);
						GrandMenu.Show(true);
						checkDeckCost();
					};
				}
			});

			//トリガー伝授
			SetButtonEvent("Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_curanboost", () =>
			{
				gotoCuranBoost( ); 
			});

			//現在トリナリーの表示切替
			if (forceCurrentTrinary == -1)
			{
				currentTrinary = (Trinaries)MyApplication.Instance.GetCurrentTrinaryIndex();
			}
			else
			{
				currentTrinary = (Trinaries)forceCurrentTrinary;
				forceCurrentTrinary = -1;
			}
			// Must run after currentTrinary is set, because initDeck passes it to
			// OnTrinaryChanged.
			StartCoroutine(initDeck());
		}
		
		/// <summary>
		/// CuranBoost起動 
		/// </summary>
		void  gotoCuranBoost( bool tutorial= false ) {
			if (! tutorial) { 
				if (this.nowTutorialNo < 10)
					return;
			}
			PlaySeTag("CuranMenuButton");
			// Saving the trinary in forceCurrentTrinary makes the next open of this menu come back
			// to the same trinary.
			MyApplication.Instance.SetBoostTrinaryIndex( (int)currentTrinary );
			forceCurrentTrinary = (int)currentTrinary;
			GameObject obj;
			obj = (GameObject)Resources.Load("UI/CuranBoost/CB_TopBar_Canvas");
			var cbtop = GameObject.Instantiate(obj);
			cbtop.transform.SetParent(this.GetPanel("Panel"));
			cbtop.transform.localScale = Vector3.one;
			obj = (GameObject)Resources.Load("UI/CuranBoost/CB_Main_Canvas");
			var cbmain = GameObject.Instantiate(obj);
			cbmain.transform.SetParent(this.GetPanel("Panel"));
			cbmain.transform.localScale = Vector3.one;
			cbmain.transform.Find("Panel").gameObject.SetActive(false);
			obj = (GameObject)Resources.Load("UI/CuranBoost/CB_Menu_Canvas");
			var cbmenu = GameObject.Instantiate(obj);
			cbmenu.transform.SetParent(this.GetPanel("Panel"));
			cbmenu.transform.localScale = Vector3.one;
			var window = cbmenu.GetComponent<CB_Menu_Canvas>();
			window.TopbarCanvas = cbtop.transform;
			window.MainCanvas = cbmain.transform;
			window.MenuCanvas = cbmenu.transform;
			window.setUp();
			GrandMenu.Show(false);
			window.OnCloseWindow = () =>
			{
				window.Close();
				window = null;
				GameObject.Destroy(cbtop);
				GameObject.Destroy(cbmain);
				GameObject.Destroy( cbmenu );
				this.GetPanel("Panel").gameObject.SetActive(true);
				GrandMenu.Show(true);
			};

		}

		/// <summary>
		/// クランデッキ初期化
		/// </summary>
		IEnumerator initDeck()
		{
			//トリナリーボタン作成
			foreach (Trinaries tri in Enum.GetValues(typeof(Trinaries)))
			{
				// The Kagura toggle is made only when five trinaries are reported. The other four
				// toggles are always made.
				if (MyApplication.Instance.GetTrinaryCount() < 5 && tri == Trinaries.Kagura)
					continue;

				//Kaguraの取得状態に応じて有効化
				makeTriButton(tri);
            }
			// This starts updateClanList, which waits for deckViewInitialized. The bars are
			// therefore drawn only after the loops below have finished.
			OnTrinaryChanged((int)currentTrinary);

			// Four trinaries have bars, five once Kagura's button is made above.
			int barTrinaries = MyApplication.Instance.GetTrinaryCount() < 5 ? 4 : 5;
			//パネル作成
			for (int t = 0; t < barTrinaries; t++)
			{
				// Each tab's bar container. Four bar instances are placed in it per trinary, in
				// slot order.
				var content = this.GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/" + tnames[t] + "/Panel_Curans/Panel_Bottom/Viewport/Content");
				var prefab = (GameObject)Resources.Load("UI/ClanBar");
				this.clanTab[t] = GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/" + tnames[t]);
				for (var n = 0; n < 4; n++)
				{
					initClanbar(n, t, prefab, content);
				}
			}

			// クランバー作成
			for (var t = 0; t < barTrinaries; t++)
			{
				for (var n = 0; n < 4; n++)
				{
					makeClanbar(n, t);
					// Yields one frame per bar, spreading the Setup calls over as many frames as
					// there are bars.
					yield return null;
				}
			}

			// Tutorial hooks are registered only after every bar exists, because the tutorial
			// steps act on the deck view.
			this.SetTutorialFinishCallback(tutorialFinishCallback);
			this.SetIsReadyToTutorial(tutorialReady);
			this.deckViewInitialized = true;

			// Runs after deckViewInitialized so the warning appears on top of a finished screen.
			checkDeckCost();
		}

		/// <summary>
		/// クランバーを初期化(トリナリーデッキボタン)
		/// </summary>
		private void initClanbar(int n, int t, GameObject prefab, Transform content)
		{
			var bar = GameObject.Instantiate(prefab);
			bar.transform.SetParent(content);
			bar.transform.localScale = Vector3.one;
			// Each trinary owns four consecutive bars: index = trinary * 4 + slot, so trinary 2
			// slot 3 lands at 11. Indices 16 to 19 are filled by initDeck only when five
			// trinaries are reported.
			clanBars[t * 4 + n] = bar.transform;
		}

		/// <summary>
		/// クランバーを作成
		/// </summary>
		private void makeClanbar(int n, int t)
		{
			// The click handlers capture only the slot number. The trinary is taken from
			// currentTrinary at click time, which works because only the current trinary's panel
			// is visible.
			var bar = clanBars[(t * 4) + n].GetComponent<ClanBar>();
			bar.Setup(true);
			int nowN = n;
			bar.OnClick = () =>
			{
				this.OnClickClan(nowN);
			};
			bar.OnLongClick = () =>
			{
				this.OnLongClickDeckClan(nowN);
			};
		}

		/// <summary>
		/// トリナリーボタンを作成
		/// </summary>
		private void makeTriButton(Trinaries tri)
		{
			var one = this.GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/TrinaryList/" + tri.ToString());
			one.gameObject.SetActive(true); //念の為
			var tog = one.GetComponent<Toggle>();
			// Clearing old listeners first keeps a repeated call from adding a second handler.
			// Switching a toggle off only plays the sound; switching it on changes the trinary.
			tog.onValueChanged.RemoveAllListeners();
			var tnow = tri;
			tog.onValueChanged.AddListener((en) =>
			{
				PlaySeTag("CateButton");
				if (en == true)
				{
					this.OnTrinaryChanged((int)tnow);
				}
			});
		}

		/// <summary>
		/// 進入した時のみデッキのコストをチェック
		/// </summary>
		private void checkDeckCost()
		{
			if (!firstView)
				return;
			firstView = false;

			var msg = string.Empty;

			// Checks every party of every reported trinary and adds one line for each party over
			// the cost limit.
			for (int iter_trinary = 0; iter_trinary < MyApplication.Instance.GetTrinaryCount(); iter_trinary++)
			{
				for (int iter_party = 0; iter_party < 4; iter_party++)
				{
					if (clanDecks.CostCheck(iter_trinary, iter_party))
					{
						// Pads the name with full-width spaces to a width of 11 minus twice its
						// length. A 3-character name pads to 5, which adds 2 spaces. A 5-character
						// name gives a width of 1, so no padding is added. Party numbers are shown
						// starting from 1.
						msg += string.Format("\u3000{0}：PARTY-{1:0}\n", trinaryName[iter_trinary].PadRight( ( 11 - trinaryName[iter_trinary].Length * 2 ) , '\u3000'), iter_party + 1);
					}
				}
			}

			if (msg != string.Empty)
			{
				msg = "<color=red>以下のデッキのコストが\n上限を超えています。</color>\n編成を変更してください。\n\n<color=green>" + msg + "</color>\n<size=22>※コストオーバーしているデッキは\n　バトルに利用できません。</size>";
				this.DrawDialogMassage(msg, Dialog.Kind.Ok, "Dialog_Notice");
			}
		}

		/// <summary>
		/// トリナリー切替えボタンの有効・無効を設定
		/// </summary>
		private void enableTrinaryChange(bool en)
		{
			// Skips Kagura under the same rule as initDeck, so only toggles that were set up are
			// changed.
			foreach (Trinaries tri in Enum.GetValues(typeof(Trinaries)))
			{
				if (MyApplication.Instance.GetTrinaryCount() < 5 && tri == Trinaries.Kagura)
					continue;

				var one = this.GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/TrinaryList/" + tri.ToString());
				var tog = one.GetComponent<Toggle>();
				tog.interactable = en;
			}
		}


		/// <summary>
		/// Returns 2 once the flag for the named tutorial is set and 0 before that. Any other
		/// tutorial name gets 1.
		/// </summary>
		private int tutorialReady(string tutorial)
		{
			switch (tutorial)
			{
				case "TutorialCuran1A":
					return this.curanMenuButtonReady01 ? 2 : 0;
				case "TutorialCuran1B":
					return this.curanMenuButtonReady02 ? 2 : 0;
				default:
					return 1;
			}
		}

		private void tutorialFinishCallback(string tutorial)
		{
			switch (tutorial)
			{
				// Opens the deck window with the tutorial lock off, for the tutorial numbers the
				// formation button accepts.
				case "TutorialCuran1A":
					if (clanDecks.Initialized)
					{
						//	編成チュートリアルではここには入らない
						//  クラン強化チュートリアルからはここに入る
						if (nowTutorialNo == 8 || (nowTutorialNo >= 10))
						{
							this.OnClickClanDeck(false);
						}
					}
					break;
				case "TutorialCuran1B":
					// Starts boost with tutorial set, which skips the tutorial gate in
					// gotoCuranBoost.
					this.gotoCuranBoost( true );
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// クランのパラメータの表示・非表示を設定
		/// </summary>
		private void ControlClanParameterVisible(bool sts)
		{
			// The ClanbarHide overlay is shown when parameters are to be hidden, and hidden when
			// they are to be shown.
			this.GetPanel("Panel").Find("Curan_menu/ClanbarHide").gameObject.SetActive(!sts);
		}

		/// <summary>
		/// Sets the button event.
		/// </summary>
		private void SetButtonEvent()
		{
			GameObject canvas = GameObject.Find("GrandMenuCanvas");
			if (canvas != null)
			{
				this.GrandMenu = canvas.GetComponent<GrandMenu>();
			}

			if (this.GrandMenu != null)
			{
				this.GrandMenu.SetCurrentScene(SceneType.Clanmenu);
			}
		}

		/// <summary>
		/// プレイヤー情報取得
		/// </summary>
		private void playerDataUpdate()
		{
			// Asynchronous: the jewel and clan point fields keep their old values until the reply
			// arrives.
			GameServer.Instance.RetrievePlayerInfo((result) =>
			{
				this.freeJewel = result.FreeCoin;
				this.paidJewel = result.PaidCoin;
				this.clanPoint = result.Player.ClanPoint;
			});
		}

		/// <summary>
		/// クランの長押しステータス表示
		/// </summary>
		private void OnLongClickDeckClan(int n, Transform isLock = null)
		{
			// Ignores the call while another detail window is open.
			if (this.longClickProcess)
				return;
			this.longClickProcess = true;
			var deck = this.clanDecks.GetDeck(((int)currentTrinary));
			// Looks up the entry whose InDeckOrder is n; a slot with no entry finds no clan.
			var deckClan = deck.FirstOrDefault(d => d.InDeckOrder == n);
			// Finds the deck entry whose InDeckOrder equals the slot, then the owned clan with its
			// unique id. If either is missing, the flag is released and no window opens.
			var clan = deckClan == null ? null : this.clanDecks.GetClanList().FirstOrDefault(c => c.UniqueId == deckClan.PlayerClanUniqueId);

			// クランIDからクラン情報を取得
			if (clan == null)
			{
				this.longClickProcess = false;
				return;
			}

			var window = this.gameObject.AddComponent<ClanDetailWindow>();
			window.SetClanObject(clan);
			// If a list window is open, its lock icon is updated to match the favorite flag that
			// the detail window may have changed.
			window.SetCloseEvent(() =>
			{
				if (clanListWindow != null)
					clanListWindow.ChangeLockImage(clan, clan.Favorite);
				this.longClickProcess = false;
			});
			window.onChangeFavorite = (isOn) =>
			{
				clan.Favorite = isOn;
			};
		}

		/// <summary>
		/// クランの長押しステータス表示
		/// </summary>
		private void onLongClickClan(int index, Transform isLock = null, bool seed = false)
		{
			if (this.longClickProcess)
				return;
			this.longClickProcess = true;
			var window = this.gameObject.AddComponent<ClanDetailWindow>();
			window.SetClanObject(this.clanDecks.GetClanList()[index]);
			window.OnStartedHook = () =>
			{
				if (seed)
				{
					window.EraseLockButton();
				}
			};
			window.SetCloseEvent(() =>
			{
				if (isLock != null)
					isLock.gameObject.SetActive(this.clanDecks.GetClanList()[index].Favorite);
				this.longClickProcess = false;
			});
			window.onChangeFavorite = (isOn) =>
			{
				this.clanDecks.GetClanList()[index].Favorite = isOn;
			};

		}

		/// <summary>
		/// クラン選択
		/// </summary>
		private void OnClickClan(int n)
		{
			// Stored before branching, so the detail view, highlight and stat preview all refer to
			// the clicked slot.
			this.exchangeOrigin = n;

			switch (displayKind)
			{
				case DisplayKind.Menu:
					OnLongClickDeckClan(n);
					break;
				case DisplayKind.Deck:
					if (!isControl)
					{
						return;
					}
					isControl = false;
					// The list's close callback sets isControl back to true, which allows the next
					// bar click.
					DrawClanList(0, () => {
						isControl = true;
					}, n);
					break;
				case DisplayKind.List:
					ControlClanSelected();
					break;
				default:
					ControlClanParameterVisible(false);
					Debuglogger.Log(string.Format("指定された表示タイプが存在しません：{0}\nクランのパラメータを非表示にします。", displayKind));
					break;
			}
		}

		/// <summary>
		/// クランの選択効果を消す
		/// </summary>
		private void EraseClanSelected()
		{
			// Clears the selection frame on every bar that exists: 16 bars with four trinaries, 20
			// with five.
			for (int t = 0; t < 5; t++)
			{
				// Kagura is skipped unless five trinaries are reported, since only then do its bars exist.
				if (Enum.GetName(typeof(Trinaries), (Trinaries)t) != "Kagura" || MyApplication.Instance.GetTrinaryCount() >= 5)
				{
					for (int n = 0; n < 4; n++)
					{
						var bar = clanBars[(t * 4) + n].GetComponent<ClanBar>();
						bar.transform.FindChild("Icon/KuranIconFrame(Clone)/Selected").gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// クランの選択を有効にする
		/// </summary>
		private void ControlClanSelected()
		{
			EraseClanSelected();

			//トリナリー
			var bar = clanBars[((int)currentTrinary * 4) + exchangeOrigin].GetComponent<ClanBar>();
			bar.transform.FindChild("Icon/KuranIconFrame(Clone)/Selected").gameObject.SetActive(true);
			setStatusValue();
		}

		/// <summary>
		/// トリナリー切り替え
		/// </summary>
		private void OnTrinaryChanged(int trinary)
		{
			this.currentTrinary = (Trinaries)trinary;

			// Shows only the selected trinary's panel. Its toggle background turns white and is
			// switched on; the others turn grey.
			for (int i = 0; i < 5; i++)
			{
				var wi = this.GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/" + tnames[i]);
				wi.gameObject.SetActive(i == (int)this.currentTrinary);

				var tnList = Enum.GetName(typeof(Trinaries), i);
				var tw = this.GetPanel("Panel").FindChild("Curan_menu/TopBar/Panel/TrinaryList/" + tnList);
				var to = tw.gameObject.GetComponent<Toggle>();
				var ton = to.transform.FindChild("Background").GetComponent<Image>();
				if (wi.gameObject.activeSelf)
				{
					ton.color = new Color(1f, 1f, 1f);
					to.isOn = true;
				}
				else
				{
					ton.color = new Color(0.655f, 0.655f, 0.655f);
				}
			}
			this.StartCoroutine(updateClanList());
			foreach (Trinaries tri in Enum.GetValues(typeof(Trinaries)))
			{
				if (MyApplication.Instance.GetTrinaryCount() < 5 && tri == Trinaries.Kagura)
					continue;

			}

			// The parameter area is shown only in Deck mode. Any unknown kind hides it and writes
			// a log line.
			switch (displayKind)
			{
				case DisplayKind.Menu:
					ControlClanParameterVisible(false);
					break;
				case DisplayKind.Deck:
					ControlClanParameterVisible(true);
					break;
				case DisplayKind.List:
					ControlClanParameterVisible(false);
					break;
				default:
					ControlClanParameterVisible(false);
					Debuglogger.Log(string.Format("指定された表示タイプが存在しません：{0}\nクランのパラメータを非表示にします。", displayKind));
					break;
			}

		}

		private void SetClanDeck(ClanDecks newDeck)
		{

			this.clanDecks = newDeck;
		}

		public ClanDecks GetClanDeck()
		{
			return clanDecks;
		}

		/// <summary>
		/// Waits for the deck data and then for the bar views. Callers can therefore start it at
		/// any time, even during initDeck.
		/// </summary>
		private IEnumerator updateClanList()
		{
			while (!clanDecks.Initialized)
			{
				yield return null;
			}

			while (!this.deckViewInitialized)
			{
				yield return null;
			}

			var deck = clanDecks.GetDeck((int)currentTrinary);
			for (int n = 0; n < 4; n++)
			{
				var clanbar = clanBars[(int)currentTrinary * 4 + n].GetComponent<ClanBar>();

				// A slot with no entry in the deck is shown empty. Otherwise the entry is looked
				// up by InDeckOrder rather than by list position, so list order does not matter.
				if (deck.Any(d => d.InDeckOrder == n))
				{
					var deckClan = deck.FirstOrDefault( d => d.InDeckOrder == n );
					if ( deckClan == null ) {
						clanbar.UpdateClan ( null   , null );
					}
					else
					{
						var clans = clanDecks.GetClanList().Where(clan => clan.UniqueId == deckClan.PlayerClanUniqueId).ToArray();
						if (clans.Count() > 0)
						{
							clanbar.UpdateClan(clans[0], (int)this.currentTrinary);
						}
						else
						{
							// 見つからない場合 
							clanbar.UpdateClan(null, null);
						}
					}
				}
				else
				{
					clanbar.UpdateClan(null, null);
				}
			}
            UpdateTrinaryStatus();
		}

		private void UpdateTrinaryStatus()
		{

            // COST goes to the tab header together with the trinary's cost cap, and sets costOver
            // when it is above the cap. For example, 52 against a cap of 50 sets it true and 50
            // sets it false. The other stat types go to setTrinaryStatusValue.
            clanDecks.CalculateTrinaryAndAllClanStatus((int)this.currentTrinary).ForEach((t, v) =>
			{
				if (t == TrinaryStatusType.COST)
                {
                    SetText(clanTab[(int)this.currentTrinary].FindChild("Panel_Curans/Panel_TAB/Text_PRM"), v.ToString());
					SetText(clanTab[(int)this.currentTrinary].FindChild("Panel_Curans/Panel_TAB/Text_PRMMAXNUM"), "/" + MyApplication.Instance.GetClanCost((int)this.currentTrinary).ToString());
					if (v > MyApplication.Instance.GetClanCost((int)currentTrinary))
					{ costOver = true; }
					else { costOver = false; }
				}
				else
					this.setTrinaryStatusValue(t, v);
			});

			// The event bonus is refreshed only while the deck window is open. It adds the Param
			// of every equipped clan whose passive skill is EffectEventPoint, skipping empty slots
			// and clans that cannot be found. For example, skills of 10 and 5 show 15.
			if (clandeckWindow != null)
			{
				int BonusSum = 0;
				foreach (var deck in clanDecks.GetDeck((int)currentTrinary))
				{
					if (string.IsNullOrEmpty(deck.PlayerClanUniqueId)) continue;
					var clan = clanDecks.GetClan(deck.PlayerClanUniqueId);
					if (clan == null) continue;
					switch (clan.Clan.PassiveSkill.Kind)
					{
						case Belririx.Masterdata.Clan.SkillKind.EffectEventPoint:
							BonusSum += clan.Clan.PassiveSkill.Param;
							break;
						default:
							continue;
					}
				}

				var panelEventSkill = clandeckWindow.GetPanel("Panel").FindChild("EventSkill");
				if (panelEventSkill.gameObject.activeSelf)
				{
					panelEventSkill.FindChild("EventPointBonus").GetComponent<Text>().text = String.Format("イベントポイント {0}％アップ", BonusSum);
				}
			}
		}
		/// <summary>
		/// Maps each stat type to its text under the current tab; DEX is shown in the AGI field.
		/// Any type without a mapping, such as COST, is ignored.
		/// </summary>
		private void setTrinaryStatusValue(TrinaryStatusType st, int value)
		{
			string outz;
			switch (st)
			{
                case TrinaryStatusType.HP:
					outz = "Panel_SUBAREA_1/Text_HP/Text_HP_NUM";
					break;
                case TrinaryStatusType.ATK:
					outz = "Panel_SUBAREA_2/Text_ATK/Text_ATK_NUM";
					break;
                case TrinaryStatusType.DEF:
					outz = "Panel_SUBAREA_3/Text_DEF/Text_DEF_NUM";
					break;
                case TrinaryStatusType.HEAL:
					outz = "Panel_SUBAREA_4/Text_HEAL/Text_HEAL_NUM";
					break;
                case TrinaryStatusType.DEX:
					outz = "Panel_SUBAREA_5/Text_AGI/Text_AGI_NUM";
					break;
				default:
					return;
			}

			var txt = clanTab[(int)this.currentTrinary].FindChild("PANEL_StatusParameter/Panel_Parameter/" + outz).GetComponent<Text>();
			txt.text = value.ToString();
		}

		/// <summary>
		/// パラメータの流用式を辞書で返す
		/// </summary>
		private Dictionary<string, int> GetParameterdictinary()
		{
			// Builds per-stat differences between the candidate clan and the clan in slot
			// exchangeOrigin, using affinity values for the current trinary. An empty slot counts
			// as zero. For example, a candidate HP of 1200 against a current 1000 gives +200. The
			// keys must match the TrinaryStatusType names, because setStatusValue looks them up
			// with t.ToString().
			var deck = this.clanDecks.GetDeck((int)currentTrinary);
			ClanObject clan = null;
			int origin = GetExchangeOrigin();

			// Diffs are computed only when a candidate is selected. Otherwise every stat diff is zero.
			if (selectClanUid != null)
			{
				//clan = this.clanDecks.GetClan(selectClanUid);の中固有のArrayを作っていて呼び出し毎にManagedHeap増えるのでこっちだけで処理をするために以下のコードとしています
				clan = clanDecks.GetClanList().FirstOrDefault(c => c.UniqueId == selectClanUid);
			}

			Dictionary<string, int> dic = new Dictionary<string, int>();

			if (clan == null)
			{
				dic.Add("HP", 0);
				dic.Add("ATK", 0);
				dic.Add("DEF", 0);
				dic.Add("HEAL", 0);
				dic.Add("DEX", 0);
				dic.Add("COST", 0);
			}
			else
			{
                var deckClan = deck.FirstOrDefault( d => d.InDeckOrder == this.exchangeOrigin );
                var current  = this.clanDecks.GetClanList().FirstOrDefault( c => deckClan != null && c.UniqueId == deckClan.PlayerClanUniqueId);
				var no = (int)this.currentTrinary;
				dic.Add("HP", clan.CalcAffinity(clan.Hp, no) - (current == null ? 0 : current.CalcAffinity(current.Hp, no)));
				dic.Add("ATK", clan.CalcAffinity(clan.Attack, no) - (current == null ? 0 : current.CalcAffinity(current.Attack, no)));
				dic.Add("DEF", clan.CalcAffinity(clan.Defense, no) - (current == null ? 0 : current.CalcAffinity(current.Defense, no)));
				dic.Add("HEAL", clan.CalcAffinity(clan.Heal, no) - (current == null ? 0 : current.CalcAffinity(current.Heal, no)));
				dic.Add("DEX", clan.CalcAffinity(clan.Dex, no) - (current == null ? 0 : current.CalcAffinity(current.Dex, no)));
				dic.Add("COST", clan.Clan.DeckCost - (current == null ? 0 : current.Clan.DeckCost));
			}
			return dic;
		}

		/// <summary>
		/// UniqueIdを設定
		/// </summary>
		/// <param name="uid">UniqueId</param>
		private void SetSelectClanUniqueId(string uid)
		{
			this.selectClanUid = uid;
		}

		/// <summary>
		/// 各ステータスの値を加減を取得し、値を変更
		/// </summary>
		private void setStatusValue()
		{
			// Each stat shows its total plus the preview diff, with the diff in pink when positive
			// and blue when negative. For example, a total of 3000 with a diff of -150 shows
			// 2850(-150). A zero diff, no candidate, or a candidate that is already in the slot
			// shows (+0) in black.
			var paramroot = this.clanTab[(int)this.currentTrinary].FindChild("PANEL_StatusParameter/Panel_Parameter");
			var dic = GetParameterdictinary();
            clanDecks.CalculateTrinaryAndAllClanStatus((int)this.currentTrinary).ForEach((t, v) =>
			{
				var outz = string.Empty;
				switch (t)
				{
                    case TrinaryStatusType.HP:
						outz = "Panel_SUBAREA_1/Text_HP/Text_HP_NUM";
						break;
                    case TrinaryStatusType.ATK:
						outz = "Panel_SUBAREA_2/Text_ATK/Text_ATK_NUM";
						break;
                    case TrinaryStatusType.DEF:
						outz = "Panel_SUBAREA_3/Text_DEF/Text_DEF_NUM";
						break;
                    case TrinaryStatusType.HEAL:
						outz = "Panel_SUBAREA_4/Text_HEAL/Text_HEAL_NUM";
						break;
                    case TrinaryStatusType.DEX:
						outz = "Panel_SUBAREA_5/Text_AGI/Text_AGI_NUM";
						break;
                    case TrinaryStatusType.COST:
                        // The cost header shows the projected cost against the cap. The case
                        // returns before the delta label code, which applies only to the five stat
                        // fields.
                        SetText(this.clanTab[(int)this.currentTrinary].FindChild("Panel_Curans/Panel_TAB/Text_PRM"), (v + dic[t.ToString()]).ToString());
						SetText(this.clanTab[(int)this.currentTrinary].FindChild("Panel_Curans/Panel_TAB/Text_PRMMAXNUM"), "/" + MyApplication.Instance.GetClanCost((int)this.currentTrinary).ToString());
						return;
					default:
						return;
				}
				Transform go = paramroot.FindChild(outz);
				if (go != null)
				{
					go.GetComponent<Text>().text = (v + dic[t.ToString()]).ToString();
				}
				if (go != null)
				{
					var label = string.Empty;
					var value = dic[t.ToString()];

					var deck = this.clanDecks.GetDeck((int)currentTrinary);
					var deckClan = deck.FirstOrDefault( d => d.InDeckOrder == this.exchangeOrigin );
					var clan = this.clanDecks.GetClanList().FirstOrDefault(c => c.UniqueId == selectClanUid);
					var current = this.clanDecks.GetClanList().FirstOrDefault(c => deckClan != null && c.UniqueId == deckClan.PlayerClanUniqueId);

					if (value != 0 && clan != null && (current == null || clan.UniqueId != current.UniqueId))
					{
						label = value >= 0 ? String.Format("{0}<color=#FF7F9AFF>(+{1})</color>", v + dic[t.ToString()], value) : String.Format("{0}<color=#4F6ADEFF>({1})</color>", v + dic[t.ToString()], value);
					}
					else
					{
						label = String.Format("{0}<color=black>(+0)</color>", v + dic[t.ToString()]);
					}

					go.GetComponent<Text>().text = label;
				}

			});
		}

		/// <summary>
		/// クランバー更新
		/// </summary>
		private void UpdateClanBar(List<ClanObject> clans)
		{
			// Writes up to four clans into the current trinary's bars and deck entries for the
			// current deck number, stopping at the first null. The list must therefore hold four
			// entries or a null before its end. A missing deck entry is created; an existing one
			// has its clan replaced.
			var cnt = 0;
			while (cnt < 4)
			{
				var bar = this.clanBars[((int)this.currentTrinary * 4) + cnt];
				var clanbar = bar.GetComponent<ClanBar>();
				if (clans[cnt] == null)
				{
					return;
				}
				clanbar.UpdateClan(clans[cnt], (int)this.currentTrinary);

				//対応したデッキが無い場合
				var deck = this.clanDecks.GetDecks().Find(d => d.DeckNumber == this.clanDecks.CurrentDeckNumber &&
														  d.InDeckOrder == cnt &&
														  d.Character.Cid == charas[(int)currentTrinary].Cid);

				if (deck == null)
				{
					this.clanDecks.GetDecks().Add(new DeckObject(charas[(int)currentTrinary], this.clanDecks.CurrentDeckNumber, cnt, clans[cnt].UniqueId));
				}
				//対応するデッキ要素が有る場合はクランを差し替え
				else
				{
					deck.PlayerClanUniqueId = clans[cnt].UniqueId;
				}

				// Stats are recalculated after each slot, so the header reflects every write made
				// so far.
				this.UpdateTrinaryStatus();
				cnt++;
			}
		}

		/// <summary>
		/// クランの編成ボタン
		/// </summary>
		private void OnClickClanDeck(bool isTutorialLock = true)
		{
			// Reads the flag again instead of using nowTutorialNo. Before tutorial 10 only callers
			// passing false get through.
			var tutorialFlag = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);
			if (tutorialFlag < 10)
			{
				if (isTutorialLock)
					return;
			}
			PlaySeTag("CuranMenuButton");
			this.GetPanel("Panel").FindChild("Curan_menu/Curan_mainMenu").gameObject.SetActive(false);
			// Hides the main menu and adds the deck window. Its delegates read and change this
			// window's deck, trinary, display kind and bars, and OnSaveDeck runs the save
			// coroutine here.
			this.clandeckWindow = this.gameObject.AddComponent<ClanDeckWindow>();
			this.exchangeOrigin = 0;
			this.clandeckWindow.GetClanDeck = GetClanDeck;
			this.clandeckWindow.SetClanDeck = SetClanDeck;
			this.clandeckWindow.GetTnames = GetTnames;
			this.clandeckWindow.ChangeDisplayKind = ChangeDisplayKind;
			this.clandeckWindow.OnTrinaryChanged = OnTrinaryChanged;
			this.clandeckWindow.ListUpdate = ListUpdate;
			this.clandeckWindow.DrawClanList = DrawClanList;
			this.clandeckWindow.GetCurrentTrinary = GetCurrentTrinary;
			this.clandeckWindow.UpdateClanBar = UpdateClanBar;
			this.clandeckWindow.ControlMainMenuVisible = (sts) =>
			{
				this.GetPanel("Panel").FindChild("Curan_menu/Curan_mainMenu").gameObject.SetActive(sts);
			};
			this.clandeckWindow.OnSaveDeck = (act) =>
			{
				this.StartCoroutine(this.clanDecks.SaveDecks(act));
			};
			// Closing the deck window sets the second tutorial flag. When the menu was opened for
			// formation only, it also closes this whole window.
			Action onBack = () =>
			{
				curanMenuButtonReady02 = true;
				if (isFormationOnly)
				{
					this.OnClose();
					this.Close();
				}
			};
			this.clandeckWindow.OnCloseWindow = onBack;
		}

		/// <summary>
		/// クラン一覧表示（デッキからの起動）
		/// </summary>
		private void DrawClanList(int n, Action onClose = null, int selectedClanSlot = 0)
		{
			// Trinary toggles stay disabled while the list is open, so currentTrinary cannot
			// change under it. backButton turns them back on.
			enableTrinaryChange(false);
			//選択開始時を保管
			this.exchangeOrigin = selectedClanSlot;

			this.selectedClanSlot = selectedClanSlot;
			PlaySeTag("ClickCuran");
			this.clanListWindow = this.gameObject.AddComponent<ClanWeaponListWindow>();
			this.clanListWindow.Mode = ClanWeaponListWindow.ModeType.DeckSelect;
			this.clanListWindow.GetClanDeck = GetClanDeck;
			this.clanListWindow.SetClanDeck = SetClanDeck;
			this.clanListWindow.clanIndex = n;
			this.clanListWindow.OnClickOption = () =>
			{
				ControlClanSelected();
			};
			this.clanListWindow.ChangeDisplayKind = ChangeDisplayKind;
			this.clanListWindow.EraseClanSelected = EraseClanSelected;
			this.clanListWindow.UpdateTrinaryStatus = UpdateTrinaryStatus;
			this.clanListWindow.setStatusValue = setStatusValue;
			this.clanListWindow.ListUpdate = ListUpdate;
			this.clanListWindow.UpdateClanBar = UpdateClanBar;
			this.clanListWindow.GetCurrentTrinary = GetCurrentTrinary;
			this.clanListWindow.GetExchangeOrigin = GetExchangeOrigin;
			this.clanListWindow.SetExchangeClan = SetExchangeClan;
			this.clanListWindow.CheckCostOver = CheckCostOver;
			this.clanListWindow.SetSelectClanUniqueId = SetSelectClanUniqueId;
			Action backButton = () =>
			{
				this.enableTrinaryChange(true);
				onClose();
				onClose = () =>
				{
					StartCoroutine(updateClanList());
				};
			};
			this.clanListWindow.onClose = () =>
			{
				this.clanListWindow = null;
				backButton();
			};
			this.clanListWindow.OnClickDeckSelectClan = () =>
			{
				this.selectedClanSlot = exchangeOrigin;
			};
			// Choosing a clan updates the bar at once. The deck entry is looked up by
			// exchangeOrigin but created with selectedClanSlot; OnClickDeckSelectClan copies one
			// into the other so both name the same slot.
			this.clanListWindow.OnClickClan = (Clan) =>
			{
				PlaySeTag("CommitCuran");
				var bar = clanBars[((int)currentTrinary * 4) + this.selectedClanSlot];
				var clanbar = bar.GetComponent<ClanBar>();
				clanbar.UpdateClan(Clan, (int)currentTrinary);
				var chara = charas[(int)currentTrinary];
				var deck = this.clanDecks.GetDecks().Find(d => d.DeckNumber == clanDecks.CurrentDeckNumber && d.InDeckOrder == exchangeOrigin && d.Character.Cid == chara.Cid);
				if (deck == null)
				{
					this.clanDecks.GetDecks().Add(new DeckObject(chara, this.clanDecks.CurrentDeckNumber, this.selectedClanSlot, Clan.UniqueId));
				}
				else
				{
					deck.PlayerClanUniqueId = Clan.UniqueId;
				}
			};
		}

		/// <summary>
		/// トリナリー名を返す
		/// </summary>
		/// <returns>トリナリー名</returns>
		private string[] GetTnames()
		{
			return this.tnames;
		}

		/// <summary>
		/// クランのコストオーバーのチェック
		/// </summary>
		private bool CheckCostOver()
		{
			return this.costOver;
		}

		/// <summary>
		/// 入れ替え先を設定
		/// </summary>
		private void SetExchangeClan(int exchangeClan)
		{
			this.exchangeClan = exchangeClan;
		}

		/// <summary>
		/// 入れ替え元を取得
		/// </summary>
		private int GetExchangeOrigin()
		{
			return this.exchangeOrigin;
		}

		/// <summary>
		/// 表示タイプを変更
		/// </summary>
		private void ChangeDisplayKind(int kind)
		{
			// Casts the int from the child window, so 0 is Menu, 1 is Deck and 2 is List.
			this.displayKind = (DisplayKind)kind;

		}

		/// <summary>
		/// リスト更新
		/// </summary>
		private void ListUpdate()
		{
			StartCoroutine(updateClanList());
		}

		/// <summary>
		/// カレント取得
		/// </summary>
		private int GetCurrentTrinary()
		{
			return (int)currentTrinary;
		}

		/// <summary>
		/// Sets the menu function.
		/// </summary>
		/// <param name="clickMenu">Click menu.</param>
		public void SetMenuFunction(Action clickMenu)
		{
			this.onClickMenu = clickMenu;
		}

		/// <summary>
		/// Sets the clan function.
		/// </summary>
		/// <param name="clickClan">Click clan.</param>
		public void SetClanFunction(Action clickClan)
		{
			this.onClickClan = clickClan;
		}

		/// <summary>
		/// クランガチャのクリック 
		/// </summary>
		private void OnClickClanGacha()
		{
			// Closes any open gacha window, passes the deck data to the scene, and after the
			// fade-out adds the clan gacha window. That window's start hook closes this menu, and
			// its started hook plays the fade-in.
			if (this.nowTutorialNo < 10) return;
			var clangachawindow = this.gameObject.GetComponent<ClanGachaWindow>();
			var pointgachawindow = this.gameObject.GetComponent<PointGachaWindow>();
			if (clangachawindow != null)
			{
				clangachawindow.Close();
			}
			if (pointgachawindow != null)
			{
				pointgachawindow.Close();
			}

			this.scene.clanDecks = this.clanDecks;
			this.gachaShop.StartFadeOutAnimation(() =>
			{
				this.clanGachaWindow = this.gameObject.AddComponent<ClanGachaWindow>();
				this.clanGachaWindow.OnStartHook = () =>
				{
					this.clanGachaWindow.SetClanFunction(() =>
					{
						this.onClickClan();
					});

					this.clanGachaWindow.SetMenuFunction(() =>
					{
						this.onClickMenu();
					});

					this.clanGachaWindow.Make(() =>
					{
						OnClose();
					}, this.freeJewel + this.paidJewel, isHome);
					Close();
				};
				this.clanGachaWindow.OnStartedHook = () =>
				{
					this.gachaShop.StartFadeInAnimation();
				};
			}, SceneType.Clanmenu, SceneType.Gacha);
		}


		/// <summary>
		/// ポインガチャのクリック 
		/// </summary>
		private void OnClickPointGacha()
		{
			if (this.nowTutorialNo < 10) return;
			// The flag blocks repeated clicks during the 0.5 second fade-out. After the fade,
			// StartWait waits for the named window object before it is set up and this menu
			// closes.
			if (transition)
				return;
			transition = true;
			this.PlaySeTag("MenuButton");
			var clangachawindow = this.gameObject.GetComponent<ClanGachaWindow>();
			var pointgachawindow = this.gameObject.GetComponent<PointGachaWindow>();
			if (clangachawindow != null)
			{
				clangachawindow.Close();
			}
			if (pointgachawindow != null)
			{
				pointgachawindow.Close();
			}


			ScreenFadeManager.Instance.FadeOut(0.5F, Color.black, () =>
			{

				this.pointGachaWindow = this.gameObject.AddComponent<PointGachaWindow>();
				this.StartWait("PointGachaWindow(Clone)", () =>
				{
					this.pointGachaWindow.SetClanFunction(() =>
					{
						this.onClickClan();
					});

					this.pointGachaWindow.SetMenuFunction(() =>
					{
						this.onClickMenu();
					});

					this.pointGachaWindow.Make(() =>
					{
						OnClose();
					}, GetJewelNum());
					Close();
				});
			});
		}

		/// <summary>
		/// ショップのクリック 
		/// </summary>
		private void OnClickShop()
		{
			if (this.nowTutorialNo < 10) return;
			this.gachaShop.StartFadeOutAnimation(() =>
			{
				this.shopWindow = this.gameObject.AddComponent<ShopWindow>();

				this.shopWindow.OnStartHook = () =>
				{
					this.shopWindow.SetClanFunction(() =>
					{
						this.onClickClan();
					});

					this.shopWindow.SetMenuFunction(() =>
					{
						this.onClickMenu();
					});

					this.shopWindow.Make(() =>
					{
						OnClose();
					}, GetJewelNum(), GachaSceneBehaviour.ShortCutKind.Shop);
					Close();
				};
				this.shopWindow.OnStartedHook = () =>
				{
					this.gachaShop.StartFadeInAnimation();
				};
			}, SceneType.Clanmenu, SceneType.Shop);
		}
		/// <summary>
		/// 設定のクリック 
		/// </summary>
		// メニューボタンを押した時の処理
		private void OnClickMainMenu()
		{
			if (this.nowTutorialNo < 10) return;
			if (transition)
				return;
			transition = true;
			this.PlaySeTag("MenuButton");
			// The flag is set and cleared around a call that does not wait, so it only guards
			// against re-entry during that call.
			this.gachaShop.DrawMenuWindow(this.isHome);
			transition = false;
		}

		/// <summary>
		/// ジュエル加算
		/// </summary>
		private int GetJewelNum()
		{
			return this.freeJewel + this.paidJewel;
		}

		/// <summary>
		/// 戻るボタンのクリック 
		/// </summary>
		private void OnClose()
		{
			// Only plays the cancel sound, and only from tutorial 10 on.
			if (this.nowTutorialNo < 10) return;
			this.PlaySeTag("Cancel");
		}

		/// <summary>
		/// ホームに戻る
		/// </summary>
		private void OnClickHome()
		{
			if (this.nowTutorialNo < 10) return;
			this.Close();
		}

		private bool isFormationOnly = false;
		/// <summary>
		/// メニュー作成
		/// </summary>
		public void MakeMenu(Action f, bool isHome, bool isFormation = false)
		{
			// Stores the close callback and mode, then starts the player info request. Formation
			// mode skips showing the menu bar panel and opens the deck window right away, which
			// still returns early before tutorial 10.
			this.isFormationOnly = isFormation;
			this.OnCloseWindow = f;
			this.isHome = isHome;
			this.playerDataUpdate();
			if (!isFormation)
			{
				GameObject canvas = GameObject.Find("GrandMenuCanvas");
				if (canvas != null)
				{
					canvas.transform.FindChild("Panel").gameObject.SetActive(true);
				}
			}

			this.SetButtonEvent();
			if (isFormation)
			{
				this.OnClickClanDeck();
			}
		}

		/// <summary>
		/// クラン一覧（本体から起動）
		/// </summary>
		private void OnClickClanWeaponList()
		{
			this.PlaySeTag("CuranMenuButton");
			// The new list window is kept in a local variable, so the clanListWindow field used by
			// the long-click close handler is not changed here.
			var clanListWindow = this.gameObject.AddComponent<ClanWeaponListWindow>();
			clanListWindow.clanDecks = clanDecks;
			clanListWindow.GetExchangeOrigin = GetExchangeOrigin;
			clanListWindow.OnClickOption = null;
		}

		/// <summary>
		/// Draws the dialog massage.
		/// </summary>
		/// <param name="msg">Message.</param>
		/// <param name="kind">Kind.</param>
		/// <param name="prefab">Prefab.</param>
		/// <param name="setag">Setag.</param>
		/// <param name="OptionParam">Option parameter.</param>
		/// <param name="onClose">On close.</param>
		private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", Dictionary<string, string> OptionParam = null, Action onClose = null)
		{
			// Adds a Dialog component to this object. The close callback is attached after Make.
			var dialog = this.gameObject.AddComponent<Dialog>();
			dialog.Make(kind, prefab, string.Empty, msg, setag, OptionParam);
			dialog.OnCloseWindow = onClose;
		}
	}
}
