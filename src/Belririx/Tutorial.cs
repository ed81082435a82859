/*
 * Tracks a tutorial step number kept on MyApplication and matches it against InterruptEvent
 * records by TutorialNum to decide which scenario to play on a scene change. Initialize installs
 * TutorialCheck as BaseScene's check hook, and each check returns a Result naming the scenario tag
 * and the scene to go to. ScenarioEnd and BattleClearCheck move the step forward once the current
 * event's scenario ends or its battle is cleared. CheckAlways handles the triggers that are not
 * tied to a step, and it records fired tags in TutorialShown so each one plays only once. Tags
 * starting with '!' are recorded and advance the step but play no scenario.
 */
using belririx;
using Belririx;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;
using System.Linq;
using UnityEngine;

namespace Belririx
{
	public class Tutorial
	{
		static Tutorial _instance;
		public class Result
		{
			public bool HasTutorial;
			public string ScenarioTag;
			public SceneType NextScene;
		}
		public bool enable = true;
		/// <summary>
		/// When enable is false, progress reads as 0, so the step-driven paths fall through to
		/// CheckAlways or return early.
		/// </summary>
		int progress { get { return enable ? MyApplication.Instance.TutorialProgress : 0; } }

		public bool InHimegoto;
		string lasttag;

		public static Tutorial Instance { get { return _instance ?? (_instance = new Tutorial()); } }

		/// <summary>
		/// LINQ Max throws if InterruptEvent.All() is empty.
		/// </summary>
		public static int MaxId { get { return InterruptEvent.All().Select(ie => ie.TutorialNum).Max(); } }

		static InterruptEvent GetTutorialTorigger(int id)
		{
			// Returns null when no event carries that step number.
			return InterruptEvent.All().FirstOrDefault(ie => ie.TutorialNum == id);
		}
		public static void Initialize()
		{
			BaseScene.TutorialCheckHook = (target) => Instance.TutorialCheck(target);
		}

		public static void Start()
		{
			// Only moves an unstarted tutorial to step 1, so a saved step is kept.
			if (Instance.progress == 0)
			{
				MyApplication.Instance.SetTutorialProgress(1);
			}
		}
		public static void ResetTutorial()
		{
			MyApplication.Instance.SetTutorialProgress(0);
			// Clearing the hook stops scene checks until Initialize runs again.
			BaseScene.TutorialCheckHook = null;
		}

		public static int InProgress()
		{
			// 999 means no step is running, and so does reaching MaxId. With MaxId 10, progress 3
			// returns 3 if event 3 exists, while progress 10 returns 999.
			if (Instance.progress == 0 || Instance.progress >= MaxId)
			{
				return 999;
			}
			var trigger = GetTutorialTorigger(Instance.progress);
			if (trigger != null)
			{
				return trigger.TutorialNum;
			}
			return 999;
		}

		public bool Test(SceneType target) 
		{
			return (progress == 0 || progress == 999) && false;
		}

		public void ScenarioEnd(string tag,bool notprogress = false)
		{
			// This tag is recorded before the progress check, so it counts even outside the
			// stepped tutorial.
			if (tag == "interrupt/init_05")
			{
				MyApplication.Instance.AddTutirialShown("chapter5_first");
			}
			if (progress == 0 || progress == 999)
			{
				return;
			}
			var trigger = GetTutorialTorigger(progress);
			// Advances only when the ending scenario is the current step's tag; notprogress lets a
			// caller end it without advancing. Progress 4 with event 4 tagged "x" becomes 5 after
			// ScenarioEnd("x").
			if (trigger != null && trigger.Tag == tag && !notprogress)
			{
				MyApplication.Instance.SetTutorialProgress(progress + 1);
			}
		}

