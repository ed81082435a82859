using System;
using System.Collections;
using System.Linq;
using belririx;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using Entity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	[Collection ("game state")]
	public class BattleTests
	{
		// A signed-up player past the tutorial who owns four different units (as gacha draws would give
		// them), as the title leaves it; Home then boots and reads home and master data.
		static GameServer.PlayerState SignUp (GameHost host)
		{
			// The saved data of this host's folder.
			MyApplication.Instance.LocalUserData.LoadState ();
			MenuControlFlags.SetData (() => MyApplication.Instance.LocalUserData.data.MenuFlags);
			var signup = Belririx.Api.Net.Player.Signup.Post (new Belririx.Api.Net.Player.Signup.Request ("Alice"));
			TestServer.Run (signup);
			MyApplication.Instance.SetPlayerObject (signup.Result.Player);
			// The common settings and assets, as the title leaves them.
			if (!BaseScene.LoadCommonAssetsDone) Run (BaseScene.LoadCommonAssets ());
			MenuControlFlags.Set (MenuControlFlags.Type.tutorial_flag, 10);
			MyApplication.Instance.SetTutorialProgress (0);
			var me = host.Server.Store.Players.First ();
			for (int n = 1; n <= 4; n++)
				me.Clans.Add (new Belririx.Api.Models.Clan.ClanJson { unique_id = host.Server.Store.NewId ("clan"), clan = n, level = 1, created_at = DateTime.Now });
			return me;
		}

		// A tap as the Player gives it: pointer down, a frame, pointer up and click.
		static void Tap (string path, bool wait = false)
		{
			if (wait) GameHost.RunUntil (() => GameHost.Find (path) != null);
			var go = GameHost.Find (path);
			var e = new PointerEventData (EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true, pointerId = -1 };
			e.pointerPress = ExecuteEvents.ExecuteHierarchy (go, e, ExecuteEvents.pointerDownHandler);
			Engine.Tick (1f / 30f);
			ExecuteEvents.ExecuteHierarchy (go, e, ExecuteEvents.pointerUpHandler);
			if (go.activeInHierarchy) ExecuteEvents.ExecuteHierarchy (go, e, ExecuteEvents.pointerClickHandler);
			Engine.Tick (1f / 30f);
		}

		// Runs one of the game's coroutines on a live behaviour until it ends.
		static void Run (IEnumerator routine)
		{
			bool done = false;
			Belririx.GameServer.Instance.StartCoroutine (Then (routine, () => done = true));
			GameHost.RunUntil (() => done);
		}

		static IEnumerator Then (IEnumerator routine, Action end)
		{
			yield return routine;
			end ();
		}

		static string TextAt (string path) => GameHost.Find (path).GetComponent<Text> ().text;

		[Fact]
		public void ABattleFromSetupThroughBattleLogic3ToItsResult ()
		{
			using (var host = new GameHost ()) {
				var me = SignUp (host);
				// Home boots and reads home and master data; from there the story menu hands the setup [battle id, battle name].
				Engine.LoadScene ("Home");
				GameHost.RunUntil (() => (bool)typeof (BaseScene).GetField ("initializeCompleted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue (null));
				// Home is shown once its script has placed the character and the script's start is answered.
				GameHost.RunUntil (() => UsualDayUtility.GetScenarioEngine ().IsReadyHome () && Api.Net.Requests.busyCount == 0);
				MyApplication.Instance.ChangeScene (SceneType.Battlesetup, "[\"900111\",\"Chapter 1-1\"]", 0.5f);
				// No other player is a support candidate: the setup says so and goes on to the start check.
				Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton", wait: true);

				const string Check = "BattleSetup/Panel_00_BattleStart_Check/";
				Assert.Equal ("Lv.1", TextAt (Check + "LevelText"));
				Assert.Equal ("5", TextAt (Check + "ActCost"));
				Assert.Equal ("Chapter　1-1", TextAt (Check + "BattleName"));
				Assert.Equal ("TSUBAME", TextAt (Check + "MyClanList0/Text_Name"));
				Assert.NotEqual ("0", TextAt (Check + "MyClanList0/Panel_EXP/Text_NextExpNum_ATK"));
				GameHost.RunUntil (() => TextAt (Check + "EnemyName") == "Small spirit");

				// Start: the battle scene sets BattleLogic3 up from the deck and posts battle/start.
				UnityEngine.Object.FindObjectOfType<BattleStartCheck> ().OnStartBattleButton ();
				GameHost.RunUntil (() => me.Battles.Count == 1);
				Assert.Equal (95, me.P.act_point);
				var bl = BattleLogic3.Instance;
				GameHost.RunUntil (() => bl.EnemyHp == 300);
				Assert.False (bl.IsBossStage ());

				// Knocked out on stage 1, the player continues: full HP, energy back, and the server takes the continue (no error dialog).
				var energy = bl.KokoroEnergy;
				bl.TakeTrinaryDamage (bl.BattleTrinaryHp);
				Assert.Equal (BattleResultType.YouLose, bl.GetBattleFinish ());
				Run (bl.doContinue ());
				Assert.False ((bool)typeof (BaseScene).GetField ("showingErrorDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue (null));
				Assert.Equal (bl.BattleTrinaryHpMax, bl.BattleTrinaryHp);
				Assert.Equal (Math.Min (bl.Setting.KokoroEnergyLimit, energy + bl.Setting.FullbokkoCost), bl.KokoroEnergy);

				// The party attacks slot by slot until the enemy falls; each win posts finish and, short of the boss, starts the next stage.
				for (int stage = 1; stage <= 2; stage++) {
					for (int slot = 0; bl.EnemyHp > 0; slot = (slot + 1) % 4)
						bl.TakeEnemyDamage (Math.Max (1, bl.TrinaryAttackPower (slot) - bl.EnemyDefence));
					Assert.Equal (BattleResultType.YouWin, bl.GetBattleFinish ());
					Run (bl.BattleFinished (e => throw new Exception (e)));
					Assert.True (bl.BattleFinishedDone);
					if (stage == 1) {
						Assert.Equal (3, bl.battleStage.Id.Get ());
						Assert.True (bl.IsBossStage ());
						Assert.Single (me.Battles);
						bl.Setup (bl.Setting, bl.ClanDecks);
						Assert.Equal (800, bl.EnemyHp);
					}
				}
				Assert.True (bl.WasBossStage);
				Assert.Equal (BattleResultType.Completed, bl.GetBattleFinish ());
				Assert.Empty (me.Battles);
				Assert.Equal (100, bl.StageRewards.Single ().Value);
				Assert.Contains (3, me.ClearedStages);

				// The result scene shows the player, the experience and the coins the battle brought.
				MyApplication.Instance.ChangeScene (SceneType.Battleresult, 1f);
				GameHost.RunUntil (() => GameHost.Find ("SceneBehaviour/GetCoin") is GameObject g && g.GetComponent<Text> ().text == "+ 100");
				const string Player = "SceneBehaviour/PanelRoot/Panel_ALL/Panel_All/Panel_Player/";
				Assert.Equal ("Alice", TextAt (Player + "Text_title"));
				Assert.Equal ("LV.1", TextAt (Player + "Text_Level"));
				Assert.Equal ("+ 0 EXP", TextAt (Player + "Text _ExpNum"));
				Assert.Equal (me.Profile.money.ToString (), TextAt ("SceneBehaviour/TotalCoin"));
			}
		}

		[Fact]
		public void RetreatFromTheInBattleMenuEndsTheBattleAsALossAndGoesBackToTheStoryMenu ()
		{
			using (var host = new GameHost ()) {
				var me = SignUp (host);
				Engine.LoadScene ("Home");
				GameHost.RunUntil (() => (bool)typeof (BaseScene).GetField ("initializeCompleted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue (null)
					&& UsualDayUtility.GetScenarioEngine ().IsReadyHome ());
				MyApplication.Instance.ChangeScene (SceneType.Battlesetup, "[\"900111\",\"Chapter 1-1\"]", 0.5f);
				Tap ("Dialog_Information(Clone)/Panel/PicArea/CenterButton", wait: true);
				GameHost.RunUntil (() => UnityEngine.Object.FindObjectOfType<BattleStartCheck> () != null);
				UnityEngine.Object.FindObjectOfType<BattleStartCheck> ().OnStartBattleButton ();
				GameHost.RunUntil (() => me.Battles.Count == 1);

				// The menu button opens the in-battle menu once the player may pick; its retire button asks, and yes ends the battle.
				GameHost.RunUntil (() => GameHost.Find ("BattleCanvas(Clone)/Panel_BattleMenu") is GameObject m && m.activeSelf, 40f);
				Tap ("SceneBehaviour/OnClickMenuButton");
				Tap ("InBattleMenuWindow(Clone)/Panel/Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_A/Button_OK", wait: true);
				GameHost.RunUntil (() => GameHost.Find ("Dialog_YesNo(Clone)/Panel/Message") != null);
				Assert.Equal ("撤退してよろしいですか？", TextAt ("Dialog_YesNo(Clone)/Panel/Message"));
				Tap ("Dialog_YesNo(Clone)/Panel/PicArea/RightButton", wait: true);
				GameHost.RunUntil (() => MyApplication.Instance.currentScene == SceneType.HomeStory, 40f);
				Assert.Equal (0, BattleLogic3.Instance.BattleTrinaryHp);
				Assert.Empty (me.Battles);
				Assert.DoesNotContain (3, me.ClearedStages);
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
	}
}
