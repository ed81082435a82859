using System;
using System.Linq;
using belririx;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using Entity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	[Collection ("game state")]
	public class BattleTests
	{
		/// <summary>
		/// A player past the tutorial at Home (signed up from the title) who owns four different units (or four for
		/// each of the first characters' decks), as gacha draws would give them.
		/// </summary>
		internal static GameServer.PlayerState AtHomeWithUnits (GameHost host, int units = 4)
		{
			HomeTests.ToHomePastTheTutorial (host);
			var me = host.Server.Store.Players.Single (p => p.Profile.name == "Bob");
			for (int n = 0; n < units; n++)
				me.Clans.Add (new Belririx.Api.Models.Clan.ClanJson { unique_id = host.Server.Store.NewId ("clan"), clan = n % 4 + 1, level = 1, created_at = DateTime.Now });
			return me;
		}

		const string Episodes = "StorySelectWindow(Clone)/01_STORY_MAIN(Clone)/ScrollView/Viewport/ScrollContent";

		/// <summary>Story -> Main -> the battle episode of that name -> yes.</summary>
		static void ChooseStoryBattle (string name)
		{
			HomeTests.Tap ("GrandMenuCanvas/StoryButton");
			HomeTests.Tap ("StorySelectWindow(Clone)/00_STORY_MAIN_TOP(Clone)/ScrollView/Viewport/ScrollContent/StoryCell(Clone)");
			Transform Panel () => GameHost.Find (Episodes)?.GetComponentsInChildren<Text> ().FirstOrDefault (t => t.name == "SubTitle" && t.text == name)?.transform.parent.parent.parent;
			GameHost.RunUntil (() => Panel () != null);
			Engine.RunFor (0.5f);
			Panel ().GetComponent<Button> ().onClick.Invoke ();
			HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/RightButton");
		}

		/// <summary>The battle episode chosen; no support candidate: on to the start check, whose start button is pressed.</summary>
		internal static void StartStoryBattle (string name)
		{
			ChooseStoryBattle (name);
			StartChosenBattle ();
		}

		/// <summary>After a battle's choice: no support candidate, on to the start check, whose start button is pressed.</summary>
		internal static void StartChosenBattle ()
		{
			HomeTests.Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton");
			GameHost.RunUntil (() => UnityEngine.Object.FindObjectOfType<BattleStartCheck> () != null);
			UnityEngine.Object.FindObjectOfType<BattleStartCheck> ().OnStartBattleButton ();
		}

		/// <summary>
		/// Until done() holds, each turn the player taps the party's clan buttons (four attack; a tap out of turn
		/// does nothing), and the battle's tutorial page when one shows (the full attack's, once its energy is there).
		/// </summary>
		internal static void Fight (Func<bool> done)
		{
			GameHost.RunUntil (() => {
				Engine.RunFor (0.5f);
				if (done ()) return true;
				var page = GameHost.Find ("SceneBehaviour/TutorialCanvas/Tutorial7A/Panel/PicArea/CenterButton");
				var clans = GameHost.Find ("BattleCanvas(Clone)/ClanButtons")?.GetComponentsInChildren<Button> ().Where (b => b.transform.parent.name == "Button");
				foreach (var b in page != null ? new[] { page.GetComponent<Button> () } : clans ?? new Button [0])
					b.onClick.Invoke ();
				return false;
			}, 120);
		}

		/// <summary>A won battle's result panels' OK buttons, until its story list shows again.</summary>
		internal static void PastTheResult ()
		{
			GameHost.RunUntil (() => {
				foreach (var panel in new[] { "Panel_Clear", "Panel_Gokigen", "Panel_GET", "Panel_HOUSHU_2" })
					if (GameHost.Find ("SceneBehaviour/PanelRoot/" + panel + "/Button_OK") is GameObject ok) ok.GetComponent<Button> ().onClick.Invoke ();
				Engine.RunFor (0.5f);
				return GameHost.Find (Episodes) != null;
			}, 40);
		}

		static string TextAt (string path) => GameHost.Find (path).GetComponent<Text> ().text;

		[Fact]
		public void AStoryBattleIsWonByTheProductionsHitsItsResultShowsTheRewardsAndTheWinMissionsRewardIsReceived ()
		{
			using (var host = new GameHost ()) {
				var me = AtHomeWithUnits (host);
				StartStoryBattle ("Chapter 1-1");
				GameHost.RunUntil (() => me.Battles.Count == 1);
				Assert.Equal (95, me.Status.act_point);
				var bl = BattleLogic3.Instance;
				GameHost.RunUntil (() => bl.EnemyHp == 40 && bl.BattleTrinaryHp > 0);

				// The hits land only from the production's clip events: the enemy's HP falls hit by hit, and the
				// party's by at most the enemy's attack less the party's defence (give or take the 5% spread).
				int enemyHits = 0, lastEnemy = bl.EnemyHp, lastParty = bl.BattleTrinaryHp, partyDrop = 0, expected = 0;
				Fight (() => {
					if (bl.EnemyHp < lastEnemy) enemyHits++;
					if (bl.BattleTrinaryHp < lastParty && partyDrop == 0) { partyDrop = lastParty - bl.BattleTrinaryHp; expected = bl.EnemyAttackPower - bl.TrinaryDefence (); }
					lastEnemy = bl.EnemyHp; lastParty = bl.BattleTrinaryHp;
					return Engine.ActiveScene == "BattleResult";
				});
				Assert.True (enemyHits > 1);
				Assert.InRange (partyDrop, 1, expected * 104 / 100);
				Assert.True (bl.WasBossStage);
				Assert.Empty (me.Battles);
				Assert.Contains (3, me.ClearedStages);
				// The second stage took no act again.
				Assert.Equal (95, me.Status.act_point);

				// The result shows the player, the experience and the coins the battle brought; past its panels' OK
				// buttons it returns to the story list.
				GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour/GetCoin") is GameObject g && g.GetComponent<Text> ().text == "+ 100");
				const string Player = "SceneBehaviour/PanelRoot/Panel_ALL/Panel_All/Panel_Player/";
				Assert.Equal ("Bob", TextAt (Player + "Text_title"));
				Assert.Equal ("+ 0 EXP", TextAt (Player + "Text _ExpNum"));
				Assert.Equal (me.Profile.money.ToString (), TextAt ("SceneBehaviour/TotalCoin"));
				PastTheResult ();

				// The win counts toward "Win a battle", whose reward the mission list gives.
				HomeTests.Tap ("GrandMenuCanvas/HomeButton");
				HomeTests.Tap ("SceneBehaviour/OnClickMissionButton");
				const string Row = "MissionWindow(Clone)/transScrollViewport/missionRewardPanel(Clone)";
				GameHost.RunUntil (() => GameHost.Find (Row + "/textMissionProgress") != null);
				Assert.Equal ("1/1", TextAt (Row + "/textMissionProgress"));
				HomeTests.Tap (Row);
				// The server marks the mission received before it grants the reward: both are waited for.
				GameHost.RunUntil (() => me.Missions [0].mission_status_id == 3 && me.Items.Any (i => i.item == 1));
				Assert.Equal (1, me.Items.Single (i => i.item == 1).quantity);
			}
		}

		[Fact]
		public void AnotherPlayerPastTheTutorialIsOfferedAsHelperAndHisSupportUnitJoinsTheParty ()
		{
			using (var host = new GameHost ()) {
				HomeTests.PlayTheTutorial (host, "Oli");
				// A second device's player, on the same server.
				using (new GameHost (withServer: false)) {
					global::Api.Net.Requests.UserServerUrl = host.Server.Url;
					host.Server.Store.Last = null;
					var me = AtHomeWithUnits (host);
					// He is offered, and chosen: his support unit is the party's fifth, in the battle too.
					ChooseStoryBattle ("Chapter 1-1");
					const string row = "BattleSetup/Panel_01_Friend_Choice/FrinedListRoot/Panel_FriendBase(Clone)";
					GameHost.RunUntil (() => GameHost.Find (row + "/FriendName")?.GetComponent<Text> ().text == "Oli");
					Engine.RunFor (1);	// the choice takes a tap once the screen has faded in
					GameHost.Find (row).GetComponent<Panel_FriendBase> ().OnClickButton ();
					GameHost.RunUntil (() => UnityEngine.Object.FindObjectOfType<BattleStartCheck> () != null);
					Assert.Equal (5, GameHost.Find ("BattleSetup/Panel_00_BattleStart_Check/MyClanList0/ClanList").transform.childCount);
					UnityEngine.Object.FindObjectOfType<BattleStartCheck> ().OnStartBattleButton ();
					GameHost.RunUntil (() => me.Battles.Count == 1 && GameHost.Find ("BattleCanvas(Clone)/ClanButtons")?.transform.childCount == 5);
				}
			}
		}

		[Fact]
		public void ALostBattleOffersAContinueThatRestoresTheParty_AndRetreatFromTheMenuEndsItAsALossBackAtTheStoryList ()
		{
			using (var host = new GameHost ()) {
				var me = AtHomeWithUnits (host);
				me.FreeCoin = 5;
				StartStoryBattle ("Special battle (hard)");
				GameHost.RunUntil (() => me.Battles.Count == 1);
				var bl = BattleLogic3.Instance;

				// The enemy's first attack knocks the party out (its attack far above the party's HP); the player
				// continues: full HP, no error.
				Fight (() => GameHost.Find ("Dialog_BattleContinue(Clone)/Panel/PicArea/RightButton") != null);
				Assert.True (bl.BattleTrinaryHp <= 0);
				HomeTests.Tap ("Dialog_BattleContinue(Clone)/Panel/PicArea/RightButton");
				HomeTests.Tap ("Dialog_RestartBattle(Clone)/Panel/PicArea/CenterButton");
				Assert.False ((bool)typeof (BaseScene).GetField ("showingErrorDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue (null));
				Assert.Equal (bl.BattleTrinaryHpMax, bl.BattleTrinaryHp);
				Assert.Equal (0, me.FreeCoin);

				// The menu button opens the in-battle menu once the player may pick; its retire button asks, and yes ends the battle.
				Fight (() => GameHost.Find ("BattleCanvas(Clone)/Panel_BattleMenu") is GameObject m && m.activeSelf);
				HomeTests.Tap ("SceneBehaviour/OnClickMenuButton");
				HomeTests.Tap ("InBattleMenuWindow(Clone)/Panel/Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_A/Button_OK");
				GameHost.RunUntil (() => GameHost.Find ("Dialog_YesNo(Clone)/Panel/Message") != null);
				Assert.Equal ("撤退してよろしいですか？", TextAt ("Dialog_YesNo(Clone)/Panel/Message"));
				HomeTests.Tap ("Dialog_YesNo(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => MyApplication.Instance.currentScene == SceneType.HomeStory, 40f);
				Assert.Equal (0, bl.BattleTrinaryHp);
				Assert.Empty (me.Battles);
				Assert.DoesNotContain (6, me.ClearedStages);
			}
		}

		[Theory]
		[InlineData (EmotionType.Do, EmotionType.Ki)]
		[InlineData (EmotionType.Ai, EmotionType.Do)]
		[InlineData (EmotionType.Raku, EmotionType.Ai)]
		[InlineData (EmotionType.Ki, EmotionType.Raku)]
		public void AffinityDoublesDamageAgainstTheWeakEmotionAndHalvesItTheOtherWay (EmotionType strong, EmotionType weak)
		{
			Assert.Equal (100f, BattleLogic3.AttributeCorrectionRatio (strong, weak));
			Assert.Equal (-50f, BattleLogic3.AttributeCorrectionRatio (weak, strong));
			Assert.Equal (0f, BattleLogic3.AttributeCorrectionRatio (strong, strong));
		}

		static StanceChainType Chain (BattleLogic3 bl, params StanceType [] order)
		{
			bl.StanceArray = order.Select (s => s == StanceType.Empty ? null : new ClanData { Stance = s }).ToArray ();
			return bl.CheckStanceChain (out _);
		}

		[Fact]
		public void StanceChainsAreReadFromTheAttackOrder ()
		{
			const StanceType A = StanceType.Attack, S = StanceType.Energy, H = StanceType.Heal;
			var bl = new BattleLogic3 ();
			Assert.Equal (StanceChainType.AAAA, Chain (bl, A, A, A, A, H));
			Assert.Equal (1, bl.FourStanceChainCount);
			Assert.Equal (StanceChainType.AAA, Chain (bl, H, A, A, A, S));
			Assert.Equal (3, bl.StanceChainClans.Count);
			Assert.Equal (StanceChainType.AASS, Chain (bl, A, A, S, S, H));
			Assert.Equal (StanceChainType.ASHH, Chain (bl, A, S, H, A, A));
			Assert.Equal (StanceChainType.Buta, Chain (bl, A, H, A, H, A));
			Assert.Empty (bl.StanceChainClans);
			Assert.Equal (1, bl.FourStanceChainCount);

			Assert.Equal (StanceChainYaku.ForeCard, BattleLogic3.ToYaku (StanceChainType.SSSS));
			Assert.Equal (StanceChainYaku.ThreeCard, BattleLogic3.ToYaku (StanceChainType.HHH));
			Assert.Equal (StanceChainYaku.TowPair, BattleLogic3.ToYaku (StanceChainType.AAHH));
			Assert.Equal (StanceChainYaku.ThreeStance, BattleLogic3.ToYaku (StanceChainType.ASHH));
		}

		[Fact]
		public void TheEnemyFallsOnlyOutsideTheFirstTutorialAndOnlyAimedHitsCountAsBestDamage ()
		{
			var bl = new BattleLogic3 { TutorialProgress = TutorialProgress.Tutorial2A };
			bl.TakeEnemyDamage (50);
			Assert.Equal (1, bl.EnemyHp);
			Assert.Equal (BattleResultType.YouLose, bl.GetBattleFinish ());
			Assert.Equal (50, bl.MaxEnemyDamage);

			bl.TutorialProgress = TutorialProgress.Finish;
			bl.TakeEnemyDamage (500, false);
			Assert.Equal (-499, bl.EnemyHp);
			Assert.Equal (50, bl.MaxEnemyDamage);
			Assert.Equal (BattleResultType.Completed, bl.GetBattleFinish ());
		}

		[Fact]
		public void HealingStopsAtMaxHpAndEnergyStaysWithinZeroAndItsLimit ()
		{
			using (new GameHost (withServer: false)) {
				var bl = new BattleLogic3 { Setting = new GameObject ("BattleSetting").AddComponent<BattleSetting> (), BattleTrinaryHpMax = 500, BattleTrinaryHp = 100 };
				bl.Heal (300);
				Assert.Equal (400, bl.BattleTrinaryHp);
				bl.AddHp (300);
				Assert.Equal (500, bl.BattleTrinaryHp);
				bl.TakeTrinaryDamage (600);
				Assert.Equal (-100, bl.BattleTrinaryHp);

				bl.AddKokoroEnergy (1000);
				Assert.Equal (bl.Setting.KokoroEnergyLimit, bl.KokoroEnergy);
				bl.UseKokoroEnergy (bl.Setting.KokoroEnergyLimit + 1);
				Assert.Equal (0, bl.KokoroEnergy);
			}
		}

		[Fact]
		public void TheBattlesLoadingPanelShowsTheEnemyWhileTheScreenChangesAndIsGoneBackAtTheStoryList ()
		{
			const string Loading = "ScreenFadeManager/Panel/BattleLoadingCanvas/BattleLoading";
			using (var host = new GameHost ()) {
				AtHomeWithUnits (host);
				StartStoryBattle ("Chapter 1-1");
				GameHost.RunUntil (() => GameHost.Find (Loading) != null && ScreenFadeManager.Instance.IsFadeout);
				Assert.NotNull (GameHost.Find (Loading + "/CuranPic").GetComponent<Image> ().sprite);

				// No loading panel shows over the battle's turns; then retreat from the in-battle menu, back to the story list.
				Fight (() => GameHost.Find ("BattleCanvas(Clone)/turnNumber")?.GetComponent<Text> ().text == "02" && GameHost.Find ("BattleCanvas(Clone)/Panel_BattleMenu") is GameObject m && m.activeSelf);
				var panels = ScreenFadeManager.Instance.transform.FindChild ("Panel");
				Assert.DoesNotContain (panels.GetComponentsInChildren<Transform> (), t => t.parent == panels && t.name != "Loading_Scenario" || t.parent.name == "Loading_Scenario");
				HomeTests.Tap ("SceneBehaviour/OnClickMenuButton");
				HomeTests.Tap ("InBattleMenuWindow(Clone)/Panel/Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_A/Button_OK");
				HomeTests.Tap ("Dialog_YesNo(Clone)/Panel/PicArea/RightButton");
				GameHost.RunUntil (() => GameHost.Find (Episodes) != null && !ScreenFadeManager.Instance.IsFadeout, 40);
				Assert.Null (GameHost.Find (Loading));
			}
		}

		[Fact]
		public void AyamisStoryBattleNamesItsEnemyOnTheLoadingScreenAndGoesOnPastCriticalHitsCutInLinesToItsResult ()
		{
			using (var host = new GameHost ()) {
				// Units enough for Tsubame's deck and Ayami's; Home's ring slid on to Ayami.
				AtHomeWithUnits (host, 8);
				CircleMenuTests.Slide (new Vector3 (1600, 363), new Vector3 (1600, 127));
				GameHost.RunUntil (() => MyApplication.Instance.GetCurrentTrinaryIndex () == 1 && !ScreenFadeManager.Instance.IsFadeout, 30);
				StartStoryBattle ("Chapter 1-1");

				// The loading screen names the enemy (the clan of its icon) and tells its intro.
				const string Loading = "ScreenFadeManager/Panel/BattleLoadingCanvas/BattleLoading/";
				GameHost.RunUntil (() => GameHost.Find (Loading + "InfoText")?.GetComponent<Text> ().text == "A spirit of Clan 1.");
				Assert.Equal ("Clan 1", TextAt (Loading + "EnemyNameText"));

				// A critical hit (some come in every battle; the seed fixes them) shows the unit's line for Ayami before
				// it lands, and the battle goes on to its result.
				UnityEngine.Random.InitState (39);
				int cutins = 0;
				bool shown = false;
				Fight (() => {
					var now = UnityEngine.Object.FindObjectsOfType<Text> ().Any (t => t.text == "Take this!" && t.gameObject.activeInHierarchy);
					if (now && !shown) cutins++;
					shown = now;
					return Engine.ActiveScene == "BattleResult";
				});
				Assert.True (cutins > 0);
			}
		}

		[Fact]
		public void ABattleLeftInTheMiddleIsResumedByYesToTheTitlesQuestionShownOverItsFade ()
		{
			using (var host = new GameHost ()) {
				var me = AtHomeWithUnits (host);
				StartStoryBattle ("Chapter 1-1");
				Fight (() => GameHost.Find ("BattleCanvas(Clone)/turnNumber")?.GetComponent<Text> ().text == "02");

				// The game is left there and started again: the Title fades out and asks; yes is tapped as the Player taps.
				using (new GameHost (withServer: false, saved: Application.persistentDataPath)) {
					HomeTests.StartFromTitle (host.Server.Url, "OnClickGameStartButton");
					HomeTests.Tap ("Panel_riyoukyodaku(Clone)/Panel/PicArea/Button_OK");
					const string Yes = "Dialog_Information(Clone)/Panel/PicArea/RightButton";
					GameHost.RunUntil (() => GameHost.Find (Yes) != null && ScreenFadeManager.Instance.IsFadeout, 30);
					typeof (Player).GetMethod ("Run", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, new object [] { "tap " + Yes });

					// The battle left goes on, the one the server holds: no other was started and no act was taken again.
					GameHost.RunUntil (() => Engine.ActiveScene == "Battle3" && GameHost.Find ("BattleCanvas(Clone)/ClanButtons") != null, 40);
					Assert.Single (me.Battles);
					Assert.Equal (95, me.Status.act_point);
				}
			}
		}
	}
}
