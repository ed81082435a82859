/*
 * Holds Inspector-assigned references to the parts of the profile window prefab: the model camera,
 * root and viewer, the objects to show or hide in viewer mode, the level and affection displays,
 * the status texts and the profile texts. It has no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BranoTo;

namespace CommonWindow
{
	/// <summary>
	/// プロフィールウィンドウのプレハブが持つ参照。ProfileWindow が GetComponent して使う。
	/// </summary>
	public class ProfileWindowPrefab : MonoBehaviour
	{
		// モデル表示
		public Camera modelCamera;
		public GameObject modelNormalRoot;
		public ProfileWindowViewer viewerScript;
		public List<PositionSettingParam> BucTable = new List<PositionSettingParam>();

		// ビュワー画面で表示するもの / 非表示にするもの
		public GameObject[] enableOnViewerMode = new GameObject[0];
		/// <summary>
		/// Defaulting to empty arrays lets loops over these run safely when nothing was assigned in
		/// the Inspector.
		/// </summary>
		public GameObject[] disableOnViewerMode = new GameObject[0];

		// レベルと気持ち
		public Text Love2Level1;
		public GameObject Love2Bar1;
		public Text LeveText;
		public GameObject LevelBar;

		// ステータス
		public Text hpText;
		public Text atkText;
		public Text defText;
		public Text healText;
		public Text agiText;

		// プロフィール
		public Text ageText;
		public Text birthText;
		public Text hwText;
		public Text bwhText;
		public Text hobbyText;
		public Text skillText;
	}
}
