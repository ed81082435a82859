/*
 * A button whose raycast filter rejects every point, so it never receives pointer hits.
 */
namespace BranoTo
{
	// 背景に隠れているオブジェクトのタップを無視するためのボタン
	public class IgnoreTouch : UnityEngine.UI.Button, UnityEngine.ICanvasRaycastFilter
	{
		public bool IsRaycastLocationValid( UnityEngine.Vector2 sp, UnityEngine.Camera eventCamera )
		{
			return false;
		}
	}
}
