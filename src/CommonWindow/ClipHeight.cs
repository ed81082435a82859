/*
 * Plain holder for two heights plus a panel X and Y, all settable.
 */
using UnityEngine;

namespace CommonWindow
{
	public class ClipHeight{
		public float PanelHeight { get; set; }
		public float ScrollViewHeight { get; set; }
		public float panelX { get; set; }
		public float panelY { get; set; }
	}
}
