/*
 * Drives facial animation: eye clips through a legacy Animation and mouth triggers through an
 * Animator. target_ remembers the last mouth trigger, so FacialShape skips repeats and StartMouth
 * does nothing until some trigger has been set. StartMouth adds to a countdown that Update runs
 * down each frame; at zero, Update fires mouth_end and then the saved callback.
 */
using UnityEngine;

namespace BranoTo
{
	[System.Serializable]
	public class FacialEvent : MonoBehaviour
	{
		public Animation anim;
		public Animator meca;

		//--------------
		// 目用
		//--------------
		private void Facial( string id )
		{
			if( anim == null ) return;
			if( anim.IsPlaying( id ) )
			{
				anim.Play( id );
			}
			else
			{
				anim.CrossFade( id );
			}
		}

		private string target_ = string.Empty;
		//--------------
		// 口用
		//--------------
		public void FacialShape( string triggerName )
		{
			if( meca == null ) return;
			if( triggerName == target_ ) return;

			meca.SetTrigger( triggerName );
			target_ = triggerName;
		}

		//--------------------
		// FacHelper用
		//--------------------
		private bool isMouth = false;
		private float mouthTime = 0.0f;

		private System.Action onEndStartMouth;

		public void StartMouth( float durationSec, System.Action onEndStartMouth )
		{
			if( string.IsNullOrEmpty( target_ ) ) return;

			this.onEndStartMouth = onEndStartMouth;
			target_ = "mouth_start";
			// A call while already talking only adds to the remaining time, e.g. 1.5 then 2.0
			// seconds gives 3.5, and replaces the callback without firing mouth_start again.
			if( !isMouth )
			{
				meca.SetTrigger( target_ );
			}
			isMouth = true;
			mouthTime += durationSec;
		}

		private void mouthEnd()
		{
			onEndStartMouth = null;
			target_ = "mouth_end";
			meca.SetTrigger( target_ );
			isMouth = false;
			mouthTime = 0.0f;
		}

		public void EndMouth()
		{
			mouthTime = 0.0f;
		}

		public bool IsMouthPlaying()
		{
			return isMouth;
		}

		void Update()
		{
			if( meca == null )
			{
				isMouth = false;
				onEndStartMouth = null;
				return;
			}

			if( string.IsNullOrEmpty( target_ ) )
			{
				isMouth = false;
				onEndStartMouth = null;
				return;
			}

			if( isMouth )
			{
				mouthTime -= Time.deltaTime;
				if( mouthTime <= 0.0f )
				{
					mouthTime = 0.0f;
					isMouth = false;

					// The callback is copied first because mouthEnd clears it.
					var hOnEndStartMouth = onEndStartMouth;
					mouthEnd();

					if( hOnEndStartMouth!=null )
					{
						onEndStartMouth = null;
						hOnEndStartMouth.Invoke();
					}
				}
			}
		}
	}
}
