using System;
using System.IO;
using System.Linq;
using Api.Net;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Mission;
using Belririx.Api.Models.Reward;
using Belririx.Masterdata.Gacha;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using B = Belririx.Api.Net;
using Signup = Belririx.Api.Net.Player.Signup;

namespace Game.Tests
{
	/// <summary>The menus' jobs (gacha, shop, units, friends, missions and mail) through the game's API classes and the server stand-in, and the rules they rest on.</summary>
	[Collection ("game state")]
	public class MenusTests
	{
		internal static GameServer.PlayerState SignUp (GameHost host, string name)
		{
			var f = Signup.Post (new Signup.Request (name));
			TestServer.Run (f);
			Assert.False (f.HasException);
			return host.Server.Store.Players.Single (p => p.Profile.name == name);
		}

		internal static T Call<T> (Util.Future<T> f)
		{
			TestServer.Run (f);
			Assert.False (f.HasException);
			return f.Result;
		}

		/// <summary>The client's master tables read from resources/, as the downloader would map them.</summary>
		internal static void LoadMasters ()
		{
			var dir = AppContext.BaseDirectory;
			while (!Directory.Exists (Path.Combine (dir, "resources", "Belririx"))) dir = Path.GetDirectoryName (dir);
			var res = Path.Combine (dir, "resources");
			DownloadResource.Instance = new DownloadResource ();
			Directory.CreateDirectory (DownloadResource.Instance.ResourceDirectory);
			foreach (var f in Directory.GetFiles (Path.Combine (res, "Belririx", "Masterdata"), "*.json", SearchOption.AllDirectories)) {
				var table = Path.GetRelativePath (res, f).Replace ('\\', '/').Replace (".json", "");
				var name = table.Replace ('/', '_');
				File.Copy (f, Path.Combine (DownloadResource.Instance.ResourceDirectory, name), true);
				DownloadResource.Instance.AddMapping (table, name);
			}
		}

		[Fact]
		public void GachaSingleAndTenDrawsFromTheListPayTheirJewelCostsAndGiveTheDrawnUnits ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.FreeCoin = 330;
				var list = Call (B.Gacha.List.Post (new B.Gacha.List.Request ()));
				Assert.Equal (330, list.FreeCoin);
				int Cost (GachaObject g) => g.ConsumeDataList.First (c => c.ConsumeType == ConsumeType.Jewel).Value.Value;
				var one = list.Gachas.First (g => g.GroupType == GroupType.Servent && g.RepeatType == RepeatType.Repeat1);
				var ten = list.Gachas.First (g => g.GroupType == GroupType.Servent && g.RepeatType == RepeatType.Repeat10);
				Assert.Equal (330, Cost (one) + Cost (ten));

