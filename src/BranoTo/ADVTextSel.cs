/*
 * Builds a single row of UI Text labels from the first laid-out line only. It clones the area
 * template once per string segment and places the clones side by side under the area's parent, and
 * each call first destroys the previous row through Clear.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using BranoTo;
namespace BranoTo
{
	public class ADVTextSel
	{

		public  Text	        area;	// テキスト領域

		[HideInInspector]
		public List<Text> labelList = new List<Text>(); 

		public void Clear()
		{
			foreach(var l in labelList)
			{
				GameObject.Destroy(l.gameObject);
			}
			labelList.Clear();
		}

		public void CreateUILabels(List<ADVTextFunc.LineData> lines)
		{
			if(lines.Count == 0) return;

			Clear();

			var pos = area.transform.localPosition;
			// Top edge of the area in parent space: y 0, height 200 and pivot 0.5 give 0 - 100 +
			// 200 = 100.
			var topY = pos.y - area.rectTransform.sizeDelta.y * area.rectTransform.pivot.y + area.rectTransform.sizeDelta.y; // topLeft.y

			// セリフ表示領域の、最初の行上端から、最後の行下端までは何ピクセル離れているのか、Yの差分で求める
			var firstTopY = lines[0].sz.y;

			// 最初の行上端（局所座標）
			// Y軸で見て下向きにずらしていく局所変位を計算する
			var dy = 0.0f;
			// ピボット、および、描画文字列矩形高さによって判定方法を分ける
			// しかし上から順に、Y軸で見て下向きにずらしていかねばならない
			if(area.rectTransform.pivot.y >= 1.0f)
			{
				// ピボットが最上辺なら、丁度上辺からとする
				dy = 0.0f;
			} else if(area.rectTransform.pivot.y >= 0.1f && 1.0f >= area.rectTransform.pivot.y)
			{
				// ピボットが最上辺以外で、キャンバス高さより表示文字列高さが小さい場合
				dy = -(area.rectTransform.sizeDelta.y - firstTopY) * 0.5f;
			} else if(area.rectTransform.pivot.y <= 0.1f)
			{
				// ピボットが最下辺なら、「Y軸で見て下向き（局所座標マイナス方向）に、表示文字列高さ＋キャンバス高さ 分ずらした座標」から数えることになる
				dy = -(area.rectTransform.sizeDelta.y - firstTopY);
			}

			var firstLine = lines[0];
			dy -= firstLine.sz.y; // 最初の行は下方向に、行高さ分ずらす

			float scale;
			// Only the width is shrunk: a 400-wide line in a 300-wide area gives 0.75.
			if(area.rectTransform.sizeDelta.x < firstLine.sz.x)
			{
				// 表示領域ギリギリを指定したとしても、文字のピクセル方向と行数によっては、若干枠外へ出ることがある。また、描画ピクセルに対するアスペクト比の違いから、横に表示しようとすると、表示領域をはみ出す 
				scale = area.rectTransform.sizeDelta.x / firstLine.sz.x;
			}
			else
			{
				scale = 1.0f;
			}
			float dx = -(firstLine.sz.x * area.rectTransform.pivot.x);// 高さとは逆方向に、アンカーポイント分戻ったところから描画開始
			
			foreach(var str in firstLine.strLst)
			{
				var obj = Object.Instantiate(area.gameObject);
				var text = obj.GetComponent<Text>();
				obj.transform.SetParent(area.transform.parent);

				pos = area.transform.localPosition;
				// dx is the running left edge of the next segment; with line width 400 and pivot
				// 0.5 it starts at -200, and a 100-wide first segment is placed at -150.
				pos.x = pos.x + (dx + str.width * area.rectTransform.pivot.x) * scale;
				pos.y = topY + dy + str.height * area.rectTransform.pivot.y;
				obj.transform.localPosition = pos;

				obj.transform.localScale = new Vector3(scale, 1.0f, 1.0f);

				var c = str.col;
				text.color = c; 
				text.fontSize = str.sz;
				
				text.rectTransform.sizeDelta = new Vector2(str.width, str.height);
				text.text = str.str;

				labelList.Add(text);

				dx += str.width;
			}
		}
	}
}
