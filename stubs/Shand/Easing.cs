// Stand-in for the Shand library: Easing/EasingVector2/EasingVector3 advanced by the caller's delta time over the standard easing curves.
using System;
using UnityEngine;

namespace Shand
{
	public enum EasingPattern
	{
		Linear,
		QuadraticIn, QuadraticOut, QuadraticInOut,
		CubicIn, CubicOut, CubicInOut,
		QuarticIn, QuarticOut, QuarticInOut,
		SineIn, SineOut, SineInOut,
		ExponentialIn, ExponentialOut, ExponentialInOut,
		CircularIn, CircularOut, CircularInOut,
		ElasticIn, ElasticOut, ElasticInOut,
		BackIn, BackOut, BackInOut,
		BounceIn, BounceOut, BounceInOut,
	}

	/// <summary>The curves: progress t in [0,1] to eased progress (0 at 0, 1 at 1).</summary>
	public static class EasingCurve
	{
		public static float Evaluate (EasingPattern p, float t)
		{
			t = Math.Clamp (t, 0f, 1f);
			switch (p) {
			case EasingPattern.QuadraticIn: return t * t;
			case EasingPattern.QuadraticOut: return Out (x => x * x, t);
			case EasingPattern.QuadraticInOut: return InOut (x => x * x, t);
			case EasingPattern.CubicIn: return t * t * t;
			case EasingPattern.CubicOut: return Out (x => x * x * x, t);
			case EasingPattern.CubicInOut: return InOut (x => x * x * x, t);
			case EasingPattern.QuarticIn: return t * t * t * t;
			case EasingPattern.QuarticOut: return Out (x => x * x * x * x, t);
			case EasingPattern.QuarticInOut: return InOut (x => x * x * x * x, t);
			case EasingPattern.SineIn: return SineIn (t);
			case EasingPattern.SineOut: return Out (SineIn, t);
			case EasingPattern.SineInOut: return InOut (SineIn, t);
			case EasingPattern.ExponentialIn: return ExpoIn (t);
			case EasingPattern.ExponentialOut: return Out (ExpoIn, t);
			case EasingPattern.ExponentialInOut: return InOut (ExpoIn, t);
			case EasingPattern.CircularIn: return CircIn (t);
			case EasingPattern.CircularOut: return Out (CircIn, t);
			case EasingPattern.CircularInOut: return InOut (CircIn, t);
			case EasingPattern.ElasticIn: return ElasticIn (t);
			case EasingPattern.ElasticOut: return Out (ElasticIn, t);
			case EasingPattern.ElasticInOut: return InOut (ElasticIn, t);
			case EasingPattern.BackIn: return BackIn (t, 1.70158f);
			case EasingPattern.BackOut: return Out (x => BackIn (x, 1.70158f), t);
			case EasingPattern.BackInOut: return InOut (x => BackIn (x, 1.70158f * 1.525f), t);
			case EasingPattern.BounceIn: return Out (BounceOut, t);
			case EasingPattern.BounceOut: return BounceOut (t);
			case EasingPattern.BounceInOut: return InOut (x => Out (BounceOut, x), t);
			default: return t;
			}
		}

		static float Out (Func<float, float> inCurve, float t) => 1f - inCurve (1f - t);
		static float InOut (Func<float, float> inCurve, float t) => t < 0.5f ? inCurve (2f * t) / 2f : 1f - inCurve (2f - 2f * t) / 2f;
		static float SineIn (float t) => 1f - (float)Math.Cos (t * Math.PI / 2);
		static float ExpoIn (float t) => t <= 0f ? 0f : (float)Math.Pow (2, 10 * (t - 1));
		static float CircIn (float t) => 1f - (float)Math.Sqrt (1 - t * t);
		static float ElasticIn (float t) => t <= 0f || t >= 1f ? t : -(float)(Math.Pow (2, 10 * (t - 1)) * Math.Sin ((t - 1.075) * 2 * Math.PI / 0.3));
		static float BackIn (float t, float s) => t * t * ((s + 1) * t - s);
		static float BounceOut (float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1 / d) return n * t * t;
			if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
			if (t < 2.5 / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
			t -= 2.625f / d; return n * t * t + 0.984375f;
		}
	}

	/// <summary>
	/// One easing from a start to a target value over a duration. Each Update/UpdateValue adds the
	/// given seconds, computes the value, calls the update handler with it and, on the step that
	/// reaches the duration, sets Ended and calls the finish handler once. Not started counts as ended.
	/// </summary>
	public abstract class EasingBase<T>
	{
		EasingPattern pattern;
		float duration, elapsed;
		T from, to, current;
		Action<T> onUpdate;
		Action onFinish;

		public bool Ended { get; private set; } = true;

		protected abstract T Lerp (T a, T b, float t);

		public void Start (EasingPattern pattern, float duration, T from, T to)
		{
			this.pattern = pattern; this.duration = duration; this.from = from; this.to = to;
			elapsed = 0f; current = from; Ended = false;
		}

		public void SetOnUpdate (Action<T> onUpdate) => this.onUpdate = onUpdate;
		public void SetFinishEvent (Action onFinish) => this.onFinish = onFinish;

		public T UpdateValue (float deltaTime)
		{
			if (Ended) return current;
			elapsed += deltaTime;
			bool end = elapsed >= duration;
			current = end ? to : Lerp (from, to, EasingCurve.Evaluate (pattern, elapsed / duration));
			Ended = end;
			onUpdate?.Invoke (current);
			if (end) onFinish?.Invoke ();
			return current;
		}

		public T Update (float deltaTime) => UpdateValue (deltaTime);
	}

	public class Easing : EasingBase<float>
	{
		protected override float Lerp (float a, float b, float t) => a + (b - a) * t;
		/// <summary>Eases from 0 to 1.</summary>
		public void Start (EasingPattern pattern, float duration) => Start (pattern, duration, 0f, 1f);
	}

	public class EasingVector2 : EasingBase<Vector2>
	{
		protected override Vector2 Lerp (Vector2 a, Vector2 b, float t) => new Vector2 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
	}

	public class EasingVector3 : EasingBase<Vector3>
	{
		protected override Vector3 Lerp (Vector3 a, Vector3 b, float t) => new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}
}
