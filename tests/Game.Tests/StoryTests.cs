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
		class Runner : MonoBehaviour { }

		/// <summary>A signed-up player and the common settings, as the title leaves them; the scene itself boots and reads home and master data.</summary>
		static void SignedUp ()
		{
			TestServer.Run (Belririx.Api.Net.Player.Signup.Post (new Belririx.Api.Net.Player.Signup.Request ("Alice")));
			new GameObject ("loader").AddComponent<Runner> ().StartCoroutine (BaseScene.LoadCommonAssets ());
			GameHost.RunUntil (() => BaseScene.LoadCommonAssetsDone);
		}

		static void TapScreen ()
		{
			Input.PressMouse (0, true, Vector3.zero);
			Engine.Tick (1f / 30f);
			Input.PressMouse (0, false, Vector3.zero);
			Engine.Tick (1f / 30f);
		}

		static Button Choice (string text)
		{
			return Engine.Roots.SelectMany (r => r.GetComponentsInChildren<Button> ())
				.FirstOrDefault (b => b.GetComponentsInChildren<Text> ().Any (t => t.text == text));
		}

		static string[] LogLines ()
		{
			var log = GameHost.Find ("LogWindow(Clone)");
			return log == null ? new string[0] : log.GetComponentsInChildren<Text> (true).Select (t => t.text).ToArray ();
		}

		[Fact]
		public void AStoryScriptFromTheScriptServerRunsToItsEndThroughAChoice ()
		{
			using (var host = new GameHost ()) {
				SignedUp ();
				ScenarioSelector.SetMode (ScenarioMode.Story, "s01_01");
				Engine.LoadScene ("Scenario");
				GameHost.RunUntil (() => { TapScreen (); return Choice ("Stay home") != null; });
				Choice ("Stay home").onClick.Invoke ();
				GameHost.RunUntil (() => { TapScreen (); return LogLines ().Contains ("Let's stay in."); });
				var read = LogLines ();
				GameHost.RunUntil (() => { TapScreen (); return Engine.ActiveScene != "Scenario"; });

				Assert.Contains ("Good morning.", read);
				Assert.DoesNotContain ("Let's go out.", read);
				Assert.Contains (host.Server.Store.Players.Single ().SelectionLogs, l => l.name == "s01_01_q1");
			}
		}

		[Fact]
		public void SkipRunsToTheFirstChoiceAndAutoModeOnToTheEndWithoutTaps ()
		{
			const string icons = "Canvas/Anchor/EventSystemIcons/SystemBase/";
			using (new GameHost ()) {
				SignedUp ();
				ScenarioSelector.SetMode (ScenarioMode.Story, "s01_01");
				Engine.LoadScene ("Scenario");
				GameHost.RunUntil (() => LogLines ().Contains ("Good morning."));
				GameHost.Find (icons + "Button_Skip").GetComponent<Button> ().onClick.Invoke ();
				GameHost.RunUntil (() => Choice ("Walk together") != null);
				Choice ("Walk together").onClick.Invoke ();
				GameHost.Find (icons + "Button_Auto").GetComponent<Button> ().onClick.Invoke ();
				GameHost.RunUntil (() => Engine.ActiveScene != "Scenario");
			}
		}

		static JSONArray Script (string json)
		{
			return JSONObject.Parse ("{\"story\":" + json + "}").GetArray ("story");
		}

		[Fact]
		public void TheScriptParserRefusesUnknownCommandsMissingOrNonNumberArgumentsAndJumpsToNoTag ()
		{
			var lines = ScenarioExecutor.Parse (Script ("[{\"com\":\"TAG\",\"param\":[\"a\"]},{\"com\":\"WAIT\",\"param\":[30]},{\"com\":\"SE\",\"param\":[\"Balloon\",0,true]},{\"com\":\"JUMP\",\"param\":[\"a\"]}]"));
			Assert.Equal (new[] { "TAG", "WAIT", "SE", "JUMP" }, lines.Select (l => l.Com));
			Assert.Equal (30, lines [1].IntParam (0));
			Assert.Equal ("1", lines [2].Param (2));
			Assert.Equal ("x", lines [0].Param (5, "x"));

			Assert.Contains ("line 1: unknown command DANCE", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"WAIT\",\"param\":[1]},{\"com\":\"DANCE\"}]"))).Message);
			Assert.Contains ("line 0: no command", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"param\":[1]}]"))).Message);
			Assert.Contains ("TALK needs 2 parameters", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"TALK\",\"param\":[\"tsubame\"]}]"))).Message);
			Assert.Contains ("WAIT parameter 1 is not a number", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"WAIT\",\"param\":[\"soon\"]}]"))).Message);
			Assert.Contains ("SEL needs a name and text/tag pairs", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"SEL\",\"param\":[\"q\",\"Yes\",\"y\",\"No\"]}]"))).Message);
			Assert.Contains ("no TAG nowhere", Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (Script ("[{\"com\":\"SEL\",\"param\":[\"q\",\"Yes\",\"nowhere\"]}]"))).Message);
			Assert.Throws<FormatException> (() => ScenarioExecutor.Parse (null));
		}
	}
}
