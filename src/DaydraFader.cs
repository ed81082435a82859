/*
 * Moves into the Daydra scenario scene. It picks and fills one loading panel under
 * ScreenFadeManager, starts BGM to match the story kind, then passes fade callbacks to
 * MyApplication.ChangeScene. Both ChangeSceneToScenario overloads build a readyFadeIn poll that
 * waits until the scenario engine reports IsReadyFadeIn, and an onCompleteFadein callback that
 * calls NotifyEndFadeIn. The engine is always fetched through the getScenarioEngine delegate when
 * these run, not when the method is called.
 */
using System;
using UnityEngine;
using Entity;
using Belririx.Masterdata.Story;
using Belririx.Masterdata.Scenario;

/// <summary>
/// モード4における画面遷移管理。
/// ・OSでモード4に移動する場合
/// ・モード4でシーンを移動する場合
/// </summary>
class DaydraFader
{
	/// <summary>
	/// Looks up the object named SceneBehaviour on every call; the result of the lookup is not
	/// checked, so the object must exist and carry a T.
	/// </summary>
	public static T GetSceneBehaviour<T>() { return GameObject.Find("SceneBehaviour").GetComponent<T>(); }

	/// <summary>
	/// モード4専用処理。
	/// モード４での場面転機時にBGMを再生する場合
	/// </summary>
	public static void PlayBgm (string tagname)
	{
		DaydraFader.GetSceneBehaviour<BaseScene>().PlayBgm(tagname, false);
	}

	/// <summary>
	/// モード4専用処理。
	/// モード4で解を訪ねる場合に呼び出す画面遷移処理
	/// </summary>
	public static void ChangeSceneToScenario(BaseScene sceneObject, Func<BranoTo.ADVCtrl> getScenarioEngine, string tagName, string title, string arg = null, StoryKind storyKind = StoryKind.Daydra, string tagname = "  N/A  ", int chid = -1, string Mode = "story")
	{
		// 利用者指定時、現在利用者表示
		if (chid == 99) chid = MyApplication.Instance.GetCurrentTrinaryIndex();

		ScenarioSelector.SetMode( ScenarioMode.Story, tagName );
		var subtitle = title;
		var charaname = NameUtil.GetFullName(MyApplication.Instance.GetCurrentTrinaryName(99));

		// 画面遷移時のフェードイン・フェードアウト用ギミック（全ての画面遷移で共通で使われる）
		var fader = GameObject.Find("ScreenFadeManager");
		if (fader != null)
		{
			// All five kind panels are hidden first so that only the one picked by the switch
			// below ends up visible; faders is then rebound to that panel.
			var faders = fader.transform.FindChild("Panel/Loading_Scenario");
			faders.Find("Daydra").gameObject.SetActive(false);
			faders.Find("Himegoto").gameObject.SetActive(false);
			faders.Find("Spiritual").gameObject.SetActive(false);
			faders.Find("Anime").gameObject.SetActive(false);
			faders.Find("Event").gameObject.SetActive(false);
			string wordpath = string.Empty;
			string canvaspath = string.Empty;
			switch (storyKind)
			{
			case StoryKind.Daydra:
				faders = fader.transform.FindChild("Panel/Loading_Scenario/Daydra");
				DaydraFader.PlayBgm("M45");
				break;
			case StoryKind.Himegoto:
				faders = fader.transform.FindChild("Panel/Loading_Scenario/Himegoto");
				DaydraFader.PlayBgm("M09JL");
				break;
			case StoryKind.Battleevent:
				if (Mode == "event")
				{
					faders = fader.transform.FindChild("Panel/Loading_Scenario/Event");
					// Battleevent panels keep their texts under Hex/Words/, so wordpath prefixes
					// the Title and ChapterName lookups further down.
					wordpath = "Hex/Words/";
				}
				else
				{
					faders = fader.transform.FindChild("Panel/Loading_Scenario/Spiritual");
					wordpath = "Hex/Words/";
				}
				DaydraFader.PlayBgm("M38JL");
				break;
			case StoryKind.Anime:
				faders = fader.transform.FindChild("Panel/Loading_Scenario/Anime");
				canvaspath = "Panel/";
				DaydraFader.PlayBgm("M10JL");
				break;
			}
			faders.gameObject.SetActive(true);
			// Slot i is active only when i equals chid + 1, so the default chid -1 shows CH00 and
			// chid 2 shows CH03; a chid outside -1..4 leaves all six slots hidden.
			for (int i = 0; i < 6; i++)
			{
				faders.FindChild(string.Format(canvaspath+"TypeF/Chara/CH0{0}", i)).gameObject.SetActive((chid + 1) == i);
			}
			if (storyKind == StoryKind.Daydra)
			{
				faders.FindChild(canvaspath+"TypeF/Chara/CHTU").gameObject.SetActive(false);
				// A tagName containing tutorial replaces the slot chosen above with the CHTU
				// figure.
				if (tagName.IndexOf("tutorial") != -1)
				{
					for (int i = 0; i < 6; i++)
					{
						faders.FindChild(string.Format(canvaspath+"TypeF/Chara/CH0{0}", i)).gameObject.SetActive(false);
					}
					faders.FindChild(canvaspath+"TypeF/Chara/CHTU").gameObject.SetActive(true);
				}
			}
			if(storyKind == StoryKind.Anime)
			{
				// Here tagname must parse as an integer; it is shown with two digits, so 7 becomes
				// 07, inside slot chid + 1.
				BaseScene.SetText(faders.FindChild(string.Format(canvaspath+"TypeF/Chara/CH0{0}/Center/ChapText", (chid + 1))), string.Format("{0:00}", int.Parse(tagname)));
			}
			else
			{
				BaseScene.SetText(faders.FindChild(wordpath + "Title"), subtitle);
				BaseScene.SetText(faders.FindChild(wordpath + "CName/ChapterName"), tagname);
			}
		}
		// Polled to decide when fade-in may start; a null engine is logged and counted as ready.
		System.Func<bool> readyFadeIn = () => {
			var scenarioEngine = getScenarioEngine.Invoke();
			if (scenarioEngine != null)
			{
				return scenarioEngine.IsReadyFadeIn();
			}
			Debug.LogError("scenarioEngine is null");
			return true;
		};
		// fadeIn終了通知時にコールされるコールバック
		var onCompleteFadein = new System.Action( () => { var engine = getScenarioEngine.Invoke(); if (engine != null) engine.NotifyEndFadeIn();});

		BgmManager.Instance.Stop(0.5f);

		MyApplication.Instance.ChangeScene(SceneType.Daydra
									 , arg
									 , 7f
									 , null
									 , onCompleteFadein
									 , readyFadeIn );
	}

