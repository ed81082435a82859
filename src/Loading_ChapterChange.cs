/*
 * Chapter change panel. Setup sets the character on its single Panel, then writes the current
 * chapter into Center/ChapText under every Chara child, and finishes synchronously.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Belririx.Api.Models;
using Belririx.Api.Models.Player;

public class Loading_ChapterChange : LoadingBase
{

    //********************************************
    //  インスペクタ上からセットアップする
    //********************************************
    public Transform Panel;

    //********************************************
    //  変数
    //********************************************

    //********************************************
    //  関数
    //********************************************	

    protected override void Setup(Action onEnd)
    {

        SetupCharacter(Panel, this.loadingDetail);

        // チャプターの切り替わり
        Transform chara = Panel.FindChild("Chara");
        for (int i = 0; i < chara.childCount; i++)
        {
            // "{0:00}" turns chapter 3 into "03"; chapters of 100 or more keep all their digits.
            BaseScene.SetText(chara.GetChild(i).FindChild("Center/ChapText"),string.Format("{0:00}",MyApplication.Instance.GetCurrentChapter()));
        }

        onEnd();
    }

}
