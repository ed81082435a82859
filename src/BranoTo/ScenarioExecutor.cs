using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Boomlagoon.JSON;
using CommonWindow;
using UnityEngine;

namespace BranoTo
{
	/// <summary>
	/// Runs one story script, the "story" array of a script command, line by line through the
	/// Act methods of ADVCmds. Each line is {"com":"NAME","param":[...]}; a line that starts an
	/// action (a text waiting for a tap, a fade, a choice ...) holds the script until the action
	/// ends its wait.
	/// </summary>
	public class ScenarioExecutor
	{
		[Flags]
		public enum WaitKind
		{
			ByClick = 1,
			ByFader = 2,
			ByAnimation = 4,
			ByDialog = 8,
			BySelect = 16,
			ByWait = 32,
			ByCamera = 64,
			Both = ByClick | ByAnimation,
		}

		public class Line
		{
			public int Number;
			public string Com;
			public string[] Params;

			/// <summary>
			/// The n-th parameter, or def when the line has fewer.
			/// </summary>
			public string Param(int n, string def = null)
			{
				return n < Params.Length ? Params[n] : def;
			}

			public int IntParam(int n, int def = 0)
			{
				return n < Params.Length ? int.Parse(Params[n], CultureInfo.InvariantCulture) : def;
			}
		}

		/// <summary>
		/// Required parameter count and the positions that must be integers, per command.
		/// </summary>
		static readonly Dictionary<string, KeyValuePair<int, int[]>> Commands = new Dictionary<string, KeyValuePair<int, int[]>>
		{
			{ "TAG", Spec(1) },
			{ "JUMP", Spec(1) },
			{ "IF", Spec(3) },
			{ "SET_PARAM", Spec(2) },
			{ "ADD_PARAM", Spec(2) },
			{ "TALK", Spec(2) },
			{ "THINK", Spec(2) },
			{ "TEXTMODE", Spec(1) },
			{ "STAY", Spec(1) },
			{ "OUT", Spec(1) },
			{ "MOTION", Spec(3) },
			{ "BG", Spec(1) },
			{ "STILL", Spec(1) },
			{ "BGM", Spec(1, 1) },
			{ "STOP_BGM", Spec(0, 0) },
			{ "SE", Spec(1, 1) },
			{ "STOP_SE", Spec(0, 0) },
			{ "VOICE", Spec(1, 1) },
			{ "FADEIN", Spec(0, 0) },
			{ "FADEOUT", Spec(0, 0) },
			{ "WAIT", Spec(1, 0) },
			{ "QUAKE", Spec(2, 0, 1) },
			{ "SEL", Spec(3) },
			{ "CHAT", Spec(1) },
			{ "SELCOS", Spec(4) },
			{ "EQUIP", Spec(3) },
			{ "DIALOG", Spec(3) },
			{ "EXIT", Spec(0) },
			{ "GOBATTLE", Spec(0) },
			{ "GOANIME", Spec(0) },
		};

		static KeyValuePair<int, int[]> Spec(int required, params int[] numeric)
		{
			return new KeyValuePair<int, int[]>(required, numeric);
		}

		readonly ADVCmds cmds;
		readonly List<Line> lines = new List<Line>();
		readonly int lovers;
		int pc;
		bool running;
		bool finished;
		bool destroy;
		bool goBattle;
		bool goAnime;
		bool selectWaiting;
		WaitKind waits;

		/// <summary>
		/// Set while a background or still is being loaded.
		/// </summary>
		public bool LoadingWait { get; set; }

		/// <summary>
		/// lovers is the relationship 0 to 3 with the current character; IF can test it as
		/// "$lovers$".
		/// </summary>
		public ScenarioExecutor(ADVCmds cmds, JSONArray script, int lovers)
		{
			this.cmds = cmds;
			this.lovers = lovers;
			try
			{
				lines = Parse(script);
			}
			catch (FormatException ex)
			{
				// A script that does not parse runs nothing and ends as interrupted.
				destroy = true;
				BaseScene.GetBaseScene().ShowErrorDialog("不正なシナリオデータです。\n<size=20>(" + ex.Message + ")</size>", 107);
			}
		}

