using System;
using System.Collections.Generic;
using UnityEngine;

namespace BranoTo
{
	/// <summary>
	/// While active, waits for the player to touch or flick a part of one character. actionList
	/// holds (collider name, "tap" or "flick") pairs; onTouch gets the index of the pair hit.
	/// </summary>
	public class TouchCommand
	{
		string cid;
		List<KeyValuePair<string, string>> actionList;
		Action<int> onTouch;
		Func<bool> isTouchEnable;
		float feelingTime;

		public void Act(string cid, List<KeyValuePair<string, string>> actionList, Action<int> onTouch, Func<bool> isTouchEnable)
		{
			this.cid = cid;
			this.actionList = actionList;
			this.onTouch = onTouch;
			this.isTouchEnable = isTouchEnable;
		}

		public void ActEnd()
		{
			Reset();
		}

		public void Reset()
		{
			cid = null;
			actionList = null;
			onTouch = null;
			isTouchEnable = null;
		}

		public bool IsTouchMode()
		{
			return actionList != null;
		}

		public bool OnTouch(GameObject obj, string collisionName, Vector3 pos)
		{
			return Hit(obj, collisionName, "tap");
		}

		public bool OnFlick(GameObject obj, string collisionName, Vector3 pos)
		{
			return Hit(obj, collisionName, "flick");
		}

		bool Hit(GameObject obj, string collisionName, string action)
		{
			if (!IsTouchMode() || obj == null || obj.name != cid)
			{
				return false;
			}
			if (isTouchEnable != null && !isTouchEnable())
			{
				return false;
			}
			int index = actionList.FindIndex(a => a.Key == collisionName && (string.IsNullOrEmpty(a.Value) || a.Value == action));
			if (index < 0)
			{
				return false;
			}
			var act = onTouch;
			if (act != null)
			{
				act(index);
			}
			return true;
		}

		/// <summary>
		/// Shows the character's feeling effect for one second.
		/// </summary>
		public void DrawFeelingAnimation()
		{
			feelingTime = 1.0f;
			SetFeeling(true);
		}

		void SetFeeling(bool show)
		{
			GameObject effect = GameObject.Find("Canvas/FeelingEffect");
			if (effect != null)
			{
				effect.SetActive(show);
			}
		}

		public void Update()
		{
			if (feelingTime > 0)
			{
				feelingTime -= Time.deltaTime;
				if (feelingTime <= 0)
				{
					SetFeeling(false);
				}
			}
		}
	}
}
