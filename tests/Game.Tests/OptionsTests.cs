/*
 * Plays through the option-side features: choosing and controlling an anime video, the error scene
 * after a failed connection, the title's web view links, the debug menu's BGM picker, the option
 * window's saved settings and the Home screen saver. Tests start either from the Title scene or
 * from Home past the tutorial. They drive the UI with taps and simulated key or mouse presses and
 * advance the engine clock with Engine.RunFor, RunFrames or RunUntil. Assertions check plugin
 * status, the active scene or the saved option data.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.HomeTests;

namespace Game.Tests
{
	/// <summary>Anime viewing, the error scene, the web view and the debug menu.</summary>
	[Collection ("game state")]
	public class OptionsTests
	{
		/// <summary>
		/// The anime list's first chapter button; it exists only while the list is showing.
		/// </summary>
		const string List = "ChapterSelectWindow(Clone)/Panel/ChapterBaseImage/Scroll View/Contents/ChapterButton4_01";

		[Fact]
		public void AnAnimeChosenFromTheListPlaysPausesResumesAndEndsBackAtTheList ()
		{
			using (var host = new GameHost ()) {
				StartFromTitle (host.Server.Url, "OnClickViewAnimeButton");
				SignUp ("Alice");
				// Accepting the anime notice records NoticeAnime in the option data.
				Tap ("Dialog_NoticeAnime(Clone)/Panel/PicArea/RightButton");
				Assert.True (MyApplication.Instance.GetOptionData ().NoticeAnime);
				Tap (List);
				Assert.Equal ("Anime 1\n【Chapter 1】", GameHost.Find ("ChapterSelectWindow(Clone)/CharaSelectWindow/Panel/ChapterText").GetComponent<Text> ().text);
				Tap ("ChapterSelectWindow(Clone)/CharaSelectWindow/Panel/Charas/CH00");
				var video = Object.FindObjectOfType<VideoPlayerPlugin> ();
				GameHost.RunUntil (() => video.VideoStatus == VideoPlayerPlugin.Status.Playing);
				Assert.Equal ("stream_010", video.currentKey.Tag);
				Assert.Equal ("Anime 1", GameHost.Find ("SceneBehaviour/MessageAnimeview").GetComponent<Text> ().text);
				Assert.Null (GameHost.Find (List));

				// The portrait button pauses and the landscape button resumes, so both act on the
				// same player.
				Tap ("SceneBehaviour/portratePlayButton_");
				Assert.Equal (VideoPlayerPlugin.Status.Pause, video.VideoStatus);
				Tap ("SceneBehaviour/landscapePlayButton_");
				Assert.Equal (VideoPlayerPlugin.Status.Playing, video.VideoStatus);
				// The video reaches its end: the script's OnFinish event exits to the list.
				video.duration = video.position + 0.5f;
				GameHost.RunUntil (() => GameHost.Find (List) != null);
				Assert.Equal (VideoPlayerPlugin.Status.STOP, video.VideoStatus);
			}
		}
	
		[Fact]
		public void ClosingAnErrorDialogLoadsTheErrorSceneWhichReturnsToTitle ()
		{
			// Built with the server turned off, so the start request fails and opens the network
			// error dialog.
			using (new GameHost (false)) {
				// No server answers at the chosen address.
				StartFromTitle ("http://127.0.0.1:9", "OnClickGameStartButton");
				Tap ("Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK");
				Tap ("NetErrorDialog(Clone)/Panel/Button/CloseButton");
				// Closing the dialog loads the Error scene at once, and that scene then returns to
				// Title without any further input.
				Assert.Equal ("Error", Engine.ActiveScene);
				GameHost.RunUntil (() => Engine.ActiveScene == "Title" && GameHost.Find ("SceneBehaviour/OnClickGameStartButton") != null);
			}
		}

		[Fact]
		public void TitleInfoAndContactLinksOpenTheWebViewAtTheSettingsAddressesAndTheBackKeyClosesIt ()
		{
			using (new GameHost ()) {
				Engine.LoadScene ("Title");
				Tap ("SceneBehaviour/OnClick_Info");
				Assert.Equal ("Information NEWS.", GameHost.Find ("WebView_Infomation(Clone)/Panel/WebView/TextMain").GetComponent<Text> ().text);
				var web = Object.FindObjectOfType<UniWebView> ();
				// Escape serves as the back key. Half a second gives the web view window time to
				// close before the contact link opens another.
				Input.PressKey (KeyCode.Escape);
				Engine.RunFor (0.5f);
				Assert.Null (GameHost.Find ("WebView_Infomation(Clone)"));
				Tap ("SceneBehaviour/OnClickBRADAVAN_Toiawase");
				// The addresses are the setting's (default) with the title scene's field names.
				Assert.Equal (new[] { "http://127.0.0.1:5080/web/BRADAVAN_InfoUrl/", "http://127.0.0.1:5080/web/BRADAVAN_ToiawaseUrl/00000000" },
					web.loadedUrls.Concat (Object.FindObjectOfType<UniWebView> ().loadedUrls));
			}
		}
	
		[Fact]
		public void InADevelopmentBuildTheMainMenusDebugMenuPlaysTheChosenBgm ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				// The menu as the grand menu's menu button opens it.
				Object.FindObjectOfType<GrandMenu> ().ShowMainMenuWindow ();
				GameHost.RunUntil (() => GameHost.Find ("MainMenuWindow(Clone)") != null);
				Tap ("MainMenuWindow(Clone)/ButtonRoot/デバッグメニュー/IconBack");
				var menu = Object.FindObjectOfType<DebugMenu> ();
				Assert.True (menu.isActiveAndEnabled);
				Engine.RunFrames (2);
				// Picks the one visible BGM button labelled M37. Single fails if there is none or
				// more than one.
				var m37 = menu.BgmContent.Cast<Transform> ().Single (b => b.gameObject.activeSelf && b.Find ("Text").GetComponent<Text> ().text == "M37");
				var bgm = Object.FindObjectOfType<BgmManager> ().GetComponentsInChildren<AudioSource> ();
				// Confirms M37 is not already playing, so the later check shows the button started
				// it.
				Assert.DoesNotContain (bgm, a => a.isPlaying && a.clip != null && a.clip.name.EndsWith ("M37"));
				m37.GetComponent<Button> ().onClick.Invoke ();
				GameHost.RunUntil (() => bgm.Any (a => a.isPlaying && a.clip != null && a.clip.name.EndsWith ("M37")));
				// A track started keeps playing past the fade-out of the one before it (here Home plays its own again).
				Engine.RunFor (2);
				Assert.Contains (bgm, a => a.isPlaying);
			}
		}
	
		[Fact]
		public void TheOptionWindowSetsTheVolumesAndKeepsTheOtherSettingsWhichPersistAcrossStarts ()
		{
			// No server is needed, because the option window works on the Title scene alone.
			using (new GameHost (false)) {
				Engine.LoadScene ("Title");
				// As the main menu's system button opens it.
				BaseScene.GetBaseScene ().AddModalWindow<CommonWindow.OptionWindow> ().SetCloseEvent (() => { });
				GameHost.RunUntil (() => Object.FindObjectOfType<OptionScript> () != null);
				Engine.RunFrames (2);
				var ui = Object.FindObjectOfType<OptionScript> ();
				ui.SeSlider.value = 0.6f;
				ui.ScreenSaverButton.isOn = true;
				// Moving the slider changes the SE manager's volume at once, before anything is
				// saved.
				Assert.Equal (0.6f, SeManager.Instance.MasterVolume);
				Tap ("OptionWindow(Clone)/Panel/TopBar/Panel/BackButton");
				// A fresh start of the app on the same saved data folder.
				typeof (MyApplication).GetField ("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
				MyApplication.Instance.Initialize ();
				var back = MyApplication.Instance.GetOptionData ();
				// The last three values are left at their starting values, which shows the window
				// keeps settings it did not touch.
				Assert.Equal (new object[] { 0.6f, true, 300f, 30f, 180f }, new object[] { back.SeVolume, back.EnableScreenSaver, back.ScreenSaverTimeSec, back.PerformanceValue, back.SleepTimeSec });
			}
		}

		[Fact]
		public void AtHomeTheScreenSaverStartsAfterItsIdleTimeAndATapReturnsHome ()
		{
			using (var host = new GameHost ()) {
				// The option window's lowest screen saver time, saved before the start.
				MyApplication.Instance.Initialize ();
				// Sixty seconds of idle time: the test checks that Home is still active at 55 s
				// and that the screen saver is active after 61 s.
				MyApplication.Instance.GetOptionData ().EnableScreenSaver = true;
				MyApplication.Instance.GetOptionData ().ScreenSaverTimeSec = 60;
				MyApplication.Instance.SaveOptionData ();
				HomeTests.ToHomePastTheTutorial (host);
				Engine.RunFor (55);
				Assert.Equal ("Home", Engine.ActiveScene);
				Engine.RunFor (6);
				Assert.Equal ("ScreenSaver", Engine.ActiveScene);
				// A press and a release one frame apart make a single tap, which ends the screen
				// saver.
				Input.PressMouse (0, true, Vector3.zero);
				Engine.RunFrames (1);
				Input.PressMouse (0, false, Vector3.zero);
				GameHost.RunUntil (() => Engine.ActiveScene == "Home" && Object.FindObjectOfType<HomeSceneBehaviour> ().IsReady (), 30);
			}
		}
	}
}
