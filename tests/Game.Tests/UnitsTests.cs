using System.Linq;
using Belririx.Api.Models.Clan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuSteps;

namespace Game.Tests
{
	/// <summary>The units (list, compose, evolve, sell) through the clan menu's windows and the server stand-in, and the rules they rest on.</summary>
	[Collection ("game state")]
	public class UnitsTests
	{
		const string Strengthen = "CuranStrengthningMenuCanvas3(Clone)/Panel/Curan_Strengthning/";
		const string List = "ClanListWindow3(Clone)/Panel/";

		/// <summary>A signed-up player holding level-1 units of clan 1 with these ids (the first in a formed deck, which keeps it
		/// from sale and from being material) and money.</summary>
		static GameServer.PlayerState SignUpWith (GameHost host, int money, params string[] ids)
		{
			var p = SignUp (host, "Alice");
			p.Profile.money = money;
			foreach (var id in ids) p.Clans.Add (new ClanJson { unique_id = id, clan = 1, level = 1 });
			p.Decks.Add (new DeckJson { character = 1, deck_number = 0, in_deck_order = 0, player_clan_unique_id = ids [0] });
			return p;
		}

		/// <summary>The unit window the clan menu opens (T) for a player past the tutorial, given the menu's deck list as the menu gives it.</summary>
		static void Open<T> (GameHost host, System.Action<T> setUp) where T : UI.Window
		{
			LoadMasters ();
			var scene = Scene (host);
			Entity.MenuControlFlags.Set (Entity.MenuControlFlags.Type.tutorial_flag, 10);
			var decks = new Belririx.ClanDecks ();
			scene.StartCoroutine (decks.Initialize ());
			GameHost.RunUntil (() => decks.Initialized);
			var window = scene.AddModalWindow<T> ();
			typeof (T).GetField ("clanDecks").SetValue (window, decks);
			setUp (window);
		}

		/// <summary>A tap as the device gives it: a disabled button takes none.</summary>
		static void Press (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			Engine.RunFor (0.5f);
			GameHost.Find (path).GetComponent<Button> ().OnPointerClick (null);
			Engine.RunFor (1);
		}

		/// <summary>The list window's unit icon of this unique id.</summary>
		static string Icon (string id)
		{
			Transform icon = null;
			GameHost.RunUntil (() => {
				var content = GameHost.Find (List + "ScrollView/Viewport/Content");
				icon = content == null ? null : content.GetComponentsInChildren<Text> (true).FirstOrDefault (x => x.name == "Text" && x.text == id)?.transform.parent.parent;
				return icon != null;
			});
			icon.name = "icon-" + id;
			return List + "ScrollView/Viewport/Content/icon-" + id + "/IconButton";
		}

		static string Shown (string path) => GameHost.Find (path).GetComponent<Text> ().text;

		/// <summary>The list window's unit ids in the order listed (null before the list is there).</summary>
		static string[] Listed () => GameHost.Find (List + "ScrollView/Viewport/Content")?.GetComponentsInChildren<Text> (true)
			.Where (x => x.name == "Text" && x.transform.parent.name == "InDeck").Select (x => x.text).ToArray ();

		[Fact]
		public void TheUnitListSortsNewestFirstAndFiltersToFavourites ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 0, "a", "b", "c");
				for (int i = 0; i < 3; i++) p.Clans [i].created_at = new System.DateTime (2020, 1, 1 + i);
				p.Clans [1].favorite = true;
				Open<CommonWindow.ClanWeaponListWindow> (host, w => w.GetExchangeOrigin = () => 0);
				GameHost.RunUntil (() => Listed ()?.Length == 3);
				Assert.Equal (new[] { "a", "b", "c" }, Listed ());

