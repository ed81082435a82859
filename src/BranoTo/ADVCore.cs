/*
 * Runs a scenario command loop fed by JSON text that arrives from a connection or is set directly,
 * on one object looked up by a fixed name. Incoming strings are queued. In Update, phase 10
 * dequeues and parses one, phase 20 hands its commands to ADVCmds one by one, and phase 30 polls
 * waitFunc before answering the command's callback and resuming. Outgoing messages sent before the
 * ready command are pooled and flushed then. Stop queues a stop command whose handling closes the
 * connection and runs the stop callback, while errors and Reset close and rebuild the connection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.Linq;
using BranoTo;
using Api.Net;

namespace BranoTo
{
	/// <summary>
	/// ADV core.
	/// </summary>
	public class ADVCore : MonoBehaviour
	{
		/// <summary>
		/// ビジー状態になる前後が発信される.
		/// </summary>
		public static Action<bool> SetBusy = null;

		private JSONObject jsonData = null;
		private JSONValue jsonSrc = null;
		private JSONObject jsonCmd = null;
		/// <summary>
		/// Next index into jsonSrc's array; for a single-object source, 0 means unread and 1 means
		/// consumed.
		/// </summary>
		private int jsonIdx = 0;
		/// <summary>
		/// Update's phase: 10 waits for queued input, 20 executes commands, 30 waits on waitFunc.
		/// </summary>
		private int ph = 0;
		/// <summary>
		/// Seconds left in phase 10 with an empty queue before the connection is closed and
		/// recreated; refilled to 4 on each received message.
		/// </summary>
		private float fatalTimeout = 0.0f;
		public Func<bool> waitFunc = null;
		Queue<string> jsons = new Queue<string>();
		public string jsontxt = string.Empty;
		ConnectionBase jsConnector = null;
		/// <summary>
		/// Reused buffer for callback replies, cleared after each send and in CancelCmdAll.
		/// </summary>
		public JSONObject writer2 = null;
		//
		public Action stopFunc = null;
		bool isReady = false;
		/// <summary>
		/// Messages passed to JsCall before ready, flushed in order by CmdFunc_Ready.
		/// </summary>
		JSONArray jopool = new JSONArray();
		Action readyAct;
		/// <summary>
		/// Set by ScriptStart and cleared by CmdFunc_Stop; SetJSONText throws while it is set.
		/// </summary>
		bool isGo = false;
		//
		string url_;
		ADVConfig config;
		float setupTime;

		/// <summary>
		/// Gets the name of the instance.
		/// </summary>
		/// <returns>The instance name.</returns>
		public static string GetInstanceName()
		{
			// The same name serves as the scene object name and the Resources path of the prefab.
			return "ScriptEngineConnector";
		}

		/// <summary>
		/// Determines whether this instance has instance.
		/// </summary>
		/// <returns><c>true</c> if this instance has instance; otherwise, <c>false</c>.</returns>
		public static bool HasInstance()
		{
			// Lookup is by name only, so any object with this name counts even without an ADVCore
			// component.
			return GameObject.Find(GetInstanceName()) != null;
		}

		/// <summary>
		/// Creates the prefab instance.
		/// </summary>
		/// <returns>The prefab instance.</returns>
		public static GameObject CreatePrefabInstance()
		{
			UnityEngine.Object prefab = Resources.Load(GetInstanceName());
			GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
			// Instantiate gives the clone a suffixed name, so it is renamed for later name lookups
			// to find it.
			instance.name = GetInstanceName();
			return instance;
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns>The instance.</returns>
		public static ADVCore GetInstance()
		{
			if (!HasInstance()) {
				CreatePrefabInstance();
			}
			// ADVCtrl.Run adds the ADVCore component itself when it creates the instance, so the
			// prefab may lack it.
			return GameObject.Find(GetInstanceName()).GetComponent<ADVCore>();
		}

		/// <summary>
		/// Initialize the specified config_.
		/// </summary>
		/// <param name="config_">Config.</param>
		public void Initialize(ADVConfig config_)
		{
			writer2 = new JSONObject();
			// 初期化
			if (config_.GetConnectionKind() == ConnectionKind.WebSocket) {
				if (string.IsNullOrEmpty(config_.GetWebSocketUrl())) {
					//WebSocketのパスの設定がされてません。
					Debuglogger.LogError("url setting none");
					// Debug.Break only pauses the editor; execution continues with the empty URL.
					Debug.Break();
				}
				url_ = config_.GetWebSocketUrl();
			} else {
				if (string.IsNullOrEmpty(config_.GetWebViewUrl())) {
					Debuglogger.LogError("url setting none");
					Debug.Break();
				}
				url_ = config_.GetWebViewUrl();
			}


			// config must be stored before CreateJsConnector, which reads the connection kind from
			// it.
			config = config_;
			CreateJsConnector();

		}

		private void OnDestroy()
		{
			// Closes the connection and clears the busy state in case the object is destroyed
			// mid-script.
			if (jsConnector != null) {
				jsConnector.Close();
				jsConnector = null;
			}

			//ビジー中でここが呼ばれるP
			if (SetBusy != null) {
				SetBusy(false);
			}
		}

		private void CreateJsConnector()
		{
			// WebSocketかWebViewプラグインか判定して生成する
			if (config.GetConnectionKind() == ConnectionKind.WebSocket) {
				jsConnector = new WebSocketConnection();
			} else {
				jsConnector = new WebViewConnection();
			}
			// Received messages are only queued here; Update parses them later.
			jsConnector.send_target_ = CallBackFromJS;				//jsConnectorは～外部～コネクションからの処理を受け取るクラス
			jsConnector.errorCallback_ = OnError;

			//シナリオワーク開始
			jsConnector.Connect(url_);

			// Entering phase 10 with a 4-second timer means an idle connection is rebuilt if no
			// data arrives.
			ph = 10;
			fatalTimeout = 4f;//データが届かないまま再接続するまでの秒数
		}

		/// <summary>
		/// Reset this instance.
		/// </summary>
		public void Reset()
		{
			// Without a connection, after a stop or error, Reset does nothing.
			if (jsConnector == null) {
				return;
			}

			// 初期化
			jsonData = null;
			jsonSrc = null;
			jsonCmd = null;
			jsonIdx = 0;
			ph = 0;
			waitFunc = null;
			jsontxt = string.Empty;
			//
			stopFunc = null;
			isReady = false;
			readyAct = null;
			isGo = false;
			jopool = new JSONArray();
			jsons = new Queue<string>();

			jsConnector.Close();
			jsConnector = null;
			// Initialize reuses the stored config to build a fresh connection, which also sets
			// phase 10.
			Initialize(config);
			//ビジー中でここが呼ばれるP
			if (SetBusy != null) {
				SetBusy(false);
			}
		}

		private BaseScene GetCurrentScene()
		{
			GameObject scene = GameObject.Find("SceneBehaviour");
			return scene.GetComponent<BaseScene>();
		}

		/// <summary>
		/// Raises the error event.
		/// </summary>
		public void OnError()
		{
			Debuglogger.LogError("not launch  fake server");

			// Dropping the connection makes IsStoped true; OnRetry hides the dialog and rebuilds
			// it.
			jsConnector.Close();
			jsConnector = null;
			GetCurrentScene().ShowErrorDialog("Fake Serverに 繋がりません",0);
			//
			//ビジー中でここが呼ばれるP
			if (SetBusy != null) {
				SetBusy(false);
			}
		}
		public void OnRetry(){
			GetCurrentScene().HideErrorDialog();
			CreateJsConnector ();

		}

		/// <summary>
		/// Determines whether this instance is stoped.
		/// </summary>
		/// <returns><c>true</c> if this instance is stoped; otherwise, <c>false</c>.</returns>
		public bool IsStoped(){
			return jsConnector == null;
		}

		/// <summary>
		/// Calls the back from J.
		/// </summary>
		protected void CallBackFromJS(string str)
		{
			// The string is a JSON value that phase 10 later wraps as {"src": ...} before parsing.
			jsons.Enqueue(str);
		}

		/// <summary>
		/// Sets the JSON text.
		/// </summary>
		/// <param name="text">Text.</param>
		public void SetJSONText(string text)
		{
			// Received messages are discarded and the text replaces them; the throw comes after
			// these changes.
			jsons.Clear();
			jsontxt = text;
			if (isGo) {
				throw new System.InvalidOperationException("ScriptStart must specify ready action");
			}
		}

		/// <summary>
		/// Scripts the start.
		/// </summary>
		public void ScriptStart(Action act){
			readyAct = act;
			// Empty text queues nothing, leaving the loop to wait for connection input.
			if (!string.IsNullOrEmpty (jsontxt)) {
				Debuglogger.Log ("jsons.Enqueue");
				jsons.Enqueue (jsontxt);
			}
			isGo = true;
		}


		public bool CmdFunc_Ready(bool isHome)
		{
			// Handles the ready command: pauses through ADVCmds, but only outside home, then
			// clears busy, flushes pooled messages in order, marks ready and runs the ready action
			// once.
			ADVCmds.GetInstance().pauseScriptPre = true;
			if (!isHome) {
				ADVCmds.GetInstance ().PauseScript(true);
			}
			//ビジー中でここが呼ばれるP
			if (SetBusy != null) {
				SetBusy(false);
			}

			//
			foreach (JSONValue n in jopool) {
				// Each pooled object is sent and then emptied, as JsCall does for direct sends.
				jsConnector.JSCall (n.Obj.ToString());
				//JSONクリア
				n.Obj.Clear ();
			}
			jopool.Clear();

			isReady = true;
			// Called here as well as in Update so the action runs in the same frame that readiness
			// is reached.
			CallReadyAction();

			return true;
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop(){
			Stop (null);
		}
		/// <summary>
		/// Stop the specified func.
		/// </summary>
		/// <param name="func">Func.</param>
		public void Stop(Action func)
		{
			Debuglogger.Log("!!!!!ADVCore.Stop");
			// Cancelling first empties the queue and ends the current batch, so the stop command
			// enqueued below is the next item phase 10 reads.
			CancelCmdAll();

			if (jsConnector != null) {
				JSONObject jso = new JSONObject();
				jso.Add ("command", "stop");
				// The stop goes through the same queue; phase 20 then calls CmdFunc_Stop, which
				// runs func.
				jsons.Enqueue (jso.ToString());
				jso.Clear ();
				stopFunc = func;
			} else {
				// With no connection there is nothing to stop, so func runs at once.
				if (func != null) {
					func ();
				}
			}
		}

		public bool CmdFunc_Stop()
		{
			//自分のタイマー中、オートモード中、ビジー中でここが呼ばれる
			if (jsConnector != null) {
				jsConnector.Close ();
				jsConnector = null;
			}

			isReady = false;
			readyAct = null;
			isGo = false;

			if (stopFunc != null) {
				stopFunc ();
				stopFunc = null;
			}
		
			return true;
		}

		private void CallReadyAction()
		{
			if (!IsReady ()) {
				return;
			}

			// The action is cleared before it runs, so it fires once even if it calls back into
			// this class.
			var act = readyAct;
			if (act == null) {
				return;
			}
			readyAct = null;

			act ();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public void Update()
		{
			CallReadyAction();

			switch (ph) {

			case 10:
				// Processing pauses while a WebView dialog is open.
				if (WebViewConnection.isDialogOpen) {
					break;
				}

				if (jsons.Count != 0) {
					fatalTimeout = 4f;

					// データ初期化
					if (jsonData != null) {
						jsonData.Clear();
					}

					string str = jsons.Dequeue();
					// Wrapping lets a message be one command object or an array under one key,
					// e.g. [{...},{...}] becomes {"src":[{...},{...}]}.
					str = "{\"src\":" + str + "}";

					try {

						jsonData = JSONObject.Parse(str);
						jsonSrc = jsonData.GetValue("src");
						jsonIdx = 0;
						//
						setupTime = Time.fixedTime;

						ph = 20;
						//
						//ビジー開始
						if (SetBusy != null) {
							SetBusy(true);
						}

					} catch (System.Exception ex) {
						// A parse error leaves the phase at 10, so the bad message is dropped and
						// the next one is tried.
						BaseScene.GetBaseScene ().ShowErrorDialog("不正なシナリオデータです。\n<size=20>(" + ex.Message + ")</size>", 106);
					}

				} else {

					// Each time the timer reaches zero the connection is rebuilt, which restarts
					// it at 4 seconds.
					if (fatalTimeout > 0f) {
						fatalTimeout -= Time.deltaTime;
						if (fatalTimeout <= 0) {
							if (jsConnector != null) {
								jsConnector.Close ();
							}
							CreateJsConnector ();
						}
					}
				}
				break;

			case 20:
				if (WebViewConnection.isDialogOpen) {
					break;
				}

				// Commands run in one frame until one has to wait, the batch ends, or a stop or
				// untagged command is met.
				while (true) {
					jsonCmd = null;
					if (GetObject ()) {
						if (jsonCmd.GetString ("command") == "stop") {
							CmdFunc_Stop ();
							ph = 10;
							if (SetBusy != null) {
								SetBusy(false);
							}
							break;
						}

						// An untagged command drops the rest of the queue and ends the batch.
						if (jsonCmd.GetString ("scenarioTag") == null) {
							//最初のシナリオ行ではシナリオのタグは含まれてない
							jsons.Clear ();
							ph = 10;
							break;
						}

						// False means the command waits and phase 30 polls waitFunc; true means it
						// finished, so its callback is answered at once.
						if (!ADVCmds.GetInstance ().ExecCmd (jsonCmd)) {
							ph = 30;
							break;
						} else { //LogCmdとGetEvalなど PlayMusic
							ExecJSCallBack (true);
						}

					} else {
						//ここが終わりのシナリオフロー
						ph = 10;
						break;
					}
				}

				break;
			case 30:
				if (WebViewConnection.isDialogOpen) {
					break;
				}

				if (waitFunc != null) {
					// A false result from waitFunc ends the wait.
					if (!waitFunc ()) {
						ExecJSCallBack (true);
						ph = 20;
					}
				} else {
					//ここが発生する本来はいらないが、
					//抜け対策でいれておく。
					ExecJSCallBack (true);
					ph = 20;
				}

				break;
			}
		}
		///<summary>
		/// コマンド実行を中止.
		/// </summary>
		public void CancelCmdAll()
		{
			jsons.Clear ();
			if (jsonSrc != null) {
				// Moving jsonIdx to the array end makes GetObject return false, ending the current
				// batch.
				if (jsonSrc.Type == JSONValueType.Array) {
					jsonIdx = jsonSrc.Array.Length;
				}
			}

			jopool.Clear ();
			writer2.Clear ();

			if (ph != 10) {
				ph = 10;
			}
		}

		/// <summary>
		/// Gets the object.
		/// </summary>
		/// <returns><c>true</c>, if object was gotten, <c>false</c> otherwise.</returns>
		public bool GetObject()
		{
			jsonCmd = null;

			// jsonSrc must already be set, which phase 10 does before entering phase 20.
			if (jsonSrc.Type == JSONValueType.Array) {

				if (jsonIdx < jsonSrc.Array.Length) {
					jsonCmd = jsonSrc.Array[jsonIdx].Obj;
					jsonIdx++;
					return true;
				}
			} else {

				if (jsonIdx == 0) {
					jsonIdx++;
					jsonCmd = jsonSrc.Obj;
					return true;
				}

			}

			return false;
		}


		/// <summary>
		/// Js the call.
		/// </summary>
		/// <param name="jo">Jo.</param>
		public void JsCall(JSONObject jo)
		{
			// Before ready, or without a connection, the object is pooled as is; after sending it
			// is cleared, so the caller's object ends up empty.
			if (isReady && jsConnector != null) {
				jsConnector.JSCall (jo.ToString());
				jo.Clear ();
			} else {
				jopool.Add(jo);
			}
		}

		/// <summary>
		/// Exec the J s call back.
		/// </summary>
		/// <param name="result">If set to <c>true</c> result.</param>
		public void ExecJSCallBack(bool result)
		{
			if (jsonCmd == null) {
				return;
			}
			JSONValue value;
			jsonCmd.TryGetValue ("callBack", out value);

			if (value == null) {
				return;
			}
			if (!value.Boolean) {
				return;
			}
			// The flag is reset before replying, so each callback is answered only once.
			value.Boolean = false;

			double cmdid;
			jsonCmd.TryGetNumber ("id", out cmdid);
			// The id is read as a double and truncated, e.g. 12.0 becomes 12.
			long idnum = (long)cmdid;

			writer2.Add("id", new JSONValue(idnum));
			writer2.Add("result", new JSONValue(result));
			string str = writer2.ToString();

			// Without a connection the reply is dropped, but writer2 is still cleared.
			if (jsConnector != null) {
				jsConnector.UnityCallback (str);//タイマー・AUTO時のシナリオ進行
			}

			writer2.Clear();
		}

		/// <summary>
		/// Exec the J s call back false.
		/// </summary>
		public void ExecJSCallBackFalse()
		{
			// Forces the callback flag on, so a reply with result false is sent even if this
			// command's callback was already answered.
			JSONValue value = jsonCmd.GetValue("callBack");
			if (value == null) {
				value = new JSONValue(true);
				jsonCmd.Add("callBack", value);
			} else {
				value.Boolean = true;
			}

			ExecJSCallBack(false);
		}

		/// <summary>
		/// Determines whether this instance is ready.
		/// </summary>
		/// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
		public bool IsReady()
		{
			return isReady;
		}
	}
}
