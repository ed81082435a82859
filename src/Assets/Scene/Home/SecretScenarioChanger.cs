/*
 * Moves one image across the screen in three phases: it slides along x from -721 to 0, then waits
 * on a caller-supplied readiness check while a progress bar animator plays, then slides on from 0
 * to 721 and deactivates itself. Each phase lives in its own field, and the finish callback of one
 * phase creates the next. The owner must call Update every frame, because nothing else advances
 * the two Easing objects or the waiter. IsPlaying reports whether any phase is still held.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Shand;

namespace Assets.Scene.Home
{
	// 秘境シナリオ中に入り、ロード画面を出す時のアニメーション制御
    public class SecretScenarioChanger
    {
		private Util.Waiter waiter;

		private Easing beginAnimation;
		private Easing endAnimation;

		public SecretScenarioChanger()
        { }

		/// <summary>
		/// The order matters. If the begin finish event runs inside beginAnimation.Update, the
		/// waiter it creates is advanced in the same frame.
		/// </summary>
		public void Update() {
			if (this.beginAnimation != null) { this.beginAnimation.Update(Time.deltaTime); }
			if (this.waiter != null) {
				this.waiter.Update();
				if (this.waiter.Empty()) { this.waiter = null; }
			}
			if (this.endAnimation != null) { this.endAnimation.Update(Time.deltaTime); }
		}

		public void Act(Image targetChangerImage, Action onHalf, Func<bool> isReady)
		{
			targetChangerImage.gameObject.SetActive(true);

			this.beginAnimation = new Easing();
			// Only x is eased. The callbacks copy y and z back unchanged, and onHalf runs once x
			// reaches 0.
			this.beginAnimation.Start (EasingPattern.SineInOut, 1.5f, -960 + 239, 0);
			this.beginAnimation.SetOnUpdate((x) => {
				Transform tf = targetChangerImage.transform;
				tf.localPosition = new Vector3(x, tf.localPosition.y, tf.localPosition.z);
			});

			this.beginAnimation.SetFinishEvent(() => {
				onHalf();

				this.beginAnimation = null;
				this.StartWait(targetChangerImage, isReady);
            });
        }

		private void StartWait(Image targetChangerImage, Func<bool> isReady)
		{
			var animator = targetChangerImage.transform.FindChild("ProgressBarImage").GetComponent<Animator>();
			animator.SetTrigger("Trigger1");

			// プログレスバーが最後まで行き終わったらスタート
			this.waiter = new Util.Waiter();
			this.waiter.StartWait(isReady, () => { this.StartEndAnimation(targetChangerImage); });
		}

		private void StartEndAnimation(Image targetChangerImage)
		{
			// 墨斑がスライドイン

			this.endAnimation = new Easing();
			this.endAnimation.Start(EasingPattern.SineInOut, 1.5f, 0, 960 - 239);
			this.endAnimation.SetOnUpdate((x) => {
				Transform tf = targetChangerImage.transform;
				tf.localPosition = new Vector3(x, tf.localPosition.y, tf.localPosition.z);
			});

			this.endAnimation.SetFinishEvent(() => {
				this.endAnimation = null;
				targetChangerImage.gameObject.SetActive(false);
			});
		}

		public bool IsPlaying()
		{
			return beginAnimation != null || waiter != null || endAnimation != null;
		}
    }
}
