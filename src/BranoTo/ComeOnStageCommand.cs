/*
 * Plays a character's entrance: the model is placed at a source stage position, then fades from
 * transparent to opaque while moving and turning toward a target position. Act starts three linear
 * easings of equal length held in shared fields, and Update must be called every frame to advance
 * them with Time.deltaTime. Each easing clears its own field when it finishes. The rotation
 * easing's finish also records the target position name in the cast entry and invokes the caller's
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util.Extension;

namespace BranoTo
{
	// コマンド：登場
	class ComeOnStageCommand
	{
		/// <summary>
		/// Each field is non-null only while its easing runs; a new StartComeOnStage replaces any
		/// easing still running.
		/// </summary>
		Shand.Easing alphaAnimation;
		Shand.EasingVector3 moveAnimation;
		Shand.EasingVector3 rotateAnimation;

		/// <summary>
		/// 毎フレームコール
		/// </summary>
		public void Update()
		{
			if (alphaAnimation != null) {
				alphaAnimation.Update(Time.deltaTime);
			}

			if (moveAnimation != null) {
				moveAnimation.Update(Time.deltaTime);
			}
			if (rotateAnimation != null) {
				rotateAnimation.Update(Time.deltaTime);
			}
		}

		//再帰的foreach
		static void RecursiveForEachChildren (Transform obj,Action<GameObject> f)
		{
			// Visits descendants depth first, each child's subtree before the child itself; the
			// root transform is never passed to f.
			foreach (Transform child in obj) {
				RecursiveForEachChildren(child, f);
				f(child.gameObject);				
			}
		}

		public static void SetCharacterAlpha(string cid,float alpha, Dictionary<string,CharModelInfo> castDic)
		{
			// An unknown cid is skipped without error, so the alpha easing can tick for a
			// character not in the cast.
			if (!castDic.ContainsKey(cid)) { return; }

			var model = castDic.CheckedAt(cid).go;
			RecursiveForEachChildren(model.transform, child => {
				SkinnedMeshRenderer render = child.GetComponent<SkinnedMeshRenderer>();
				if (render == null) { return; }
				Material[] mats = render.materials;
				foreach (Material mat in mats) {
					// Only the alpha channel changes; materials without a _Color property are left
					// as they are.
					if (mat.HasProperty("_Color")){
						mat.color = new Color(mat.color.r, mat.color.g, mat.color.b,alpha);
					}
				}
			});
		}

		/// <summary>
		/// 以前は登場はアニメーション指定できたがやめたので固定でFaceInさせている。
		/// </summary>
		public void Act(string cid, string sourcePositionName, string targetPositionName, Dictionary<string,CharModelInfo> castDic, PositionCommand positionCommand,Action onEnd)
		{	
			StartComeOnStage(cid,sourcePositionName,targetPositionName,0.0f,1.0f,onEnd,castDic,positionCommand);
		}	

		//実際にキャラクターを移動させる		
		void StartComeOnStage(string cid, string sourcePositionName, string targetPositionName, float sourceAlpha,float targetAlpha, Action onEnd, 
		                      Dictionary<string,CharModelInfo> castDic, PositionCommand positionCommand)
		{	
			// Snaps the character to the source position at once and returns that point as the
			// move's start.
			Vector3 start = positionCommand.SetCharacterPosition(cid,sourcePositionName,castDic);
			Vector3 goal = positionCommand.GetCharacterPosition(cid, targetPositionName,castDic);

			// All three easings share this duration and pattern, so they end together; onEnd is
			// tied to the rotation easing alone.
			float sec = Util.TimeUtility.ConvertFrameToSec(Constants.Instance.comeOnStageFrame);
			//alpha制御
			alphaAnimation = new Shand.Easing();
			alphaAnimation.Start(Shand.EasingPattern.Linear, sec, sourceAlpha, targetAlpha);
			alphaAnimation.SetOnUpdate((float alpha) => {
				SetCharacterAlpha(cid, alpha, castDic);
			} );
			alphaAnimation.SetFinishEvent(() => {
				alphaAnimation = null;
			} );
			// 位置制御			
			moveAnimation = new Shand.EasingVector3();
			moveAnimation.Start(Shand.EasingPattern.Linear, sec, start, goal);
			moveAnimation.SetOnUpdate(v => {					
				// Move
				positionCommand.SetCharacterPosition(cid,v,castDic);
			});
			moveAnimation.SetFinishEvent(() => {
				moveAnimation = null;
			});

			// 回転制御
			Vector3 sourceRotate = positionCommand.GetRotate(sourcePositionName);
			Vector3 targetRotate = positionCommand.GetRotate(targetPositionName);

			rotateAnimation = new Shand.EasingVector3();
			rotateAnimation.Start(Shand.EasingPattern.Linear, sec, sourceRotate, targetRotate);
			rotateAnimation.SetOnUpdate(r => {					
				// Rotate
				positionCommand.SetCharacterRotation(cid,r,castDic);
			});
			// The cast entry's positionName changes only here, after the entrance completes, not
			// when it starts.
			rotateAnimation.SetFinishEvent(() => {
				rotateAnimation = null;
				castDic.CheckedAt(cid).positionName = targetPositionName;
				onEnd();
			});
		}
	}
}
