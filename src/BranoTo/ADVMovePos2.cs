using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BranoTo;

namespace BranoTo{
	[Serializable]
	public class ADVMovePos2 : MonoBehaviour{
		MoveInfo curInf = null;
		float tc = 0;
		GameObject org;

		/// <summary>
		/// The que.
		/// </summary>
		Queue<MoveInfo> que = new Queue<MoveInfo>();

		[Serializable]
		public class MoveInfo{
			/// <summary>
			/// The pos.
			/// </summary>
			public string pos;
			/// <summary>
			/// The sec.
			/// </summary>
			public float sec;
		};

		/// <summary>
		/// Set the specified pos and frame.
		/// </summary>
		/// <param name="pos">Position.</param>
		/// <param name="frame">Frame.</param>
		public void Set(string pos,int frame){
			MoveInfo mi = new MoveInfo ();
			mi.pos = pos;
			// Frame counts assume 30 frames per second, so 45 frames gives 1.5 seconds.
			mi.sec = (float)frame / 30;
			que.Enqueue (mi);
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update(){

			float dt = Time.deltaTime;

			if (curInf != null) {
				dt = Move (dt);
				if (curInf != null) {
					return;
				}
			}

			while (que.Count != 0) {
				// The current parent is recorded as the start pose before the move takes the new
				// stage position as parent, and the move then interpolates from the old pose to
				// the new one.
				org = gameObject.transform.parent.gameObject;
				tc = 0;

				curInf = que.Dequeue();

				Transform newParent = gameObject.transform.parent;

				// An unknown position name leaves the parent as it was, so the move runs in place
				// for its whole length.
				if (ADVCmds.GetInstance().positionDic.TryGetValue(curInf.pos, out newParent))
				{
					gameObject.transform.parent = newParent;
				}
				dt = Move(dt);
				if (curInf != null) {
					return;
				}
			}
		}

		/// <summary>
		/// Move the specified dt.
		/// </summary>
		/// <param name="dt">Dt.</param>
		private float Move(float dt){

			tc += dt;
			// Any time left over once the move ends is passed back, so the next queued move starts
			// within the same frame. For example, with sec 0.5, tc 0.6 gives a remainder of 0.1.
			dt = tc - curInf.sec;
			float t;
			if (dt >= 0) {
				t = 1;
				curInf = null;
			} else {
				// A sec of 0 never gets here, because dt is at least 0 in that case, so there is
				// no division by zero.
				t = tc / curInf.sec;
				dt = 0;
			}
			
			try
			{
				gameObject.transform.position = Vector3.Lerp(org.transform.position, gameObject.transform.parent.position, t);
				gameObject.transform.rotation = Quaternion.Lerp(org.transform.rotation, gameObject.transform.parent.rotation, t);
				gameObject.transform.localScale = Vector3.Lerp(org.transform.localScale, gameObject.transform.parent.localScale, t);
			}
			catch (Exception ex)
			{
				Debug.LogError("ADVMovePos2:Move " + ex.Message);
			}
			return dt;
		}

		/// <summary>
		/// Determines whether this instance is moving.
		/// </summary>
		/// <returns><c>true</c> if this instance is moving; otherwise, <c>false</c>.</returns>
		public bool IsMoving(){
			return que.Count != 0 || curInf != null;
		}


	};

}
