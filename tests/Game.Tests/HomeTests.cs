using System;
using System.Linq;
using Entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Home scene and its menus, options and tutorial rules.</summary>
	[Collection ("game state")]
	public class HomeTests
	{
		const string Dialog = "SceneBehaviour/SelectServerButton/SelectServerDialog/";

		internal static void Tap (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			Engine.RunFor (0.5f);
			var go = GameHost.Find (path);
			// A placeholder makes a missing component on first ask, so only ask for what is there.
			var toggle = go.GetComponents<Toggle> ().FirstOrDefault ();
			if (toggle != null) toggle.isOn = true; else go.GetComponent<Button> ().onClick.Invoke ();
		}

		/// <summary>
		/// A signed-up player's start at the tutorial's last step: its saved data, the user server, consent, then Home.
		/// </summary>
		static void SignUpToHome (GameHost host, string name)
		{
			MenuSteps.SignUp (host, name);
			SavedTutorialStep (9);
			StartFromTitle (host.Server.Url, "OnClickGameStartButton");
			GameHost.RunUntil (() => GameHost.Find (Consent) != null, 30);
			Tap (Consent);
			GameHost.RunUntil (() => TopBarText ("userNameText") == name, 30);
		}

		/// <summary>The title with the user server at url (its asset server beside it), then a title button.</summary>
		internal static void StartFromTitle (string url, string button)
		{
			Engine.LoadScene ("Title");
			// The asset server of the user server choice (a serialized value the Player sets from a setting).
			foreach (var setup in UnityEngine.Object.FindObjectsOfType<SetupAssetBundle> ())
				typeof (SetupAssetBundle).GetField ("DevelopUserAssetBundleUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue (setup, url + "/resources/assets");
			Tap (Dialog + "UserServer");
			GameHost.Find (Dialog + "UserServer/InputField").GetComponent<InputField> ().text = url;
			Tap ("SceneBehaviour/" + button);
		}

		/// <summary>The terms consent (where asked) and the sign-up dialogs.</summary>
		const string Consent = "Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK";

		internal static void SignUp (string name)
		{
			GameHost.RunUntil (() => GameHost.Find (Consent) != null || GameHost.Find ("Dialog_Login1(Clone)") != null, 30);
			if (GameHost.Find (Consent) != null) Tap (Consent);
			GameHost.RunUntil (() => GameHost.Find ("Dialog_Login1(Clone)/Panel/INPUT") != null, 30);
			GameHost.Find ("Dialog_Login1(Clone)/Panel/INPUT").GetComponentInChildren<InputField> ().text = name;
			Tap ("Dialog_Login1(Clone)/Panel/PicArea/CenterButton");
			Tap ("Dialog_Login2(Clone)/Panel/PicArea/RightButton");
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
	
		static void Key (KeyCode key)
		{
			// The back key reaches the scene only while no dialog, lock or fade holds it.
			GameHost.RunUntil (() => !BaseScene.BackbuttonLock && !CommonWindow.Dialog.isDialogWindowActive && !MyApplication.Instance.IsStoppingInput, 10);
			Input.PressKey (key);
			Engine.RunFor (0.5f);
		}

		/// <summary>
		/// The saved data the tutorial leaves at a step from 9 on (9: after the clan formation step): the flag, the ring
		/// that its scenario after the battle unlocks, and the tutorial scenarios and window pages it has shown.
		/// </summary>
		internal static void SavedTutorialStep (int flag)
		{
			MyApplication.Instance.Initialize ();
			MenuControlFlags.Set (MenuControlFlags.Type.tutorial_flag, flag);
			MenuControlFlags.Set (MenuControlFlags.Type.RingMenuControl, 1);
			foreach (var shown in new[] { "tutorial/tutorial_00", "tutorial/tutorial_04", "UI/ClanGachaWindow", "UI/Curan/CuranMenuCanvas", "UI/Curan/CuranFormationMenuCanvas2" })
				MyApplication.Instance.AddTutirialShown (shown);
		}

		/// <summary>
		/// Home past the tutorial: the saved step 9 ends at Home with the tutorial-finished dialog, whose OK
		/// unlocks Home and runs the day's login bonus.
		/// </summary>
		internal static void ToHomePastTheTutorial (GameHost host)
		{
			SignUpToHome (host, "Bob");
			// Home's own mail list (asked as it gets ready) has come in before the dialog is closed, as a user's tap comes: the
			// dialog's mail list, asked while that one is on its way, would share its reply and both would offer the bonus.
			GameHost.RunUntil (() => MyApplication.Instance.NewMails.Any (m => m.LoginbonusReward != null));
			Tap ("Dialog_Tutorial_Finished(Clone)/Panel/PicArea/CenterButton");
			Tap ("Dialog_GETBonus(Clone)/Panel/PicArea/CenterButton");
			GameHost.RunUntil (() => GameHost.Find ("LoginBonusWindow(Clone)/ScrollContent/BonusBox(Clone)/ItemCount") != null);
			Key (KeyCode.Escape);
			GameHost.RunUntil (() => GameHost.Find ("LoginBonusWindow(Clone)") == null && !BaseScene.BackbuttonLock && !BaseScene.GetBaseScene ().HasModalWindow ());
			Assert.Equal (10, MenuControlFlags.Get (MenuControlFlags.Type.tutorial_flag));
		}

		static bool Shown (string path) => GameHost.Find (path) != null;

		/// <summary>A new player signed up from the title and played through the tutorial (its scenario, battle, gacha
		/// and deck steps) to its finished dialog; the player's server state.</summary>
		internal static GameServer.PlayerState PlayTheTutorial (GameHost host, string name)
		{
			StartFromTitle (host.Server.Url, "OnClickGameStartButton");
			SignUp (name);
			// The tutorial scenario talks, then goes to the tutorial battle.
			GameHost.RunUntil (() => { StoryTests.TapScreen (); return Engine.ActiveScene == "Battle3"; }, 60);
			Assert.Equal (3, MenuControlFlags.Get (MenuControlFlags.Type.tutorial_flag));
			// Its pages are closed and its turns played (the four units in order, the skill it teaches) until it ends.
			const string pages = "SceneBehaviour/TutorialCanvas/", units = "BattleCanvas(Clone)/ClanButtons/BattleClanButton(Clone)";
			GameHost.RunUntil (() => {
				var page = GameHost.Find ("SceneBehaviour/TutorialCanvas")?.transform.Cast<Transform> ().FirstOrDefault (t => t.gameObject.activeInHierarchy);
				if (page != null) {
					Tap (pages + page.name + "/Panel/PicArea/CenterButton");
					if (page.name == "Tutorial4B") {
						const string skills = "BattleCanvas(Clone)/SkillSelectDialog(Clone)/";
						GameHost.Find (skills + "SkillList").transform.GetChild (2).Find ("IconButton").GetComponent<Button> ().onClick.Invoke ();
						Tap (skills + "UseSkillButton");
					}
				} else if (Shown (units)) {
					foreach (Transform unit in GameHost.Find (units).transform.parent) unit.Find ("Button/Button").GetComponent<Button> ().onClick.Invoke ();
				}
				Engine.RunFor (2);
				return Engine.ActiveScene != "Battle3";
			}, 120);
			// Home, after the scenario that follows the battle: the gacha step.
			GameHost.RunUntil (() => { StoryTests.TapScreen (); return Shown ("Dialog_Tutorial_GachaLock(Clone)"); }, 60);
			Tap ("Dialog_Tutorial_GachaLock(Clone)/Panel/PicArea/CenterButton");
			const string gacha = "ClanGachaWindow(Clone)/Panel/Tutorial/TutorialGacha";
			Tap (gacha + "1A/Panel/PicArea/CenterButton");
			Tap (gacha + "1B/Panel/PicArea/CenterButton");
			Tap ("GachaResultWindow(Clone)/Panel/BackButton");
			Assert.Equal (8, MenuControlFlags.Get (MenuControlFlags.Type.tutorial_flag));
			Tap (gacha + "1C/Panel/PicArea/CenterButton");
			// The clan menu's deck step, then back Home to the finished dialog.
			Tap ("CuranMenuCanvas(Clone)/Panel/Tutorial/TutorialCuran1A/Panel/PicArea/CenterButton");
			foreach (var step in new[] { "12B", "12C", "12E" })
				Tap ("CuranFormationMenuCanvas2(Clone)/Panel/Tutorial/TutorialCuran" + step + "/Panel/PicArea/CenterButton");
			GameHost.RunUntil (() => !Shown ("CuranFormationMenuCanvas2(Clone)"));
			Key (KeyCode.Escape);
			Tap ("Dialog_Tutorial_Finished(Clone)/Panel/PicArea/CenterButton");

			return host.Server.Store.Players.Single (p => p.Profile.name == name);
		}

		[Fact]
		public void ANewPlayerPlaysTheTutorialFromSignUpThroughItsBattleGachaAndDeckStepsToTheUnlockedMenus ()
		{
			using (var host = new GameHost ()) {
				var p = PlayTheTutorial (host, "Alice");
				Assert.Equal (10, MenuControlFlags.Get (MenuControlFlags.Type.tutorial_flag));
				// The starter units and the tutorial gacha's ten draw are the player's (the tutorial battle's units went with its end),
				// and each of the four characters' deck 0 holds four.
				Assert.Equal (26, p.Clans.Count);
				Assert.DoesNotContain (p.Clans, c => c.clan >= 216);
				Assert.Contains (6, p.DrawnGachas);
				Assert.Equal (new[] { 4, 4, 4, 4 }, Enumerable.Range (1, 4).Select (ch => p.Decks.Count (d => d.character == ch && d.deck_number == 0)));
			}
		}

		[Fact]
		public void TheDaysLoginBonusShowsOnArrivalWithItsRewardAndCountsAsReceivedOnClose ()
		{
			using (var host = new GameHost ()) {
				SignUpToHome (host, "Alice");
				Tap ("Dialog_Tutorial_Finished(Clone)/Panel/PicArea/CenterButton");
				Tap ("Dialog_GETBonus(Clone)/Panel/PicArea/CenterButton");
				const string day = "LoginBonusWindow(Clone)/ScrollContent/BonusBox(Clone)/";
				GameHost.RunUntil (() => GameHost.Find (day + "ItemCount") != null);
				Assert.Equal (new[] { "x 1000", "1日目" }, new[] { day + "ItemCount", day + "DateText" }.Select (p => GameHost.Find (p).GetComponent<Text> ().text));
				Assert.Equal ("Welcome back! Here is your login bonus.", GameHost.Find ("LoginBonusWindow(Clone)/Caption").GetComponent<Text> ().text);
				// The back key counts as OK: the window closes and the bonus time is saved.
				GameHost.RunUntil (() => { Key (KeyCode.Escape); return GameHost.Find ("LoginBonusWindow(Clone)") == null; });
				Assert.Equal (19, MyApplication.Instance.LocalUserData.data.LastLoginBonus.Length);
			}
		}

		[Fact]
		public void BackKeyAtHomeAsksToReturnToTitleCancelClosesItAndOkGoesToTitle ()
		{
			using (var host = new GameHost ()) {
				ToHomePastTheTutorial (host);
				const string dialog = "Dialog_Information(Clone)/Panel/";
				// The tutorial's last dialog leaves the character's icons taking taps, so the first back key is the Bye icon's.
				Key (KeyCode.Escape);
				Key (KeyCode.Escape);
				GameHost.RunUntil (() => GameHost.Find (dialog + "Message") != null, 5);
				Assert.Equal ("タイトル画面に戻りますか？", GameHost.Find (dialog + "Message").GetComponent<Text> ().text);
				Tap (dialog + "PicArea/LeftButton");
				GameHost.RunUntil (() => GameHost.Find ("Dialog_Information(Clone)") == null, 5);
				Engine.RunFor (0.5f);
				Key (KeyCode.Escape);
				Tap (dialog + "PicArea/RightButton");
				GameHost.RunUntil (() => UnityEngine.Object.FindObjectOfType<TitleSceneBehaviour> () != null, 10);
			}
		}

		/// <summary>Taps the character (the screen centre) until her menu's icons show, as a user taps
		/// again a screen that still takes no input.</summary>
		internal static void TapCharacter ()
		{
			var at = new Vector3 (Screen.width / 2, Screen.height / 2);
			GameHost.RunUntil (() => {
				Input.PressMouse (0, true, at);
				Engine.Tick (1f / 30f);
				Input.PressMouse (0, false, at);
				Engine.RunFor (0.5f);
				return Shown ("IconCanvas/IconRoot/ByeRoot");
			});
		}

		[Fact]
		public void ATapOnTheCharacterOpensHerMenuWhoseProfileOpensAndReturnsAndByeLeavesIt ()
		{
			using (var host = new GameHost ()) {
				ToHomePastTheTutorial (host);
				const string icons = "IconCanvas/IconRoot/";
				Assert.False (Shown (icons + "ByeRoot"));
				TapCharacter ();
				Assert.True (Shown (icons + "ProfileRoot") && Shown (icons + "DaydraRoot"));
				// The icons take a tap once the menu's opening (a second) is over and the Bye icon is in its idle state.
				Engine.RunFor (1);
				Tap ("SceneBehaviour/OnClickProfileButton");
				Tap ("ProfileWindow(Clone)/Panel/TopBar/ProfileButton");
				// Its basic data page shows the character's age.
				GameHost.RunUntil (() => GameHost.Find ("ProfileWindow(Clone)/Panel/Profile/ProfileDetail/AgeText")?.GetComponent<Text> ().text == "0");
				Tap ("ProfileWindow(Clone)/Panel/TopBar/BackButton");
				GameHost.RunUntil (() => !Shown ("ProfileWindow(Clone)") && Shown (icons + "ByeRoot"));
				Engine.RunFor (1);
				Tap ("SceneBehaviour/OnClickByeButton");
				GameHost.RunUntil (() => !Shown (icons + "ByeRoot"), 5);
				Assert.False (Shown (icons + "ProfileRoot"));
			}
		}

		[Fact]
		public void EachMenuButtonOpensItsWindow ()
		{
			using (var host = new GameHost ()) {
				ToHomePastTheTutorial (host);
				foreach (var (button, window) in new[] { ("StoryButton", typeof (StorySelectWindow)), ("GachaButton", typeof (CommonWindow.ClanGachaWindow)),
					("ShopButton", typeof (CommonWindow.ShopWindow)), ("CuranButton", typeof (CommonWindow.ClanMenuWindow)), ("MenuButton", typeof (CommonWindow.MainMenuWindow)) }) {
					Tap ("GrandMenuCanvas/" + button);
					GameHost.RunUntil (() => UnityEngine.Object.FindObjectOfType (window) != null, 10);
				}
			}
		}

		[Fact]
		public void TheCostumeChangeFromHomeOffersTheOwnedCostumeInItsChatEquipsTheChoiceAndReturnsHome ()
		{
			using (var host = new GameHost ()) {
				ToHomePastTheTutorial (host);
				// The character's menu, whose icons take taps once it has opened.
				TapCharacter ();
				Engine.RunFor (1);
				Tap ("SceneBehaviour/OnClickCostumeButton");
				const string costume = "SelectItemWindow(Clone)/Panel/ScrollView/Viewport/Content/Item1";
				GameHost.RunUntil (() => { StoryTests.TapScreen (); return Shown (costume); }, 30);
				Assert.Equal ("Tsubame uniform", GameHost.Find (costume + "/Name").GetComponent<Text> ().text);
				// The first tap tries it on, the second chooses it; she asks how it looks in her chat, which then closes.
				Tap (costume);
				Tap (costume);
				GameHost.RunUntil (() => GameHost.Find ("ChatWindow(Clone)")?.GetComponentsInChildren<Text> ().Any (t => t.text == "How do I look?") == true);
				GameHost.RunUntil (() => !Shown ("ChatWindow(Clone)") && ScenarioSelector.GetMode () == ScenarioMode.None);
				Assert.Contains (12, host.Server.Store.Players.Single ().ReadScenarios);
			}
		}

		[Fact]
		public void AHomeVisitWithTheServerStoppedShowsTheConnectionErrorDialog ()
		{
			using (var host = new GameHost ()) {
				ToHomePastTheTutorial (host);
				host.Server.Dispose ();
				Tap ("GrandMenuCanvas/StoryButton");
				GameHost.RunUntil (() => GameHost.Find ("StorySelectWindow(Clone)") != null, 10);
				Tap ("GrandMenuCanvas/HomeButton");
				GameHost.RunUntil (() => GameHost.Find ("NetErrorDialog(Clone)") != null, 20);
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
