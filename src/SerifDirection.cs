/*
 * Shows one to three lines of dialogue. Setup chooses the line object and animation by the number
 * of strings and writes each string to the matching TextMesh child in hierarchy order. It then
 * plays the animation with a Change request, so callers can poll IsRequestedAnimationEnd until the
 * animation finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SerifDirection : MonoBehaviour {

	public GameObject TextLine1;
	public GameObject TextLine2;
	public GameObject TextLine3;
	public Animator SerifDirectionAnimator;

	/// <summary>
	/// テキスト配列を渡して、セリフエフェクトの新しいセリフ表示と、新しいアニメーション再生
	/// </summary>
	/// <param name="textlist">Text.</param>
	public void Setup(List<string> textlist)
	{
		GameObject useobj = null;
		string animname = string.Empty;
		// Any count other than 1 or 2, including 0, uses the three-line object and animation.
		switch (textlist.Count) {
		case 1:
			animname = "Text_Line1";
			useobj = TextLine1;
			break;
		case 2:
			animname = "Text_Line2";
			useobj = TextLine2;
			break;
		case 3:
		default:
			animname = "Text_Line3";
			useobj = TextLine3;
			break;
		}
		TextMesh[] texts = useobj.transform.GetComponentsInChildren<TextMesh>();
		for (int i = 0; i < textlist.Count; i++) {
			texts[i].text = textlist[i];
		}
		PlayAnimation(animname);
	}

	// セリフ表示アニメーションの再生
	public void PlayAnimation(string name)
	{
		SerifDirectionAnimator.Play(name);
		RequestAnimationStateMachineBehaviour ram = SerifDirectionAnimator.GetBehaviour<RequestAnimationStateMachineBehaviour>();
		ram.SetRequest(RequestAnimationStateMachineBehaviour.StateRequest.Change);
	}

	// アニメーションの終了確認用関数
	public bool IsRequestedAnimationEnd()
	{
		RequestAnimationStateMachineBehaviour ram = SerifDirectionAnimator.GetBehaviour<RequestAnimationStateMachineBehaviour>();
		return ram.IsRequestedAnimationEnd();
	}
}
