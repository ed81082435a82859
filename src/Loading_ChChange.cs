/*
 * Picks the panel named after the detail type, starts the picture with onEnd as its completion,
 * then sets the character and tips. With no matching panel, onEnd is never called.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Battle;


public class Loading_ChChange : LoadingBase
{
	//********************************************
	//  インスペクタ上からセットアップする
	//********************************************
	public Transform[] Panels;
	
	
	//********************************************
	//  変数
	//********************************************
	
	//********************************************
	//  関数
	//********************************************	
	
	protected override void Setup(Action onEnd)
	{
		Transform panel = FindType(this.detailType, this.Panels);
		
		if (panel == null) return;
		
		SetupPicture(panel, this.loadingDetail, onEnd);
		SetupCharacter(panel, this.loadingDetail);
		SetupTips(panel, this.loadingDetail);
		
		
	}
	
	
}
