using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using CommonWindow;
using UnityEngine;

namespace BranoTo
{
	/// <summary>
	/// Shows a character's line in a speech balloon over the speaker, writes it to the log, and
	/// keeps the balloon over the speaker while it is open.
	/// </summary>
	public class TextCommand
	{
		readonly SerifBalloon serifBalloon = new SerifBalloon();
		readonly Dictionary<string, Color> balloonColors = new Dictionary<string, Color>();
		string talkingCid;
		bool shown = true;
		GameObject balloonRoot;

		public SerifBalloon SerifBalloon
		{
			get { return serifBalloon; }
		}

		/// <summary>
		/// The colours are given per cid as [r, g, b] from 0 to 1, e.g. {"ch01":[1,0.5,0.5]}.
		/// </summary>
		public void SetBalloonColors(JSONObject json)
		{
			if (json == null)
			{
				return;
			}
			foreach (var pair in json)
			{
				JSONArray rgb = pair.Value.Array;
				if (rgb != null && rgb.Length >= 3)
				{
					balloonColors[pair.Key] = new Color((float)rgb[0].Number, (float)rgb[1].Number, (float)rgb[2].Number);
				}
			}
		}

		public void SetBalloonColor(string cid, Color col)
		{
			balloonColors[cid] = col;
		}

		GameObject GetBalloonRoot()
		{
			if (balloonRoot == null)
			{
				balloonRoot = new GameObject("SerifBalloonRoot");
			}
			balloonRoot.SetActive(shown);
			return balloonRoot;
		}

		public IEnumerator Act(ScenarioExecutor executor, Dictionary<string, CharModelInfo> castDic, Action enableSkipAutoButtonFunc,
			Func<bool> isSkippingPred, LogWindow logWindow, bool isScenarioScene, string cid, string text, BalloonParameter balloonParam,
			Dictionary<string, Camera> camDic, Action<IDictionary<string, string>> tooltipCb, string nameAlias = null)
		{
			if (enableSkipAutoButtonFunc != null)
			{
				enableSkipAutoButtonFunc();
			}
			if (logWindow != null)
			{
				logWindow.AddText(cid, text, tooltipCb, nameAlias);
			}
			CharModelInfo cast;
			if (!castDic.TryGetValue(cid, out cast) || cast.go == null)
			{
				Debuglogger.LogWarning(cid + " is not on stage; the line is only logged");
				talkingCid = null;
				yield break;
			}
			if (!balloonColors.ContainsKey(cid))
			{
				balloonColors[cid] = Color.white;
			}
			talkingCid = cid;
			yield return serifBalloon.Create(GetBalloonRoot(), cast.go, isScenarioScene, cid, text, balloonParam, camDic, balloonColors, tooltipCb, nameAlias);
		}

		/// <summary>
		/// Closes the balloon of cid, or the open balloon whoever speaks when cid is null.
		/// </summary>
		public void ActClose(string cid, Dictionary<string, CharModelInfo> castDic)
		{
			if (cid == null || cid == talkingCid)
			{
				Close();
			}
		}

		public void Close()
		{
			serifBalloon.Close();
			talkingCid = null;
		}

		/// <summary>
		/// Shows or hides the balloons and returns whether they were shown before.
		/// </summary>
		public bool Show(bool tf)
		{
			bool prev = shown;
			shown = tf;
			if (balloonRoot != null)
			{
				balloonRoot.SetActive(tf);
			}
			return prev;
		}

		public void Update(Dictionary<string, CharModelInfo> castDic, Dictionary<string, Camera> camDic, bool isScenarioScene)
		{
			CharModelInfo cast;
			if (talkingCid == null || !serifBalloon.IsReady() || !castDic.TryGetValue(talkingCid, out cast) || cast.go == null)
			{
				return;
			}
			serifBalloon.CorrectIntoCamera(cast.go, camDic, isScenarioScene);
		}
	}
}