				Assert.Single (Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (one.GachaId, ConsumeType.Jewel, null))).Rewards);
				Assert.Equal (10, Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (ten.GachaId, ConsumeType.Jewel, null))).Rewards.Length);
				Assert.Equal (0, p.FreeCoin);
				Assert.Equal (11, p.Clans.Count);

				Assert.True (Call (B.Gacha.Draw.Post (new B.Gacha.Draw.Request (one.GachaId, ConsumeType.Jewel, null))).IsError);
				Assert.Equal (11, p.Clans.Count);
			}
		}

		[Fact]
		public void CandyBoughtWithJewelsCostsTheShopPriceAndAddsTheCandy ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.FreeCoin = 25;
				var bought = Call (B.Shop.CandyShop.Post (new B.Shop.CandyShop.Request (1, 2)));
				Assert.False (bought.IsError);
				Assert.Equal (2, p.Candies.Single ().quantity);
				Assert.Equal (5, p.FreeCoin);

				Assert.True (Call (B.Shop.CandyShop.Post (new B.Shop.CandyShop.Request (1, 1))).IsError);
				Assert.Equal (2, p.Candies.Single ().quantity);
			}
		}

		[Fact]
		public void AJewelPackPurchaseIsDeclinedByTheStoreTheShopShowsItsFailureAndNothingIsGranted ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				var shop = Scene (host).AddModalWindow<CommonWindow.JewelShopWindow> ();
				shop.OnStartHook = () => shop.Make ();
				Engine.RunFor (2);
				Tap ("JewelShopWindow(Clone)/Panel/Jewel/ShopList/Scroll View/Viewport/ItemSet_01/TitleBase");
				Tap ("Dialog_Information(Clone)/Panel/PicArea/RightButton");

				GameHost.RunUntil (() => GameHost.Find ("Dialog_Alert(Clone)/Panel/Message") != null);
				Assert.Contains ("PaymentDeclined", GameHost.Find ("Dialog_Alert(Clone)/Panel/Message").GetComponent<Text> ().text);
				Assert.Equal (0, p.Jewel);
			}
		}

		/// <summary>A scene to open windows on as the menus would (Home's own content is the home area's), with Requests pointed at the server again.</summary>
		internal static BaseScene Scene (GameHost host)
		{
			Engine.LoadScene ("Title");
			GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour") != null);
			Engine.RunFrames (30);
			Requests.CurrentServer = ServerType.UserServer;
			Requests.UserServerUrl = host.Server.Url;
			return BaseScene.GetBaseScene ();
		}

		internal static void Tap (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			GameHost.Find (path).GetComponent<Button> ().onClick.Invoke ();
			Engine.RunFor (1);
		}

		[Fact]
		public void ApplyThenAcceptMakesTwoPlayersFriendsOnBothLists ()
		{
			using (var host = new GameHost ()) {
				var alice = SignUp (host, "Alice");
				var aliceAccount = host.Server.Store.Last;
				host.Server.Store.Last = null;
				var bob = SignUp (host, "Bob");
				var bobAccount = host.Server.Store.Last;

				host.Server.Store.Last = aliceAccount;
				var applied = Call (B.Friend.Apply.Post (new B.Friend.Apply.Request (bob.Id)));
				Assert.Equal (Belririx.Masterdata.Friend.Status.Applying, applied.Friends.Single ().Status);

				host.Server.Store.Last = bobAccount;
				var accepted = Call (B.Friend.Accept.Post (new B.Friend.Accept.Request (alice.Id)));
				Assert.Equal ("Alice", accepted.Friends.Single ().Name);

				host.Server.Store.Last = aliceAccount;
				var list = Call (B.Friend.List.Post (new B.Friend.List.Request ()));
				Assert.Equal (Belririx.Masterdata.Friend.Status.Friend, list.Friends.Single ().Status);
			}
		}

		[Fact]
		public void AClearedMissionsRewardIsReceivedFromTheMissionWindowAndShownInItsNotice ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				LoadMasters ();
				Call (B.Mission.List.Post (new B.Mission.List.Request ()));
				p.Missions[0].mission_status_id = 2;
				var win = Scene (host).AddModalWindow<MissionWindowManager> ();
				win.OnStartHook = () => win.Show ();
				Tap ("MissionWindow(Clone)/transScrollViewport/missionRewardPanel(Clone)");

				GameHost.RunUntil (() => GameHost.Find ("MissionWindow(Clone)/missionRewardNotice(Clone)/textRewardName") != null);
				Assert.Equal ("Present", GameHost.Find ("MissionWindow(Clone)/missionRewardNotice(Clone)/textRewardName").GetComponent<Text> ().text);
				Assert.Equal (3, p.Missions[0].mission_status_id);
				Assert.Equal (1, p.Items.Single (i => i.item == 1).quantity);
			}
		}

		[Fact]
		public void ReceivingAMailGrantsItsGiftOnce ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				p.Mails.Add (new MailJson { unique_id = "m1", title = "gift", created_at = DateTime.Now, reward = new RewardJson { reward_type = 12, value = 30 } });
				Assert.Equal ("m1", Call (B.Mail.List.Post (new B.Mail.List.Request (0, 10))).Mails.Single ().UniqueId);

				Assert.Single (Call (B.Mail.Receive.Post (new B.Mail.Receive.Request (new[] { "m1" }))).ReceivedRewards);
				Assert.Empty (Call (B.Mail.Receive.Post (new B.Mail.Receive.Request (new[] { "m1" }))).ReceivedRewards);
				Assert.Equal (30, p.FreeCoin);
				Assert.Empty (Call (B.Mail.List.Post (new B.Mail.List.Request (0, 10))).Mails);
			}
		}

		[Fact]
		public void OnlyAClearedMissionRowTakesAClick ()
		{
			using (new GameHost (withServer: false)) {
				LoadMasters ();
				Engine.LoadScene ("Title");
				GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour") != null);
				var master = Belririx.Masterdata.Mission.Mission.Get (Util.TaggedInt32<Belririx.Masterdata.Mission.MissionTag>.Make (2));
				foreach (var status in new[] { 1, 2 }) {
					var panel = UnityEngine.Object.Instantiate (Resources.Load<MissionRewardPanel> ("Prefab/MissionRewardPanel"));
					var button = panel.gameObject.AddComponent<Button> ();
					int clicked = 0;
					panel.Show (MissionObject.FromJson (new MissionJson { unique_id = "m", mission_id = 2, mission_status_id = status, progress_value = 5, need_value = 3 }), master, id => clicked = id);
					button.onClick.Invoke ();
					Assert.Equal (status == 2 ? 2 : 0, clicked);
					Assert.Equal (status == 2, button.interactable);
				}
			}
		}
	}
}
