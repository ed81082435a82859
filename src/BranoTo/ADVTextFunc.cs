using UnityEngine;
using BranoTo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace BranoTo{
	/// <summary>
	/// ADV text func.
	/// </summary>
	public class ADVTextFunc {


		/// <summary>
		/// The tc fg st.
		/// </summary>
		private Stack<TCfg> tcfgStack = new Stack<TCfg>();

		/// <summary>
		/// The text list.
		/// </summary>
		List <object> textList = null;
		/// <summary>
		/// The text LC.
		/// </summary>
		int textLC = 0;
		/// <summary>
		/// The start index.
		/// </summary>
		int startIdx = 0;//ここから出力開始するテキストのindex
		/// <summary>
		/// The str index.
		/// </summary>
		int strIdx = 0;//ここまで出力したテキストのindex

		/// <summary>
		/// The text S.
		/// </summary>
		string textStr = null;//指定されたテキスト
		/// <summary>
		/// The area.
		/// </summary>
		public Text area;
		/// <summary>
		/// The size of the text.
		/// </summary>
		public int textSize = 32;
		/// <summary>
		/// The color of the text.
		/// </summary>
		public Color textCol = Color.white;
		/// <summary>
		/// The is escape.
		/// </summary>
		bool isEscape = false;	// '&'を見つけた

		/// <summary>
		/// The str lst.
		/// </summary>
		List<StrData> strLst = new List<StrData>();
		/// <summary>
		/// The line lst.
		/// </summary>
		public List<LineData> lineLst = new List<LineData>();

		/// <summary>
		/// The strx.
		/// </summary>
		private float strx = 0;

		/// <summary>
		/// The stry.
		/// </summary>
		private float stry = 0;

		/// <summary>
		/// The esc funcs.
		/// </summary>
		private EscFuncData[] escFuncs;

		/// <summary>
		/// The voicefn.
		/// </summary>
		[HideInInspector]
		public string voicefn;
			
		/// <summary>
		/// T類寄り禁止句読点
		/// </summary>
		private Dictionary<string, bool> dpEnd = new Dictionary<string, bool>()
		{
			{"。", true},
			{"、", true},
		};

		/// <summary>
		/// The col dic.
		/// </summary>
		private static Dictionary<string, Color> colDic = new Dictionary<string, Color>()
		{
			{"clear",   Color.clear},
			{"black",   Color.black},
			{"navy",    new Color(0f, 0f, 0.5f, 1f)},
			{"blue",    Color.blue},
			{"green",   new Color(0f, 0.5f, 0f, 1f)},
			{"teal",    new Color(0f, 0.5f, 0.5f, 1f)},
			{"lime",    Color.green},
			{"aqua",    Color.cyan},
			{"cyan",    Color.cyan},
			{"maroon",  new Color(0.5f, 0f, 0f, 1f)},
			{"purple",  new Color(0.5f, 0f, 0.5f, 1f)},
			{"olive",   new Color(0.5f, 0.5f, 0f, 1f)},
			{"gray",    Color.gray},
			{"grey",    Color.grey},
			{"silver",  new Color(0.7529412f, 0.7529412f, 0.7529412f, 1f)},
			{"red",     Color.red},
			{"fuchsia", Color.magenta},
			{"magenta", Color.magenta},
			{"yellow",  Color.yellow},
			{"white",   Color.white},
		};

			



		/// <summary>
		/// 制御関数の型
		/// </summary>
		public delegate bool EscFunc();

        /// <summary>
        /// 制御関数データ
        /// </summary>
		public struct EscFuncData
		{
			public string command;
			public EscFunc func;
			public EscFuncData(string _command, EscFunc _func)
			{
				command = _command;
				func = _func;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ADVTextFunc"/> class.
		/// </summary>
		public ADVTextFunc()
		{
			escFuncs = new EscFuncData[] {
				new EscFuncData("color(", EscFunc_color),
				new EscFuncData("size(", EscFunc_size),
				new EscFuncData("voice(", EscFunc_voice),
			};
		}


		/// <summary>
		/// Init this instance.
		/// </summary>
		public void Init()
		{
			isEscape = false;
			PopCfgAll();
			textStr = string.Empty;
			strLst.Clear();
			lineLst = new List<LineData>();
		}

		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <param name="str">String.</param>
		public void SetText(string str)
		{
			textLC = 0;
			textList = null;
			textStr = str;
			startIdx = 0;
			strIdx = 0;
			voicefn = GetTagStr("voice");
		}
		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <param name="lst">List.</param>
		public void SetText(List<object> lst)
		{
			textLC = 0;
			textList = lst;
			textStr = lst[0] as string;
			startIdx = 0;
			strIdx = 0;
			voicefn = GetTagStr("voice");
		}

		/// <summary>
		/// Texts the out.
		/// </summary>
		public bool TextOut()
		{
			return TextOut(false);
		}

		/// <summary>
		/// テキスト出力.
		/// </summary>
		public bool TextOut(bool force1Line)
		{
			//
			int sx = (int)area.rectTransform.sizeDelta.x;
			//
			lineLst = new List<LineData>();
			strx = 0;
			stry = 0;

			// 前回のやつが残っていたら保存する
			if (strLst.Count != 0) {
				LineOut();
			}


			while (true) {
				// 行の解析
				if (textStr == null) {
					if (textList == null) {
						break;
					}

					textLC++;
					if (textLC >= textList.Count) {
						break;
					}
					textStr = textList[textLC] as string;
					startIdx = 0;
					strIdx = 0;//ここから
					strx = 0;
				}

				strIdx = startIdx;
				//
				while (strIdx < textStr.Length) {

					if (isEscape) {
						if (textStr[strIdx] == ';') {
							// エスケープ終了
							SetStr();
							startIdx++;
							isEscape = false;
						}

					} else if (textStr[strIdx] == '&') {
						// エスケープ開始
						SetStr();
						startIdx++;

						bool flg = false;
						foreach (var n in escFuncs)
						{
							// Recognised tags parse their own argument; any other "&" sequence is
							// skipped up to the next ";".
							if (textStr.IndexOf(n.command, startIdx) == startIdx) {
								n.func();
								flg = true;
								break;
							}
						}
						if (!flg) {
							isEscape = true;
						}

					} else if (textStr[strIdx] == '}' && tcfgStack.Count != 0) {
						// 設定構造終了
						SetStr ();

						// 解除する設定情報の場合、元に戻す.
						PopCfg ();
						startIdx++;
						// A ";" right after a closing "}" belongs to the tag and is skipped.
						if (strIdx != textStr.Length - 1 && textStr [strIdx + 1] == ';') {
							strIdx++;
							startIdx++;
						}
					} else {
						// Japanese full stops and commas are never pushed to a new line, so they
						// may overflow the width.
						bool disprev = dpEnd.ContainsKey(textStr.Substring(strIdx,1));
						// 文字数丸め
						string sttx = area.text;
						int stfs = area.fontSize;
						// Each character is measured on its own by setting it into the area and
						// reading the preferred size, then the old text is put back.
						area.fontSize = textSize;
						area.text = textStr.Substring(strIdx,1);
						Vector2 stsz = new Vector2(area.preferredWidth, area.preferredHeight);
						area.text = sttx;
						area.fontSize = stfs;
						strx += stsz.x;

						if (sx < strx && force1Line == false && disprev == false) {
							// When a single character is wider than the area, it is still given a
							// line of its own so the loop keeps moving.
							if (strIdx == startIdx) {
								// 前の文字がなかったら1文字は保存しておく
								strIdx++;
								SetStr(); 
								strIdx--;
							} else {
								// 前の文字列を保存する
								SetStr();
								strIdx--;
							}
							//(if)

							// 改行
							if (LineOut() == false) {
								return true;
							}

							strx = 0;
						}
						//(if)
					}

					strIdx++;
		
				}
				//(while)

				// 行終了時の処理
				SetStr();

				// 次の行へ
				textStr = null;

				if (LineOut() == false) {
					return true;
				}

			}
			//(while)

			if (lineLst.Count == 0) {
				return false;
			}

			return true;
		}
		//(TextOut)

		/// <summary>
		/// Sets the str.
		/// </summary>
		void SetStr()
		{
			if (strIdx != startIdx) {

				// 文字列を保存
				StrData sd = new StrData ();
				sd.str = textStr.Substring (startIdx, strIdx - startIdx);
				sd.sz = textSize;
				sd.col = textCol;

				int stfs = area.fontSize;
				area.fontSize = textSize;
				area.text = sd.str;
                Vector2 stsz = new Vector2(area.preferredWidth, area.preferredHeight);
				area.text = string.Empty;
				area.fontSize = stfs;

				sd.height = Mathf.Ceil(stsz.y);
				sd.width = Mathf.Ceil(stsz.x);

				strLst.Add (sd);

				//
				startIdx = strIdx;
			}
		}

		/// <summary>
		/// Lines the out.
		/// </summary>
		/// <returns><c>true</c>, if out was lined, <c>false</c> otherwise. 改ページの場合にのみfalse</returns>
		bool LineOut()
		{
			int mh = 0;
			float ww = 0;

			// A line with no runs still takes up textSize of height.
			if (strLst.Count == 0) {
				//改行だけの場合（表示中の文字全部が消えるから）
				mh = textSize;
			} else {
				foreach (var n in strLst) {
					ww += n.width;
					if (mh < n.sz) {
						mh = n.sz;
					}
				}
			}

			// A page is full when the next line would go past the area height, but the first line
			// is always accepted. Returning false keeps strLst, and the next TextOut writes it
			// first.
			if (-(stry - mh) > area.rectTransform.sizeDelta.y && stry != 0) {
				return false;
			}

			stry -= mh;

			LineData ld = new LineData ();
			ld.sz = new Vector2 (ww, mh);
			ld.strLst = strLst;
			lineLst.Add (ld);

			//
			strLst = new List<StrData> ();
			return true;
		}


		/// <summary>
		/// Gets the arg string.
		/// </summary>
		/// <returns>The arg string.</returns>
		string GetArgStr()
		{
			int idx1 = textStr.IndexOf ("(", startIdx);
			if (idx1 == -1) {
				Debug.Log ("'(' is not found in " + textStr);
				return string.Empty;
			}
			idx1++;

			// Tag syntax is name(arg){text}, and scanning resumes after the "{".
			int idx2 = textStr.IndexOf ("){", idx1);
			if (idx2 == -1) {
				Debug.Log ("'){' is not found in " + textStr);
				return string.Empty;
			}

			//['タグ名'] ( '＿＿＿＿＿＿＿＿＿＿＿＿＿'){
			startIdx = idx2 + 2;
			strIdx = startIdx - 1;


			return textStr.Substring (idx1, idx2 - idx1);
		}

		/// <summary>
		/// Escs the func_color.
		/// </summary>
		/// <returns><c>true</c>, if func_color was esced, <c>false</c> otherwise.</returns>
		bool EscFunc_color()
		{
			string str = GetArgStr ();
			//

			TCfg cfg = new TCfg ();
			cfg.tp = TCfg.Type.color;
			cfg.obj = textCol;
			tcfgStack.Push (cfg);

			//
			if (str == string.Empty) {
			} else if (str [0] != '#') {
				if (!colDic.TryGetValue (str, out textCol))
				{
					// Unknown colour names fall back to white.
					textCol = Color.white;
				}
			} else {
				// Short forms scale each hex digit by 15, so F gives 1.0; long forms scale each
				// pair by 255. Channels not given keep their previous value, and other lengths
				// leave the colour unchanged.
				if (str.Length == 4) {
					textCol.r = Convert.ToInt32 (str.Substring (1, 1), 16) / 15f;
					textCol.g = Convert.ToInt32 (str.Substring (2, 1), 16) / 15f;
					textCol.b = Convert.ToInt32 (str.Substring (3, 1), 16) / 15f;
				} else if (str.Length == 5) {
					textCol.r = Convert.ToInt32 (str.Substring (1, 1), 16) / 15f;
					textCol.g = Convert.ToInt32 (str.Substring (2, 1), 16) / 15f;
					textCol.b = Convert.ToInt32 (str.Substring (3, 1), 16) / 15f;
					textCol.a = Convert.ToInt32 (str.Substring (4, 1), 16) / 15f;
				} else if (str.Length == 7) {
					textCol.r = Convert.ToInt32 (str.Substring (1, 2), 16) / 255f;
					textCol.g = Convert.ToInt32 (str.Substring (3, 2), 16) / 255f;
					textCol.b = Convert.ToInt32 (str.Substring (5, 2), 16) / 255f;
				} else if (str.Length == 9) {
					textCol.r = Convert.ToInt32 (str.Substring (1, 2), 16) / 255f;
					textCol.g = Convert.ToInt32 (str.Substring (3, 2), 16) / 255f;
					textCol.b = Convert.ToInt32 (str.Substring (5, 2), 16) / 255f;
					textCol.a = Convert.ToInt32 (str.Substring (7, 2), 16) / 255f;
				}
			}

			return true;
		}
		//(func_color)

		/// <summary>
		/// Escs the func_size.
		/// </summary>
		/// <returns><c>true</c>, if func_size was esced, <c>false</c> otherwise.</returns>
		bool EscFunc_size()
		{
			string str = GetArgStr ();
			TCfg cfg = new TCfg ();
			cfg.tp = TCfg.Type.size;
			cfg.obj = textSize;
			tcfgStack.Push (cfg);

			// A non-numeric size throws.
			textSize = int.Parse(str);
			return true;
		}

		/// <summary>
		/// PopCfgs the base.
		/// </summary>
		void PopCfgAll(){
			while (tcfgStack.Count != 0) {
				PopCfg ();
			}
		}

		/// <summary>
		/// PopCfgs this instance.
		/// </summary>
		void PopCfg()
		{
			// Each config is pushed when its tag opens and popped at the matching "}", which
			// restores the colour or size that was in force before the tag.
			TCfg cfg = tcfgStack.Pop ();
			switch (cfg.tp) {
			case TCfg.Type.color:
				textCol = (Color)cfg.obj;
				break;
			case TCfg.Type.size:
				textSize = (int)cfg.obj;
				break;

			}
		}

		/// <summary>
		/// Clears the line lst.
		/// </summary>
		/// <param name="ll">Ll.</param>
		public static void ClearLineLst(List<LineData> ll)
		{
			foreach (var n in ll) {
				n.Dest ();
			}
			ll.Clear ();
		}

		/// <summary>
		/// Counts the char.
		/// </summary>
		/// <returns>The char.</returns>
		public int CountChar()
		{
			int num = 0;
			foreach (var n in lineLst) {
				num += n.CountChar ();
			}
			return num;
		}

		/// <summary>
		/// Getself.
		/// </summary>
		/// <returns>The tag.</returns>
		/// <param name="tagname">Tagname.</param>
		public string GetTagStr(string tagname){

			if (textList == null) {
				return GetTagStr_S0(tagname,textStr);
			}
			// This returns the first voice tag found in any line of the list.
			foreach (var n in textList) {
				string s = GetTagStr_S0(tagname,n as string);
				if (!string.IsNullOrEmpty(s)) {
					return s;
				}
			}
			return null;
		}

			
		/// <summary>
		/// Getself.
		/// </summary>
		/// <returns>The tag.</returns>
		/// <param name="tagname">Tagname.</param>
		/// <param name="str">String.</param>
		public string GetTagStr_S0(string tagname,string str)
		{

			// tagnameを検索する
			string sstr = "&" + tagname + "(";
			int idx = str.IndexOf (sstr);
			if (idx != -1) {
				idx += sstr.Length;
				int idx2 = str.IndexOf (")", idx);
				if (idx2 == -1) {
					Debug.LogError ("')' is not found");
				} else {
					string s = str.Substring (idx, idx2 - idx);
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// Escs the func_voice.
		/// </summary>
		/// <returns><c>true</c>, if func_voice was esced, <c>false</c> otherwise.</returns>
		bool EscFunc_voice()
		{
			// The voice tag only skips past its argument; its value is read earlier through
			// GetTagStr.
			int idx = textStr.IndexOf (")", startIdx);
			if (idx == -1) {
				return false;
			}
			startIdx = idx + 1;
			strIdx = startIdx - 1;
			return true;
		}

		/// <summary>
		/// Targetself.
		/// </summary>
		public class TCfg{
			/// <summary>
			/// Type.
			/// </summary>
			public enum Type{
				/// <summary>
				/// The color.
				/// </summary>
				color,
				/// <summary>
				/// The size.
				/// </summary>
				size,
			};

			/// <summary>
			/// The tp.
			/// </summary>
			public Type tp;
			/// <summary>
			/// The object.
			/// </summary>
			public object obj;
		}

		/// <summary>
		/// Str.
		/// </summary>
		public class StrData
		{
			/// <summary>
			/// The size.
			/// </summary>
			public int sz;
			/// <summary>
			/// The width.
			/// </summary>
			public float width;
			/// <summary>
			/// The height.
			/// </summary>
			public float height;
			/// <summary>
			/// The col.
			/// </summary>
			public Color col;
			/// <summary>
			/// The string.
			/// </summary>
			public string str;
		}

		/// <summary>
		/// Self.
		/// </summary>
		public class LineData
		{
			/// <summary>
			/// The sz.
			/// </summary>
			public Vector2 sz;
			/// <summary>
			/// The string lst.
			/// </summary>
			public List<StrData> strLst;

			/// <summary>
			/// Dest this instance.
			/// </summary>
			public void Dest()
			{
				strLst.Clear();
			}

			/// <summary>
			/// Counts the char.
			/// </summary>
			/// <returns>The char.</returns>
			public int CountChar()
			{
				int stlen = 0;
				foreach (var n in strLst) {
					stlen += n.str.Length;
				}
				return stlen;
			}
		};
	}
	//(ADVTextFunc)
}
