/*
 * One on-screen cast: its model object, ID, and current model, talk animation, blend shape and
 * position names.
 */
using UnityEngine;

namespace BranoTo
{
	public class CharModelInfo
	{
		public GameObject	go;

		public string       cid;		// キャラクターID
		public string		model;		// 現在のモデル名
		public string		talkAnim;	// セリフ口パク用の現在のモーション名
		public string		blendShape;	// セリフ口パク用の現在のブレンドシェイプ
		public string		positionName;
	}
}
