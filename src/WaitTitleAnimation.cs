/*
 * Pauses a list of animators by setting their speed to zero, then resumes them at their saved
 * speeds. Each frame a condition function returns STOP, START or NONE. The conditions depend on
 * elapsed real time, on whether the splash screen is showing, or on a notice object and its
 * image's alpha. Each condition sets the end flag when it returns START, and after that Update
 * destroys the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WaitTitleAnimation : MonoBehaviour
{

	[SerializeField]
	private List<GameObject> oparateAnimatorList;
	/// <summary>
	/// Both arrays are indexed in step with oparateAnimatorList.
	/// </summary>
	private Animator[] waitAnimatorArray;
	private float[] originAnimatorSpeedArray;
	private bool oparateEndFlag;

	[SerializeField]
	private GameObject attentionStartGame; //注意事項が開始した
	private Image image;
	private bool isStopped = false;

	private bool isPastShowingSplashScreen;

	enum STATE
	{
		NONE,
		START,
		STOP,
		NUM
	}

	private Func<STATE> conditionFunc;

	void Start () {
		oparateEndFlag = true;
	}

	void Update(){
		// Once the end flag is set, the component removes itself instead of evaluating again.
		if (oparateEndFlag) {
			Destroy (this);
			return;
		}
		switch (conditionFunc ()) {
		case STATE.STOP:
			StopAnimators ();
			break;
		case STATE.START:
			StartAnimators ();
			break;
		}

	}

	STATE HogeCondition(){
		// STOP is returned until one second of real time has passed, then START ends the wait.
		if (Time.realtimeSinceStartup > 1.0f) {
			oparateEndFlag = true;
			return STATE.START;
		}
		return STATE.STOP;
	}
	STATE Condition(){
		// Acts only when splash-screen visibility changes since the last frame; otherwise NONE.
		if (isPastShowingSplashScreen == Application.isShowingSplashScreen) {
			return STATE.NONE;
		}
		isPastShowingSplashScreen = Application.isShowingSplashScreen;
		if(Application.isShowingSplashScreen){
			return STATE.STOP;
		}
		oparateEndFlag = true;
		return STATE.START;
	}

	/// <summary>
	/// STOP is returned at most once and held while the notice shows; once it is gone, START ends
	/// the wait.
	/// </summary>
	STATE ConditionPro(){
		//注意事項を表示したらアニメーション遅らせるさせる処理
		if(attentionStartGame.activeSelf){
			// The notice counts as showing only while it is active and its image alpha is above
			// zero.
			if (image.color.a > 0.0f) {
				if (!isStopped) {
					isStopped = true;
					return STATE.STOP;
				}
				return STATE.NONE;
			}
		}
		if (!isStopped) {
			return STATE.NONE;
		}
		oparateEndFlag = true;
		return STATE.START;
	}

	void StopAnimators () {
		// The loop bound comes from the list count, so both arrays need at least that many
		// entries; null animators are skipped.
		for(int i=0, j=oparateAnimatorList.Count; i<j; i++ ) {
			Animator animator = waitAnimatorArray[i];
			if(animator != null) {
				animator.speed = 0;
			}
		}
	}

	void StartAnimators () {
		for(int i=0, j=oparateAnimatorList.Count; i<j; i++ ) {
			Animator animator = waitAnimatorArray[i];
			if(animator != null) {
				animator.speed = originAnimatorSpeedArray[i];
			}
		}
	}
}
