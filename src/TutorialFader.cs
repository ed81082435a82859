/*
 * Starts the tutorial scenario transition through MyApplication.DaydraChangeScene. Fade-in waits
 * on the ADVCtrl found on SceneCtrl, and when the transition finishes it runs the caller's
 * callback and then NotifyEndFadeIn on the result of getScenarioEngine.
 */
using UnityEngine;
using Belririx.Masterdata.Story;
using Belririx.Masterdata.Scenario;

public class TutorialFader
{
	public static string ImageTextureName = "Textures/OsBackground";

	public static void ChangeSceneToScenario (BaseScene sceneObject, System.Func<BranoTo.ADVCtrl> getScenarioEngine, System.Action onCompleteFadeout = null)
	{
		// 画面遷移時のフェードイン・フェードアウト用ギミック（全ての画面遷移で共通で使われる）
		System.Action<GameObject> fadeAction = (GameObject fader) => {
		};

		// fadeIn, fadeOut終了通知時にコールされるコールバック
		var onCompleteFadeIn  = new System.Action(() => {});

		// Reports not ready until an object named SceneCtrl with an ADVCtrl exists; after that it
		// asks that component directly.
		System.Func<bool> readyFadeIn  = () => {
			var script = GameObject.Find("SceneCtrl");
			if (script != null)
			{
				var adv = script.GetComponent<BranoTo.ADVCtrl>();
				if (adv != null)
				{
					return adv.IsReadyFadeIn();
				}
			}
			return false;
			};
		MyApplication.Instance.DaydraChangeScene( Belririx.Masterdata.Scenario.SceneType.Interruptevent, onCompleteFadeIn, readyFadeIn, () => { if (onCompleteFadeout != null) onCompleteFadeout.Invoke(); getScenarioEngine.Invoke().NotifyEndFadeIn();});
	}
}
