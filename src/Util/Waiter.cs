/*
 * Polls a condition on each Update and runs the end callbacks when it holds; StartWait replaces
 * the condition but chains pending callbacks, earlier ones first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace Util
{
	public class Waiter
	{
		private Func<bool> pred;
		private Action onEnd;

		public void StartWait (Func<bool> pred, Action newOnEnd)
		{
			this.pred = pred;
			if (onEnd != null) {
				var oldOnEnd = onEnd;
				onEnd = ()=>{
					oldOnEnd();
					newOnEnd();
				};
			} else {
				onEnd = newOnEnd;
			}
		}

		public bool Empty ()
		{
			return pred == null;
		}

		public void Update ()
		{
			if (pred == null) {
				return;
			}
			// State is cleared before the callback runs so it can start a new wait.
			if (pred ()) {
				pred = null;
				var oldOnEnd = onEnd;
				onEnd = null;
				oldOnEnd ();
			}
		}
	}

}
