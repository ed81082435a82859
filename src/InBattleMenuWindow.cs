/*
 * Fills the in-battle menu window. It shows the mission name, up to three mission texts and three
 * blind-drop counters. The mission texts come from rewards of the highest-id stage that shares
 * this stage's battle. OnStart wires a close button and a retire button, and retire calls OnRetire
 * when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belririx.Masterdata.Battle;
using UI;
using UnityEngine;

public class InBattleMenuWindow : Window
{
	public Action OnRetire;

	public override string GetWindowName()
	{
		return "InBattleMenuWindow";
	}

	protected override string GetWindowPrefabName()
	{
		return "BundleResources/Battle/BattleUI/InBattleMenuWindow";
	}

	public void Make(Stage stage, global::Belririx.Masterdata.Clan.Skill assistSkill)
	{
		SetText("Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_A/Text_Mission", stage.Battle.Name);
		// Collects every stage of the same battle; bossstage is the largest id among them, e.g.
		// stages 301 to 303 give 303.
		Stage[] bossstageset = (from s in Stage.All()
			where s.Battle.Id == stage.Battle.Id
			select s).ToArray();
		int bossstage = bossstageset.Max((Stage s) => s.Id.Get());
		MyApplication.Instance.GetAcquiredBattleRewardList(stage.Id);
		IEnumerable<BattleReward> successmissions = from r in BattleReward.All()
			where r.Stage.Id == stage.Id && r.PerfectClear == PerfectClearType.Battle
			select r;
		IEnumerable<BattleReward> perfectmissions = from r in BattleReward.All()
			where r.Stage.Id.Get() == bossstage && r.PerfectClear != PerfectClearType.Battle
			select r;
		string[] missionLabels = new string[3] { "A", "B", "C" };
		// Each mission name is a format string that is filled with the reward's RewardParam.
		string[] missiontexts = (from br in perfectmissions
			select string.Format(belririx.BattleLogic3.MissionName(br.PerfectClear.Value, false), br.RewardParam)).ToArray();
		// Slots A, B and C are filled in order. Slots without a text are blanked, and texts beyond
		// the third are not shown.
		for (int i = 0; i < 3; i++)
		{
			string path = $"Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_B/Panel_Mission_{missionLabels[i]}/Text";
			if (i < missiontexts.Count())
			{
				SetText(path, missiontexts[i]);
			}
			else
			{
				SetText(path, string.Empty);
			}
		}
		Transform transform = GetPanel("Panel").FindChild("Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_C/Box_N/Text_nunber");
		Transform transform2 = GetPanel("Panel").FindChild("Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_C/Box_R/Text_nunber");
		Transform transform3 = GetPanel("Panel").FindChild("Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_C/Box_SR/Text_nunber");
		// Entries 0, 1 and 2 go to the N, R and SR boxes, so the array needs at least three
		// entries.
		int[] blindDropCounts = belririx.BattleLogic3.Instance.GetBlindDropCounts();
		SetText(transform, blindDropCounts[0].ToString());
		SetText(transform2, blindDropCounts[1].ToString());
		SetText(transform3, blindDropCounts[2].ToString());
	}

	protected override void OnStart()
	{
		// The outer OK button closes the window, and the OK button inside Panel_A triggers retire.
		SetButtonEvent("Panel_Battle_Menu/Button_OK", Close, false);
		SetButtonEvent("Panel_Battle_Menu/Panel_Battle_Menu_Window/Panel_A/Button_OK", OnRetireButton, false);
	}

	public void OnRetireButton()
	{
		if (OnRetire != null)
		{
			OnRetire();
		}
	}
}
