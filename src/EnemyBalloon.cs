/*
 * Shows an enemy line by splitting the text at newlines and handing the lines to SerifDirection.
 * IsDirectionEnd reports when that animation has finished, while ShowEnemySerif itself returns
 * after one frame.
 */
using UnityEngine;
using System.Collections;
using Shand;
using UnityEngine.UI;
using System.Collections.Generic;
using Belririx.Masterdata.Battle;

public class EnemyBalloon : MonoBehaviour {

	public SerifDirection SerifDirection;

	public EnemyBalloon()
	{
	}

	public IEnumerator ShowEnemySerif(EmotionType emotion, string serif, float wait1, float wait2 = 0.5f, bool fullbokko = false)
  {
    var textline = new List<string>();
    textline.AddRange(serif.Split(new char[]{ '\n' }));

    this.SerifDirection.Setup(textline);

    yield return null;
  }

	public bool IsDirectionEnd()
	{
		return this.SerifDirection.IsRequestedAnimationEnd();
	}

}