				const string sort = "CuranSortWindow(Clone)/Panel/CuranSort/";
				void Choose (string option) {
					Press (List + "SortButton");
					GameHost.RunUntil (() => GameHost.Find (sort + option) != null);
					GameHost.Find (sort + option).GetComponent<Toggle> ().isOn = true;
					Press (sort + "OK");
				}
				Choose ("OrderSheet1/Scroll View/Viewport/NewGet");
				Assert.Equal (new[] { "c", "b", "a" }, Listed ());
				Choose ("OrderSheet2/Scroll View/Viewport/ProtectOn");
				Assert.Equal (new[] { "b" }, Listed ());
			}
		}

		[Fact]
		public void TheUnitListSortsByIdAscendingAsItsLabelSays ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 0, "a", "b", "c");
				p.Clans [0].clan = 3;
				p.Clans [2].clan = 2;
				Open<CommonWindow.ClanWeaponListWindow> (host, w => w.GetExchangeOrigin = () => 0);
				GameHost.RunUntil (() => Listed ()?.Length == 3);
				Press (List + "SortButton");
				const string idFirst = "CuranSortWindow(Clone)/Panel/CuranSort/OrderSheet1/Scroll View/Viewport/IdFirst";
				GameHost.RunUntil (() => GameHost.Find (idFirst) != null);
				GameHost.Find (idFirst).GetComponent<Toggle> ().isOn = true;
				Press ("CuranSortWindow(Clone)/Panel/CuranSort/OK");
				Assert.Equal (new[] { "b", "c", "a" }, Listed ());
			}
		}

		[Fact]
		public void TheClanMenusUnitListOpensAndNoClosedWindowIsUpdated ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				// The list opens its sort window and closes it at once: the engine gives a closed window no further frame.
				var closedWindowUpdated = false;
				Application.LogCallback log = (m, _, _) => closedWindowUpdated |= m.Contains ("Window instance is null");
				Application.logMessageReceived += log;
				try {
					HomeTests.Tap ("GrandMenuCanvas/CuranButton");
					HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_curanlist");
					GameHost.RunUntil (() => GameHost.Find (List + "SortButton/Text") != null);
					Engine.RunFor (1);
				} finally {
					Application.logMessageReceived -= log;
				}
				Assert.False (closedWindowUpdated);
			}
		}

		[Fact]
		public void ComposingShowsTheExperienceAndCostOfTheChosenSeedsAndSendsThem ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 1000, "a", "b", "c");
				Open<CommonWindow.ClanStrengthningWindow> (host, w => w.isStrengthing = true);
				Press (Strengthen + "PANEL_UPPER/Panel_MainCuran/Image_Curan_Icon/KuranIconFrame/IconButton");
				Press (Icon ("a"));
				Press (Strengthen + "PANEL_UPPER/Panel_Right/Clans/KuranIconFrame(Clone)/IconButton");
				Press (Icon ("b"));
				Press (Icon ("c"));
				Press (List + "PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON");

				// Two same-element seeds give 2 x 10 x 1.5 = 30 exp: level 1 -> 3; each seed costs level x 100.
				Assert.Equal ("<color=red>3</color>", Shown (Strengthen + "PANEL_MIDDLE/Panel_RIGHT/Panel_OUTLINE/Panel_PRM_Lv/Text_PRM"));
				Assert.Equal ("200", Shown (Strengthen + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM"));
				Press (Strengthen + "PANEL_TO_STRENGTHNING");
				// The result panel counts up to the level the preview showed, 3, for 200 of the 1000 coins.
				const string level = Strengthen + "ClanStrengthning/CuranStrengthningCutin2/StrengthningResult/Panel_Lv/Text_Lv";
				GameHost.RunUntil (() => GameHost.Find (level) != null && Shown (level) == "3");
				Assert.Equal ("a", p.Clans.Single ().unique_id);
				Assert.Equal (new[] { 3, 800 }, new[] { p.Clans.Single ().level, p.Profile.money });
			}
		}

		[Fact]
		public void ComposingTakesNoTapWithoutSeedsAndIsRefusedWhenCoinsAreShort ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 100, "a", "b");
				p.Clans [0].level = 2;
				Open<CommonWindow.ClanStrengthningWindow> (host, w => w.isStrengthing = true);
				Press (Strengthen + "PANEL_TO_STRENGTHNING");	// no target yet: no tap
				Press (Strengthen + "PANEL_UPPER/Panel_MainCuran/Image_Curan_Icon/KuranIconFrame/IconButton");
				Press (Icon ("a"));
				Assert.False (GameHost.Find (Strengthen + "PANEL_TO_STRENGTHNING").GetComponent<Button> ().interactable);

				Press (Strengthen + "PANEL_UPPER/Panel_Right/Clans/KuranIconFrame(Clone)/IconButton");
				Press (Icon ("b"));
				Press (List + "PANEL_SELECT_OK/PANEL_SELECT_OK_BUTTON");
				// One seed on a level-2 target costs 2 x 1 x 100 = 200 coins; the player has 100.
				Assert.Equal ("200", Shown (Strengthen + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM"));
				Press (Strengthen + "PANEL_TO_STRENGTHNING");
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Alert(Clone)/Panel/Message") != null);
				Assert.StartsWith ("強化合成に必要なコインが不足しています。", Shown ("Dialog_Alert(Clone)/Panel/Message"));
				Assert.Equal (2, p.Clans.Count);
			}
		}

		[Fact]
		public void EvolvingAMaxLevelUnitShowsTheNeededItemAndCoinsSpendsThemAndShowsTheUnitEvolvedAtLevel1 ()
		{
			using (var host = new GameHost ()) {
				const string evolve = "CuranEvolutionMenuCanvas(Clone)/Panel/Curan_Evolution/";
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				p.Profile.money = 1000;
				p.Clans.Add (new ClanJson { unique_id = "a", clan = 1, level = 10 });
				p.Items.RemoveAll (x => x.item == 1);
				p.Items.Add (new Belririx.Api.Models.Item.ItemJson { item = 1, quantity = 1 });
				SocialTests.LoadHome (host);
				HomeTests.Tap ("GrandMenuCanvas/CuranButton");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_evolution");
				Press (evolve + "PANEL_UPPER/Panel_MainCuran/Image_Curan_Icon/KuranIconFrame/IconButton");
				Press (Icon ("a"));

				// Clan 1 needs one evolution item; the cost is the rarity's ratio x 1000 coins.
				Assert.Equal ("1/1", Shown (evolve + "PANEL_UPPER/Panel_Right/Panel_L1/Image_ItemBase/Panel_ItemNum/Text_ItemNum"));
				Assert.Equal ("1000", Shown (evolve + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD_NEED/Text_PRM"));
				Press (evolve + "PANEL_TO_STRENGTHNING");
				// The result balloon's first tap skips the cut-in, the second compares the unit's stats before and after
				// (level 10 of clan 1, level 1 of clan 2), the third closes it.
				const string balloon = "CuranEvolutionMenuCanvas(Clone)/Panel/ClanBalloon/ClanBalloonButton";
				Press (balloon);
				Press (balloon);
				const string stats = evolve + "ClanEvolution/CuranEvolutionCutin2/EvolutionResult/Panel_parameter/";
				Assert.Equal ("10", Shown (stats + "Panel_LEFT/Panel_OUTLINE/Panel_PRM_Lv/Text_PRM"));
				Assert.Equal ("<color=red>1</color>", Shown (stats + "Panel_RIGHT/Panel_OUTLINE/Panel_PRM_Lv/Text_PRM"));
				Press (balloon);
				// The evolution ends with its new-story notice (none for clan 2), which it leaves at the root once closed.
				GameHost.RunUntil (() => GameHost.Find ("NewStoryNotice(Clone)") != null);
				Assert.Null (GameHost.Find (evolve + "ClanEvolution"));
				var unit = p.Clans.Single (x => x.unique_id == "a");
				Assert.Equal (new[] { 2, 1, 0, 0 }, new[] { unit.clan, unit.level, p.Profile.money, p.Items.Single (x => x.item == 1).quantity });
			}
		}

		[Fact]
		public void SellingShowsTheMastersMoneyAndJewelsAndSellsOnlyTheChosenFreeUnits ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 1000, "a", "b", "c", "d");
				p.Clans [3].favorite = true;
				Open<CommonWindow.ClanWeaponListWindow> (host, w => w.GetExchangeOrigin = () => 0);
				Press (List + "PANEL_TO_SellingMode/PANEL_TO_SellingMode");
				const string sell = List + "Panel_SELL_UNDER/PanelMask/";
				Press (sell + "PANEL_TO_Selling");	// nothing chosen: the button takes no tap
				Assert.Null (GameHost.Find ("Dialog_Info_Baikyaku(Clone)"));

				Press (Icon ("a"));	// in a deck
				Press (Icon ("d"));	// a favourite
				Press (Icon ("b"));
				Press (Icon ("c"));
				// Level 1, rarity 1: 100 coins (ratio 1.0 x base 100) and 1 jewel each.
				Assert.Equal ("200", Shown (sell + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM"));
				Press (sell + "PANEL_TO_Selling");
				Assert.Equal ("1200", Shown ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/Jewels/After2"));
				Assert.Equal ("2", Shown ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/Jewels/After1"));
				Press ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => p.Clans.Count == 2);
				Assert.Equal (new[] { "a", "d" }, p.Clans.Select (c => c.unique_id));
				Assert.Equal (new[] { 1200, 2 }, new[] { p.Profile.money, p.Status.clanjewel });

				// The list rebuilt after the sale, still selling, keeps the favourite from sale.
				GameHost.RunUntil (() => Listed ()?.Length == 2);
				Press (Icon ("d"));
				Assert.Equal ("0", Shown (sell + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM"));
			}
		}

		[Fact]
		public void ASaleWhoseReplyFailsReadsNoReplyAndLeavesTheList ()
		{
			using (var host = new GameHost ()) {
				SignUpWith (host, 1000, "a", "b");
				Open<CommonWindow.ClanWeaponListWindow> (host, w => w.GetExchangeOrigin = () => 0);
				Press (List + "PANEL_TO_SellingMode/PANEL_TO_SellingMode");
				Press (Icon ("b"));
				Press (List + "Panel_SELL_UNDER/PanelMask/PANEL_TO_Selling");
				var exceptions = 0;
				Application.LogCallback log = (_, _, type) => exceptions += type == LogType.Exception ? 1 : 0;
				Application.logMessageReceived += log;
				Api.Net.Requests.ForceError = true;
				try {
					Press ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/RightButton");
					// The player info asked after the failed sale fails too, and its error dialog shows.
					GameHost.RunUntil (() => BaseScene.fatalErrorOccured);
				} finally {
					Api.Net.Requests.ForceError = false;
					Application.logMessageReceived -= log;
				}
				Assert.Equal (0, exceptions);
				Assert.Equal (new[] { "a", "b" }, Listed ());
			}
		}

		[Fact]
		public void ComposeExperienceLevelsUpKeepingOnlyTheRemainderAndSaleGrowsHalfTheBasePerLevel ()
		{
			using (new GameHost (withServer: false)) {
				LoadMasters ();
				var unit = ClanObject.FromJson (new ClanJson { unique_id = "a", clan = 1, level = 1 });
				var material = ClanObject.FromJson (new ClanJson { unique_id = "b", clan = 1, level = 1 });
				Assert.Equal (15, material.GetComposedExp (unit, Belririx.Masterdata.Clan.Element.Ki));
				Assert.Equal (10, material.GetComposedExp (unit, Belririx.Masterdata.Clan.Element.Do));

				// Level 1 needs 6, level 2 needs 14: 15 reaches level 2 with 9 left; 5 more reach level 3.
				Assert.Equal (1, unit.AddExp (15));
				Assert.Equal (new[] { 2, 9 }, new[] { unit.Level, unit.Exp });
				Assert.Equal (150, unit.SellValue);
				unit.AddExp (5);
				Assert.Equal (new[] { 3, 0 }, new[] { unit.Level, unit.Exp });
			}
		}

		[Fact]
		public void ChoosingAChapterWithANewlyOwnedUnitRaisesItsBoostAndReportsItsScenario ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				p.AcquiredClans.Add (1);
				HomeTests.Tap ("GrandMenuCanvas/CuranButton");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_curanboost");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/CB_Menu_Canvas(Clone)/MainMissionContent/Panel_missionBase(Clone)/Panel_mission");
				// The fanfare shows ATK raised by the boost's +5, then the boost's scenario is reported as read.
				const string bar = "CuranMenuCanvas(Clone)/Panel/CB_Main_Canvas(Clone)/Result/BackGround/Bar/Texts/";
				GameHost.RunUntil (() => GameHost.Find (bar + "Text_num_after") != null, 10);
				Assert.Equal (int.Parse (Shown (bar + "Text_num_before")) + 5, int.Parse (Shown (bar + "Text_num_after")));
				GameHost.RunUntil (() => p.ReadScenarios.Contains (7), 10);
				Assert.Equal (new[] { 1 }, MyApplication.Instance.AcquiredClanList [1]);
				// The report gives the boost's effect, the character's ATK buff, which the client then reads; a second report of it adds nothing.
				GameHost.RunUntil (() => MyApplication.Instance.GetCharacterObjects () [0].BuffAtk == 5, 10);
				var boost = new Belririx.Api.Models.Scenario.SelectionObject (Belririx.Masterdata.Scenario.SelectionType.Sel, "cbsel_ch01_1_1", "", "");
				Call (Belririx.Api.Net.Scenario.Finish.Post (new Belririx.Api.Net.Scenario.Finish.Request (Belririx.Masterdata.Scenario.Scenario.GetByTag ("cbev_ch01_1"),
					new[] { boost }, new Belririx.Api.Models.Scenario.CostumeObject[0], new Belririx.Api.Models.Scenario.SelectionLogObject[0])));
				Assert.Equal (5, p.Characters.Single (c => c.character == 1).buff_atk);
			}
		}

		[Fact]
		public void DeckTwoIsChosenFilledFromDeckOneFormedForAnotherCharacterAndKept ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				// What the tutorial leaves (its test checks it): units of clans 1 to 4 in each of the four characters' deck 0; and a spare level-10 unit of clan 1.
				var p = host.Server.Store.Players.Single ();
				for (int ch = 1; ch <= 4; ch++)
					for (int i = 0; i < 4; i++) {
						p.Clans.Add (new ClanJson { unique_id = "u" + ch + i, clan = i + 1, level = 1 });
						p.Decks.Add (new DeckJson { character = ch, deck_number = 0, in_deck_order = i, player_clan_unique_id = "u" + ch + i });
					}
				p.Clans.Add (new ClanJson { unique_id = "s", clan = 1, level = 10 });
				HomeTests.Tap ("GrandMenuCanvas/CuranButton");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_hensei");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/TopBar/Panel/TrinaryList/Ayami");
				// DECK2, still empty, is filled with every character's deck 0 and kept as the current deck.
				const string window = "CuranFormationMenuCanvas2(Clone)/";
				HomeTests.Tap (window + "NextDeckButton");
				HomeTests.Tap ("Dialog_SetDummyFormation(Clone)/Panel/PicArea/CenterButton");
				Assert.Equal ("2", Shown (window + "DeckNumText"));
				GameHost.RunUntil (() => p.CurrentDeck == 1 && p.Decks.Count (d => d.deck_number == 1) == 16);
				// Ayami's automatic formation there takes the spare unit and is kept in deck 2 only.
				HomeTests.Tap (window + "Panel/AutoFormationButton");
				HomeTests.Tap (window + "Panel/AutoFormationDialog/PANEL_Auto1");
				HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
				string[] Ayami (int deck) => p.Decks.Where (d => d.character == 2 && d.deck_number == deck).Select (d => d.player_clan_unique_id).OrderBy (id => id).ToArray ();
				GameHost.RunUntil (() => Ayami (1).Contains ("s"));
				Assert.Equal (new[] { "s", "u21", "u22", "u23" }, Ayami (1));
				Assert.Equal (new[] { "u20", "u21", "u22", "u23" }, Ayami (0));
				// DECK1 is chosen back.
				HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton");
				HomeTests.Tap (window + "PrevDeckButton");
				GameHost.RunUntil (() => GameHost.Find (window + "DeckNumText")?.GetComponent<Text> ().text == "1");
			}
		}

		[Fact]
		public void WithFiveCharactersOnTheRingTheFormationsKaguraTabHoldsHerFourBars ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				// Home's change button turns the character ring from four to five.
				Object.FindObjectOfType<HomeSceneBehaviour> ().OnClickChangeButton ();
				HomeTests.Tap ("GrandMenuCanvas/CuranButton");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_hensei");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/TopBar/Panel/TrinaryList/Kagura");
				Engine.RunFor (1);
				Assert.Equal (4, GameHost.Find ("CuranMenuCanvas(Clone)/Panel/Curan_menu/TopBar/Panel/CuranFormation_Kagura/Panel_Curans/Panel_Bottom/Viewport/Content").transform.childCount);
			}
		}

		[Fact]
		public void AnAutomaticFormationConfirmedWithYesIsKept ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				// Tsubame's deck of four clan-1 units, beside spare units of clans 2 to 4.
				var p = host.Server.Store.Players.Single ();
				foreach (var (id, clan) in new[] { ("a0", 1), ("a1", 1), ("a2", 1), ("a3", 1), ("b", 2), ("c", 3), ("d", 4) })
					p.Clans.Add (new ClanJson { unique_id = id, clan = clan, level = 1 });
				for (int i = 0; i < 4; i++)
					p.Decks.Add (new DeckJson { character = 1, deck_number = 0, in_deck_order = i, player_clan_unique_id = "a" + i });
				HomeTests.Tap ("GrandMenuCanvas/CuranButton");
				HomeTests.Tap ("CuranMenuCanvas(Clone)/Panel/Curan_menu/Curan_mainMenu/Curanmenu/Scroll View/Viewport/Button_hensei");
				HomeTests.Tap ("CuranFormationMenuCanvas2(Clone)/Panel/AutoFormationButton");
				HomeTests.Tap ("CuranFormationMenuCanvas2(Clone)/Panel/AutoFormationDialog/PANEL_Auto2");
				// The confirmation, moved down so the formed team stays in view, shows its question and both answers.
				const string dialog = "Dialog_Information(Clone)/Panel/";
				GameHost.RunUntil (() => GameHost.Find (dialog + "PicArea/LeftButton") != null);
				Assert.Equal ("この編成でよろしいですか？", Shown (dialog + "Message"));
				Press (dialog + "PicArea/RightButton");
				// Yes saves the team of four different clans (the formation takes b, c and d) and names the strategy.
				GameHost.RunUntil (() => GameHost.Find (dialog + "PicArea/CenterButton") != null);
				Assert.Equal ("ダメ―ジ重視で編成しました。", Shown (dialog + "Message"));
				Assert.Equal (new[] { "b", "c", "d" }, p.Decks.Select (d => d.player_clan_unique_id).Where (id => !id.StartsWith ("a")).OrderBy (id => id));
			}
		}

		[Fact]
		public void SellingALevel6UnitPaysWhatTheListShows ()
		{
			using (var host = new GameHost ()) {
				var p = SignUpWith (host, 1000, "a", "b");
				p.Clans [1].level = 6;
				Open<CommonWindow.ClanWeaponListWindow> (host, w => w.GetExchangeOrigin = () => 0);
				Press (List + "PANEL_TO_SellingMode/PANEL_TO_SellingMode");
				const string sell = List + "Panel_SELL_UNDER/PanelMask/";
				Press (Icon ("b"));
				// Level 6: base 100 x (1 + 5 x 0.5).
				Assert.Equal ("350", Shown (sell + "Panel_BOTTOM_GOLD/Panel_OUTLINE/Panel_PRM_GOLD/Text_PRM"));
				Press (sell + "PANEL_TO_Selling");
				Assert.Equal ("1350", Shown ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/Jewels/After2"));
				Press ("Dialog_Info_Baikyaku(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => p.Clans.Count == 1);
				Assert.Equal (1350, p.Profile.money);
			}
		}
	}
}
