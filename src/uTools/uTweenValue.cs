/*
 * Tweens a float: OnUpdate interpolates linearly (from 10, to 20, factor 0.25 gives 12.5), stores
 * it in value, then passes it to ValueUpdate for subclasses.
 */
using UnityEngine;

namespace uTools
{
	/// <summary>
	/// Tween the value.
	/// </summary>
	public class uTweenValue : uTweener
	{

		public float from;
		public float to;
		
		float mValue;
		
		public float value
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue = value;
			}
		}
		

		#region Protected methods

		protected virtual void ValueUpdate(float value, bool isFinished){ }

		protected override void OnUpdate (float factor, bool isFinished)
		{
			value = from + factor * (to - from);
			ValueUpdate(value,isFinished);
		}

		#endregion
	}
}
