/*
 * Moves a cast member in a straight line between two named stage positions at a constant speed.
 * Two easings tick side by side in Update: a 0.1 s turn toward the walking direction, and the
 * linear move itself. The walk or run motion is chosen from the distance. When the move finishes,
 * the character is turned to the target position's rotation, its positionName is recorded, pose
 * and face are applied, and onEnd runs. Positions and rotations come from PositionCommand, and
 * castDic finds the cast member by cid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shand;
using Util.Extension;

namespace BranoTo
{
	/// <summary>
	/// Walks (or runs, past DashDistance) a cast member from one stage position to another, then
	/// turns it to the target position's direction and applies pose and face.
	/// </summary>
	public class WalkMoveCommand
	{
		Easing rotateAnimation;
		EasingVector3 moveAnimation;

		public void Act(string cid, string currentPositionName, string targetPositionName, string pose, string face, Action onEnd,
			Dictionary<string, CharModelInfo> castDic, PositionCommand positionCommand, CharacterAnimationCommand characterAnimationCommand)
		{
			ActAtSpeed(cid, currentPositionName, targetPositionName, pose, face, Constants.Instance.WalkSpeed, onEnd, castDic, positionCommand, characterAnimationCommand);
		}

		/// <summary>
		/// As Act, at the given speed (units per second).
		/// </summary>
		public void ActAtSpeed(string cid, string currentPositionName, string targetPositionName, string pose, string face, float speed, Action onEnd,
			Dictionary<string, CharModelInfo> castDic, PositionCommand positionCommand, CharacterAnimationCommand characterAnimationCommand)
		{
			Vector3 sourcePosition = positionCommand.GetCharacterPosition(cid, currentPositionName, castDic);
			Vector3 targetPosition = positionCommand.GetCharacterPosition(cid, targetPositionName, castDic);
			Vector3 pointDistance = targetPosition - sourcePosition;
			float distance = pointDistance.magnitude;
			// For example, 3 units at 1.5 units per second gives 2 s. A speed of zero or less
			// gives 0 s.
			float duration = speed > 0 ? distance / speed : 0f;

			Quaternion sourceRotate = positionCommand.GetCharacterRotateQuaternion(cid, castDic);
			// A zero vector has no direction for LookRotation, so the current rotation is kept
			// when start and target coincide.
			Quaternion walkRotate = distance > 0 ? Quaternion.LookRotation(pointDistance) : sourceRotate;
			// The target rotation is read now but applied only when the move finishes.
			Quaternion targetRotate = positionCommand.GetRotateQuaternion(targetPositionName);

			rotateAnimation = new Easing();
			rotateAnimation.Start(EasingPattern.Linear, 0.1f, 0, 1);
			rotateAnimation.SetOnUpdate(t =>
			{
				positionCommand.SetCharacterRotation(cid, Quaternion.Lerp(sourceRotate, walkRotate, t).eulerAngles, castDic);
			});
			rotateAnimation.SetFinishEvent(() =>
			{
				rotateAnimation = null;
			});

			// A distance below DashDistance plays the walk motion. A distance equal to or beyond
			// it plays the run motion.
			string motionName = distance < Constants.Instance.DashDistance ? "歩く" : "走る";
			characterAnimationCommand.Act(castDic, cid, motionName, face);

			moveAnimation = new EasingVector3();
			moveAnimation.Start(EasingPattern.Linear, duration, sourcePosition, targetPosition);
			moveAnimation.SetOnUpdate(v =>
			{
				// The cast member can be removed mid-move, so every step and the finish check
				// castDic before touching it.
				if (castDic.ContainsKey(cid))
					positionCommand.SetCharacterPosition(cid, v, castDic);
			});
			moveAnimation.SetFinishEvent(() =>
			{
				moveAnimation = null;
				// The turn is also dropped here. A move shorter than 0.1 s would otherwise let the
				// still-running turn overwrite targetRotate on later frames.
				rotateAnimation = null;
				if (castDic.ContainsKey(cid))
				{
					positionCommand.SetCharacterRotation(cid, targetRotate.eulerAngles, castDic);
					castDic.CheckedAt(cid).positionName = targetPositionName;
					characterAnimationCommand.Act(castDic, cid, pose, face);
				}
				// onEnd runs even when the cast member is gone, and it is called without a null
				// check.
				onEnd();
			});
		}

		/// <summary>
		/// Drops both easings without calling onEnd and without setting a final position or pose.
		/// </summary>
		public void Reset()
		{
			rotateAnimation = null;
			moveAnimation = null;
		}

		public void Update()
		{
			if (rotateAnimation != null) { rotateAnimation.Update(Time.deltaTime); }
			if (moveAnimation != null) { moveAnimation.Update(Time.deltaTime); }
		}
	}
}
