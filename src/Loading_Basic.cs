/*
 * Loading panel that activates the child panel named after the detail type and fills its picture,
 * character and tip text. onEnd is passed to SetupPicture, so it may fire after the text is set.
 * When no panel matches, Setup returns without calling onEnd.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Scenario;

public class Loading_Basic : LoadingBase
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
