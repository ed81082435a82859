using System;
using System.IO;
using System.Linq;
using Api.Net;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Gacha;
using Belririx.Masterdata.Gacha;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using B = Belririx.Api.Net;
using Signup = Belririx.Api.Net.Player.Signup;

namespace Game.Tests
{
	/// <summary>The menus' jobs (gacha, shop and units) through the game's API classes and the server stand-in, and the rules they rest on.</summary>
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
	}
}
