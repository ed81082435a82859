/*
 * Animates one background layer, which is looked up by a fixed scene path, from its current
 * position, scale, pivot and z angle to the given values over a number of frames. Act starts a
 * ByAnimation wait on the executor, and the Easing's finish event ends it. Update must therefore
 * be called every frame, or the scenario stays held. ActImmidiate sets position and scale at once
 * and drops any running animation.
 */
using UnityEngine;
using Shand;

namespace BranoTo
{
	/// <summary>
	/// Moves, zooms and turns the background (or the still layer chosen by SetDrawOrder); the
	/// script waits (ByAnimation) until the move ends.
	/// </summary>
	public class StageRotateCommand
	{
		DrawOrder drawOrder = DrawOrder.Background;
		Easing animation;

		public void SetDrawOrder(DrawOrder order)
		{
			drawOrder = order;
		}

		RectTransform GetTarget()
		{
			// Background maps to "Background", Overray to "Still", and any other order to
			// "Middle".
			string name = drawOrder == DrawOrder.Background ? "Background" : drawOrder == DrawOrder.Overray ? "Still" : "Middle";
			// The layer is searched for on every call. When it is missing, Act and ActImmidiate
			// return without doing anything, and Act starts no wait.
			GameObject go = GameObject.Find("BackgroundCanvas/BackgroundQuake/" + name);
			return go != null ? go.GetComponent<RectTransform>() : null;
		}

		/// <summary>
		/// Also replaces the stored drawOrder, so later Act calls target this layer. Rotation is
		/// reset to zero and the pivot is left as it is.
		/// </summary>
		public void ActImmidiate(Vector2 pos, float zoom, DrawOrder order)
		{
			animation = null;
			drawOrder = order;
			RectTransform target = GetTarget();
			if (target == null)
			{
				return;
			}
			target.anchoredPosition = pos;
			target.localScale = new Vector3(zoom, zoom, 1f);
			target.localRotation = Quaternion.identity;
		}

		public void Act(Vector2? location, float? scale, Vector2? anchor, float? angle, int durationFrame, string animationKind, ScenarioExecutor executor)
		{
			RectTransform target = GetTarget();
			if (target == null)
			{
				return;
			}
			Vector2 fromPos = target.anchoredPosition;
			// A null argument keeps the current value, so passing only angle = 30 turns the layer
			// without moving or zooming it.
			Vector2 toPos = location ?? fromPos;
			// Only x is read as the scale, and the same value is written to both x and y.
			float fromScale = target.localScale.x;
			float toScale = scale ?? fromScale;
			Vector2 fromPivot = target.pivot;
			Vector2 toPivot = anchor ?? fromPivot;
			// Angles are lerped as plain numbers, so going from 0 to 90 puts the layer at 45
			// degrees when t is 0.5.
			float fromAngle = target.localEulerAngles.z;
			float toAngle = angle ?? fromAngle;

			executor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
			animation = new Easing();
			// The frame count is converted to seconds, and the easing drives t from 0 to 1 over
			// that time.
			animation.Start(CommandUtility.stringToAnimationPattern(animationKind), Util.TimeUtility.ConvertFrameToSec(durationFrame), 0f, 1f);
			animation.SetOnUpdate(t =>
			{
				target.anchoredPosition = Vector2.Lerp(fromPos, toPos, t);
				float s = Mathf.Lerp(fromScale, toScale, t);
				target.localScale = new Vector3(s, s, 1f);
				target.pivot = Vector2.Lerp(fromPivot, toPivot, t);
				target.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(fromAngle, toAngle, t));
			});
			animation.SetFinishEvent(() =>
			{
				// The animation is cleared before EndWait, so Update stops ticking it once the
				// wait is released.
				animation = null;
				executor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
			});
		}

		/// <summary>
		/// Drops the animation without calling EndWait, so a ByAnimation wait already started by
		/// Act is not released here.
		/// </summary>
		public void Reset()
		{
			animation = null;
		}

		public void Update()
		{
			if (animation != null)
			{
				animation.Update(Time.deltaTime);
			}
		}
	}
}
