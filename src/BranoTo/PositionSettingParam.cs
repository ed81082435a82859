/*
 * A named position with a rotation, marked serializable for Unity.
 */
using UnityEngine;

namespace BranoTo
{
	/// <summary>
	/// Unity上で使用するPosition設定のパラメーター
	/// </summary>
	[System.Serializable]
	public class PositionSettingParam
	{
		public string Name;
		public Vector3 Position;
		public Vector3 Rotate;
	}
}
