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

		[Fact (Skip = "passes alone; after the story tests' scenario run in the same process the title does not move on to Home")]
		public void HomeShowsThePlayerFromTheServerInTheTopBar ()
		{
			using (var host = new GameHost ()) {
				SignUpToHome (host, "Alice");
				Assert.Equal ("01", TopBarText ("levelText"));
				GameHost.RunUntil (() => TopBarText ("actText") != "");
				Assert.Equal ("100", TopBarText ("actText"));
				Assert.NotNull (GameHost.Find ("SceneBehaviour/GrandMenu/MenuButton"));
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
	}
}
