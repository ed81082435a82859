/*
 * Holds the battle screen's UI references as plain public fields for the Unity inspector or other
 * code to fill, and passes the menu button's click on to an assignable delegate. Start and Update
 * are empty, so the component keeps no state beyond these references.
 */
using UnityEngine;
using System;
using Belririx;
using UnityEngine.UI;
using Util;

public class BattleCanvas : MonoBehaviour
{
	public Transform Panel_TrinaryHP_Energy;
	public Transform Panel_EnemyHP;
	public Transform Panel_Order;
	public Transform Panel_EnemySkill;
	
	public Transform Panel_BattleMenu;
	
	public Transform HighArea;
	public Transform MiddleArea;
	public Transform LowArea;
	
	public Text TrinaryHpText;
	public Text TrinaryHpMaxText;
	public Text InfoText;
	
	public Transform Enemy;
	public Transform EnemyImage;
	public Transform Trinary;
	public Transform EnemyStatus;
	public SkillEffect SkillEffect;
	public ChainEffect ChainEffect;
	public Transform ClanButtons;
	public Transform KizunaCutin;
	public Transform FeverBg;
	public Transform TrinaryBustUp;
	
	public ColorBarGauge HpGauge;
	public ColorBarGauge EnergyGauge;
	public ColorBarGauge EnemyHpGauge;
	
	public Transform EnergyMaxText;
	public Transform EnergyNowText;
	public Transform EnergyLessText;
	
	public Transform turnObj;
	public Text turnNumber;
	public Button buttonAutoBattleOff;
	public Transform transformAutoBattleOn;
	public Button buttonHighSpeedBattleOff;
	public Transform transformHighSpeedBattleOn;
	
	public Action OnClickMenu;

	void Start()
	{
		
	}
	
	void Update()
	{
	
	}
	
	
	public void OnClickMenuButton()
	{
		// With no handler assigned, the click is ignored rather than throwing a null reference.
		if(OnClickMenu!=null)
		{
			OnClickMenu();
		}
	}
}
