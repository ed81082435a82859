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
		static GameServer.PlayerState SignUp (GameHost host, string name)
		{
			var f = Signup.Post (new Signup.Request (name));
			TestServer.Run (f);
			Assert.False (f.HasException);
			return host.Server.Store.Players.Single (p => p.Profile.name == name);
		}

		static T Call<T> (Util.Future<T> f)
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

		/// <summary>A scene to open windows on as the menus would (Home's own content is the home area's), with Requests pointed at the server again.</summary>
		static BaseScene Scene (GameHost host)
		{
			Engine.LoadScene ("Title");
			GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour") != null);
			Engine.RunFrames (30);
			Requests.CurrentServer = ServerType.UserServer;
			Requests.UserServerUrl = host.Server.Url;
			return BaseScene.GetBaseScene ();
		}

		static void Tap (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			GameHost.Find (path).GetComponent<Button> ().onClick.Invoke ();
			Engine.RunFor (1);
		}

		[Fact]
		public void ComposeEvolveAndSellChangeTheUnitsOnTheServer ()
		{
			using (var host = new GameHost ()) {
				var p = SignUp (host, "Alice");
				foreach (var id in new[] { "a", "b", "c" }) p.Clans.Add (new ClanJson { unique_id = id, clan = 1, level = 1 });

				var composed = Call (B.Clan.Compose.Post (new B.Clan.Compose.Request ("a", new[] { "b" })));
				Assert.Equal (new[] { "a", "c" }, composed.Clans.Select (c => c.UniqueId));

				Assert.True (Call (B.Clan.Evolve.Post (new B.Clan.Evolve.Request ("a"))).IsError);
				p.EvolutionItems.Add (new EvolutionItemJson { evolution_item = 1, quantity = 1 });
				var evolved = Call (B.Clan.Evolve.Post (new B.Clan.Evolve.Request ("a")));
				Assert.Equal (2, p.Clans.First (c => c.unique_id == "a").clan);
				Assert.Equal (0, p.EvolutionItems.Single ().quantity);

				var sold = Call (B.Clan.Sell.Post (new B.Clan.Sell.Request (new[] { "c" })));
				Assert.Equal (new[] { "a" }, sold.Clans.Select (c => c.UniqueId));
				Assert.Equal (100, p.Profile.money);
			}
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
