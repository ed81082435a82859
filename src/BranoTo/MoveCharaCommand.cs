/*
 * Tweens a character's grandparent transform to a local position plus an added rotation over a
 * frame count, advancing only when Update runs each frame, and calls onEnd when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Shand;
using Util;
using Util.Extension;
using Easing = Util.Easing;

namespace BranoTo
{
	public class MoveCharaCommand
	{
		Easing animation;

		public void Act(
			string cid, int speedFrame, Vector3 movePos, Vector3 rotate,
			Dictionary<string, CharModelInfo> castDic,
			Camera currentCamera,
			Action onEnd)
		{
			if (!castDic.ContainsKey(cid))
			{
				Debug.LogError((string.Format("MoveCharaCommand: castDicに{0}がありません", cid)));
				// After logging, an unknown id falls back to the first entry in castDic's
				// enumeration order.
				cid = castDic.ElementAt(0).Key;
			}

			CharModelInfo charModelInfo = castDic[cid];
			Transform targetTransform = charModelInfo.go.transform.parent.parent;

			Vector3 startPosition = targetTransform.localPosition;
			Vector3 endPosition = movePos;

			Quaternion startRotation = targetTransform.localRotation;
			// The rotation is relative and is applied on top of the current local rotation,
			// whereas movePos is an absolute local position.
			Quaternion endRotation = startRotation * Quaternion.Euler(rotate);

			float time = TimeUtility.ConvertFrameToSec(speedFrame);

			animation = new Easing();

			animation.SetOnUpdate(t =>
			{
				targetTransform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
				targetTransform.localRotation = Quaternion.Slerp(startRotation, endRotation, t);
			});

			animation.SetFinishEvent(() =>
			{
				animation = null;
				onEnd();
			});

			animation.Start(EasingPattern.SineInOut, time, 0, 1);
		}

		public void Update()
		{
			if (animation != null) { animation.Update(Time.deltaTime); }
		}
	}
}
