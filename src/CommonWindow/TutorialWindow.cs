/*
 * Shows tutorial images held as buttons numbered 01 to 09. Make wires every button to
 * OnClickTutorial, and DrawTutorialImage shows one of them. A click hides that button, closes the
 * window and invokes the action given to SetEvent, so SetEvent has to be called before any click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CommonWindow 
{
	// チュートリアル用の画像を表示する
	internal class TutorialWindow : UI.Window
	{
		private Action CloseEvent;
		private int tutorialCount;

		public override string GetWindowName()
		{
			return "TutorialWindow";
		}

		public void Make()
		{
			SetButtonEvent("Tutorial01Button", OnClickTutorial);
			SetButtonEvent("Tutorial02Button", OnClickTutorial);
			SetButtonEvent("Tutorial03Button", OnClickTutorial);
			SetButtonEvent("Tutorial04Button", OnClickTutorial);
			SetButtonEvent("Tutorial05Button", OnClickTutorial);
			SetButtonEvent("Tutorial06Button", OnClickTutorial);
			SetButtonEvent("Tutorial07Button", OnClickTutorial);
			SetButtonEvent("Tutorial08Button", OnClickTutorial);
			SetButtonEvent("Tutorial09Button", OnClickTutorial);
		}

		public void DrawTutorialImage(int count){
			// Counts outside 1 to 9 are ignored, and both tutorialCount and the visible button
			// stay unchanged.
			if(count >= 1 && count <= 9){
				this.tutorialCount = count;
				ChangeTutorialButtonVisible(true);
			}
		}

		public void SetEvent(Action f){
			this.CloseEvent = f;
		}

		public void OnClickTutorial(){
			ChangeTutorialButtonVisible(false);
			Close();
			this.CloseEvent();
		}

		/// <summary> チュートリアル画像の表示を切り替える</summary>
		private void ChangeTutorialButtonVisible(bool status)
		{
			// The path relies on the instantiated clone's name and a single-digit count; for
			// example, count 3 gives "TutorialWindow(Clone)/Panel/Tutorial03Button".
			var path = string.Format("TutorialWindow(Clone)/Panel/Tutorial0{0}Button", this.tutorialCount);
			Button tutorialButton = GameObject.Find(path).GetComponent<Button>();
			tutorialButton.gameObject.SetActive(status);
		}
	}
}
