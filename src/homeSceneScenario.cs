/*
 * Chooses what runs when the home scene starts, and filters the server's scenario list by the
 * current character and chapter. Initialize stores the scene and reads a menu flag.
 * SetupAfterRequestHome applies a first favorite character, refreshes player info and then runs
 * the scenario engine. GetStartScript turns the ScenarioSelector mode and the time slot into one
 * start command, checking master data first for date and costume missions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Boomlagoon.JSON;

using Belririx;
using GameServer = Belririx.GameServer;
using Belririx.Api;
using ApiModel = Belririx.Api.Models;

using ScenarioData = Belririx.Masterdata.Scenario.Scenario;
using ScenarioType = Belririx.Masterdata.Scenario.ScenarioType;
using ScenarioSubType = Belririx.Masterdata.Scenario.ScenarioSubType;
using ResChapter = Belririx.Masterdata.Scenario.Chapter;

using ADVCmds = BranoTo.ADVCmds;
using ScriptCommand = BranoTo.ScriptCommand;

public class HomeSceneScenario
{
	private ADVCmds advCmds = ADVCmds.GetInstance();
	private HomeSceneBehaviour homescene;
	public bool circleMenuMode;
	
	/// <summary>
	/// Static, so every instance shares it. It is set true only after the player info callback has
	/// run the scenario engine.
	/// </summary>
	public static bool isEndInitializeHome = false;

	public void Initialize(HomeSceneBehaviour home)
	{
		this.homescene = home;

		// Circle menu mode is on when the flag was 0. The flag is then reset to 0, so the next
		// Initialize sees the mode on unless other code sets the flag again.
		circleMenuMode = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.home_position) == 0;
        Entity.MenuControlFlags.Set(Entity.MenuControlFlags.Type.home_position, 0);
	}

	public void SetupAfterRequestHome()
	{
		// int.Parse throws if the variable is not numeric. The default "0" selects no character
		// below.
		int FAV_ID = int.Parse(advCmds.GetFlashVariable("$FIRST_FAV$", "0"));

		if ((1 <= FAV_ID) && (FAV_ID <= 4))
		{
			// Values 1 to 4 map to list indexes 0 to 3; for example, 2 picks the second character
			// object.
			MyApplication.Instance.GetPlayerObject().FavoriteCharacter = MyApplication.Instance.GetCharacterObjects()[FAV_ID - 1].Character;
			GameServer.Instance.SendPlayerInfo(null);
		}

		GameServer.Instance.RetrievePlayerInfo((Belririx.Api.Net.Player.PlayerInfo.Response res) => {
			UsualDayUtility.GetScenarioEngine().Run();
			isEndInitializeHome = true;
		});
	}

	public ApiModel.Scenario.ListItemObject FindPriorityScenario(IEnumerable<ApiModel.Scenario.ListItemObject> list)
	{
		// Returns the first item, in list order, that is new and whose master-data timezone equals
		// the current time slot. Returns null when nothing matches or the list is empty.
		foreach (var scenarioItem in list)
		{
			if (scenarioItem.IsNew && MyApplication.Instance.GetTimeSlotStatus() == ScenarioData.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ScenarioTag>.Make(scenarioItem.ScenarioId)).Timezone)
			{
				return scenarioItem;
			}
		}

		return null;
	}

	public IEnumerable<ApiModel.Scenario.ListItemObject> GetScenarioList(ScenarioType scenarioType)
	{
		Func<int, ScenarioData> getScenario = (id) => ScenarioData.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ScenarioTag>.Make(id));

		var chap = MyApplication.Instance.GetCurrentChapter();
		// The Where is lazy: chap is captured now, but the character check runs per item when the
		// result is enumerated.
		return GameServer.Instance.ScenarioItems
			.Where(x => {
				var scenario = getScenario(x.ScenarioId);
				// Keeps scenarios of the given type for the current character whose chapter is
				// unset, 0 or the current one, plus Drama scenarios from earlier nonzero chapters.
				// With chap 3, a chapter 2 Drama is kept, while a chapter 2 non-Drama and any
				// chapter 4 scenario are dropped.
				return (
					(scenario.ScenarioType == scenarioType)
					&& (scenario.Character.Cid == MyApplication.Instance.GetCurrentTrinaryName(99))
					&& ((scenario.Chapter != null && scenario.Chapter.Id.Get() != 0 && scenario.Chapter.Id.Get() != chap && scenario.ScenarioSubType == ScenarioSubType.Drama && scenario.Chapter.Id.Get() <= chap) || (scenario.Chapter == null || scenario.Chapter.Id.Get() == 0 || scenario.Chapter.Id.Get() == chap))
				);
			});
	}

	public JSONObject GetStartScript(out bool noExitScenario)
	{
		int currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
		int currentChapter = MyApplication.Instance.GetCurrentChapter();
		string timeSlot = homescene.scenarioTimeZoneName(MyApplication.Instance.GetTimeSlotStatus());

		// Set before any branch, and no path assigns true, so callers always receive false.
		noExitScenario = false;

		// The mode is tested first, in the order Date, Costume, SwitchStory. Only when none
		// applies does the scene's time slot choose the night or home script.
		if (ScenarioSelector.GetMode() == ScenarioMode.Date)
		{
			// With chapter 2 and trinary index 0, the tag begins chap02/date/dateev_ch01_02_ and
			// ends with the time zone name and _up.
			string scenarioTag = string.Format("chap{0:00}/date/dateev_ch{1:00}_{2:00}_{3}_up", currentChapter, (currentTrinary + 1), currentChapter, timeSlot);
			// A missing tag shows an error dialog and returns null instead of a command.
			if (!ScenarioData.All().Any(s => s.ScenarioTag == scenarioTag)) {
				homescene.ShowErrorDialog(string.Format("デートミッションが存在しません。\n<size=20>({0})</size>", scenarioTag), 122);
				return null;
			}

			return ScriptCommand.Create("startDate", new Dictionary<string, JSONValue> {
				{ "trinary", MyApplication.Instance.GetCurrentTrinaryName(99) },
				{ "timeSlot", (Int32)MyApplication.Instance.GetTimeSlotStatus() },
				{ "chapter", MyApplication.Instance.GetCurrentChapter() }
			});
		} else if (ScenarioSelector.GetMode() == ScenarioMode.Costume)
		{
			string scenarioTag = string.Format("chap{0:00}/cos/coschg_ch{1:00}_{2:00}_{3}_up", currentChapter, (currentTrinary + 1), currentChapter, timeSlot);
			if (!ScenarioData.All().Any(s => s.ScenarioTag == scenarioTag)) {
				homescene.ShowErrorDialog(string.Format("着替えミッションが存在しません。\n<size=20>({0})</size>", scenarioTag), 123);
				return null;
			}

			return ScriptCommand.Create ("startCostumeSelect", new Dictionary<string, JSONValue> {
				{ "trinary", MyApplication.Instance.GetCurrentTrinaryName(99) },
				{ "isSpiritual", false },
				{ "timeSlot", (Int32)MyApplication.Instance.GetTimeSlotStatus() },
				{ "chapter", MyApplication.Instance.GetCurrentChapter() }
			});
		} else if (ScenarioSelector.GetMode () == ScenarioMode.SwitchStory) {
			return ScriptCommand.Create ("switchStory", new Dictionary<string, JSONValue> {
				{ "scenarioTag", ScenarioSelector.PopNextScearioTag() }
			});
		} else if (homescene.timeSlotStatus == Belririx.Masterdata.Scenario.Timezone.Night)
		{
			// The mode changes here as a side effect of building the night command.
			ScenarioSelector.SetMode (ScenarioMode.SecretTime);

			return ScriptCommand.Create("startNightDefault", new Dictionary<string, JSONValue> {
				{ "trinary", MyApplication.Instance.GetCurrentTrinaryName(99) },
				{ "chapter", MyApplication.Instance.CurrentTrinaryChapter(-1) }
			});
		}
		else
		{
			noExitScenario = false;

			return ScriptCommand.Create("startHome", new Dictionary<string, JSONValue> {
				{ "trinary", MyApplication.Instance.GetCurrentTrinaryName(99) },
				{ "isSpiritual", false },
				{ "timeSlot", (Int32)homescene.timeSlotStatus },
				{ "chapter", MyApplication.Instance.CurrentTrinaryChapter(-1) },
				{ "seqNo", (Int32)homescene.idleSequenceNo }
			});
		}
	}
}
