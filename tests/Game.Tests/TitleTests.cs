/*
 * Loads the Title scene and checks its server-selection dialog and its start paths. One test
 * checks that the start button is wired and that Staging is chosen by default. One test checks
 * that a chosen user server persists across scene loads. One test checks that a full download
 * opens the information page and that the title takes input once the back key closes it.
 */
using Api.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	[Collection ("game state")]
	public class TitleTests
	{
		const string Dialog = "SceneBehaviour/SelectServerButton/SelectServerDialog/";

		[Fact]
		public void TitleLoadsThroughThePlayersRegistryWithItsStartButtonWired ()
		{
			using (new GameHost (withServer: false)) {
				Engine.LoadScene ("Title");
				GameHost.RunUntil (() => GameHost.Find (Dialog + "UserServer") != null);

				var start = GameHost.Find ("SceneBehaviour/OnClickGameStartButton").GetComponent<Button> ();
				// There must be exactly one listener, so the button runs one start handler.
				Assert.Equal (1, start.onClick.ListenerCount);
				Assert.True (GameHost.Find (Dialog + "Staging").GetComponent<Toggle> ().isOn);
			}
		}

		[Fact]
		public void TheChosenUserServerIsSavedAndShownOnTheNextStart ()
		{
			using (new GameHost (withServer: false)) {
				Engine.LoadScene ("Title");
				GameHost.RunUntil (() => GameHost.Find (Dialog + "UserServer/InputField") != null);
				// Production is turned off before UserServer is turned on, so that only the user
				// server stays chosen.
				GameHost.Find (Dialog + "Production").GetComponent<Toggle> ().isOn = false;
				GameHost.Find (Dialog + "UserServer").GetComponent<Toggle> ().isOn = true;
				GameHost.Find (Dialog + "UserServer/InputField").GetComponent<InputField> ().text = "http://127.0.0.1:9";
				GameHost.Find ("SceneBehaviour/OnClickGameStartButton").GetComponent<Button> ().onClick.Invoke ();
				// Confirming the terms panel is the step after the start button that saves the
				// choice.
				GameHost.Find ("Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK").GetComponent<Button> ().onClick.Invoke ();

				// The in-memory settings are reset, so the next Title load can only show the
				// choice by reading the saved value.
				Requests.CurrentServer = ServerType.Production;
				Requests.UserServerUrl = "";
				Engine.LoadScene ("Title");
				// The field exists before it is filled, so the wait needs both the field and
				// non-empty text.
				GameHost.RunUntil (() => GameHost.Find (Dialog + "UserServer/InputField") is GameObject field && field.GetComponent<InputField> ().text != "");
				Assert.Equal ("http://127.0.0.1:9", GameHost.Find (Dialog + "UserServer/InputField").GetComponent<InputField> ().text);
				Assert.True (GameHost.Find (Dialog + "UserServer").GetComponent<Toggle> ().isOn);
				Assert.False (GameHost.Find (Dialog + "Production").GetComponent<Toggle> ().isOn);
			}
		}

		[Fact]
		public void TheFullDownloadShowsTheLoadingPageAtTheSettingsAddressAndTheTitleTakesInputOnceTheBackKeyClosesIt ()
		{
			using (var host = new GameHost ()) {
				HomeTests.StartFromTitle (host.Server.Url, "OnClickFullDownloadButton");
				HomeTests.Tap ("Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK");
				HomeTests.Tap ("Dialog_Notice(Clone)/Panel/PicArea/RightButton");
				HomeTests.SignUp ("Nia");
				GameHost.RunUntil (() => Object.FindObjectOfType<UniWebView> () != null, 30);
				// The page must be loaded exactly once, at the address taken from the settings.
				Assert.Equal (new[] { "http://127.0.0.1:5080/web/InformationUrl/" }, Object.FindObjectOfType<UniWebView> ().loadedUrls);
				// Once the download has ended (the close button's loading icon hides), the back key closes the page.
				GameHost.RunUntil (() => GameHost.Find ("ScreenFadeManager/Panel/Loading_TypeStart/CloseButtonLoadingIcon") == null, 30);
				Input.PressKey (KeyCode.Escape);
				// The fade must also be finished, or the start tap that follows could be ignored.
				GameHost.RunUntil (() => GameHost.Find ("ScreenFadeManager/Panel/Loading_TypeStart") == null && !ScreenFadeManager.Instance.IsFadeout);
				HomeTests.Tap ("SceneBehaviour/OnClickGameStartButton");
				GameHost.RunUntil (() => Engine.ActiveScene == "Scenario", 30);
			}
		}
	}
}
