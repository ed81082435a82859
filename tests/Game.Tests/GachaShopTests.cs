/*
 * Checks the gacha and the shops end to end. Some tests tap through Home's windows, and others
 * open a single window on a bare menu scene; both then assert on the jewels, units, items and
 * slots held by the player record in the server store. Other tests skip the UI and post API
 * requests through Call, to check cost, price, drop weight and limit rules directly. OpenGacha and
 * OpenLimitedShop create the window, defer its Make to OnStartHook so it runs when the window
 * starts, and wait until the player's data has filled the list before any tap.
 */
using System.Linq;
using Api.Net;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Gacha;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuSteps;
using B = Belririx.Api.Net;
using Signup = Belririx.Api.Net.Player.Signup;

namespace Game.Tests
{
	/// <summary>The gacha and shop through the game's windows and API classes and the server stand-in, and the cost, price and limit rules they rest on.</summary>
	[Collection ("game state")]
	public class GachaShopTests
	{
		/// <summary>
		/// Path of the gacha list's banner row; each gacha, such as Gacha01, is a child of it.
		/// </summary>
		const string Banner = "ClanGachaWindow(Clone)/Panel/GachaList/Scroll View/Viewport/Content/Banner(Clone)";
		const string Goods = "LimitedShopWindow(Clone)/Panel/LimitedPoint/ShopList/Scroll View/Viewport";

		/// <summary>A scene to open the menus' windows on, holding the menu bar canvas as Home's scene does.</summary>
		static BaseScene MenuScene (GameHost host)
		{
			// Loads the masters and registers the grand menu canvas for the Title scene before
			// Scene builds it, so the windows find the menu bar as they do at Home.
			LoadMasters ();
			Engine.RegisterSceneObject ("Title", "GrandMenuCanvas", typeof (GrandMenu));
			return Scene (host);
		}

		static void OpenGacha (GameHost host, int jewel)
		{
			var scene = MenuScene (host);
			// A player past the tutorial (who has drawn its gacha, id 6), whose gacha window takes clicks.
			HomeTests.SavedTutorialStep (10);
			host.Server.Store.Players.Single ().DrawnGachas.Add (6);
			var win = scene.AddModalWindow<CommonWindow.ClanGachaWindow> ();
			// Make is held back until the window starts. It receives the jewel count to show and
			// an empty close callback.
			win.OnStartHook = () => win.Make (() => { }, jewel, true);
			// The banners take clicks once the player's data has come in.
			GameHost.RunUntil (() => GameHost.Find (Banner + "/Gacha01") != null);
			Engine.RunFor (2);
		}

		[Fact]
		public void ASingleDrawFromHomesGachaWindowShowsItsCostAsksPaysItsJewelsAndShowsTheDrawnUnit ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				// A thousand free jewels cover the 30 shown on the banner, so 1000 − 30 = 970 is
				// expected after the draw.
				p.FreeCoin = 1000;
				p.DrawnGachas.Add (6);
				HomeTests.Tap ("GrandMenuCanvas/GachaButton");
				Assert.Equal ("30", TextAt (Banner + "/Gacha01/Icon_Jewel/Text"));
				HomeTests.Tap (Banner + "/Gacha01");
				Tap ("Dialog_Info_Jewel(Clone)/Panel/PicArea/RightButton");

