/*
 * Lays out a block of laid-out lines as separate UI Text labels, one clone of the area template
 * per string segment, stacked top to bottom under the area's parent. Both build methods first
 * destroy the previous labels through Clear. They then compute the block's vertical start from the
 * area's pivot and total height, and walk each line left to right. CreateUILabels keeps natural
 * width, while CreateUILabelsShrink scales each line horizontally to fit the area width.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using BranoTo;
namespace BranoTo
{
	public class ADVTextWin
	{
		public Text area; // テキスト領域
		public List<Text> labelList = new List<Text>();

		public void Clear()
		{
			foreach(var l in labelList)
			{
				// Entries whose GameObject was already destroyed compare equal to null in Unity
				// and are skipped.
				if (l != null)
				{
					GameObject.Destroy(l.gameObject);
				}
			}
			labelList.Clear();
		}

		public void CreateUILabels(List<ADVTextFunc.LineData> lines)
		{
			if(lines.Count == 0) return;

			Clear();

			var pos = area.transform.localPosition;
			var topY = pos.y - area.rectTransform.sizeDelta.y * area.rectTransform.pivot.y + area.rectTransform.sizeDelta.y; // topLeft.y
			
			float totalHeight = 0.0f;
			foreach(var l in lines)
			{
				totalHeight += l.sz.y; // 各行高さの総和
				totalHeight += area.lineSpacing; // 行間						
			}
			// Spacing counts only between lines: three 30-high lines with lineSpacing 2 give 90 +
			// 6 - 2 = 94.
			totalHeight -= area.lineSpacing;

	
			// セリフ表示領域の、最初の行上端から、最後の行下端までは何ピクセル離れているのか、Yの差分で求める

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
				dy = -(area.rectTransform.sizeDelta.y - totalHeight) * 0.5f;
			} else if(area.rectTransform.pivot.y <= 0.1f)
			{
				// ピボットが最下辺なら、「Y軸で見て下向き（局所座標マイナス方向）に、表示文字列高さ＋キャンバス高さ 分ずらした座標」から数えることになる
				dy = -(area.rectTransform.sizeDelta.y - totalHeight);
			}

			// The centring uses totalHeight, which includes lineSpacing, but the step per line
			// below is the line height alone, so spacing shifts the block without widening the
			// gaps between lines.
			foreach(var l in lines)
			{
				dy -= l.sz.y; // 行数で増えていく局所変位は下向き（局所座標マイナス方向）なので、逐次足しこむ
				var dx = -(l.sz.x * area.rectTransform.pivot.x);// 上から順に、高さとは逆方向に、アンカーポイント分戻ったところから描画開始
				foreach(var str in l.strLst)
				{
					var obj = Object.Instantiate(area.gameObject);
					var text = obj.GetComponent<Text>();
					// Passing false keeps the clone's local values instead of preserving its world
					// pose; position and scale are then set explicitly.
					obj.transform.SetParent(area.transform.parent, false);

					pos = area.transform.localPosition;
					pos.x = pos.x + (dx + str.width * area.rectTransform.pivot.x);
					// The vertical offset uses the font size times pivot.y rather than the segment
					// height.
					pos.y = topY + dy + str.sz * area.rectTransform.pivot.y;
					obj.transform.localPosition = pos;

					obj.transform.localScale = Vector3.one;

					var c = str.col;
					text.color = c; 
				  
					text.fontSize = str.sz; 
					// Width and height are truncated to whole pixels, e.g. 12.7 becomes 12.
					text.rectTransform.sizeDelta = new Vector2((int)str.width, (int)str.height);
			     	
					text.text = str.str; 

					labelList.Add(text);

					dx += str.width;
				}
			}
		}

		public void CreateUILabelsShrink(List<ADVTextFunc.LineData> lines)
		{
			if(lines.Count == 0) return;

			Clear();

			var pos = area.transform.localPosition;
			var topY = pos.y - area.rectTransform.sizeDelta.y * area.rectTransform.pivot.y + area.rectTransform.sizeDelta.y; // topLeft.y
			
			float totalHeight = 0.0f;
			foreach(var l in lines)
			{
				totalHeight += l.sz.y; // 各行高さの総和
				totalHeight += area.lineSpacing; // 行間						
			}
			totalHeight -= area.lineSpacing;

	
			// セリフ表示領域の、最初の行上端から、最後の行下端までは何ピクセル離れているのか、Yの差分で求める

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
				dy = -(area.rectTransform.sizeDelta.y - totalHeight) * 0.5f;
			} else if(area.rectTransform.pivot.y <= 0.1f)
			{
				// ピボットが最下辺なら、「Y軸で見て下向き（局所座標マイナス方向）に、表示文字列高さ＋キャンバス高さ 分ずらした座標」から数えることになる
				dy = -(area.rectTransform.sizeDelta.y - totalHeight);
			}

			foreach(var l in lines)
			{
				dy -= l.sz.y; // 行数で増えていく局所変位は下向き（局所座標マイナス方向）なので、逐次足しこむ
				// Scale is chosen per line: a 500-wide line in a 400-wide area gives 0.8, which
				// shrinks the x offsets and localScale.x while heights stay unchanged.
				float scale = (area.rectTransform.sizeDelta.x < l.sz.x) ? (area.rectTransform.sizeDelta.x / l.sz.x) : 1.0f;
				var dx = -(l.sz.x * area.rectTransform.pivot.x);// 上から順に、高さとは逆方向に、アンカーポイント分戻ったところから描画開始
				foreach(var str in l.strLst)
				{
					var obj = Object.Instantiate(area.gameObject);
					var text = obj.GetComponent<Text>();
					obj.transform.parent = area.transform.parent;

					pos = area.transform.localPosition;
					pos.x = pos.x + (dx + str.width * area.rectTransform.pivot.x) * scale;
					pos.y = topY + dy + str.sz * area.rectTransform.pivot.y;
					obj.transform.localPosition = pos;

					obj.transform.localScale = new Vector3(scale, 1.0f, 1.0f);

					var c = str.col;
					text.color = c; 
			
					text.fontSize = str.sz; 
					text.rectTransform.sizeDelta = new Vector2(str.width+1.0f, str.sz); // 高さはフォントサイズによる縦幅が上限。横幅をテキストサイズいっぱいに拡張させる
			     	
					text.text = str.str; 
					labelList.Add(text);

					dx += str.width;
				}
			}
		}

		void OnDestroy()
		{
			// Only empties the list; unlike Clear, it does not destroy the label objects.
			labelList.Clear();
		}
	}
}
