/*
 * Runs a timed script of Field lines, parsed from JSON, alongside a playing movie. Run walks
 * rootScripts with runScript, and each line with a nonzero Time waits until currentTime, fed
 * through SetCurrentTime, reaches it before ProcessCommand runs it. Begin…End blocks are stored as
 * named event scripts rather than run in place. EventOccurred queues an event by name, and the
 * queue is served between lines and after the root script ends, with CurrentEventName switched for
 * the event's duration. Suspend and Resume park or free a script by event name. Stop sets finish
 * and waits until Run sets finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BranoTo;

public class WatchAnimeScript {
	/// <summary>
	/// One script line: Cmd is the command name from JSON, and setCommand turns it into Command.
	/// </summary>
	public class Field {
		public float Time;
		public string Cmd;
		public string[] Params;
		public Command Command;
		/// <summary>
		/// Missing Params or an index past the end gives null, so optional arguments read as null.
		/// </summary>
		public string Param(int n) {
			if (Params == null) return null;
			if (n >= Params.Count()) return null;
			return Params[n];
		}
	}
	/// <summary>
	/// Callbacks supplied by the owner: Play, Stop, Exit and the Rstop check in Update call them,
	/// and Talk uses isPlaying to skip the balloon sound.
	/// </summary>
	public Action doPlayMovie;
	public Action doStopMovie;
	public Action doExit;
	public Func<bool> isPlaying;
	public List<PositionSettingParam> BucTable;
	/// <summary>
	/// Set from outside on a click; Talk and the unknown-command branch poll it and reset it.
	/// </summary>
	public bool MouseClicked;

	List<Field> rootScripts;
	/// <summary>
	/// Maps an event name ("" while in the root script) to "disable" or "enable"; only "disable"
	/// parks runScript.
	/// </summary>
	Hashtable resumeIds = new Hashtable();

	public enum Command {
		None,
		MemLoad,
		Stay,
		Talk,
		Play,
		Stop,
		Rstop,
		Move,
		Move2,
		Begin,
		End,
		Exit,
		Wait,
		Motion,
		SetBG,
		Dialog,
		Voice,
		SetBtn,
		Sound,
		Sector,
		Suspend,
		Resume,
		Finger,
		ResumeJump,
	}
	public string VideoTag = string.Empty;
	/// <summary>
	/// -1 lies below any positive Time, so timed lines wait for the first SetCurrentTime.
	/// </summary>
	float currentTime = -1;
	/// <summary>
	/// Set by a dialog choice so that the next Talk skips the balloon sound once.
	/// </summary>
	bool dialogSelect;
	public Dictionary<string, Camera> camDic = new Dictionary<string, Camera>();
	public Dictionary<string, Transform> positionDic = new Dictionary<string, Transform>();
	public bool enableClickEvent = true;
	public Character Character = new Character();
	public ParamWatcher ParamWatcher = new ParamWatcher();
	Queue<string> eventQueue = new Queue<string>();
	public string CurrentEventName = string.Empty;
	/// <summary>
	/// Guard per event name: true while the event is queued or running, so it cannot be queued
	/// twice; runScript removes it when the script ends.
	/// </summary>
	public Dictionary<string, bool> ActEventTask = new Dictionary<string, bool>();
	Dictionary<string, List<Field>> eventScripts = new Dictionary<string, List<Field>>();
	private Boomlagoon.JSON.JSONObject balloon_colors = null;

	private string handle = null;
	/// <summary>
	/// 0 means no pending stop; Rstop sets it and Update acts on it.
	/// </summary>
	private float stoppingTime = 0;
	/// <summary>
	/// Name of the event ("root" for the root script) whose parked script should jump to its Anchor
	/// line.
	/// </summary>
	private string resumeJump = null;

	bool initialized;
	BaseScene baseScene;
	ADVStage stage;
	Camera currentCamera;
	public string SerifFontName = "FOT-UDKakugo_LargePro-M";
	public int SerifFontSize = 12;

	public void Initialize(BaseScene basescene) {
		baseScene = basescene;

		Character.LoadPoseFaceTable();
		initialized = true;
	}

	/// <summary>
	/// Has to be called every frame by the owner.
	/// </summary>
	public void Update() {
		Character.Update(camDic, false);

		// Example: after Rstop 12.5, the first frame with currentTime 12.6 hides the play button's
		// Disable overlay, stops the movie, shows the tap prompt and clears stoppingTime.
		if (stoppingTime != 0) {
			if (currentTime > stoppingTime) {
				setBtn("play", false);
				doStopMovie();
				setTapAnnounce(true);
				stoppingTime = 0;
			}
		}
	}

	public static string SampleScript() {
		return Resources.Load<TextAsset>("Temporary/WatchAnimeScript/sample1").text;
	}

	/// <summary>
	/// Unlike ClearScript, this keeps resumeIds and initialized.
	/// </summary>
	public void SetScript(List<Field> script) {
		eventQueue.Clear();
		eventScripts.Clear();
		ActEventTask.Clear();

		rootScripts = script;

		currentTime = -1;

		setCommand();
	}

	public IEnumerator Load(string tag, int characterId, Action onEnd) {
		eventQueue.Clear();
		eventScripts.Clear();
		ActEventTask.Clear();

		VideoTag = tag;
		// Example: tag "ep1" with characterId 3 becomes "ep1_ch03"; VideoTag keeps "ep1".
		tag = string.Format ("{0}_ch{1:00}", tag, characterId);
		string script;
		// Only the download branch catches parse errors. It shows error dialog 404 and still calls
		// onEnd.
		if (Constants.Instance.loadAnimeFromRes) {
			yield return null;
			script = Resources.Load<TextAsset>("WatchAnime/AnimeScript/"+tag).text;
			rootScripts = LitJson.JsonMapper.ToObject<List<WatchAnimeScript.Field>>(script);
			setCommand();
			currentTime = -1;
			onEnd();
		} else {
			yield return AssetLoader.DownloadOperation<TextAsset>("WatchAnime/AnimeScript/"+tag, (s) => {
				// A missing asset falls back to the sample script.
				if (s == null) {
					Debug.LogError(string.Format("アニメスクリプト{0}が見つかりません。sampleを再生します。", tag));
					script = SampleScript();
				} else {
					script = s.text;
				}
				try {
					rootScripts = LitJson.JsonMapper.ToObject<List<WatchAnimeScript.Field>>(script);
					setCommand ();
				} catch {
					baseScene.ShowErrorDialog("不正なシナリオ処理が行われました。" + "\n<size=20>(Code:" + tag + ")</size>", 404);
				}
				currentTime = -1;
				onEnd();

			});
		}
	}

	/// <summary>
	/// Matches Cmd against enum names, case-sensitively. A line whose Cmd matches nothing keeps the
	/// Command it already had (None unless the JSON set it), and ProcessCommand's default branch
	/// reports it.
	/// </summary>
	void setCommand() {
		rootScripts.ForEach(s => {
			foreach (Command command in Enum.GetValues(typeof(Command))) {
				if (command.ToString() == s.Cmd) {
					s.Command = command;
					break;
				}
			}
		});
	}

	public void SetCurrentTime(float t) {
		currentTime = t;
	}

	bool isEventOccurred {
		get {
			return eventQueue.Count() > 0;
		}
	}

	public IEnumerator Run() {
		// Colours are fetched once per instance. The while loop waits until the callback has
		// actually assigned them.
		if (balloon_colors == null) { 
			yield return AssetLoader.DownloadOperation<TextAsset>(
				"Characters/Common/balloon_colors",
				(asset) => {
					balloon_colors = Boomlagoon.JSON.JSONObject.Parse (asset.text);
				}
			);
			while (balloon_colors == null) {
				yield return null;
			}
			Character.textCommand.SetBalloonColors (balloon_colors);
		}
		handle = ParamWatcher.Nickname();

		// Reset here so Run can start again after an earlier Stop.
		finish = false;
		finished = false;

		while (!initialized) yield return null;
		yield return runScript(rootScripts);

		// After the root script ends, queued events are still served until Stop or Exit sets
		// finish.
		while (!finish) {
			if (isEventOccurred) {
				yield return doEventProc();
			}
			yield return null;
		}

		finished = true;
	}

	bool finish;
	bool finished;

	/// <summary>
	/// Returns only after Run's loop has exited and set finished.
	/// </summary>
	public IEnumerator Stop() {
		finish = true;

		while (!finished) yield return null;
	}

	public T GetSceneBehaviour<T>()
	{
		return GameObject.Find("SceneBehaviour").GetComponent<T>();
	}

	public void PlaySeTag(string tagname)
	{
		this.GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
	}

	public void PlaySe(string tagname)
	{
		this.GetSceneBehaviour<BaseScene>().PlaySe(tagname);
	}

	public void PlayBgm(string tagname)
	{
		this.GetSceneBehaviour<BaseScene>().PlayBgm(tagname);
	}

	int resumeJumpProcess(List<Field> scripts, int line) {
		string currentEvent;
		currentEvent = CurrentEventName;
		if (currentEvent == string.Empty) {
			currentEvent = "root";
		}
		if (resumeJump == currentEvent) {
			while (!(scripts[line].Command == Command.ResumeJump && scripts[line].Param(0) == "Anchor")) {
				line++;
			}
			resumeJump = null;
			Debug.Log ("SET_LINE : " + line);
		}
		return line;
	}

	/// <summary>
	/// Each pass first waits as the line requires, re-reading line after every frame because a jump
	/// can move it, then runs one line and advances.
	/// </summary>
	IEnumerator runScript(List<Field> scripts) {
		int line = 0;
		string charaName = string.Empty;

		while (line < scripts.Count && !finish) {
			Field script = scripts[line];

			// While this script is disabled it does not advance, but queued events still run. One
			// of them can issue Resume to end the wait or ResumeJump to move line.
			if ((string)resumeIds[CurrentEventName] == "disable") {
				while ((string)resumeIds[CurrentEventName] == "disable") {
					if (isEventOccurred) {
						yield return doEventProc ();
					}
					yield return null;
					line = resumeJumpProcess(scripts, line);
					script = scripts [line];
				}

			} else {

				// Lines with Time 0 run at once. Example: with Time 3.0 the loop waits while
				// currentTime is 2.9 and proceeds once it reaches 3.0.
				if (script.Time != 0) {
					while (currentTime < script.Time) {
						if (isEventOccurred) {
							yield return doEventProc ();
						}
						yield return null;
						line = resumeJumpProcess (scripts, line);
						script = scripts [line];
					}
					// One more check after the time is reached lets an event queued on the last
					// frame run before this line.
					if (isEventOccurred) {
						yield return doEventProc ();
					}
					line = resumeJumpProcess (scripts, line);
					script = scripts [line];
				} else {
					if (isEventOccurred) {
						yield return doEventProc ();
					}
					line = resumeJumpProcess (scripts, line);
					script = scripts [line];
				}
			}

			Debug.Log(script.Time + "【" + CurrentEventName + " : " + line + "】" + script.Command);
			// Any line with a first parameter, even Sound "SE", replaces charaName, and later
			// lines without one reuse it as speaker.
			if (script.Param(0) != null) {
				charaName = script.Param(0);
			}
			switch(script.Command) {
			case Command.Begin:
				// The block is stored, not run; line comes back at its End line, which line++ then
				// skips.
				line = parseEventBlock(scripts, line);
				break;
			default:
				yield return ProcessCommand(script, charaName, line);
				break;
			}
			line++;
			yield return null;
		}

		// Clears the guard so the event can be queued again.
		ActEventTask.Remove(CurrentEventName);
	}

	public IEnumerator ProcessCommand(Field script, string charaName, int line) {
		switch(script.Command) {
		case Command.Finger:
			GameObject fing = GameObject.Find ("FingerHelp/Panel/fingerHelp/move");
			if (script.Param(0) == "tap") {
				// Parameters 1 and 2 are the local x and y of the finger marker.
				Vector3 zahyo = new Vector3(float.Parse(script.Param(1)), float.Parse(script.Param(2)), 0);
				fing.transform.localPosition = zahyo;
				fing.transform.Find ("koduku").gameObject.SetActive (true);
			}
			else if (script.Param(0) == "stroke") {
				Vector3 zahyo = new Vector3(float.Parse(script.Param(1)), float.Parse(script.Param(2)), 0);
				fing.transform.localPosition = zahyo;
				fing.transform.Find ("harau").gameObject.SetActive (true);
			}
			else {
				fing.transform.Find ("koduku").gameObject.SetActive (false);
				fing.transform.Find ("harau").gameObject.SetActive (false);
			}
			break;

		case Command.Sector:
			Debug.Log ("ChangeSector:" + script.Param (0));
			WatchAnimeSceneBehaviour.sectorId = script.Param (0);
			break;

		case Command.Sound:
			if (script.Param(0) == "SE") {
				PlaySe (script.Param(1));
			}
			else if (script.Param(0) == "BGM") {
				PlayBgm (script.Param(1));
			}
			break;

		case Command.SetBtn:
			bool btnonoff = true;
			// "on" passes false, which hides the Disable overlay and leaves the control usable;
			// any other value disables it.
			if (script.Param(1) == "on")	btnonoff = false;
			setBtn(script.Param(0), btnonoff);
			break;

		case Command.SetBG:
			//背景
			Transform scenarioUI = GameObject.Find("BackgroundCanvas").transform;
			Image imageCompo = scenarioUI.Find("BackgroundQuake/fromScenario/Image").GetComponent<Image>();
			// The background is applied in the download callback; the script does not wait for it.
			baseScene.DownloadOperation ("BundleResources/Individual/BackGround/" + script.Param(0), (UnityEngine.Object obj) => {
				Texture2D tex = obj as Texture2D;
				imageCompo.overrideSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.0f, 0.0f));
				scenarioUI.Find("BackgroundQuake/fromScenario/Image").gameObject.SetActive(true);
				scenarioUI.Find("BackgroundQuake/fromScenario").gameObject.SetActive(true);
			});
			break;

		// A choice queues "OnOk" or "OnCancel" plus Param(1), for example "OnOkA". This only has
		// effect if a Begin block with that key exists.
		case Command.Dialog:
			setTapAnnounce(false);
			enableClickEvent = false;
			string seltag = script.Param(1);
			this.PlaySeTag("SelectionIn");
			ADVCmds.ActDialog(
				script.Param(0),
				script.Param(2),
				script.Param(1),
				script.Param(3),
				baseScene,
				() => {
				this.PlaySeTag("SelectionChoice");
				EventOccurred ("OnOk" + seltag);
				enableClickEvent = true;
				dialogSelect = true;
				setTapAnnounce(true);
				},
				() => {
				this.PlaySeTag("SelectionChoice");
				EventOccurred ("OnCancel" + seltag);
				enableClickEvent = true;
				dialogSelect = true;
				setTapAnnounce(true);
				});
			break;

		case Command.Suspend:
			resumeIds[script.Param(0)] = "disable";
			Debug.Log ("#####Suspend:" + script.Param(0));
			break;

		case Command.Resume:
			resumeIds[script.Param(0)] = "enable";
			Debug.Log ("#####Resume:" + script.Param(0));
			break;

		// An empty Param(1) targets the root script. Anchor lines do nothing here;
		// resumeJumpProcess only uses them as targets.
		case Command.ResumeJump:
			if (script.Param(0) == "Jump") {
				string cen;
				cen = script.Param(1);
				if (cen == string.Empty) {
					cen = "root";
				}
				resumeJump = cen;
			}
			break;

		case Command.Wait:
			yield return new WaitForSeconds(float.Parse(script.Param(0)));
			break;

		case Command.Exit:
			doExit();
			// finish ends the runScript loops, the Talk wait and Run's event loop.
			finish = true;
			break;

		case Command.MemLoad:
			// Loads the current speaker hidden at C1 with costume Param(4).
			yield return LoadCharacter(charaName, script.Param(4), "C1", false);
			break;

		case Command.Stay:
			yield return LoadCharacter(charaName, script.Param(4), script.Param(1));
			break;

		case Command.Talk:
			if(!dialogSelect && !isPlaying()) {
				PlaySeTag("Balloon");
			}
			dialogSelect = false;
			string text = script.Param(1).Replace("$handle$", handle);

			MouseClicked = false;

			yield return NormalTalk(charaName, text,  script.Param(2), script.Param(3));

			/*ウエイト*/
			float wait = 1000000000;
			if (!string.IsNullOrEmpty(script.Param(4)))
			{
				wait = float.Parse(script.Param(4));
			}

			while(wait > 0 && !finish) {
				wait -= Time.deltaTime;
				yield return null;

				if (MouseClicked) {
					break;
				}
			}
			MouseClicked = false;
			Character.TalkClose(Entity.NameUtil.NameToCid(charaName));
			break;

		case Command.Motion:
			Character.Motion(Entity.NameUtil.NameToCid(charaName), script.Param(1), script.Param(2));
			break;
		case Command.Move:
			yield return WalkMove (charaName, script.Param(1), script.Param(2), script.Param(3), script.Param(4));
			break;
		case Command.Move2:
			yield return NonWalkMove (charaName, script.Param(1), script.Param(2), script.Param(3), script.Param(4), float.Parse(script.Param(5)));
			break;
		case Command.Play:
			doPlayMovie ();
			setTapAnnounce(false);
			break;
		case Command.Stop:
			doStopMovie ();
			setTapAnnounce(true);
			break;
		case Command.Rstop:

			// Update compares this time with currentTime on every frame.
			stoppingTime = float.Parse(script.Param (0));
			break;
		default:
			// An unknown command is spoken as an error line and blocks until a click.
			string msg = string.Format("{0}行目の'{1}'が意味不明です", line, script.Cmd);
			yield return NormalTalk(charaName, msg, "通常", "哀", "C1");

			for( ; !MouseClicked; ) {
				yield return null;
			}
			MouseClicked = false;
			break;
		}
	}

	void setTapAnnounce(bool torf) {
		GameObject tap = GameObject.Find ("FingerHelp/Panel/TapAnnouce");
		tap.SetActive (torf);
	}



	/// <summary>
	/// Returns false when the event is undefined or the guard flag for that name is set; the
	/// flag is set under the queued name.
	/// </summary>
	public bool EventOccurred(string name) {
		bool b = false;

		/* 同一allの返しがかぶる処理 */
		ActEventTask.TryGetValue(name, out b);
		if (b) {
			return false;
		}
		else {
			// Keys come from parseEventBlock: the event name plus an optional character ID and
			// index.
			if (!eventScripts.ContainsKey(name)) {
				return false;
			}
			else {
				ActEventTask[name] = true;
				eventQueue.Enqueue(name);
				return true;
			}
		}
	}

	/// <summary>
	/// Runs one queued event with CurrentEventName swapped, so Suspend and jump checks apply to
	/// that event, and restores the old name afterward. Because runScript serves the queue too,
	/// events can nest.
	/// </summary>
	IEnumerator doEventProc() {
		if (eventQueue.Count == 0) yield break;
		string evt = eventQueue.Dequeue();
		if (eventScripts.ContainsKey(evt)) {
			string old = CurrentEventName;
			CurrentEventName = evt;
			yield return runScript(eventScripts[evt]);
			CurrentEventName = old;
		}
	}

	/// <summary>
	/// Collects lines up to the End with the same name; without one the block runs to the list's
	/// end. Example: Begin OnTap X 2 is stored as "OnTap" + NameToCid("X") + "2". A later block
	/// with the same key replaces the earlier one.
	/// </summary>
	int parseEventBlock(List<Field> scripts , int line) {
		var commands = new List<Field>();
		string eventName = scripts[line].Param(0);
		string charaName = scripts[line].Param(1);
		string index = scripts[line].Param(2);
		if (charaName != null) charaName = Entity.NameUtil.NameToCid (charaName);
		line++;
		for ( ; line < scripts.Count; line++) {
			if (scripts[line].Command == Command.End && scripts[line].Param(0) == eventName) {
				break;
			}
			commands.Add(scripts[line]);
		}

		if (charaName != null) {
			eventName = eventName + charaName;
		}
		if (index != null) {
			eventName = eventName + index;
		}

		if (eventScripts.ContainsKey (eventName)) {
			eventScripts [eventName] = commands;
		} else {
			eventScripts.Add (eventName, commands);
		}
		return line;
	}

	private bool stageLoaded;
	/// <summary>
	/// Reuses an existing clone if there is one. Every stage camera is registered disabled, clears
	/// depth only, drops bit 16 from its culling mask and mutes any AudioListener; only the first
	/// camera is enabled.
	/// </summary>
	void loadedStage(string stagename) {
		GameObject _stage = GameObject.Find(stagename+"(Clone)");
		if (_stage == null) {
			_stage = UnityEngine.Object.Instantiate (Resources.Load ("Scenario/" + stagename)) as GameObject;
		}
		stage = _stage.GetComponent<ADVStage> ();

		foreach (var c in stage.cams) {
			camDic.Add (c.name, c);
			c.enabled = false;
			c.clearFlags = CameraClearFlags.Depth;
			c.cullingMask &= ~(1 << 16);
			var audioListener = c.GetComponent<AudioListener>();
			if (audioListener != null) {
				audioListener.enabled=false;
			}
		}
		currentCamera = stage.cams[0];
		currentCamera.enabled = true;

		foreach (var t in stage.ts) {
			positionDic.Add(t.name, t);
		}
	}

	/// <summary>
	/// The stage and the BucTable (under key "A") are set up once, on the first load. An empty
	/// costume falls back to the character's current "day" costume, and the coroutine waits for the
	/// loaded callback.
	/// </summary>
	IEnumerator LoadCharacter(string name, string costume, string pos = "C1", bool show = true) {
		string cid = Entity.NameUtil.NameToCid(name);

		//ステージがロードされていなければ
		if (!stageLoaded)
		{
			loadedStage("stage_0");

			var buc = new Dictionary<string, List<PositionSettingParam>>();
			buc.Add("A", BucTable);

			Character.positionCommand.SetBucTable(buc);

			stageLoaded = true;
		}

		//コスチューム指定がなければデフォルトを採用
		if (string.IsNullOrEmpty(costume))
		{
			var currentCostume = MyApplication.Instance.GetCurrentCostume(cid, "day");
			costume = currentCostume.Name;
		}

		bool done = false;
		Character.Load(
			null,
			cid,
			costume,
			_pos: pos,
			_isShow: show,
			modelSetName: "ModelSet_Day",
			_posDic: positionDic,
			_startDownload: baseScene.DownloadOperation,
			_instantiate: UnityEngine.Object.Instantiate,
			_destroy: UnityEngine.Object.Destroy,
			_onLoaded: () => {
				done = true;
			}
		);
		while (!done) yield return null;
	}

	/// <summary>
	/// Setting initialized to false makes a later Run wait for Initialize again. resumeIds, the
	/// buttons, characters, the dialog, the finger marker and the background are all reset.
	/// </summary>
	public void ClearScript() {
		initialized = false;
		eventQueue.Clear();
		eventScripts.Clear();
		ActEventTask.Clear();
		resumeIds.Clear();
		CurrentEventName = string.Empty;
		WatchAnimeSceneBehaviour.sectorId = null;
		setBtn("play", false);
		setBtn("fullscreen", false);
		setBtn("seekbar", false);
		Character.DeleteAllCharacter(GameObject.Destroy);
		Character.TalkClose(null);
		ADVCmds.closeDialog();

		GameObject.Find ("FingerHelp/Panel/fingerHelp/move/koduku").SetActive(false);
		GameObject.Find ("FingerHelp/Panel/fingerHelp/move/harau").SetActive(false);
		Transform scenarioUI = GameObject.Find("BackgroundCanvas").transform;
		scenarioUI.Find("BackgroundQuake/fromScenario/Image").gameObject.SetActive(false);
		scenarioUI.Find("BackgroundQuake/fromScenario").gameObject.SetActive(false);
		PlayBgm ("NULL");
	}

	/*
	 * コマンド処理
	 */
	IEnumerator NormalTalk(string name, string text, string pose, string face, string position = "C1") {
		string cid = Entity.NameUtil.NameToCid(name);

		// Null is turned into an empty string before being passed to Motion.
		if (string.IsNullOrEmpty(pose)) pose = string.Empty;
		if (string.IsNullOrEmpty(face)) face = string.Empty;

		var balloonParam = new CommonWindow.BalloonParameter {
			Kind = CommonWindow.BalloonKind.Normal,
			FontName = SerifFontName,
			FontSize = SerifFontSize,
			Color = Color.black,
			LineSpacing = 0.7f,
		};
		Character.Motion(cid, pose, face);
		yield return Character.Talk(
			null,
			null,
			null,
			null,
			false,
			cid,
			text,
			balloonParam,
			camDic,
			(tips) => {
			},
			null
		);
	}

	/// <summary>
	/// Waits for Character's completion callback before the next line runs; NonWalkMove does the
	/// same.
	/// </summary>
	IEnumerator WalkMove(string name, string from, string topos, string pose, string face) {
		bool end = false;
		string cid = Entity.NameUtil.NameToCid(name);

		Character.WalkMove(
			cid,
			from,
			topos,
			pose,
			face,
			() => {
				end = true;
			}
		);
		while (!end) {
			yield return null;
		}
	}

	IEnumerator NonWalkMove(string name, string from, string topos, string pose, string face, float speed) {
		bool end = false;
		string cid = Entity.NameUtil.NameToCid(name);
		Character.NonWalkMove(
			cid,
			from,
			topos,
			speed,
			pose,
			face,
			() => {
				end = true;
			}
		);
		while (!end) {
			yield return null;
		}
	}


	/// <summary>
	/// btnonoff true means disabled: the Disable overlay shows or the slider stops accepting input,
	/// and the matching static flag mirrors it. Unknown names are ignored.
	/// </summary>
	private void setBtn(string param, bool btnonoff) {
		if (param == "play") {
			GameObject disablePlayButton = GameObject.Find ("BackgroundCanvas/Panel/Temporary/PlayButton/Disable");
			WatchAnimeSceneBehaviour.disablePlayButton = btnonoff;
			disablePlayButton.SetActive (btnonoff);
		}
		else if (param == "seekbar") {
			GameObject disableSeekbar = GameObject.Find ("VideoPlayer/PortraitVideoCanvas/UI/Slider");
			disableSeekbar.GetComponent<Slider>().interactable = !btnonoff;
			VideoPlayerPlugin.disableScriptSeekBar = btnonoff;
		}
		else if (param == "fullscreen") {
			GameObject disableFullscreenButton = GameObject.Find ("BackgroundCanvas/Panel/Temporary/FullScreenButton/Disable");
			WatchAnimeSceneBehaviour.disableFullscreenButton = btnonoff;
			disableFullscreenButton.SetActive (btnonoff);
		}
	}
}
