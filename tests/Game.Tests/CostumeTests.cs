/*
 * Drives the game through its own windows to check the gokigen point shop, the costume ticket
 * exchange and Home's costume change, plus one costume shop tab switch. Each test builds a
 * GameHost, reaches Home past the tutorial through HomeTests, then taps UI paths and waits with
 * GameHost.RunUntil. Every tap relies on the window the previous one opened, so the steps must run
 * in the order written. Assertions check both the screen and the player record in the host's
 * server store, so a step that only changes the screen is caught.
 */
using System.Linq;
using Entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The gokigen point shop, the costume ticket's exchange and the costume change at Home.</summary>
	[Collection ("game state")]
	public class CostumeTests
	{
		/// <summary>
		/// True while GameHost.Find resolves the path to a live object; the tests wait on it for a
		/// window to open or close.
		/// </summary>
		static bool Shown (string path) => GameHost.Find (path) != null;

		[Fact]
		public void AGokigenTicketExchangedForACostumeIsOfferedAtHomesCostumeChangeAndWornOnceChosen ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				var p = host.Server.Store.Players.Single ();
				// The gokigen point shop opened (as the memory's SET_PARAM leaves it) and ten points earned.
				MenuControlFlags.Set (MenuControlFlags.Type.GokigenShop, 1);
				// After the one exchange below the test expects zero points left, so these ten
				// points are spent exactly on the ticket.
				p.Status.gokigen_point = 10;

				const string menu = "ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/";
				HomeTests.Tap ("GrandMenuCanvas/ShopButton");
				HomeTests.Tap (menu + "GokigenPoint");
				const string ticket = "GokigenShopWindow(Clone)/Panel/GokigenPoint/ShopList/Scroll View/Viewport/GokigenPointItem(Clone)/TitleBase";
				Assert.Equal ("Costume ticket", MenuSteps.TextAt (ticket + "/ItemNameText"));
				HomeTests.Tap (ticket);
				HomeTests.Tap ("Dialog_Info_Gokigen(Clone)/Panel/PicArea/RightButton");
				HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton");
				Assert.Equal (0, p.Status.gokigen_point);
				HomeTests.Tap ("GokigenShopWindow(Clone)/Panel/GokigenPoint/BackButton");

				// The costume shop exchanges the ticket for her casual costume.
				HomeTests.Tap (menu + "Costume");
				const string costume = "CostumeShopWindow(Clone)/Panel/CostumeList/ShopList/Scroll View_Tsubame/Viewport/Tsubame casual";
				// The ticket count reflects the exchange just made. The casual row must not be
				// marked sold out yet, or its tap would do nothing.
				Assert.Equal ("所持コスチューム引換券：1 枚", MenuSteps.TextAt ("CostumeShopWindow(Clone)/Panel/CostumeList/CostumeTicket/Text"));
				Assert.False (GameHost.Find (costume).transform.Find ("SoldOut").gameObject.activeSelf);
				HomeTests.Tap (costume + "/TitleBase");
				HomeTests.Tap ("Dialog_Info_Costume(Clone)/Panel/PicArea/RightButton");
				HomeTests.Tap ("Dialog_GETCostume(Clone)/Panel/PicArea/CenterButton");
				// Costume id 6 is the one the casual row grants; the same id appears below as the
				// list's Item6 and in the player's current-costume record.
				Assert.Contains (p.Costumes, c => c.costume == 6);

				// Home's costume change offers both her costumes; the casual one, tapped twice, is chosen and worn.
				HomeTests.Tap ("GrandMenuCanvas/HomeButton");
				// Back at Home, the shop window and any modal must be gone before the character
				// can take a tap.
				GameHost.RunUntil (() => !Shown ("ShopWindow(Clone)") && !BaseScene.GetBaseScene ().HasModalWindow (), 30);
				HomeTests.TapCharacter ();
				Engine.RunFor (1);
				HomeTests.Tap ("SceneBehaviour/OnClickCostumeButton");
				const string items = "SelectItemWindow(Clone)/Panel/ScrollView/Viewport/Content/";
				// Taps the screen on each round to move through any talk the character tap
				// started, until the costume list has a sixth item.
				GameHost.RunUntil (() => { StoryTests.TapScreen (); return Shown (items + "Item6"); }, 30);
				Assert.Equal ("Tsubame uniform", MenuSteps.TextAt (items + "Item1/Name"));
				Assert.Equal ("Tsubame casual", MenuSteps.TextAt (items + "Item6/Name"));
				// Two taps on the same row: the first selects it and the second confirms it, which
				// starts the costume's scenario.
				HomeTests.Tap (items + "Item6");
				HomeTests.Tap (items + "Item6");
				GameHost.RunUntil (() => GameHost.Find ("ChatWindow(Clone)")?.GetComponentsInChildren<Text> ().Any (t => t.text == "How do I look?") == true);
				// Waits for the chat and its scenario to end, because the costume is reported to
				// the server only when the scenario finishes.
				GameHost.RunUntil (() => !Shown ("ChatWindow(Clone)") && ScenarioSelector.GetMode () == ScenarioMode.None);
				// The scenario's finish reported it: the server and the player's data hold it.
				Assert.Equal (6, p.CurrentCostumes.Single (c => c.character == 1 && c.timezone_name == "day").costume);
				Assert.Equal ("Tsubame casual", MyApplication.Instance.GetCurrentCostume ("tsubame", "day").Name);
			}
		}

		[Fact]
		public void OneTapOnAnotherCharactersTabInTheCostumeShopShowsHerListAndLeavesOnlyHerTabOn ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				HomeTests.Tap ("GrandMenuCanvas/ShopButton");
				HomeTests.Tap ("ShopWindow(Clone)/Panel/ShopMenu/ShopList/Scroll View/Viewport/Costume");
				const string shop = "CostumeShopWindow(Clone)/Panel/CostumeList/";
				foreach (var name in new[] { "Ayami", "Gabriella" }) {
					HomeTests.Tap (shop + "TrinaryList/" + name);
					Engine.RunFor (1);
					Assert.NotNull (GameHost.Find (shop + "ShopList/Scroll View_" + name));
					Assert.Null (GameHost.Find (shop + "ShopList/Scroll View_Tsubame"));
					// Exactly one toggle is on after each switch. This proves the earlier tab,
					// Tsubame's at first and then Ayami's, was turned off.
					Assert.Equal (new[] { name }, GameHost.Find (shop + "TrinaryList").GetComponentsInChildren<Toggle> ().Where (t => t.isOn).Select (t => t.name));
				}
			}
		}
	}
}
