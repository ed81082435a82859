/*
 * Walks a character off stage: Act measures the distance from its current spot to a target spot,
 * then runs three tweens at once: a 0.1-second turn toward the target, a fade from 1 to 0 and a
 * linear move, while playing a walk or run motion. The fade and the move share one duration that
 * grows with distance. When the move ends, the character takes the target position name, is
 * deactivated and onEnd is called. Update must run every frame to drive all three tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shand;
using Util;
using Util.Extension;
using Easing = Util.Easing;

namespace BranoTo
{
	public class OutCommand
	{
		Easing rotateAnimation;
		Easing alphaAnimation;
		EasingVector3 moveAnimation;

		public void Act(
			string cid, string currentPositionName, string targetPositionName, string face,
			Action onEnd,
			Dictionary<string, CharModelInfo> castDic,
			PositionCommand positionCommand,
			CharacterAnimationCommand characterAnimationCommand,
			float duration
			)
		{
			if (string.IsNullOrEmpty(targetPositionName))
			{
				// With no target given, the target name is the current name with "st" appended,
				// for example "L1" becomes "L1st".
				targetPositionName = currentPositionName + "st";
			}

			//初期ポジションと終端ポジションのVector3
			Vector3 sourcePosition = positionCommand.GetCharacterPosition(cid, currentPositionName, castDic);
			Vector3 targetPosition = positionCommand.GetPosition(targetPositionName);

			Vector3 pointDistance = targetPosition - sourcePosition;
			float distance = pointDistance.magnitude;

			float speed = Constants.Instance.WalkSpeed;
			// Duration scales with distance over WalkSpeed: for distance 4, duration 2 and speed
			// 8, the fade and move take 4 * 2 / 8 = 1 second.
			float duration2 = distance * duration / speed;

			Quaternion sourceRotate = positionCommand.GetRotateQuaternion(currentPositionName);
			//終端ポジションからポイント方向を判定
			Quaternion targetRotate = Quaternion.LookRotation(pointDistance);

			rotateAnimation = new Easing();
			rotateAnimation.Start(EasingPattern.Linear, 0.1f, 0, 1);
			rotateAnimation.SetOnUpdate(t =>
			{
				Quaternion rotate = Quaternion.Lerp(sourceRotate, targetRotate, t);
				if (castDic.ContainsKey(cid))
				positionCommand.SetCharacterRotation(cid, rotate.eulerAngles, castDic);
			});
			rotateAnimation.SetFinishEvent(() =>
			{
				rotateAnimation = null;
			});

			alphaAnimation = new Easing();
			alphaAnimation.Start(EasingPattern.Linear, duration2, 1, 0);
			alphaAnimation.SetOnUpdate(alpha =>
			{
				ComeOnStageCommand.SetCharacterAlpha(cid, alpha, castDic);
			});
			alphaAnimation.SetFinishEvent(() =>
			{
				alphaAnimation = null;
			});

			// Distances below DashDistance use the walk motion; others use the run motion.
			string motionName = distance < Constants.Instance.DashDistance ? "歩く" : "走る";
			characterAnimationCommand.Act(castDic, cid, motionName, face);

			moveAnimation = new EasingVector3();
			moveAnimation.Start(EasingPattern.Linear, duration2, sourcePosition, targetPosition);
			moveAnimation.SetOnUpdate(v =>
			{
				if (castDic.ContainsKey(cid))
				positionCommand.SetCharacterPosition(cid, v, castDic);
			});
			moveAnimation.SetFinishEvent(() =>
			{
				moveAnimation = null;
				if (castDic.ContainsKey(cid))
				{
					CharModelInfo cmi = castDic.CheckedAt(cid);
					cmi.positionName = targetPositionName;
					GameObject go = cmi.go;
					go.SetActive(false);
				}
				onEnd();
			});
		}

		public void Reset()
		{
		}

		public void Update()
		{
			if (rotateAnimation != null) { rotateAnimation.Update(Time.deltaTime); }
			if (alphaAnimation != null) { alphaAnimation.Update(Time.deltaTime); }
			if (moveAnimation != null) { moveAnimation.Update(Time.deltaTime); }
		}
	}
}
