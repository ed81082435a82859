/*
 * Holds inspector-assigned arrays of cameras and transforms, with no behaviour.
 */
using UnityEngine;
using BranoTo;

namespace BranoTo{
	public class ADVStage : MonoBehaviour {
		public Camera[] cams;
		public Transform[] ts;
	}
}
