using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>Home's circle menu: the character ring.</summary>
	[Collection ("game state")]
	public class CircleMenuTests
	{
		/// <summary>A slide of the primary button from one screen position to another, as a finger gives it.</summary>
		internal static void Slide (Vector3 from, Vector3 to)
		{
			Input.PressMouse (0, true, from);
			for (int i = 1; i <= 10; i++) {
				Engine.Tick (1f / 30f);
				Input.mousePosition = Vector3.Lerp (from, to, i / 10f);
			}
			Engine.Tick (1f / 30f);
			Input.PressMouse (0, false, to);
			Engine.Tick (1f / 30f);
		}

		[Fact]
		public void ASlideDownTheRingSwitchesHomeToTheNextCharacterWhoStandsOnItsStage ()
		{
			using (var host = new GameHost ()) {
				HomeTests.ToHomePastTheTutorial (host);
				const string stage = "stage_0(Clone)/pos_bc/quake_pos/";
				GameHost.RunUntil (() => GameHost.Find (stage + "tsubame_move/tsubame") != null);
				// The ring (the lower left of the menu's 720x1280 space, here 600,850 to 600,1130), slid down by about a character's step.
				Slide (new Vector3 (1600, 363), new Vector3 (1600, 127));
				GameHost.RunUntil (() => GameHost.Find (stage + "ayami_move/ayami") != null && !ScreenFadeManager.Instance.IsFadeout, 30);
				Assert.Equal (1, MyApplication.Instance.GetCurrentTrinaryIndex ());
				Assert.Equal ("2", GameHost.Find ("CircleMenu/CircleMenuRoot/Shortcut/Center/Morning/4ch/Cid").GetComponent<Text> ().text);
				Assert.Null (GameHost.Find (stage + "tsubame_move"));
			}
		}
	}
}