				// The result window shows the drawn unit the store holds, and its back button returns to the list.
				var shown = TextAt ("GachaResultWindow(Clone)/Panel/ItemImage/ClanCard/KuranCardFrame(Clone)/ClanName");
				Assert.Equal (970, p.FreeCoin);
				// The name on screen must match the master row of the one unit now in the store,
				// which shows the screen displays the unit actually drawn.
				Assert.Equal (GameServer.Master.Str (host.Server.Master.First ("Clan/Clan", "id", p.Clans.Single ().clan), "name"), shown);
				Tap ("GachaResultWindow(Clone)/Panel/BackButton");
				// Both conditions are needed: the result window gone and the banner back together
				// show the back button returned to the list.
				GameHost.RunUntil (() => GameHost.Find ("GachaResultWindow(Clone)") == null && GameHost.Find (Banner + "/Gacha01") != null);
			}
		}

		[Fact]
		public void TheJewelConfirmationShowsOnlyYesAndNoAndItsNoLetsTheGachaTakeTapsAgain ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// Exactly the 30-jewel cost, so the confirmation opens instead of the shortage
				// dialog.
				p.FreeCoin = 30;
				OpenGacha (host, 30);
				Tap (Banner + "/Gacha01");

				// The gacha's start hook hides the centre button and shows Yes and No.
				const string buttons = "Dialog_Info_Jewel(Clone)/Panel/PicArea/";
				GameHost.RunUntil (() => GameHost.Find (buttons + "LeftButton") != null);
				Assert.Null (GameHost.Find (buttons + "CenterButton"));
				// LeftButton is No. Declining must close the dialog, make the banner interactable
				// again and leave all 30 jewels in place.
				Tap (buttons + "LeftButton");
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Info_Jewel(Clone)") == null && GameHost.Find (Banner + "/Gacha01").GetComponent<Button> ().interactable);
				Assert.Equal (30, p.FreeCoin);
			}
		}

		[Fact]
		public void TheShopsSlotPurchaseAsksYesOrNoBuysOnYesAndItsResultsOneButtonGivesTheMenuBack ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				var slots = p.Status.clan_count_max;
				// Five free jewels pay for one slot purchase, which raises clan_count_max by five.
				p.FreeCoin = 5;
				HomeTests.Tap ("GrandMenuCanvas/ShopButton");
				const string clan = "ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/Clan";
				HomeTests.Tap (clan);
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Info_Waku(Clone)/Panel/PicArea/LeftButton") != null);
				Assert.Null (GameHost.Find ("Dialog_Info_Waku(Clone)/Panel/PicArea/CenterButton"));
				Tap ("Dialog_Info_Waku(Clone)/Panel/PicArea/RightButton");

				// The result shows only the button its hook wires, which closes it and the purchase.
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Info_Waku2(Clone)/Panel/PicArea/RightButton") != null);
				Assert.Null (GameHost.Find ("Dialog_Info_Waku2(Clone)/Panel/PicArea/CenterButton"));
				Tap ("Dialog_Info_Waku2(Clone)/Panel/PicArea/RightButton");
				Assert.Equal (slots + 5, p.Status.clan_count_max);
				// The purchase is finished only when the result dialog and the dilation window are
				// both gone and the Clan entry takes taps again.
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Info_Waku2(Clone)") == null && GameHost.Find ("ClanDilationWindow(Clone)") == null && GameHost.Find (clan).GetComponent<Button> ().interactable);
			}
		}

		[Fact]
		public void ADrawThePlayerCannotPayShowsTheShortageDialogAndSendsNothing ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// One jewel under the 30 cost. The client must stop before sending anything, so no
				// jewels leave and no unit arrives.
				p.FreeCoin = 29;
				OpenGacha (host, 29);
				Tap (Banner + "/Gacha01");

				Assert.Contains ("ジュエルが不足", TextAt ("Dialog_NoticeShortageJewel(Clone)/Panel/Message"));
				Engine.RunFor (1);
				// A frame later the confirmation still has not opened, so the shortage dialog took
				// its place.
				Assert.Null (GameHost.Find ("Dialog_Info_Jewel(Clone)"));
				Assert.Equal (29, p.FreeCoin);
				Assert.Empty (p.Clans);
			}
		}

		[Fact]
		public void GachaSingleAndTenDrawsFromTheListPayTheirJewelCostsAndGiveTheDrawnUnits ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// 330 equals the single-draw cost plus the ten-draw cost, as the next assertion
				// checks, so the two draws together empty the wallet.
				p.FreeCoin = 330;
				var list = Call (B.Gacha.List.Post (new B.Gacha.List.Request ()));
				Assert.Equal (330, list.FreeCoin);
				// Reads the value of a gacha's jewel entry in its consume list. First throws if a
				// gacha has no jewel cost.
				int Cost (GachaObject g) => g.ConsumeDataList.First (c => c.ConsumeType == ConsumeType.Jewel).Value.Value;
				var one = list.Gachas.First (g => g.GroupType == GroupType.Servent && g.RepeatType == RepeatType.Repeat1);
				var ten = list.Gachas.First (g => g.GroupType == GroupType.Servent && g.RepeatType == RepeatType.Repeat10);
				Assert.Equal (330, Cost (one) + Cost (ten));
				// The drop table the draw reads: clans nine in ten, the rest items.
				Assert.Equal (0.9f, one.RandomGacha.Frequencies.First ().Frequency, 3);

				Assert.Single (Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (one.GachaId, ConsumeType.Jewel, null))).Rewards);
				// One unit from the single draw and ten from the ten-draw make the 11 units
				// checked below.
				Assert.Equal (10, Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (ten.GachaId, ConsumeType.Jewel, null))).Rewards.Length);
				Assert.Equal (0, p.FreeCoin);
				Assert.Equal (11, p.Clans.Count);
				// Each unit is drawn by its weight; a weight 0 row never.
				Assert.All (p.Clans, u => Assert.True (GameServer.Master.Int (host.Server.Master.First ("Clan/Clan", "id", u.clan), "gacha_group1_weight") > 0));

				// With zero jewels left, another single draw returns an error and adds no unit.
				Assert.True (Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (one.GachaId, ConsumeType.Jewel, null))).IsError);
				Assert.Equal (11, p.Clans.Count);
			}
		}

		static void OpenLimitedShop (GameHost host)
		{
			var win = MenuScene (host).AddModalWindow<CommonWindow.LimitedShopWindow> ();
			win.OnStartHook = () => win.Make ();
			// Waits for three goods rows and for the client's jewel count to match the store. This
			// way the prices and sold-out marks are drawn from current data.
			GameHost.RunUntil (() => GameHost.Find (Goods)?.transform.childCount == 3 && MyApplication.Instance.FreeJewel == host.Server.Store.Players.Single ().FreeCoin);
		}

		[Fact]
		public void BuyingWithJewelsInTheShopPaysTheListedPriceAndAddsTheItem ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// The first item's listed price is 50, so 60 − 50 = 10 jewels are left after
				// buying it.
				p.FreeCoin = 60;
				OpenLimitedShop (host);
				Assert.Equal ("50", TextAt (Goods + "/LimitedPointItem(Clone)/TitleBase/NeedPointText"));
				Tap (Goods + "/LimitedPointItem(Clone)/TitleBase");
				Tap ("Dialog_Info_Jewel(Clone)/Panel/PicArea/RightButton");

				Assert.Contains ("Present", TextAt ("Dialog_Information(Clone)/Panel/Message"));
				Assert.Equal (10, p.FreeCoin);
				Assert.Equal (1, p.Items.Single (i => i.item == 1).quantity);
			}
		}

		[Fact]
		public void TooFewJewelsShowTheShortageDialogAndAnOwnedToTheLimitItemIsSoldOut ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.FreeCoin = 40;
				// Sets the count for shop entry 2 to 99; the list then shows its third row as sold
				// out while the second row stays on sale.
				p.ShopCounts [2] = 99;
				OpenLimitedShop (host);
				var outright = GameHost.Find (Goods).transform.GetChild (2);
				Assert.True (outright.Find ("SoldOut").gameObject.activeSelf);
				Assert.False (GameHost.Find (Goods).transform.GetChild (1).Find ("SoldOut").gameObject.activeSelf);
				// The sold-out row's button is invoked directly. No notice opens, so the tap is
				// ignored before any jewel check.
				outright.Find ("TitleBase").GetComponent<Button> ().onClick.Invoke ();
				Engine.RunFor (1);
				Assert.Null (GameHost.Find ("Dialog_Notice(Clone)"));

				// The first row costs 50, as the previous test shows, and 40 jewels fall short, so
				// nothing is bought.
				Tap (Goods + "/LimitedPointItem(Clone)/TitleBase");
				Assert.Equal ("ジュエルが足りません", TextAt ("Dialog_Notice(Clone)/Panel/Message"));
				Assert.Equal (40, p.FreeCoin);
				Assert.Empty (p.Items);
			}
		}

		[Fact]
		public void CandyBoughtWithJewelsCostsTheShopPriceAndAddsTheCandy ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				// Going by the balances checked below, two candies cost 20 in all: 25 − 20 = 5.
				p.FreeCoin = 25;
				var bought = Call (B.Shop.CandyShop.Post (new B.Shop.CandyShop.Request (1, 2)));
				Assert.False (bought.IsError);
				Assert.Equal (2, p.Candies.Single ().quantity);
				Assert.Equal (5, p.FreeCoin);

				// Five jewels are not enough for one more candy, so the request errors and the
				// count stays at 2.
				Assert.True (Call (B.Shop.CandyShop.Post (new B.Shop.CandyShop.Request (1, 1))).IsError);
				Assert.Equal (2, p.Candies.Single ().quantity);
			}
		}

		[Fact]
		public void AJewelPackPurchaseIsDeclinedByTheStoreTheShopShowsItsFailureAndNothingIsGranted ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				var shop = MenuScene (host).AddModalWindow<CommonWindow.JewelShopWindow> ();
				shop.OnStartHook = () => shop.Make ();
				// Two seconds let the jewel pack list fill before the first pack is tapped.
				Engine.RunFor (2);
				Tap ("JewelShopWindow(Clone)/Panel/Jewel/ShopList/Scroll View/Viewport/ItemSet_01/TitleBase");
				Tap ("Dialog_Information(Clone)/Panel/PicArea/RightButton");

				GameHost.RunUntil (() => GameHost.Find ("Dialog_Alert(Clone)/Panel/Message") != null);
				// The store's decline reaches the alert's message, and no paid jewel is granted.
				Assert.Contains ("PaymentDeclined", GameHost.Find ("Dialog_Alert(Clone)/Panel/Message").GetComponent<Text> ().text);
				Assert.Equal (0, p.Jewel);
			}
		}

		[Fact]
		public void TheSlotPurchaseTakesItsFiveJewelsPaidOnesFirstAsTheNextServerReplyShows ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				// Two paid and ten free jewels. The five-jewel purchase takes the 2 paid ones
				// first and then 3 free ones, leaving 0 paid and 7 free.
				p.PaidCoin = 2;
				p.FreeCoin = 10;
				HomeTests.Tap ("GrandMenuCanvas/ShopButton");
				const string clan = "ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/Clan";
				HomeTests.Tap (clan);
				Tap ("Dialog_Info_Waku(Clone)/Panel/PicArea/RightButton");
				Tap ("Dialog_Info_Waku2(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => GameHost.Find ("ClanDilationWindow(Clone)") == null && GameHost.Find (clan).GetComponent<Button> ().interactable);

				// The next purchase asks the server first: its dialog shows the 2 paid and 3 free jewels gone.
				HomeTests.Tap (clan);
				// Before2 appears only once the server's reply has filled the dialog's balance
				// fields, so the values read below come from the server.
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Info_Waku(Clone)/Panel/PicArea/Jewels/Before2") != null);
				Assert.Equal (new[] { "0", "7" }, new[] { TextAt ("Dialog_Info_Waku(Clone)/Panel/PicArea/Jewels/Before1"), TextAt ("Dialog_Info_Waku(Clone)/Panel/PicArea/Jewels/Before2") });
			}
		}
	}
}
