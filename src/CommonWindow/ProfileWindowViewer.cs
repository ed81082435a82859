/*
 * Turns the model placed by SetModel by mouse drag each frame. A horizontal drag spins rotateY
 * without limit. A vertical drag tilts rotateX, clamped to plus or minus RotAdd degrees. Nothing
 * happens until a model is set.
 */
using UnityEngine;

namespace CommonWindow
{
	/// <summary>
	/// プロフィールのビュワー画面: ドラッグでモデルを回す。縦の角度は RotAdd 度まで。
	/// RotAdd と ZoomAdd は所持アイテムで増える上限で、ProfileWindow が設定する。
	/// </summary>
	public class ProfileWindowViewer : MonoBehaviour
	{
		/// <summary>
		/// These fields are static, so every viewer shares the limits. When RotAdd is 0, vertical
		/// tilt stays at zero.
		/// </summary>
		public static float RotAdd;
		public static float ZoomAdd;

		public GameObject rotateX;
		public GameObject rotateY;

		GameObject model;
		Vector3 lastMousePosition;
		float angleX;

		// モデルを回転の軸の下に置く
		public void SetModel(GameObject model)
		{
			this.model = model;
			angleX = 0;
			// The model becomes a child of rotateY, which sits under rotateX, so both rotations
			// apply to it.
			model.transform.SetParent(rotateY.transform, false);
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.identity;
		}

		void Update()
		{
			if (model == null) {
				return;
			}
			if (Input.GetMouseButtonDown(0)) {
				// The press frame only records the start position, so the first drag frame does
				// not jump.
				lastMousePosition = Input.mousePosition;
			} else if (Input.GetMouseButton(0)) {
				Vector3 delta = Input.mousePosition - lastMousePosition;
				lastMousePosition = Input.mousePosition;
				rotateY.transform.Rotate(0, -delta.x * 0.5f, 0);
				// Each pixel of drag turns the model 0.5 degrees. For example, dragging 40 px up
				// with RotAdd 10 gives 20, which is clamped to 10.
				angleX = Mathf.Clamp(angleX + delta.y * 0.5f, -RotAdd, RotAdd);
				rotateX.transform.localRotation = Quaternion.Euler(angleX, 0, 0);
			}
		}
	}
}