		/// <summary>
		/// Checks and converts a story array. Throws FormatException naming the line for a line
		/// that is not an object, has no "com", names an unknown command, lacks a required
		/// parameter, has a non-integer where an integer belongs, or jumps to a missing TAG.
		/// </summary>
		public static List<Line> Parse(JSONArray script)
		{
			var result = new List<Line>();
			if (script == null)
			{
				throw new FormatException("story is missing");
			}
			for (int i = 0; i < script.Length; i++)
			{
				JSONObject obj = script[i] == null ? null : script[i].Obj;
				string com = obj == null ? null : obj.GetString("com");
				if (com == null)
				{
					throw new FormatException(string.Format("line {0}: no command", i));
				}
				KeyValuePair<int, int[]> spec;
				if (!Commands.TryGetValue(com, out spec))
				{
					throw new FormatException(string.Format("line {0}: unknown command {1}", i, com));
				}
				JSONArray array = obj.GetArray("param");
				var param = new List<string>();
				if (array != null)
				{
					foreach (JSONValue v in array)
					{
						param.Add(v.Type == JSONValueType.Number ? v.Number.ToString(CultureInfo.InvariantCulture) : v.Type == JSONValueType.Boolean ? (v.Boolean ? "1" : "0") : v.Str);
					}
				}
				if (param.Count < spec.Key)
				{
					throw new FormatException(string.Format("line {0}: {1} needs {2} parameters", i, com, spec.Key));
				}
				int dummy;
				foreach (int n in spec.Value)
				{
					if (n < param.Count && !int.TryParse(param[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out dummy))
					{
						throw new FormatException(string.Format("line {0}: {1} parameter {2} is not a number", i, com, n + 1));
					}
				}
				if (com == "SEL" && param.Count % 2 == 0)
				{
					throw new FormatException(string.Format("line {0}: SEL needs a name and text/tag pairs", i));
				}
				result.Add(new Line { Number = i, Com = com, Params = param.ToArray() });
			}
			var tags = new HashSet<string>(result.Where(l => l.Com == "TAG").Select(l => l.Params[0]));
			foreach (var l in result)
			{
				var targets = l.Com == "JUMP" ? new[] { l.Params[0] } : l.Com == "IF" ? new[] { l.Params[2] } : l.Com == "SELCOS" ? new[] { l.Params[2], l.Params[3] } :
					l.Com == "SEL" ? l.Params.Where((p, n) => n > 0 && n % 2 == 0).ToArray() : new string[0];
				foreach (var t in targets.Where(t => !tags.Contains(t)))
				{
					throw new FormatException(string.Format("line {0}: no TAG {1}", l.Number, t));
				}
			}
			return result;
		}

		/// <summary>
		/// Starts the script; this ends the pause that the link's "ready" holds outside the Home
		/// scene until a script is given.
		/// </summary>
		public void Run()
		{
			pc = 0;
			running = !destroy;
			cmds.PauseScript(false);
			// The scene's start event (a home's character change fades back in on it) fires as the script starts.
			cmds.OnScenarioStarted();
		}

		public void JumpTag(string tag)
		{
			int index = lines.FindIndex(l => l.Com == "TAG" && l.Params[0] == tag);
			if (index < 0)
			{
				Debuglogger.LogError("JumpTag: no TAG " + tag);
				return;
			}
			pc = index + 1;
		}

		/// <summary>
		/// Stops the script where it is, without finishing it.
		/// </summary>
		public void CancelExit()
		{
			running = false;
			waits = 0;
			selectWaiting = false;
		}

		public void StartWait(WaitKind kind)
		{
			waits |= kind;
		}

		public void EndWait(WaitKind kind)
		{
			waits &= ~kind;
		}

		public bool IsWaiting(WaitKind kind)
		{
			return (waits & kind) != 0;
		}

		public bool IsWaiting()
		{
			return waits != 0 || selectWaiting || LoadingWait;
		}

		public void StartSelectWait()
		{
			selectWaiting = true;
		}

		public void EndSelectWait()
		{
			selectWaiting = false;
		}

		public bool IsSelectWaiting()
		{
			return selectWaiting;
		}

		public bool IsScenarioFinished()
		{
			return finished;
		}

		public bool IsScenarioDestroy()
		{
			return destroy;
		}

		public bool IsGoBattle()
		{
			return goBattle;
		}

		public bool IsGoAnime()
		{
			return goAnime;
		}

		/// <summary>
		/// Records how many answers the script's choices offer, as the denominator of the
		/// selection progress.
		/// </summary>
		public void CalcTotalSelections(ADVCmds advCmds)
		{
			advCmds.SetTotalSelections(lines.Where(l => l.Com == "SEL").Sum(l => (l.Params.Length - 1) / 2));
		}

		/// <summary>
		/// Runs lines until one waits or the script ends. Nothing runs while ADVCmds pauses the
		/// script.
		/// </summary>
		public void OnUpdate()
		{
			if (!running || cmds.IsPauseScript)
			{
				return;
			}
			while (running && !IsWaiting())
			{
				if (pc >= lines.Count)
				{
					End(false);
					return;
				}
				Exec(lines[pc++]);
			}
		}

		void End(bool isDestroy)
		{
			running = false;
			if (isDestroy)
			{
				destroy = true;
			}
			else
			{
				finished = true;
			}
		}

		static Color ParseColor(string name)
		{
			return name == "WHITE" ? Color.white : Color.black;
		}

		BalloonParameter MakeBalloon(BalloonKind kind)
		{
			if (kind == BalloonKind.Normal && cmds.IsHomeScene())
			{
				kind = BalloonKind.Home;
			}
			else if (kind == BalloonKind.Normal && cmds.IsSpiritualScene())
			{
				kind = BalloonKind.Spiritual;
			}
			return new BalloonParameter { Kind = kind, FontName = "FOT-UDKakugo_LargePro-M", FontSize = 12, Color = Color.black, LineSpacing = 0.7f };
		}

		void Exec(Line line)
		{
			switch (line.Com)
			{
				case "TAG":
					break;
				case "JUMP":
					JumpTag(line.Params[0]);
					break;
				case "IF":
					{
						string name = line.Params[0];
						string value = name == "$lovers$" ? lovers.ToString() : cmds.ReplaceVariable(name);
						if (value == line.Params[1])
						{
							cmds.ActIfResult(line.Params[2]);
							JumpTag(line.Params[2]);
						}
					}
					break;
				case "SET_PARAM":
					cmds.ActStoreFlashVariable(line.Params[0], cmds.ReplaceVariable(line.Params[1]));
					break;
				case "ADD_PARAM":
					cmds.ActAddFlashVariable(line.Params[0], cmds.ReplaceVariable(line.Params[1]));
					break;
				case "TALK":
				case "THINK":
					{
						string cid = line.Params[0];
						string text = cmds.ReplaceVariable(line.Params[1]);
						if (line.Params.Length > 2)
						{
							cmds.ActMotion(cid, line.Param(2, string.Empty), line.Param(3, string.Empty));
						}
						StartWait(WaitKind.ByClick);
						cmds.ActText(cid, text, MakeBalloon(line.Com == "THINK" ? BalloonKind.Think : BalloonKind.Normal));
						Action close = () =>
						{
							cmds.ActCloseText(cid);
							EndWait(WaitKind.ByClick);
						};
						if (cmds.IsSkipping())
						{
							close();
						}
						else
						{
							cmds.ActClickWait(text, close, close);
						}
					}
					break;
				case "TEXTMODE":
					cmds.ActChangeTextMode(line.Params[0], line.Param(1, string.Empty));
					break;
				case "STAY":
					{
						string warning = cmds.ActStay(line.Params[0], line.Param(1, string.Empty), line.Param(2, string.Empty), line.Param(3, string.Empty), true);
						if (!string.IsNullOrEmpty(warning))
						{
							Debuglogger.LogWarning(warning);
						}
					}
					break;
				case "OUT":
					cmds.ActOutCharacter(line.Params[0], line.Param(1, string.Empty), line.Param(2, string.Empty), () => { }, 1.0f);
					break;
				case "MOTION":
					cmds.ActMotion(line.Params[0], line.Params[1], line.Params[2]);
					break;
				case "BG":
					cmds.ActSetBackground(line.Params[0], Vector2.zero, 1.0f, DrawOrder.Background);
					break;
				case "STILL":
					cmds.ActSetBackground(line.Params[0], Vector2.zero, 1.0f, DrawOrder.Overray);
					break;
				case "BGM":
					cmds.ActPlayBgm(line.Params[0], line.IntParam(1), line.Param(2, "1") != "0");
					break;
				case "STOP_BGM":
					cmds.ActStopBgm(line.IntParam(0));
					break;
				case "SE":
					cmds.ActPlaySe(line.Params[0], line.IntParam(1), line.Param(2, "0") != "0");
					break;
				case "STOP_SE":
					cmds.ActStopSe(line.IntParam(0));
					break;
				case "VOICE":
					cmds.ActPlayVoice(line.Params[0], line.IntParam(1), false);
					break;
				case "FADEIN":
					cmds.ActFadeIn(false, ParseColor(line.Param(1)), line.IntParam(0, 30));
					break;
				case "FADEOUT":
					cmds.ActFadeOut(false, ParseColor(line.Param(1)), line.IntParam(0, 30));
					break;
				case "WAIT":
					cmds.ActWaitFrame(line.IntParam(0));
					break;
				case "QUAKE":
					cmds.ActQuake(line.IntParam(0), line.IntParam(1), true, true, true);
					break;
				case "SEL":
					{
						string name = line.Params[0];
						var texts = new List<string>();
						var tags = new List<string>();
						for (int n = 1; n + 1 < line.Params.Length; n += 2)
						{
							texts.Add(cmds.ReplaceVariable(line.Params[n]));
							tags.Add(line.Params[n + 1]);
						}
						StartWait(WaitKind.BySelect);
						cmds.ActSelect(name, new List<List<string>> { texts, texts }, texts.Select(t => string.Empty).ToList(), (index, already) =>
						{
							EndWait(WaitKind.BySelect);
							cmds.AddSelectionHistory(name, index);
							cmds.ActSelectResult(tags[index], null, already);
							JumpTag(tags[index]);
						});
					}
					break;
				case "CHAT":
					// The character's chat: talk goes there until the script ends.
					cmds.ActOpenChat(line.Params[0]);
					break;
				case "SELCOS":
					{
						// cid, TPO, the tag after a choice (its costume name in $costume$), the tag after a cancel.
						string chosen = line.Params[2], cancel = line.Params[3];
						cmds.ActCostumeSelect(line.Params[0], line.Params[1], name =>
						{
							cmds.ActSelectCostumeResult(chosen);
							cmds.ActStoreFlashVariable("$costume$", name);
							JumpTag(chosen);
						}, () => JumpTag(cancel));
					}
					break;
				case "EQUIP":
					// cid, costume (a name, a TPO or "default"), the time it is kept for (day, twilight, night ...).
					cmds.ActEquipCostume(line.Params[0], cmds.ReplaceVariable(line.Params[1]), line.Params[2]);
					break;
				case "DIALOG":
					cmds.ActDialog(line.Params[0], line.Params[1], cmds.ReplaceVariable(line.Params[2]), line.Param(3, string.Empty));
					break;
				case "EXIT":
					End(line.Param(0) == "CANCEL");
					break;
				case "GOBATTLE":
					goBattle = true;
					End(false);
					break;
				case "GOANIME":
					goAnime = true;
					End(false);
					break;
			}
		}
	}
}
