/*
 * Eases a tint image between a black and a white overlay around the neutral value 1, holding the
 * executor in a fader wait until it ends; Update must run every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using uTools;
using Util.Extension;

namespace BranoTo
{
	public class ContrastCommand
	{
		Shand.Easing alphaAnimation;
		/// <summary>
		/// Kept between calls, so each Act eases from where the previous one stopped.
		/// </summary>
		float contrastValue = 1.0f;

		/// <summary>
		/// 毎フレームコール
		/// </summary>
		public void Update()
		{
			if (alphaAnimation != null) {
				alphaAnimation.Update(Time.deltaTime);
			}		
		}

		/// <summary>
		/// 白色ワイプノーマルなコマンド
		/// </summary>
		public void Act(Image image, float value, int speedFrames, ScenarioExecutor executor)
		{
			executor.StartWait(ScenarioExecutor.WaitKind.ByFader);
			image.transform.gameObject.SetActive(true);
			float sec = Util.TimeUtility.ConvertFrameToSec(speedFrames);
			alphaAnimation = new Shand.Easing();			
			alphaAnimation.Start(Shand.EasingPattern.SineInOut, sec, contrastValue, value);

			alphaAnimation.SetOnUpdate((float v) => {
				contrastValue = v;
				Color col = v < 1f ? Color.black : Color.white;
				// Distance from 1 becomes opacity: 0.7 gives black at alpha 0.3, 1.4 gives white
				// at about 0.4, and exactly 1 is fully transparent.
				float alpha = v < 1f ? 1f - v : v - 1f;
				col.a = alpha;
				image.color = col;
			});
			alphaAnimation.SetFinishEvent(() => {
				alphaAnimation = null;
				executor.EndWait(ScenarioExecutor.WaitKind.ByFader);
			});			
		}
	}
}
