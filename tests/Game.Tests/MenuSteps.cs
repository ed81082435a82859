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
	/// <summary>What the menus' tests share: a signed-up player, a call run to its reply, the master tables, a scene to open windows on and a tap.</summary>
	public static class MenuSteps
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

		internal static string TextAt (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			return GameHost.Find (path).GetComponent<Text> ().text;
		}
	}
}
