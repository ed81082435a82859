/*
 * Drives the game's story flows end to end inside a test host. A player is signed up, Home is
 * loaded, and the story windows are opened by finding UI objects by hierarchy path and invoking
 * their buttons or toggles, while screen taps advance the scenario text until a choice or the list
 * comes back. The helpers share the game's singletons and the host, so each test opens a new
 * GameHost in a using block. The class sits in the "game state" collection, so xUnit runs it
 * serially with the other classes in that collection. One test checks the script parser directly
 * on small JSON scripts.
 */
using System;
using System.Linq;
using BranoTo;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	[Collection ("game state")]
	public class StoryTests
	{
		/// <summary>
		/// An empty behaviour that only hosts a coroutine, since StartCoroutine needs a
		/// MonoBehaviour attached to a GameObject.
		/// </summary>
		class Runner : MonoBehaviour { }

		/// <summary>A signed-up player and the common settings, as the title leaves them; the scene itself boots and reads home and master data.</summary>
		static void SignedUp ()
		{
			MyApplication.Instance.Initialize ();
			// TestServer.Run steps the signup enumerator to its end on this thread, so the player
			// exists before any assets load.
			TestServer.Run (Belririx.Api.Net.Player.Signup.Post (new Belririx.Api.Net.Player.Signup.Request ("Alice")));
			// The loader object stays in the scene for the coroutine's lifetime, and
			// LoadCommonAssetsDone is the only signal that it has finished.
			new GameObject ("loader").AddComponent<Runner> ().StartCoroutine (BaseScene.LoadCommonAssets ());
			GameHost.RunUntil (() => BaseScene.LoadCommonAssetsDone);
		}

		internal static void TapScreen ()
		{
			// Each of press and release is followed by one 1/30 s tick, so the game sees the
			// button down on one frame and up on the next.
			Input.PressMouse (0, true, Vector3.zero);
			Engine.Tick (1f / 30f);
			Input.PressMouse (0, false, Vector3.zero);
			Engine.Tick (1f / 30f);
		}

		static Button Choice (string text)
		{
			// GetComponentsInChildren without its flag skips inactive objects, so only visible
			// choices match, and the match is exact. A null result means the choice is not on
			// screen yet, which the RunUntil loops use as their keep-going signal.
			return Engine.Roots.SelectMany (r => r.GetComponentsInChildren<Button> ())
				.FirstOrDefault (b => b.GetComponentsInChildren<Text> ().Any (t => t.text == text));
		}

		static string[] LogLines ()
		{
			var log = GameHost.Find ("LogWindow(Clone)");
			// Inactive texts are included. An empty array is returned while the window is absent,
			// so callers can use Contains without a null check.
			return log == null ? new string[0] : log.GetComponentsInChildren<Text> (true).Select (t => t.text).ToArray ();
		}

		/// <summary>Home, for a player past the tutorial (saved menu flag), whose stories the list opens afresh.</summary>
		static void AtHome ()
		{
			SignedUp ();
			// Story progress is reset so the list opens afresh and does not carry over what an
			// earlier test read.
			StoryProgressCheck.Instance.Reset ();
			Entity.MenuControlFlags.Set (Entity.MenuControlFlags.Type.tutorial_flag, 10);
			// The flag is cleared before loading, so the wait below cannot be satisfied by a Home
			// left over from an earlier test.
			HomeSceneScenario.isEndInitializeHome = false;
			Engine.LoadScene ("Home");
			GameHost.RunUntil (() => GameHost.Find ("GrandMenuCanvas/StoryButton") != null && HomeSceneScenario.isEndInitializeHome, 30);
		}

		/// <summary>
		/// The path ends in a slash so a child name can be appended. TrimEnd('/') turns it back
		/// into the scroll content itself.
		/// </summary>
		const string Episodes = "StorySelectWindow(Clone)/01_STORY_MAIN(Clone)/ScrollView/Viewport/ScrollContent/";

		static void Press (string path)
		{
			GameHost.RunUntil (() => GameHost.Find (path) != null);
			// The object has existed for half a second of game time before the click. onClick is
			// invoked directly, so layout and raycasts play no part. A null reference is thrown if
			// the object has no Button.
			Engine.RunFor (0.5f);
			GameHost.Find (path).GetComponent<Button> ().onClick.Invoke ();
		}

		/// <summary>From the story list: "Chapter 1" (the first plate), yes, its script through "Stay home" back to the list.</summary>
		static void PlayChapterOneToTheList ()
		{
			Press (Episodes + "StoryPlate(Clone)/StoryPanel");
			Press ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
			// Every check taps once, so the text is advanced line by line until the choice
			// appears.
			GameHost.RunUntil (() => { TapScreen (); return Choice ("Stay home") != null; }, 30);
			Choice ("Stay home").onClick.Invoke ();
			// The plate reappearing is what shows that the scenario has ended and returned to the
			// list.
			GameHost.RunUntil (() => { TapScreen (); return GameHost.Find (Episodes + "StoryPlate(Clone)") != null; }, 30);
		}

		[Fact]
		public void TheStoryListShowsTheOpenedEpisodeWhoseScriptRunsThroughAChoiceBackToTheList ()
		{
			using (var host = new GameHost ()) {
				AtHome ();
				GameHost.Find ("GrandMenuCanvas/StoryButton").GetComponent<Toggle> ().isOn = true;
				Press ("StorySelectWindow(Clone)/00_STORY_MAIN_TOP(Clone)/ScrollView/Viewport/ScrollContent/StoryCell(Clone)");
				Press (Episodes + "StoryPlate(Clone)/StoryPanel");
				// The title is read before the dialog is confirmed, while the plate is still the
				// one being shown.
				var title = GameHost.Find (Episodes + "StoryPlate(Clone)/StoryPanel/Base/Anime/Title").GetComponent<Text> ().text;
				Press ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
				// Background, music and the character on stage are read while the script is still
				// at its first line, before later commands can change them.
				GameHost.RunUntil (() => LogLines ().Contains ("Good morning."), 30);
				var background = GameHost.Find ("SceneCtrl/bgRenderer").GetComponent<Image> ().sprite.name;
				var music = GameHost.Find ("BgmManager").GetComponents<AudioSource> ().Where (a => a.isPlaying).Select (a => a.clip.name).ToArray ();
				var onStage = GameHost.Find ("stage_0(Clone)/pos_bc/quake_pos/tsubame_move/tsubame") != null;
				GameHost.RunUntil (() => { TapScreen (); return Choice ("Stay home") != null; });
				Choice ("Stay home").onClick.Invoke ();
				// The taps stop at this line so that the snapshot below holds the chosen branch's
				// text.
				GameHost.RunUntil (() => { TapScreen (); return LogLines ().Contains ("Let's stay in."); });
				var read = LogLines ();
				GameHost.RunUntil (() => { TapScreen (); return GameHost.Find (Episodes + "StoryPlate(Clone)") != null; }, 30);

				Assert.Equal ("Chapter 1", title);
				Assert.Equal ("bg_room", background);
				Assert.Equal (new[] { "M20" }, music);
				Assert.True (onStage);
				Assert.Equal ("Home", Engine.ActiveScene);
				Assert.Contains ("Good morning.", read);
				// The other branch's line must never have been shown, which proves the choice
				// picked the branch.
				Assert.DoesNotContain ("Let's go out.", read);
				// The server store records the choice under the question's name.
				Assert.Contains (host.Server.Store.Players.Single ().SelectionLogs, l => l.name == "s01_01_q1");
			}
		}

		[Fact]
		public void AStoryPlayedToItsFinishAndAWonBattleStoryAreClearedWhileOneNotPlayedKeepsItsNewMark ()
		{
			using (var host = new GameHost ()) {
				// me is the server-side player record whose Stories are checked at the end.
				var me = BattleTests.AtHomeWithUnits (host);
				BattleTests.StartStoryBattle ("Chapter 1-1");
				BattleTests.Fight (() => Engine.ActiveScene == "BattleResult");
				BattleTests.PastTheResult ();
				PlayChapterOneToTheList ();
				// A second of game time lets the list refresh its New marks before they are read.
				Engine.RunFor (1);
				// Each plate's New mark, by its subtitle.
				var marks = GameHost.Find (Episodes.TrimEnd ('/')).transform.Cast<Transform> ().ToDictionary (
					p => p.GetComponentsInChildren<Text> ().First (t => t.name == "SubTitle").text, p => p.Find ("StoryPanel/IconPanel/NewIcon").gameObject.activeSelf);
				// The read story and the won battle have lost their New mark, while the unplayed
				// special battle keeps it: false, false, true.
				Assert.Equal (new[] { false, false, true }, new[] { "Good morning", "Chapter 1-1", "Special battle (hard)" }.Select (t => marks [t]));
				// Worked out by id: main_story 1 and 3 are cleared (1 each), and 4 stays at 0.
				Assert.Equal (new int?[] { 1, 1, 0 }, new[] { 1, 3, 4 }.Select (id => me.Stories.Single (s => s.main_story == id).cleared));
			}
		}

		[Fact]
		public void SkipRunsToTheFirstChoiceAndAutoModeOnToTheEndWithoutTaps ()
		{
			const string icons = "Canvas/Anchor/EventSystemIcons/SystemBase/";
			using (new GameHost ()) {
				AtHome ();
				// The scenario is started directly with its id and title, without going through
				// the story list.
				DaydraFader.ChangeSceneToScenario (null, UsualDayUtility.GetScenarioEngine, "s01_01", "Chapter 1");
				GameHost.RunUntil (() => LogLines ().Contains ("Good morning."), 30);
				// Skip must stop at the first choice by itself, with no taps in between.
				GameHost.Find (icons + "Button_Skip").GetComponent<Button> ().onClick.Invoke ();
				GameHost.RunUntil (() => Choice ("Walk together") != null);
				Choice ("Walk together").onClick.Invoke ();
				GameHost.Find (icons + "Button_Auto").GetComponent<Button> ().onClick.Invoke ();
				// No taps happen in this wait, so leaving the Scenario scene proves that auto mode
				// ran the rest of the script.
				GameHost.RunUntil (() => Engine.ActiveScene != "Scenario");
			}
		}

		[Fact]
		public void ChapterOnesFirstFinishGivesItsBromideWhichTheBromideMenuShowsAndZooms ()
		{
			const string menu = "MainMenuWindow(Clone)/Panel/BromideMenu(Clone)";
			using (var host = new GameHost ()) {
				// This test reaches Home through HomeTests' title route instead of AtHome.
				HomeTests.ToHomePastTheTutorial (host);
				HomeTests.Tap ("GrandMenuCanvas/StoryButton");
				Press ("StorySelectWindow(Clone)/00_STORY_MAIN_TOP(Clone)/ScrollView/Viewport/ScrollContent/StoryCell(Clone)");
				PlayChapterOneToTheList ();
				HomeTests.Tap ("GrandMenuCanvas/MenuButton");
				HomeTests.Tap ("MainMenuWindow(Clone)/ButtonRoot/Button_bromaid/IconBack");
				// The ?. keeps the wait going while the menu is missing: a null compares unequal
				// to the title.
				GameHost.RunUntil (() => GameHost.Find (menu + "/TitleText")?.GetComponent<Text> ().text == "Summer photo");
				var view = GameHost.Find (menu).GetComponent<BromideMenu> ();
				Assert.Equal ("007", view.bromaidNumber.text);
				// The zoom icon opens the full picture; a tap on it closes it again.
				Assert.False (view.FullScreen.gameObject.activeInHierarchy);
				// The zoom call must show the full-screen image at once, before its sprite has
				// arrived.
				view.OnClickZoomIcon ();
				Assert.True (view.FullScreenImage.gameObject.activeInHierarchy);
				// The full picture arrives as a download does, on a later frame.
				GameHost.RunUntil (() => view.FullScreenImage.sprite != null);
				view.OnClickFullscreen ();
				Assert.False (view.FullScreen.gameObject.activeInHierarchy);
			}
		}

		[Fact]
		public void TheMainListsInfoWindowShowsTheRootsTextClosesAndOpensAgainFromItsEventButtonWithTheSameCell ()
		{
			const string info = "StorySelectWindow(Clone)/evpWindow/";
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				HomeTests.Tap ("GrandMenuCanvas/StoryButton");
				Press ("StorySelectWindow(Clone)/00_STORY_MAIN_TOP(Clone)/ScrollView/Viewport/ScrollContent/StoryCell(Clone)");
				// The window opens by itself on the first visit, and again from the list's EventButton.
				void ShowsTheRootsTextAndItsCellThenCloses ()
				{
					// If Find returns null, the int? comparison null > 0 is false, so the wait
					// continues until the cell's text is filled in.
					GameHost.RunUntil (() => GameHost.Find (info + "Panel/ButtonBase/CellButton/Text_Kazari")?.GetComponent<Text> ().text.Length > 0);
					Assert.StartsWith ("The main story.", GameHost.Find (info + "EventInfo/Panel/Comment View/Viewport/Message").GetComponent<Text> ().text);
					Assert.Equal ("MainStory 01", GameHost.Find (info + "Panel/ButtonBase/CellButton/Text_Kazari").GetComponent<Text> ().text);
					Press (info + "EventInfo/Panel/BackButton");
					// The wait for the window to be destroyed keeps the second call from seeing
					// the old window.
					GameHost.RunUntil (() => GameHost.Find ("StorySelectWindow(Clone)/evpWindow") == null);
				}
				ShowsTheRootsTextAndItsCellThenCloses ();
				// This reopens the window from the list's EventButton, and the same checks must
				// hold.
				Press ("StorySelectWindow(Clone)/01_STORY_MAIN(Clone)/EventButton");
				ShowsTheRootsTextAndItsCellThenCloses ();
			}
		}

		static JSONArray Script (string json)
		{
			// The array is wrapped in an object because JSONObject.Parse reads an object, and
			// GetArray("story") takes the array back out.
			return JSONObject.Parse ("{\"story\":" + json + "}").GetArray ("story");
		}

		[Fact]
		public void TheScriptParserRefusesUnknownCommandsMissingOrNonNumberArgumentsAndJumpsToNoTag ()
		{
			var lines = ScenarioExecutor.Parse (Script ("[{\"com\":\"TAG\",\"param\":[\"a\"]},{\"com\":\"WAIT\",\"param\":[30]},{\"com\":\"SE\",\"param\":[\"Balloon\",0,true]},{\"com\":\"JUMP\",\"param\":[\"a\"]}]"));
			Assert.Equal (new[] { "TAG", "WAIT", "SE", "JUMP" }, lines.Select (l => l.Com));
			// A numeric parameter is read back as an int.
			Assert.Equal (30, lines [1].IntParam (0));
			// A boolean true parameter comes back as the string "1".
			Assert.Equal ("1", lines [2].Param (2));
			// An index past the parameter list returns the given default instead of throwing.
			Assert.Equal ("x", lines [0].Param (5, "x"));

			Assert.Contains ("line 1: unknown command DANCE", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"WAIT\",\"param\":[1]},{\"com\":\"DANCE\"}]"))).Message);
			Assert.Contains ("line 0: no command", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"param\":[1]}]"))).Message);
			Assert.Contains ("TALK needs 2 parameters", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"TALK\",\"param\":[\"tsubame\"]}]"))).Message);
			Assert.Contains ("WAIT parameter 1 is not a number", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"WAIT\",\"param\":[\"soon\"]}]"))).Message);
			// A name followed by three items leaves a text without its tag, so the pairs do not
			// come out even.
			Assert.Contains ("SEL needs a name and text/tag pairs", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"SEL\",\"param\":[\"q\",\"Yes\",\"y\",\"No\"]}]"))).Message);
			// A choice whose tag is not declared by any TAG line is refused at parse time.
			Assert.Contains ("no TAG nowhere", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"SEL\",\"param\":[\"q\",\"Yes\",\"nowhere\"]}]"))).Message);
			// Null input is refused with the same exception type.
			Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (null));
		}

		[Fact]
		public void TheEventTabListsTheEventRootsStoryWhichPlaysToItsFinishBackAtTheEventList ()
		{
			const string events = "StorySelectWindow(Clone)/03_EVENT_MAIN(Clone)/ScrollView/Viewport/ScrollContent/";
			using (new GameHost ()) {
				AtHome ();
				GameHost.Find ("GrandMenuCanvas/StoryButton").GetComponent<Toggle> ().isOn = true;
				// The Sleeps object under Tab2 switches the list to the event tab.
				Press ("StorySelectWindow(Clone)/00_STORY_MAIN_TOP(Clone)/Tab2/Sleeps");
				Press ("StorySelectWindow(Clone)/02_EVENT_MAIN_TOP(Clone)/ScrollView/Viewport/ScrollContent/StoryCell(Clone)");
				Press (events + "StoryPlate(Clone)/StoryPanel");
				// The subtitle is read from the Battleevent frame, the frame an event plate shows.
				var title = GameHost.Find (events + "StoryPlate(Clone)/StoryPanel/Base/Battleevent/SubTitle").GetComponent<Text> ().text;
				Press ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => LogLines ().Contains ("The spirits are restless tonight."), 30);
				GameHost.RunUntil (() => { TapScreen (); return GameHost.Find (events + "StoryPlate(Clone)") != null; }, 30);
				Assert.Equal ("Event story", title);
			}
		}

		[Fact]
		public void TheMemoriesSpecialTabListsTheSpecialBattleOpenedWhoseChoiceStartsTheBattle ()
		{
			const string special = "StorySelectWindow(Clone)/07_Special(Clone)/ScrollView/Viewport/ScrollContent/StoryPlate(Clone)/StoryPanel";
			using (var host = new GameHost ()) {
				var me = BattleTests.AtHomeWithUnits (host);
				// The special list is reached from a character tap and the scene's Daydra button,
				// not from the story toggle.
				HomeTests.TapCharacter ();
				Engine.RunFor (1);
				HomeTests.Tap ("SceneBehaviour/OnClickDaydraButton");
				Press ("StorySelectWindow(Clone)/06_Episode(Clone)/Tab2/Sleeps");
				// An opened plate shows its kind's frame (a locked one its Gray frame).
				GameHost.RunUntil (() => GameHost.Find (special + "/Base/Battle/SubTitle") != null);
				var title = GameHost.Find (special + "/Base/Battle/SubTitle").GetComponent<Text> ().text;
				Press (special);
				HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
				BattleTests.StartChosenBattle ();
				// A battle record on the server shows that the choice really started the battle.
				GameHost.RunUntil (() => me.Battles.Count == 1, 30);
				Assert.Equal ("Special battle", title);
			}
		}
	}
}
