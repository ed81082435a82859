using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BranoTo
{
	[System.Serializable]
	public class CharMecanimCtrl_c : MonoBehaviour
	{	// 遅延フレーム数
		private const int delayInterval = 6;
		public bool isFinish = true;	// ポーズのアニメーションをしているかどうか
		private int fcnt, delayCount;			// アニメ中フレーム
		
		public Animator animator;
		string triggerName_ = string.Empty;
		Queue<string> poseQueue = new Queue<string>();

		/*-----------MonoBehaviour の関数群------------*/
		// Awake
		private void Awake ()
		{
			animator = gameObject.GetComponent<Animator>();
			// Starts disabled, so Update and any queued poses run only after something enables the
			// component.
			this.enabled = false;
			isFinish = true;
		}	// メソッド:Awake 終わり
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
		}	// メソッド:Start 終わり
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update() {
			// Runs before the controller check, so the delay countdown keeps advancing every
			// frame.
			SetPoseImpl();

			if( animator.runtimeAnimatorController == null )
			{
				return;
			}
			if( isFinish == false )
			{
				++fcnt;
				// Waits until more than two frames have passed since the trigger fired before
				// checking the state.
				if( fcnt > 2 && !animator.IsInTransition(0) )
				{
	                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
	                // A normalizedTime above 1 means the state has played through once. The
	                // state's tag must equal the trigger name.
	                if(state.normalizedTime > 1.0f)
	                {
	                    if(animator.GetCurrentAnimatorStateInfo(0).IsTag(triggerName_))
	                    {
	                        isFinish = true;
	                    }
	                }
				}
			}
		}	// メソッド:Update 終わり

		public bool IsFinish( string poseName )
		{
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			// Unlike Update, this matches the state name rather than the tag, and only for the
			// last trigger fired.
			if( triggerName_ == poseName && state.normalizedTime > 1.0f && fcnt > 2 && state.IsName( poseName ) )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether this instance of CharMecanimCtrl contains the pose name.
		/// </summary>
		/// <returns><c>true</c> if this instance of CharMecanimCtrl contains the pose name; otherwise, <c>false</c>.</returns>
		/// <param name="poseName">Pose name.</param>
		public bool ExistsPose( string poseName )
		{
			return ( animator.parameters.Any( (AnimatorControllerParameter anim) => { return anim.name==poseName; }) );
		}

		/// <summary>
		/// Sets the pose.
		/// </summary>
		/// <param name="poseName">Pose name.</param>
		public void SetPose( string poseName )
		{
			if( animator.runtimeAnimatorController == null )
			{
				return;
			}

			// ポーズを代入
			poseQueue.Enqueue( poseName );
			// Clearing the name keeps IsFinish false for the old pose until the queued one fires.
			if( !string.IsNullOrEmpty( triggerName_ ) )
			{
				triggerName_ = string.Empty;
			}
			SetPoseImpl ();
		}

		void SetPoseImpl()
		{
			// Every call counts down the delay, SetPose calls included, so two poses can fire
			// fewer than 6 frames apart.
			if( --delayCount <=0 && poseQueue.Any() )
			{
				string poseName = poseQueue.Dequeue();
				animator.SetTrigger( poseName );
				triggerName_ = poseName;
				fcnt = 0;
				delayCount = delayInterval;
			}
		}

		void meca_EffectOn( string str )
		{
		}
	}	// クラス:CharMecanimCtrl_c 終わり
}