	public static void ChangeSceneToScenario(BaseScene sceneObject, Func<BranoTo.ADVCtrl> getScenarioEngine, System.Action onCompleteFadeout = null, bool isTest = false)
	{
		System.Action<GameObject> fadeAction = (GameObject fader) =>
		{
		};

		var waitSec = isTest ? 0.1f : 2f;
		var timerSec = waitSec;
		// Sets a minimum wait of timerSec, 2 seconds or 0.1 in test mode. The wait is counted from
		// the first readyFadeIn poll, and each poll moves the easing forward by Time.deltaTime.
		var waitAnimation = new Shand.Easing();
		var first = true;
		System.Func<bool> readyFadeIn  = () => {
			if (first)
			{
				waitAnimation.Start(Shand.EasingPattern.Linear, timerSec, 0f, 1f);
				first = false;
			}
			waitAnimation.Update(Time.deltaTime);
			return waitAnimation.Ended && getScenarioEngine.Invoke().IsReadyFadeIn(); };

		// The caller's callback runs before the engine is told that fade-in has ended.
		var onCompleteFadein   = new System.Action(() => { if ( onCompleteFadeout != null ) onCompleteFadeout.Invoke(); getScenarioEngine.Invoke().NotifyEndFadeIn();});

		// timerSec has already copied the earlier value, so the poll still waits 2 seconds while
		// ChangeScene gets 7, or 0.1 in test mode.
		waitSec = isTest ? 0.1f : 7f;
		MyApplication.Instance.ChangeScene(SceneType.Daydra, waitSec, null, onCompleteFadein, readyFadeIn);
	}
}
