using System;
using System.Linq;
using Entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Home scene and its menus, options and tutorial rules (issues 5 and 13).</summary>
	[Collection ("game state")]
	public class HomeTests
	{
		const string Dialog = "SceneBehaviour/SelectServerButton/SelectServerDialog/";

		static void Tap (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			Engine.RunFor (0.5f);
			var go = GameHost.Find (path);
			// A placeholder makes a missing component on first ask, so only ask for what is there.
			var toggle = go.GetComponents<Toggle> ().FirstOrDefault ();
			if (toggle != null) toggle.isOn = true; else go.GetComponent<Button> ().onClick.Invoke ();
		}

		/// <summary>A first start as a person makes it: the user server, consent, sign-up, then Home.</summary>
		static void SignUpToHome (GameHost host, string name)
		{
			Engine.LoadScene ("Title");
			// The asset server of the user server choice (a serialized value the Player sets from a setting).
			foreach (var setup in UnityEngine.Object.FindObjectsOfType<SetupAssetBundle> ())
				typeof (SetupAssetBundle).GetField ("DevelopUserAssetBundleUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue (setup, host.Server.Url + "/resources/assets");
			Tap (Dialog + "UserServer");
			GameHost.Find (Dialog + "UserServer/InputField").GetComponent<InputField> ().text = host.Server.Url;
			Tap ("SceneBehaviour/OnClickGameStartButton");
			const string consent = "Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK";
			GameHost.RunUntil (() => GameHost.Find (consent) != null || GameHost.Find ("Dialog_Login1(Clone)") != null, 30);
			if (GameHost.Find (consent) != null) Tap (consent);
			GameHost.RunUntil (() => GameHost.Find ("Dialog_Login1(Clone)/Panel/INPUT") != null, 30);
			GameHost.Find ("Dialog_Login1(Clone)/Panel/INPUT").GetComponentInChildren<InputField> ().text = name;
			Tap ("Dialog_Login1(Clone)/Panel/PicArea/CenterButton");
			Tap ("Dialog_Login2(Clone)/Panel/PicArea/RightButton");
			GameHost.RunUntil (() => TopBarText ("userNameText") == name, 30);
		}

		static string TopBarText (string name)
		{
			var t = GameHost.Find ("FixingObjectCanvas/TopBar/" + name);
			return t == null ? null : t.GetComponent<Text> ().text;
		}

		[Fact]
		public void HomeShowsThePlayerFromTheServerInTheTopBar ()
		{
			using (var host = new GameHost ()) {
				SignUpToHome (host, "Alice");
				Assert.Equal ("01", TopBarText ("levelText"));
				GameHost.RunUntil (() => TopBarText ("actText") != "");
				Assert.Equal ("100", TopBarText ("actText"));
				Assert.NotNull (GameHost.Find ("GrandMenuCanvas/MenuButton"));
			}
		}
	
		[Fact]
		public void MenuFlagsKeepTheSavedTextInStepAndReadAbsentFlagsAsZero ()
		{
			var saved = new System.Collections.Generic.Dictionary<string, string> { { "tutorial_flag", "3" } };
			MenuControlFlags.SetData (() => saved);
			Assert.Equal (0, MenuControlFlags.Get (MenuControlFlags.Type.home_position));
			MenuControlFlags.Set ("tutorial_flag", "9.7");
			MenuControlFlags.Set (MenuControlFlags.Type.home_position, 1);
			Assert.Equal ("9", saved ["tutorial_flag"]);
			Assert.Equal ("1", saved ["home_position"]);
			MenuControlFlags.Set ("no_such_flag", 5);
			Assert.Equal (5, MenuControlFlags.Get (MenuControlFlags.Type.None));
		}

		[Fact]
		public void OptionsSavedAsTheOptionWindowClosesAreReadBackOnTheNextStart ()
		{
			using (new GameHost (false)) {
				MyApplication.Instance.Initialize ();
				var option = MyApplication.Instance.GetOptionData ();
				Assert.Equal (0.2f, option.BgmVolume);
				option.BgmVolume = 0.7f; option.SeVolume = 0.1f; option.VoiceVolume = 0.9f; option.EnableSleep = false;
				MyApplication.Instance.SaveOptionData ();
				// A fresh start of the app on the same saved data folder.
				typeof (MyApplication).GetField ("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
				MyApplication.Instance.Initialize ();
				var back = MyApplication.Instance.GetOptionData ();
				Assert.Equal (new object[] { 0.7f, 0.1f, 0.9f, false, 300f }, new object[] { back.BgmVolume, back.SeVolume, back.VoiceVolume, back.EnableSleep, back.ScreenSaverTimeSec });
			}
		}

		[Fact]
		public void HomeTimerEndsAfterItsFramesAndTheTimeTextTurnsWhiteOnlyAtNight ()
		{
			using (new GameHost (false)) {
				var day = new UsualDayUtility ();
				int fired = 0;
				// 60 frames are one second; the time-up handler may start the next timer.
				day.StartTimer (() => { if (++fired == 1) day.StartTimer (() => fired++, 30); }, 60);
				for (int i = 0; i < 27; i++) { Engine.Tick (1f / 30f); day.OnUpdate (); }
				Assert.Equal (0, fired);
				for (int i = 0; i < 6; i++) { Engine.Tick (1f / 30f); day.OnUpdate (); }
				Assert.Equal (1, fired);
				for (int i = 0; i < 20; i++) { Engine.Tick (1f / 30f); day.OnUpdate (); }
				Assert.Equal (2, fired);

				var canvas = new GameObject ("FixingObjectCanvas");
				foreach (var name in new[] { "TimeText", "BattText" }) new GameObject (name, typeof (Text)).transform.SetParent (canvas.transform);
				day.ChangeTimeTextColor (Belririx.Masterdata.Scenario.Timezone.Night);
				Assert.Equal (Color.white, day.GetObjectText (UsualDayUtility.CanvasKind.Fixing, "BattText").color);
				day.ChangeTimeTextColor (Belririx.Masterdata.Scenario.Timezone.Evening);
				Assert.Equal (Color.black, day.GetObjectText (UsualDayUtility.CanvasKind.Fixing, "TimeText").color);
			}
		}

		[Fact]
		public void TutorialStepsAdvanceOnlyWhenTheCurrentStepsScenarioEnds ()
		{
			using (new GameHost (false)) {
				System.IO.Directory.CreateDirectory (DownloadResource.Instance.ResourceDirectory);
				System.IO.File.WriteAllText (System.IO.Path.Combine (DownloadResource.Instance.ResourceDirectory, "ie"),
					"[{\"id\":1,\"tutorial_num\":1,\"chapter\":1,\"cid\":\"both\",\"reason\":2,\"target\":3,\"tag\":\"interrupt/a\"}," +
					"{\"id\":2,\"tutorial_num\":2,\"chapter\":1,\"cid\":\"both\",\"reason\":3,\"target\":2,\"tag\":\"interrupt/b\"}," +
					"{\"id\":3,\"tutorial_num\":3,\"chapter\":1,\"cid\":\"both\",\"reason\":2,\"target\":2,\"tag\":\"!end\"}]");
				DownloadResource.Instance.AddMapping ("Belririx/Masterdata/Scenario/InterruptEvent", "ie");
				MyApplication.Instance.LocalUserData.LoadState ();
				var tutorial = Belririx.Tutorial.Instance;

				Assert.Equal (999, Belririx.Tutorial.InProgress ());
				Belririx.Tutorial.Start ();
				Assert.Equal (1, Belririx.Tutorial.InProgress ());
				tutorial.ScenarioEnd ("interrupt/b");
				tutorial.ScenarioEnd ("interrupt/a", true);
				Assert.Equal (1, MyApplication.Instance.TutorialProgress);
				tutorial.ScenarioEnd ("interrupt/a");
				Belririx.Tutorial.Start ();
				Assert.Equal (2, Belririx.Tutorial.InProgress ());
				tutorial.ScenarioEnd ("interrupt/b");
				// The last step number counts as done.
				Assert.Equal (3, MyApplication.Instance.TutorialProgress);
				Assert.Equal (999, Belririx.Tutorial.InProgress ());
			}
		}
	}
}
