using System;
using System.IO;
using System.Linq;
using System.Threading;
using Api.Net;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// Starts the game the way the Player does (fresh saved data, the Player's scene registry) and,
	/// where a test needs it, the server stand-in on a free loopback port.
	/// </summary>
	public sealed class GameHost : IDisposable
	{
		public readonly GameServer.Server Server;

		/// <param name="saved">The saved data of an earlier start (the game started again), in place of fresh.</param>
		public GameHost (bool withServer = true, string saved = null)
		{
			var dir = saved ?? Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));
			Environment.SetEnvironmentVariable ("PERSISTENT_DATA_PATH", dir);
			Engine.Reset (true);
			// A fresh start of the app: its singletons are made again from the saved data.
			typeof (MyApplication).GetField ("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
			typeof (ScenarioSelector).GetField ("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
			typeof (Belririx.Tutorial).GetField ("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
			typeof (belririx.BattleLogic3).GetField ("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
			BaseScene.TutorialCheckHook = null;
			// and the rest of what one process keeps: open requests, the master file map and tables, the once-per-process
			// boot and initialization, the asset loader's state.
			Requests.busyCount = 0;
			DownloadResource.Instance = new DownloadResource ();
			foreach (var f in new[] { "bootComleted", "initializeCompleted", "initializing", "showingErrorDialog" })
				typeof (BaseScene).GetField (f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, false);
			foreach (var t in typeof (BaseScene).Assembly.GetTypes ())
				foreach (var f in t.GetFields (System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
					if (f.Name.StartsWith ("staticArray") || f.Name.StartsWith ("staticDict"))
						f.SetValue (null, null);
			// the story list's last position (StoryRoot, the enum's first) and its checked progress,
			typeof (CommonWindow.StoryMainView).GetField ("lastMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, 0);
			CommonWindow.StoryMainView.lastStory = CommonWindow.StoryMainView.lastSelectStory = null;
			StoryProgressCheck.Instance.Reset ();
			BaseScene.LoadCommonAssetsDone = false;
			BaseScene.SetagData = null;
			typeof (Belririx.GameServer).GetField ("lastGetServerLocalTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, DateTime.FromFileTimeUtc (0));
			// Home's own home request, made at most once an hour, has not been made yet.
			typeof (HomeSceneBehaviour).GetField ("lastHomeRequestTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, new DateTime (2000, 1, 1));
			BelririxWebView.isWebviewActive = BaseScene.BackbuttonLock = BaseScene.fatalErrorOccured = CommonWindow.Dialog.isDialogWindowActive = false;
			Battle3SceneBehaviour.BattleSetupReady = Battle3SceneBehaviour.BattleLoadingReady = Battle3SceneBehaviour.BattleSetupStart = CommonWindow.MainMenuWindow.isMainmenuOpen = false;
			AssetBundleManager.MamagerBusy = false;
			AssetBundleManager.AssetLoadingActiveCount = 0;
			Player.Setup (typeof (BaseScene).Assembly);
			Requests.Reset ();
			Requests.RedirectApiUrl = null;
			Requests.CurrentServer = ServerType.UserServer;
			if (withServer) {
				Server = GameServer.Program.Start (0);
				Requests.UserServerUrl = Server.Url;
				// The asset server of the user server choice (a serialized value of the title's SetupAssetBundle).
				AssetBundleManager.UserAssetBundleServer = Server.Url + "/resources/assets";
			}
		}

		/// <summary>Runs frames (letting replies from the loopback arrive) until done() holds.</summary>
		public static void RunUntil (Func<bool> done, float seconds = 20f)
		{
			var deadline = DateTime.Now.AddSeconds (seconds);
			while (!done ()) {
				if (DateTime.Now > deadline) throw new TimeoutException ();
				Engine.Tick (1f / 30f);
				Thread.Sleep (2);
			}
		}

		/// <summary>The active object at a path of names from a root, or null.</summary>
		public static GameObject Find (string path)
		{
			var names = path.Split ('/');
			var node = Engine.Roots.FirstOrDefault (r => r.name == names [0] && r.activeInHierarchy);
			foreach (var name in names.Skip (1)) {
				if (node == null) return null;
				node = Enumerable.Range (0, node.transform.childCount).Select (i => node.transform.GetChild (i).gameObject)
					.FirstOrDefault (g => g.name == name && g.activeInHierarchy);
			}
			return node;
		}

		public void Dispose ()
		{
			// The game's scenario links close first: a link cut by the server's end would report it (an error dialog) in the next test.
			foreach (var core in UnityEngine.Object.FindObjectsOfType<BranoTo.ADVCore> ()) core.CmdFunc_Stop ();
			if (Server != null) Server.Dispose ();
			Engine.Reset (true);
		}
	}
}