		Result TutorialCheck(SceneType target)
		{
			if (progress == 0)
			{
				return CheckAlways(target);
			}
			var trigger = GetTutorialTorigger(progress);
			if (Test(target))
			{
				if (trigger.Tag[0] != '!')
				{
					var result = new Result();
					result.HasTutorial = true;
					result.ScenarioTag = trigger.Tag;
					result.NextScene = trigger.Target;
					return result;
				}
				else
				{
					// A '!' step is only marked shown. It advances here unless it waits for a
					// battle clear, which BattleClearCheck handles.
					if (!MyApplication.Instance.TutorialShown.Any(s => s == trigger.Tag))
					{
						MyApplication.Instance.TutorialShown.Add(trigger.Tag);
					}
					if (trigger.Reason != SceneType.Battleclear)
					{
						MyApplication.Instance.SetTutorialProgress(progress + 1);
					}
					return CheckAlways(target);
				}
			}
			return CheckAlways(target);
		}
		public void BattleClearCheck(BattleAreaType area)
		{
			var trigger = GetTutorialTorigger(progress);
			if (trigger == null)
			{
				return;
			}
			// The current chapter and the character must both match the step's event.
			if (MyApplication.Instance.GetCurrentChapter() == trigger.Chapter)
			{
				if (MyApplication.Instance.GetCurrentTrinaryName() == trigger.Cid)
				{
					if (trigger.Reason == SceneType.Battleclear)
					{
						if (trigger.Target == SceneType.Outlayer &&
							area == BattleAreaType.OuterLayer)
						{
							MyApplication.Instance.SetTutorialProgress(progress + 1);
						}
						else if (trigger.Target == SceneType.Deeplayer &&
							area == BattleAreaType.DeepLayer)
						{
							MyApplication.Instance.SetTutorialProgress(progress + 1);
						}
						// A '!' tag is recorded even when the cleared area did not match the
						// target.
						if (trigger.Tag[0] == '!' && !MyApplication.Instance.TutorialShown.Any(s => s == trigger.Tag))
						{
							MyApplication.Instance.TutorialShown.Add(trigger.Tag);
						}
					}
				}
			}
		}
		public Result CheckAlways(SceneType target)
		{
			var nextSceneName = SceneName.SceneNameDic[target];
			var currentScene = MyApplication.Instance.currentScene;
			// Battle-flow transitions ask BattleLogic3 for a tag instead of scanning the interrupt
			// events.
			if (nextSceneName == SceneName.toName(SceneType.Nextbattle) ||
				(currentScene == SceneType.Battleresult && nextSceneName == SceneName.toName(SceneType.HomeStory)))
			{
				var tag = BattleLogic3.Instance.ScnarioTutorialCheck(target);
				if (tag != null)
				{
					if (Scenario.All().Any(s => s.ScenarioTag == tag))
					{
						// A tag returned twice in a row is suppressed once. With tag "a", the
						// first call plays "a", the second returns no tutorial and clears lasttag,
						// and the third plays "a" again.
						if (lasttag != null && lasttag == tag)
						{
							lasttag = null;
							var result2 = new Result();
							result2.HasTutorial = false;
							return result2;
						}
						lasttag = tag;
						var result = new Result();
						result.HasTutorial = true;
						result.ScenarioTag = tag;
						result.NextScene = target;
						return result;
					}
					else
					//levelupなどはシナリオ確認しない
					{
						Debug.LogWarning(tag + "はシナリオタグに登録されていないので実行されません");
					}
				}
			}
			else
			{
				var cid = MyApplication.Instance.GetCurrentCharacterObject().Character.Cid;
				// Costume and Homemenu targets are left out of this scan.
				foreach (var trigger in InterruptEvent.All().Where(ie => ie.Target != SceneType.Costume && ie.Target != SceneType.Homemenu))
				{
					// Reason Both matches any current scene.
					if ((trigger.Reason == SceneType.Both || currentScene == trigger.Reason))
					{
						if (target == trigger.Target)
						{
							if (trigger.Cid == "both" || trigger.Cid == cid)
							{
								if (MyApplication.Instance.GetCurrentChapter() == trigger.Chapter &&
									!MyApplication.Instance.TutorialShown.Any(s => s == trigger.Tag))
								{
									// The tag is recorded before the '!' test, so each matching
									// trigger fires at most once, and '!' tags let the loop go on.
									MyApplication.Instance.TutorialShown.Add(trigger.Tag);

									if (trigger.Tag[0] != '!')
									{
										// Setting lasttag makes a following battle-flow check that
										// returns the same tag yield no tutorial.
										lasttag = trigger.Tag;
										var result = new Result();
										result.HasTutorial = true;
										result.ScenarioTag = trigger.Tag;
										result.NextScene = target;
										return result;
									}
								}
							}
						}
					}
				}
			}
			var result3 = new Result();
			result3.HasTutorial = false;
			return result3;
		}

		public void ButtonVisibleSetup(System.Action<string, bool> act)
		{
			// TimeZome is always hidden; each other button shows when its menu flag is nonzero.
			act("TimeZome", false);
			act("Boost", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.CuranBoost) != 0);
			act("Costume", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.CostumeChange) != 0);
			act("Date", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.Date) != 0);
			act("Sleep", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.BedIn) != 0);
			act("GokigenShop", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.GokigenShop) != 0);
			act("JewelShop", Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.JewelShop) != 0);
		}
	}
}
