/*
 * Toggles a prompt between shown and hidden by playing tween groups 1 or 2 and enabling or
 * disabling the hit image; either reference may be null.
 */
using UnityEngine;
using uTools;
using System;
using UnityEngine.UI;
using BranoTo;

namespace BranoTo{
	[Serializable]
	public class ADVNextBtn : MonoBehaviour {
		public Image hit;
		public uTweenCtrl ctrl;

		public void On(){
			if (ctrl != null) {
				ctrl.gameObject.SetActive (true);
				ctrl.PlayGroup (1);
			}

			if (hit != null) {
				hit.enabled = true;
			}
		}

		public void Off(){
			if (ctrl != null) {
				ctrl.PlayGroup (2);
			}
			if (hit != null) {
				hit.enabled = false;
			}
		}

	}
}
