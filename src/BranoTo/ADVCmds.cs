/*
 * Drives scripted scenario playback for the visual-novel, home and chat scenes. JSON commands
 * reach ExecCmd, which dispatches them through a name-to-handler table; the story handlers build a
 * ScenarioExecutor from the script array, and that executor calls back into the public Act*
 * methods to show text, characters, backgrounds, dialogs and sound. Update ticks the per-feature
 * command objects and the executor each frame, and ends the scenario once the executor reports
 * finished or destroyed. Choices and costume changes pile up in lists that go to the scenario
 * Start, Apply and Finish APIs. A static flash-variable dictionary feeds text substitution and
 * steers dialog, camera and focus behaviour.
 */
namespace BranoTo
{
    using Boomlagoon.JSON;
    using CommonWindow;
    using Entity;
    using Belririx;
    using Belririx.Api.Models.Item;
    using Belririx.Api.Net.Scenario;
    using Belririx.Api.Models.Candy;
    using Belririx.Api.Models.Character;
    using Belririx.Api.Models.Costume;
    using Belririx.Api.Models.Reward;
    using Belririx.Api.Models.Scenario;
    using Belririx.Masterdata.Candy;
    using Belririx.Masterdata.Character;
    using Belririx.Masterdata.Costume;
    using Belririx.Masterdata.Item;
    using Belririx.Masterdata.Reward;
    using Belririx.Masterdata.Scenario;
    using Shand;
    using Easing = Util.Easing;
    using CostumeObject = Belririx.Api.Models.Scenario.CostumeObject;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using static UI.Window;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using uTools;
    using Util;
    using Util.Extension;
    /// <summary>
    /// The component lives on the object named "SceneCtrl", where GetInstance looks for it. Unity
    /// calls Start and Update, ADVCore passes commands in through ExecCmd, and the executor calls
    /// the Act* methods back on this instance.
    /// </summary>
    [Serializable]
    public class ADVCmds : MonoBehaviour
    {
        /// <summary>
        /// Holds the loaded character models, their positions, the text balloon and the walk and
        /// animation sub-commands. The modelDic, animDic and blendShapeDic properties below read
        /// straight through to it, and OnDestroy clears it.
        /// </summary>
        private readonly Character _Character = new Character();

        /// <summary>
        /// Maps a command name to its handler. A handler returns true when it has finished; it
        /// returns false after it sets ADVCore's waitFunc, so the caller keeps polling until the
        /// async part is done. SetDefaultCmdSet rebuilds the table.
        /// </summary>
        public Dictionary<string, Func<bool>> cmdDic = new Dictionary<string, Func<bool>>();
        /// <summary>
        /// The command now being handled. ExecCmd stores it so the parameterless CmdFunc_* handlers
        /// can read their arguments from it.
        /// </summary>
        public JSONObject jsonCmd;

        /// <summary>
        /// The one camera that should be enabled. SetCamera disables the old camera before it
        /// enables the new one, and the camera, focus, quake and move commands are all handed this
        /// reference.
        /// </summary>
        public Camera currentCamera;
        /// <summary>
        /// The stage file name recorded by CmdFunc_Stage and later passed to the camera focus
        /// command.
        /// </summary>
        private string currentStageName = string.Empty;

        /// <summary>
        /// The instantiated stage prefab. ResetStage destroys this GameObject, while DeleteStage
        /// only drops the ADVStage component and the lookups.
        /// </summary>
        private GameObject stageInstance;
        /// <summary>
        /// The loaded stage's cameras, keyed by GameObject name. OnDownloadedStage fills it and
        /// DeleteStage clears it; ActSetCamera and the character update read it.
        /// </summary>
        public Dictionary<string, Camera> camDic = new Dictionary<string, Camera>();
        public ADVStage stage;

        /// <summary>
        /// Camera presets captured by InitCamera, keyed by "buc" name. ResetCamera falls back to
        /// the "Default" key when a name is missing.
        /// </summary>
        private JSONObject camSettingsJson;
        private CameraSettings camSettings = new CameraSettings();
        /// <summary>
        /// The camera rotation at InitCamera time. ResetCamera converts presets against this saved
        /// rotation, not the current one, so earlier camera moves do not build up.
        /// </summary>
        private Quaternion camSettingsRotation;
        /// <summary>
        /// Named anchor transforms used to place characters. It holds the stage's own points plus
        /// any point MakePosition creates from raw coordinates.
        /// </summary>
        public Dictionary<string, Transform> positionDic = new Dictionary<string, Transform>();
        public Image bgRenderer;
        public Image stillRenderer;
        public Image middleRenderer;

        /// <summary>
        /// Fader used when fadeAll is false. fadeAllCtrl is the full-screen fader, and while it
        /// runs IsIgnoreButton blocks all buttons.
        /// </summary>
        public uTweenCtrl fadeCtrl;
        public uTweenCtrl fadeAllCtrl;
        public Image contrastImage;

        protected int cnt;
        protected float tc;
        protected int int0;
        protected bool waitFl;
        /// <summary>
        /// Set by the OnFinish and OnFinishTween callbacks; neither callback resets it.
        /// </summary>
        protected bool isFinish;

        protected string curSet = string.Empty;

        /// <summary>
        /// The command objects below each own the state of one feature and are ticked from Update.
        /// Rotate, scroll and background commands come in pairs: one instance drives the background
        /// image, the other drives the still or middle layer.
        /// </summary>
        private WaitCommand waitCommand = new WaitCommand();
        private FadeCommand fadeCommand = new FadeCommand();
        private ContrastCommand contrastCommand = new ContrastCommand();
        private SelectCommand selectCommand = new SelectCommand();
        private SelectItemCommand selectItemCommand = new SelectItemCommand();
        private SelectCostumeCommand selectCostumeCommand = new SelectCostumeCommand();
        private SetCameraCommand setCameraCommand = new SetCameraCommand();
        private CameraFocusCommand cameraFocusCommand = new CameraFocusCommand();
        private StageRotateCommand stageRotateCommand = new StageRotateCommand();
        private StageRotateCommand stillRotateCommand = new StageRotateCommand();
        private ScrollStageCommand scrollStageCommand = new ScrollStageCommand();
        private ScrollStageCommand stillScrollStageCommand = new ScrollStageCommand();
        private QuakeCommand quakeCommand = new QuakeCommand();
        private TextCommand textCommand = new TextCommand();
        private PlayBgmCommand playBgmCommand = new PlayBgmCommand();
        private StopBgmCommand stopBgmCommand = new StopBgmCommand();
        private PlaySeCommand playSeCommand = new PlaySeCommand();
        private ChatCommand chatCommand = new ChatCommand();
        private ClickWaitCommand clickWaitCommand = new ClickWaitCommand();
        private SetBackgroundCommand setBackgroundCommand = new SetBackgroundCommand();
        private SetBackgroundCommand setStillCommand = new SetBackgroundCommand();
        private ComeOnStageCommand comeOnStageCommand = new ComeOnStageCommand();
        private TouchCommand touchCommand = new TouchCommand();
        private MoveCameraCommand moveCameraCommand = new MoveCameraCommand();
        private MoveCharaCommand moveCharaCommand = new MoveCharaCommand();
        private OutCommand outCommand = new OutCommand();
        private CallOverCharacterForHomeCommand callOverCharacterCommand = new CallOverCharacterForHomeCommand();

        /// <summary>
        /// Touch and flick recogniser. Initialize hands it OnClickScreen, OnFlickScreen and
        /// IsDisableTouch, and Update ticks it first so input lands before the other commands run.
        /// </summary>
        private TouchMotion fingerMotion = new TouchMotion();
        /// <summary>
        /// Controls how text advances. Tap waits for a click, Limit advances on its own after the
        /// click-wait duration, and Skip races through. The auto, skip and dialog logic all switch
        /// on this value.
        /// </summary>
        private TextPlayMode textPlayMode = TextPlayMode.Tap;
        private string currentScriptName = string.Empty;
        private string currentScenarioTag = string.Empty;

        /// <summary>
        /// Set by ActChangeTextMode. ActClickWait uses it to choose between a length-based duration
        /// and the fixed frame count in textDurationFrame.
        /// </summary>
        private TextDurationMode textDurationMode;
        private int textDurationFrame;

        private LogWindow logWindow;

        /// <summary>
        /// When true and the scene is "Scenario", the next ActFadeIn only hides the fader and waits
        /// on the fader, so the screen does not flash black before the first fade. Reset sets it
        /// back to true.
        /// </summary>
        private bool isFirstFadeIn = true;
        /// <summary>
        /// True after a full-screen fade-out and false after a full-screen fade-in. While it is
        /// true, buttons and the hardware back key are ignored.
        /// </summary>
        private bool isFadeOut;

        /// <summary>
        /// Created anew by each *Script handler and set to null by Reset, StopScenarioExecutor and
        /// SwitchScriptNoReload. Update skips executor work while it is null.
        /// </summary>
        private ScenarioExecutor scenarioExecutor;
        private UnityAction OnBackButton;
        /// <summary>
        /// Tracks whether the skip highlight is lit. OnClickSkipButton uses it to decide between
        /// starting and ending skip.
        /// </summary>
        private bool nowSkipButtonStatus;

        /// <summary>
        /// While true, Update only waits for a press to restore the UI. The four flags below hold
        /// what each Show(false) call returned, so that state can be put back.
        /// </summary>
        private bool fullWindowMode;
        private bool chatShown;
        private bool selectItemShown;
        private bool selectWindowShown;

        /// <summary>
        /// Per-background scroll limits. Key is the background name; the value pairs (left, right)
        /// with (top, bottom). GetScrollLimits falls back to the "default" entry.
        /// </summary>
        private Dictionary<string, KeyValuePair<Vector2, Vector2>> scrollLimits = new Dictionary<string, KeyValuePair<Vector2, Vector2>>();

        /// <summary>
        /// Index into the list from himegotoCameraSetUp. Zero means the stage's default camera.
        /// </summary>
        private int currentRoomCameraIndex = 0;
        private bool cameraShowFlag = false; // ビジュアルノベル中はこのメンバーを使ってカメラボタンの表示を制御する

        /// <summary>
        /// Set once the camera button has been shown. Back and end-of-story then restore
        /// roomCameraList[0] instead of resetting to the default camera.
        /// </summary>
        private bool isShowCamera = false;
        public bool isLoadedFirstCharacter = false;
        /// <summary>
        /// Carries a jump tag from ActExecuteScenario to CmdFunc_SwitchStoryScript, which uses it
        /// once and clears it.
        /// </summary>
        private SwitchScenarioInfo switchScenarioInfo = new SwitchScenarioInfo();
        private List<Camera> roomCameraList = new List<Camera>();

        private bool inPreEvent;

        /// <summary>
        /// Polled in Update. It waits for the home idle pose to finish and then releases the
        /// animation wait.
        /// </summary>
        private Waiter idleWaiter;
        /// <summary>
        /// Holds story chunks from storyScriptSliced and storyScriptElement until storyScript joins
        /// them.
        /// </summary>
        private JSONArray slicedStory;

        /// <summary>
        /// Read by the waitFunc that CmdFunc_StartNextScript installs; ResponseStartScript clears
        /// it to release that wait.
        /// </summary>
        private bool isWaitingNextScript;
        /// <summary>
        /// Costume changes and queued selections sent with the scenario Finish request.
        /// CallStartApi clears both, and so does the Finish response.
        /// </summary>
        private List<CostumeObject> changeCostumeState = new List<CostumeObject>();
        private List<SelectionObject> selectionStateList = new List<SelectionObject>();
        private EndMotion optEndMotion;
        /// <summary>
        /// Out value from the scene's GetStartScript. When set, ResponseStartScript fires the
        /// scenario-end event right after it hands the script over.
        /// </summary>
        private bool noExtiScenario = false;
        public bool isSkipForActSelect = false;
        public bool initWait = false;
        private Easing startButtonAnimation;

        private bool showAutoButton = true;
        private bool showSkipButton = true;

        /// <summary>
        /// The text mode to return to after a choice is made; StartSkip, EndSkip and the auto
        /// button also write it.
        /// </summary>
        private TextPlayMode tapModeBak = TextPlayMode.Tap; // 選択肢直前のモード格納
        private bool serifBalloonShown = true;
        private bool logWindowShown = true;
        /// <summary>
        /// Active state of each button in ButtonList, saved when full-window mode starts. The slots
        /// line up with ButtonList order, which has at most six entries.
        /// </summary>
        private bool[] buttonStatus = new bool[10];

        /// <summary>
        /// True after a story-type script. CmdFunc_HomeScript uses it to run cameraSetup once
        /// before idling, then clears it.
        /// </summary>
        private bool isStoryPlay = true;
        //処理分岐など一時的に停止している場合のフラグ
        public bool pauseScriptPre = false;
        /// <summary>
        /// Exposed through IsPauseScript. Opening the log, the voice-mail window and the affection
        /// reward flow set it.
        /// </summary>
        private bool pauseScript = false;
        private bool isWindowButtonActive = false;
        private Dictionary<string, SelectionHistory> selectionHistory = new Dictionary<string, SelectionHistory>();
        /// <summary>
        /// Effect objects from ActSetEffect, keyed by effect name, so the same name can be replaced
        /// or removed.
        /// </summary>
        private Dictionary<string, GameObject> effectList = new Dictionary<string, GameObject>();
        /// <summary>
        /// Pairs of scenario tag and server tag whose rewards are fetched after the main Finish
        /// succeeds. ApplyScenario queues them outside the plain home flow.
        /// </summary>
        private Dictionary<string, string> forceApplyList = new Dictionary<string, string>();
        public CurrentPlayMode currentPlayMode = CurrentPlayMode.Default;
        /// <summary>
        /// Chat mode saves the play mode here when it opens, and ActCloseChat restores it.
        /// SkipBackUp is set false on open, so skip is not resumed by the close path.
        /// </summary>
        private bool SkipBackUp = false;
        private CurrentPlayMode PlayModeBackUp;

        /// <summary>
        /// Static, so values outlive this component across scene reloads. Keys keep their dollar
        /// signs, as in "$name$". ReplaceVariable substitutes them and FlashVairableList clears
        /// them.
        /// </summary>
        private static Dictionary<string, string> variableList
            = new Dictionary<string, string>();

        private bool onVoiceMailFlag = false;
        /// <summary>
        /// Lazily built cache mapping cid plus timezone name to costume name, used by
        /// ConvertCostumeName.
        /// </summary>
        private Dictionary<string, string> plainDict = null;

        /// <summary>
        /// One reward array per successful Apply response. DrawLove2UpAnimationImpl shows them
        /// after a level-up and then clears the list.
        /// </summary>
        private List<RewardObject[]> gotItems = new List<RewardObject[]>();

        /// <summary>
        /// The running skipDialog coroutine. Manual OK, cancel and skip toggling stop it so the
        /// dialog is not closed a second time.
        /// </summary>
        private Coroutine dskipcoroutine = null;
        public static bool isADVHardButtonActive = false;
        /// <summary>
        /// The dialog most recently opened by the static ActDialog. Skip, full-window mode and log
        /// closing all consult it.
        /// </summary>
        public static Dialog dialog = null;
        /// <summary>
        /// When true, modal dialogs do not block screen touches, and skipDialog leaves the dialog
        /// open.
        /// </summary>
        public static bool clickPermitDialog = false;
        private bool isSecretTimeNoWait;

        private bool ApplyRunning = false;
        private bool CoroutineRunning = false;

        /// <summary>
        /// Pending Apply futures. RunApply sends them one at a time, while ApplyRunning and
        /// CoroutineRunning keep a second runner from starting.
        /// </summary>
        private List<Future<Apply.Response>> ress = new List<Future<Apply.Response>>();

        /// <summary>
        /// Guards OnEndScenario against running twice, because Update can call it on consecutive
        /// frames. Each story handler resets it.
        /// </summary>
        private bool runningOnEndScenario;

        // Methods
        public T GetSceneBehaviour<T>()
        {
            // Finds the object by name on every call. If no "SceneBehaviour" object is active, the
            // GetComponent call on the null result throws.
            return GameObject.Find("SceneBehaviour").GetComponent<T>();
        }

        public void PlaySeTag(string tagname)
        {
            GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
        }

        public static GameObject GetSceneControl()
        {
            return GameObject.Find("SceneCtrl");
        }

        /// <summary>
        /// Looks the instance up by object name, so static code and other scenes can reach the live
        /// component.
        /// </summary>
        public static ADVCmds GetInstance()
        {
            return GetSceneControl().GetComponent<ADVCmds>();
        }

        private BaseScene GetCurrentScene()
        {
            return GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
        }

        private Dictionary<string, ObjRef> modelDic
        {
            get { return _Character.modelDic; }
        }

        private Dictionary<string, ObjRef> animDic
        {
            get { return _Character.animDic; }
        }

        private Dictionary<string, ObjRef> blendShapeDic
        {
            get { return _Character.blendShapeDic; }
        }

        public void PauseScript(bool pause)
        {
            pauseScript = pause;
        }

        public bool IsPauseScript
        {
            get { return pauseScript; }
        }

        /// <summary>
        /// Kept as text in the "$focus_speed$" flash variable; the default comes from Constants.
        /// The value must parse as an integer, or the getter throws.
        /// </summary>
        public int FocusDurationFrame
        {
            get
            {
                return int.Parse(GetFlashVariable("$focus_speed$", Constants.Instance.focusDurationFrame.ToString()));
            }
            set
            {
                ActStoreFlashVariable("$focus_speed$", value.ToString());
            }
        }

        /// <summary>
        /// Undoes the back-key flag set in Start, releases every character through the owner, and
        /// asks Unity to unload assets that are no longer referenced.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Debuglogger.Log("!!!ADVCmds OnDestroy");
            GameObject sceneBehaviour = GameObject.Find("SceneBehaviour");
            if (sceneBehaviour != null)
                sceneBehaviour.GetComponent<BaseScene>().SetBackButtonCallback(OnBackButton, false);
            isADVHardButtonActive = false;
            _Character.Clear();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Needs currentCamera set, which means a stage must be loaded. It builds the camera
        /// positions from the "Default" preset and saves both the JSON and the base rotation for
        /// later resets.
        /// </summary>
        public void InitCamera(JSONObject obj)
        {
            Camera current = currentCamera;
            Dictionary<string, CameraSettings.Position> posDict = ConvertCameraPosition(obj["Default"].Obj, current.transform.rotation);
            camSettings.InitCamera(current.transform.position, current.transform.rotation, 4.0f, posDict);
            this.camSettingsJson = obj;
            this.camSettingsRotation = current.transform.rotation;
        }

        /// <summary>
        /// Needs InitCamera to have run; unlike the overload below, it does not check
        /// camSettingsJson for null. It applies the named buc preset, or "Default" when the name is
        /// absent.
        /// </summary>
        public void ResetCamera(string bucName)
        {
            JSONValue bucSettings;
            if (camSettingsJson.ContainsKey(bucName))
            {
                bucSettings = camSettingsJson[bucName];
            }
            else
            {
                bucSettings = camSettingsJson["Default"];
            }
            Dictionary<string, CameraSettings.Position> posDict;
            posDict = ConvertCameraPosition(bucSettings.Obj, camSettingsRotation);

            camSettings.Reset(posDict, currentCamera.transform);
        }

        public void ResetCamera()
        {
            if (camSettingsJson == null)
            {
                Debuglogger.LogError("ResetCamera:: camSettingsJson is null");
                return;
            }
            JSONValue bucSettings;
            bucSettings = camSettingsJson["Default"];
            Dictionary<string, CameraSettings.Position> posDict;
            posDict = ConvertCameraPosition(bucSettings.Obj, camSettingsRotation);

            camSettings.Reset(posDict, currentCamera.transform);
        }

        /// <summary>
        /// Turns each preset into distance, Euler angle, target offset and an aspect-scaled
        /// background offset, keyed by preset name.
        /// </summary>
        private Dictionary<string, CameraSettings.Position> ConvertCameraPosition(JSONObject obj, Quaternion cameraRotation)
        {
            Dictionary<string, CameraSettings.Position> dictionary = new Dictionary<string, CameraSettings.Position>();

            foreach (var pair in obj)
            {
                const float LIMIT = 9f / 16f;
                float screenAspect = (float)Screen.width / (float)Screen.height;
                // Scale factor x = (1 - aspect) / (1 - 9/16). At aspect 9/16 it is 1, at 3:4
                // (0.75) it is about 0.571, at square it is 0, and landscape gives a negative
                // value.
                float x = (1f - LIMIT - (screenAspect - LIMIT)) / (1f - LIMIT);

                var pos = default(CameraSettings.Position);
                var value = pair.Value.Obj;
                pos.Distance = (float)value["distance"].Number;
                var euler = value["angle"].Array;
                pos.EulerAngle = new Vector3((float)euler[0].Number, (float)euler[1].Number, (float)euler[2].Number);
                // Example: a background-offset of 100 on a 3:4 screen becomes (int)(100 * 0.571) =
                // 57.
                pos.BackgroundOffset = (int)((float)value["background-offset"].Number * x);
                var offset = value["offset"].Array;
                pos.TargetOffset = new Vector3((float)offset[0].Number, (float)offset[1].Number, (float)offset[2].Number);

                dictionary.Add(pair.Key, pos);
            }

            return dictionary;
        }

        /// <summary>
        /// Resets the play mode to Default and registers the script-level commands. "ready" and
        /// "stop" are forwarded to ADVCore, and "ready" is told whether the scene is Home.
        /// </summary>
        public void SetDefaultCmdSet()
        {
            cmdDic.Clear();
            this.currentPlayMode = CurrentPlayMode.Default;
            cmdDic.Add("stage", new Func<bool>(CmdFunc_Stage));
            cmdDic.Add("deleteAllChara", new Func<bool>(CmdFunc_DeleteAllCharacter));
            cmdDic.Add("ready", () =>
            {
                return ADVCore.GetInstance().CmdFunc_Ready(IsHomeScene());
            });
            cmdDic.Add("stop", () =>
            {
                return ADVCore.GetInstance().CmdFunc_Stop();
            });
            cmdDic.Add("pong", new Func<bool>(CmdFunc_Pong));
            cmdDic.Add("startScript", new Func<bool>(CmdFunc_StartScript));
            cmdDic.Add("startNextScript", new Func<bool>(CmdFunc_StartNextScript));
            cmdDic.Add("homeScript", new Func<bool>(CmdFunc_HomeScript));
            cmdDic.Add("secretTimeScript", new Func<bool>(CmdFunc_SecretTimeScript));
            cmdDic.Add("nightDefaultScript", new Func<bool>(CmdFunc_NightDefaultScript));
            cmdDic.Add("storyScript", new Func<bool>(CmdFunc_StoryScript));
            cmdDic.Add("storyScriptSliced", new Func<bool>(CmdFunc_StoryScriptSliced));
            cmdDic.Add("storyScriptElement", new Func<bool>(CmdFunc_StoryScriptElement));
            cmdDic.Add("dateScript", new Func<bool>(CmdFunc_DateScript));
            cmdDic.Add("costumeScript", new Func<bool>(CmdFunc_CostumeScript));
            cmdDic.Add("switchStoryScript", new Func<bool>(CmdFunc_SwitchStoryScript));
        }

        /// <summary>
        /// Returns true when there is no "command" key, and also when the command is unknown, after
        /// showing error dialog 102. Otherwise it returns the handler's result, where false means
        /// "wait on ADVCore.waitFunc".
        /// </summary>
        public bool ExecCmd(JSONObject _jsonCmd)
        {
            jsonCmd = _jsonCmd;
            var ret = true;
            string command;
            if (jsonCmd.TryGetString("command", out command))
            {
                if (cmdDic.ContainsKey(command))
                {
                    ret = cmdDic[command]();
                }
                else
                {
                    Debuglogger.LogError("command not found " + command);
                    BaseScene.GetBaseScene().ShowErrorDialog("不正なシナリオデータです。\n<size=20>(Code:" + command + ")</size>", 102);
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears the per-run choice and costume state, then loads the selection logs from the
        /// server. For tutorial tags 01 to 04 it first posts Start and Finish for
        /// "tutorial/tutorial_00" as two separate coroutines; the Finish callback then merges the
        /// current tag's logs rather than replacing them.
        /// </summary>
        public void CallStartApi()
        {
            isFadeOut = false;

            showAutoButton = true;
            showSkipButton = true;

            changeCostumeState.Clear();
            selectionStateList.Clear();
            selectionHistory.Clear();

            ActStoreFlashVariable("$tutorial_candybutton$", "0");

            try
            {
                // This compares substrings, so any tag containing one of these four names takes
                // the tutorial path.
                if (this.currentScenarioTag.Contains("tutorial_01") || this.currentScenarioTag.Contains("tutorial_02") || this.currentScenarioTag.Contains("tutorial_03") || this.currentScenarioTag.Contains("tutorial_04"))
                {
                    var scenarioObj = Scenario.GetByTag("tutorial/tutorial_00");
                    var req = new Start.Request(scenarioObj);
                    var f = Belririx.Api.Net.Scenario.Start.Post(req);
                    f.SetCallback((r) =>
                    {
                        foreach (var s in r.Result.SelectionLogs)
                        {
                            SetSelectionHistory(s.Name, s.Value);
                        }
                    });
                    StartCoroutine(f.GetEnumerator());

                    // The lists were cleared at the top of this method, so Finish sends only the
                    // selection logs built from history.
                    var finishReq = new Finish.Request(scenarioObj, this.selectionStateList.ToArray(), this.changeCostumeState.ToArray(), this.GetSelectionLogs());
                    var finishResP = Finish.Post(finishReq);
                    finishResP.SetCallback((respF) =>
                    {
                        loadSelTag(true);
                    });
                    StartCoroutine(finishResP.GetEnumerator());
                }
                else
                {
                    loadSelTag(false);
                }
            }
            catch
            {
                Debuglogger.LogError("CallStartApi faild! :" + currentScenarioTag);
            }
        }

        /// <summary>
        /// Posts Start for the current tag and folds each returned log into selectionHistory,
        /// merging when reigai is true and replacing otherwise. After that it asks the executor to
        /// recount the total choices, which leads back into SetTotalSelections.
        /// </summary>
        private void loadSelTag(bool reigai)
        {
            var selectionLogRequest = new Start.Request(Scenario.GetByTag(currentScenarioTag));
            var selectionLogResponse = Belririx.Api.Net.Scenario.Start.Post(selectionLogRequest);
            selectionLogResponse.SetCallback((r) =>
            {
                foreach (var s in r.Result.SelectionLogs)
                {
                    if (reigai)
                    {
                        MergeSelectionHistory(s.Name, s.Value);
                    }
                    else
                    {
                        SetSelectionHistory(s.Name, s.Value);
                    }
                }
                // This runs inside the network callback, so scenarioExecutor must still exist when
                // the response arrives.
                scenarioExecutor.CalcTotalSelections(this);
            });
            StartCoroutine(selectionLogResponse.GetEnumerator());
        }

        public virtual void ScriptStart(Action act)
        {
            ADVCore.GetInstance().ScriptStart(act);
        }

        private void DownloadOperation(string absolutePath, Action<UnityEngine.Object> onFinish)
        {
            StartCoroutine(AssetLoader.DownloadOperation(absolutePath, onFinish));
        }

        private void DownloadScenarioAsset(string filename, Action<UnityEngine.Object> func)
        {
            StartCoroutine(AssetLoader.DownloadOperation(string.Format("Scenario/{0}", filename), func));
        }

        public void OnFinish()
        {
            this.isFinish = true;
            this.fadeCommand.OnFinish();
        }

        public void OnFinishTween()
        {
            this.isFinish = true;
            this.fadeCommand.OnFinish();
        }

        /// <summary>
        /// Loads a stage once. If a stage is already present or "file" is missing, it reports
        /// failure through ExecJSCallBackFalse and returns true. Otherwise it starts the download
        /// and returns false, and waitFl holds the caller until OnDownloadedStage clears it.
        /// </summary>
        private bool CmdFunc_Stage()
        {
            if (stage != null)
            {
                Debuglogger.Log("stage was lodead yet");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }
            string file;
            if (!jsonCmd.TryGetString("file", out file))
            {
                Debuglogger.Log("file is not exist");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }

            this.waitFl = true;
            currentStageName = file;
            DownloadScenarioAsset(file, OnDownloadedStage);
            ADVCore.GetInstance().waitFunc = () => { return this.waitFl; };
            return false;
        }

        protected void ResetStage()
        {
            if (stageInstance != null)
            {
                Destroy(stageInstance);
                stageInstance = null;
            }
        }

        /// <summary>
        /// Creates the stage and registers its cameras and anchor points. The first entry of
        /// stage.cams becomes the active camera. Because camDic and positionDic use Add, they must
        /// be empty first (DeleteStage clears them), or duplicate names throw.
        /// </summary>
        private void OnDownloadedStage(UnityEngine.Object obj)
        {
            this.stageInstance = Instantiate(obj) as GameObject;

            this.stage = this.stageInstance.GetComponent<ADVStage>();
            foreach (var cam in this.stage.cams)
            {
                this.camDic.Add(cam.name, cam);
                cam.enabled = false;

                cam.clearFlags = CameraClearFlags.SolidColor;
                //キャラを描画レイヤを変更
                cam.cullingMask = cam.cullingMask & ~(1 << 16);

                AudioListener listener = cam.GetComponent<AudioListener>();
                if (listener != null)
                {
                    listener.enabled = false;
                }
            }
            this.currentCamera = this.stage.cams[0];
            this.currentCamera.enabled = true;

            foreach (var pos in this.stage.ts)
            {
                this.positionDic.Add(pos.name, pos);
            }
            // Clearing the flag ends the waitFunc that CmdFunc_Stage installed.
            this.waitFl = false;
        }

        /// <summary>
        /// Destroys only the ADVStage component and empties the camera and anchor lookups. The
        /// GameObject in stageInstance is destroyed separately by ResetStage.
        /// </summary>
        public void DeleteStage()
        {
            if (this.stage != null)
            {
                Destroy(this.stage);
                this.stage = null;
            }
            this.camDic.Clear();
            this.positionDic.Clear();
        }

        /// <summary>
        /// Reads "name" and deletes that character. It returns true in every case and reports
        /// failures through ExecJSCallBackFalse.
        /// </summary>
        private bool CmdFunc_DeleteCharacter()
        {
            string name;
            if (!jsonCmd.TryGetString("name", out name))
            {
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }
            if (!DeleteCharacter(name))
            {
                ADVCore.GetInstance().ExecJSCallBackFalse();
            }
            return true;
        }

        /// <summary>
        /// Switches back to cam_bc first, so no character camera stays active. Returns the owner's
        /// result, false when the character could not be deleted.
        /// </summary>
        public bool DeleteCharacter(string name)
        {
            SetCamera(GetDefaultCamera());
            return _Character.DeleteCharacter(name, gobj =>
            {
                Destroy(gobj);
            }, 2);
        }

        protected bool CmdFunc_DeleteAllCharacter()
        {
            DeleteAllCharacter();
            return true;
        }

        /// <summary>
        /// Switches to the default camera only when stage_0's cam_bc exists, which avoids the error
        /// GetDefaultCamera logs when there is no stage.
        /// </summary>
        public void DeleteAllCharacter()
        {
            if (GameObject.Find("stage_0(Clone)/cam_bc") != null)
            {
                SetCamera(GetDefaultCamera());
            }
            
            _Character.DeleteAllCharacter(go =>
            {
                Destroy(go);
            });
        }

        /// <summary>
        /// Places a character at a named anchor. Missing keys pass null through to the character
        /// owner.
        /// </summary>
        private bool CmdFunc_SetPosition()
        {
            string name;
            jsonCmd.TryGetString("name", out name);

            string pos;
            jsonCmd.TryGetString("pos", out pos);

            _Character.SetCharacterPosition(name, pos);

            return true;
        }

        /// <summary>
        /// Creates or reuses an anchor named by joining the six numbers with no separator. Example:
        /// position (1,0,2) with an identity rotation gives "102000". The anchor is parented to the
        /// stage, so a stage must be loaded.
        /// </summary>
        protected string MakePosition(Vector3 pos, Quaternion rot)
        {
            var castPos = pos;
            var castRot = rot;

            string posName = string.Concat(castPos.x, castPos.y, castPos.z,
                castRot.eulerAngles.x, castRot.eulerAngles.y, castRot.eulerAngles.z);
            if (!positionDic.ContainsKey(posName))
            {
                var go = new GameObject(posName);
                go.transform.parent = stage.transform;
                go.transform.position = castPos;
                go.transform.rotation = castRot;
                go.transform.localScale = Vector3.one;
                positionDic.Add(posName, go.transform);
            }
            return posName;
        }

        /// <summary>
        /// Moves an attached character to an anchor over a number of frames. The target is either
        /// the "pos" name or a "trans" object whose missing pos or rot default to zero and
        /// identity. It returns false with a waitFunc that holds until ADVMovePos2 stops moving.
        /// </summary>
        private bool CmdFunc_MovePosition()
        {
            string name;
            if (!jsonCmd.TryGetString("name", out name))
            {
                Debuglogger.Log("name is not exist");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }

            string pos = null;
            if (!jsonCmd.TryGetString("pos", out pos))
            {
                JSONObject trans;
                if (jsonCmd.TryGetObject("trans", out trans))
                {
                    // translate pos, rot to posName

                    var vPos = Vector3.zero;
                    JSONArray array;
                    if (trans.TryGetArray("pos", out array))
                    {
                        vPos = new Vector3((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                    }
                    var qRot = Quaternion.identity;
                    if (trans.TryGetArray("rot", out array))
                    {
                        qRot = Quaternion.Euler((float)array[0].Number, (float)array[1].Number, (float)array[2].Number);
                    }

                    pos = MakePosition(vPos, qRot);
                }
            }

            if (string.IsNullOrEmpty(pos))
            {
                Debuglogger.Log("pos or trans is not exist");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }

            double frameF;
            if (!jsonCmd.TryGetNumber("frame", out frameF))
            {
                Debuglogger.Log("frame is not exist");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }
            var frame = (int)frameF;

            CharModelInfo cm;
            if (!_Character.IsAttached(name) || !_Character.castDicAll.TryGetValue(name, out cm))
            {
                Debuglogger.Log(name + " is not found");
                ADVCore.GetInstance().ExecJSCallBackFalse();
                return true;
            }
            // The mover component sits on the model's parent object, not on the model itself.
            var movepos = cm.go.transform.parent.gameObject.GetComponent<ADVMovePos2>();
            movepos.Set(pos, frame);
            ADVCore.GetInstance().waitFunc = () => { return movepos.IsMoving(); };
            return false;
        }

        /// <summary>
        /// Looks up a system button under Canvas/Panel during secret time and under Canvas/Anchor
        /// otherwise. When found, it also activates the SystemBase container. A missing Canvas or
        /// child throws inside the try, and the method returns null.
        /// </summary>
        Button GetButton(string name)
        {
            if (IsSecretTime())
            {
                try
                {
                    Button button_1 = GameObject.Find("Canvas").transform.FindChild("Panel").FindChild(name).transform.GetComponent<Button>();
                    if (button_1 != null)
                        GameObject.Find("Canvas").transform.FindChild("Panel/EventSystemIcons/SystemBase").gameObject.SetActive(true);
                    return button_1;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                try
                {
                    Button button_2 = GameObject.Find("Canvas").transform.FindChild("Anchor").transform.FindChild(name).transform.GetComponent<Button>();
                    if (button_2 != null)
                        GameObject.Find("Canvas").transform.FindChild("Anchor/EventSystemIcons/SystemBase").gameObject.SetActive(true);
                    return button_2;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private Button GetSkipButton()
        {
            return GetButton("EventSystemIcons/SystemBase/Button_Skip");
        }

        /// <summary>
        /// Only one of the auto and pause buttons is visible. With chat open it hides auto and
        /// returns pause; otherwise it hides pause and returns auto. Callers therefore get
        /// whichever button fits the current chat state.
        /// </summary>
        private Button GetAutoButton()
        {
            var ret = GetButton("EventSystemIcons/SystemBase/Button_Auto");
            var pause = GetButton("EventSystemIcons/SystemBase/Button_Pause");
            if (ActIsChatOpen())
            {
                if (ret != null)
                {
                    ret.gameObject.SetActive(false);
                }
                return pause;
            }
            else
            {
                if (pause != null)
                {
                    pause.gameObject.SetActive(false);
                }
                return ret;
            }
        }

        private Button GetAllSkipButton()
        {
            return GetButton("EventSystemIcons/AllSkipButton");
        }

        private Button GetBackButton()
        {
            return GetButton("EventSystemIcons/BackButton");
        }

        private Button GetCameraButton()
        {
            return GetButton("EventSystemIcons/SystemBase/Button_Camera");
        }

        private Button GetWindowButton()
        {
            return GetButton("EventSystemIcons/SystemBase/Button_Window");
        }

        private bool IsOpenLog()
        {
            return this.logWindow != null && logWindow.IsOpen();
        }

        public void DrawFeelingAnimation()
        {
            this.touchCommand.DrawFeelingAnimation();
        }

        public void DrawLove2UpAnimation(int trinaryindex, int oldlevel, int oldexp, int newexp)
        {
            StartCoroutine(DrawLove2UpAnimationImpl(trinaryindex, oldlevel, oldexp, newexp));
        }

        /// <summary>
        /// Plays the affection gauge. It waits for the dialog's start hook, then steps the gain
        /// across about 120 frames at a temporary 60 fps, raising the level whenever progress
        /// reaches 1. Afterwards, on a level-up, it shows each non-empty reward batch, then clears
        /// gotItems and lets the script resume.
        /// </summary>
        private IEnumerator DrawLove2UpAnimationImpl(int trinaryindex, int oldlevel, int oldexp, int newexp)
        {
            PlaySeTag("favo1");

            bool started = false;
            CommonWindow.Dialog dlg = BaseScene.GetBaseScene().AddModalWindow<CommonWindow.Dialog>();
            dlg.Make(CommonWindow.Dialog.Kind.Nothing, "UI/Dialog_Favorability", null, string.Empty, null, null);
            dlg.SetSortOrder(16);
            dlg.SetEnableHardButton(false);
            dlg.OnStartHook = () =>
            {
                // The loop stops one short of charaName.Count, so the last entry in that list is
                // never toggled here.
                for (int i = 0; i < BromideMenu.charaName.Count - 1; i++)
                {
                    dlg.GetPanel("Panel").FindChild(BromideMenu.charaName[i]).gameObject.SetActive(i == trinaryindex);
                }
                BaseScene.SetText(dlg.GetPanel("Panel").FindChild("Gauge/Point_Text"), "+0");
                dlg.GetPanel("Panel").FindChild("Heart_Group").gameObject.SetActive(true);
                started = true;
            };
            while (!started)
                yield return null;

            PlaySeTag("favo2");

            int lv = oldlevel;
            float exp = oldexp;
            int got = newexp - oldexp;
            {
                dlg.GetPanel("Panel").FindChild("LvUP").gameObject.SetActive(false);
                bool levelup = false;

                BaseScene.SetText(dlg.GetPanel("Panel").FindChild("Lv"), lv.ToString());
                int fpsbak = Application.targetFrameRate;
                Application.targetFrameRate = 60;
                // The step is the gain divided by 120, clamped to at least 1. Example: a gain of
                // 300 steps by 2.5 over 121 frames; a gain of 50 steps by 1 over 51 frames.
                float perStep = Mathf.Clamp((float)(newexp - oldexp) / 120.0f, 1.0f, 100000.0f);
                for (float i = 0; i <= newexp - oldexp; i += perStep)
                {
                    BaseScene.SetText(dlg.GetPanel("Panel").FindChild("Gauge/Point_Text"), string.Format("+{0}", (int)i));

                    // Progress is measured before exp moves on. When it reaches 1 the level goes
                    // up and the bar resets to empty for this frame.
                    float prog = CommonWindow.ProfileWindow.levelProgress(lv, (int)exp);
                    exp += perStep;
                    if (prog >= 1.0f)
                    {
                        lv++;
                        prog = 0.0f;
                        dlg.GetPanel("Panel").FindChild("LvUP").gameObject.SetActive(true);
                        BaseScene.SetText(dlg.GetPanel("Panel").FindChild("Lv"), lv.ToString());
                        levelup = true;
                    }

                    // The gauge is 324 units at full progress, so a progress of 0.5 gives a width
                    // of 162.
                    float dw = 324.0f * prog;
                    dlg.GetPanel("Panel").FindChild("Gauge/Gauge").GetComponent<RectTransform>().sizeDelta = new Vector2(dw, 19.0f);
                    yield return null;
                }
                BaseScene.SetText(dlg.GetPanel("Panel").FindChild("Gauge/Point_Text"), string.Format("+{0}", got));
                // Restores the frame rate saved before the loop.
                Application.targetFrameRate = fpsbak;
                yield return new WaitForSeconds(2.5f);
                dlg.Close();
                GetCurrentScene().ClosedModalWindow();

                if (gotItems.Count() > 0)
                {
                    foreach (var gotItem in gotItems)
                    {
                        if (gotItem != null)
                        {
                            if (levelup && gotItem.Count() > 0)
                            {
                                bool close = false;
                                CommonWindow.Dialog dlg2 = BaseScene.GetBaseScene().AddModalWindow<CommonWindow.Dialog>();
                                dlg2.Make(CommonWindow.Dialog.Kind.Ok, "UI/Dialog_Favorability_Reward", null, null, "favo3", null);
                                dlg2.SetSortOrder(8);
                                dlg2.OnStartHook = () =>
                                {
                                    Transform content = dlg2.GetPanel("Panel").FindChild("ItemList_PRESENT/Scroll View/Viewport/Content");
                                    foreach (var reward in gotItem)
                                    {
                                        // Flag-type rewards change counters only and have no icon,
                                        // so they are left out of the reward list.
                                        if (reward.RewardType != RewardType.CharacterFlagAdd
                                                && reward.RewardType != RewardType.CharacterFlagSet
                                                && reward.RewardType != RewardType.PlayerFlagAdd
                                                && reward.RewardType != RewardType.PlayerFlagSet)
                                        {
                                            GameObject obj = (GameObject)(Instantiate(Resources.Load<GameObject>("UI/LoginBonus/RewardContentHeart")));
                                            RewardContent setCtrl = obj.GetComponent<RewardContent>();

                                            setCtrl.Setup(reward, reward.Value.Value, false, null);

                                            obj.transform.SetParent(content, false);
                                        }
                                    }
                                };
                                dlg2.OnCloseWindow = () =>
                                {
                                    PlaySeTag("Cancel");
                                    close = true;
                                };

                                // The coroutine blocks until the player closes this reward dialog,
                                // so batches appear one after another.
                                while (!close)
                                    yield return null;
                                GetCurrentScene().ClosedModalWindow();
                            }
                        }
                    }
                }
                gotItems.Clear();
                pauseScript = false;
            }
        }

        /// <summary>
        /// Returns true only when a modal window is open and clickPermitDialog is off. While a
        /// choice is waiting outside chat mode, touches below y 640 are let through to the choice
        /// buttons.
        /// </summary>
        private bool IsDisableTouch(Vector3 pos)
        {
            // 選択肢上では`この場合は通常通りのタッチ判定に任せる
            if (scenarioExecutor != null && scenarioExecutor.IsSelectWaiting() && !ActIsChatMode() && pos.y < 640.0f)
            {
                return false;
            }
            // 本来のモーダルウィンドウのチェックと同じ
            if (GetInstance().HasModalWindow() && !clickPermitDialog)
            {
                return true;
            }
            // VN側で画面全体で受けているタッチイベントは遮断しない
            return false;
        }

        /// <summary>
        /// Handles a tap by priority. A hit on a character's collider ends the click wait. Failing
        /// that, a chat waiting to close takes the tap; failing that, a pending click wait
        /// advances, except in Auto mode.
        /// </summary>
        private void OnClickScreen(GameObject selectedObject, Vector3 pos, Vector3 rawPos)
        {
            if (scenarioExecutor == null)
            {
                return;
            }

            if (IsIgnoreButton())
            {
                return;
            }

            if (Character.CollisionCheck(rawPos, (obj, collisionName, clickPos) => { return this.touchCommand.OnTouch(obj, collisionName, clickPos); }, null))
            {
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByClick);
                this.clickWaitCommand.Cancel();
                return;
            }

            if (this.chatCommand.IsCloseWaiting())
            {
                this.chatCommand.OnClick(selectedObject, pos);
                return;
            }

            if (this.clickWaitCommand.IsWaiting() && textPlayMode != TextPlayMode.Auto)
            {
                this.clickWaitCommand.Click();
                return;
            }
        }

        /// <summary>
        /// Handles a flick by priority. The log window drag comes first, then an open log swallows
        /// it, then chat mode gets it, then a character hit ends the wait.
        /// </summary>
        private void OnFlickScreen(Vector3 deltaPos, Vector3 pos)
        {
            if (scenarioExecutor == null) return;

            if (MyApplication.Instance.IsStoppingInput)
                return;

            if (this.logWindow != null)
            {
                if (this.logWindow.MoveDiffWindowXPosition(deltaPos.x))
                {
                    return;
                }
            }

            // Systemログモードのときはキャラのタップ判定をしない
            if (IsOpenLog())
            {
                return;
            }

            if (chatCommand.IsChatMode())
            {
                this.chatCommand.OnFlick(deltaPos, pos);
                return;
            }

            if (Character.CollisionCheck(pos, (obj, collisionName, clickPos) => { return this.touchCommand.OnFlick(obj, collisionName, clickPos); }, null))
            {
                this.fingerMotion.EndFlick();
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByClick);
                this.clickWaitCommand.Cancel();
                return;
            }
            if (this.touchCommand.IsTouchMode())
            {
                return;
            }
            if (!IsScenarioScene())
            {
                return; // ビジュアルノベル以外ではここで処理しない
            }
        }

        /// <summary>
        /// Looks up limits for the current background name and falls back to the "default" entry.
        /// </summary>
        private KeyValuePair<Vector2, Vector2> GetScrollLimits()
        {
            string currentBackgroundName = GetBackgroundName();

            if (scrollLimits.ContainsKey(currentBackgroundName))
            {
                return scrollLimits.CheckedAt(currentBackgroundName);
            }
            else
            {
                return scrollLimits.CheckedAt("default");
            }
        }

        public bool IsScenarioScene()
        {
            return MyApplication.GetCurrentSceneName() == "Scenario";
        }

        public bool IsHomeScene()
        {
            return MyApplication.GetCurrentSceneName() == "Home";
        }

        public bool IsSpiritualScene()
        {
            return MyApplication.GetCurrentSceneName() == "Spiritual";
        }

        /// <summary>
        /// Handles the hardware back key. Outside Home, if the tutorial is past step 9, or a gacha
        /// performance runs, or the player came from the anime scene, a pending HardButtonAction
        /// wins, and an open main menu swallows the key. Otherwise the on-screen back button is
        /// used, then all-skip, then the no-exit notice.
        /// </summary>
        public void onClickSystemBackButton()
        {
            if (isFadeOut)
            {
                return;
            }

            if (GameObject.Find("SceneBehaviour").GetComponent<HomeSceneBehaviour>() == null)
            {
                var tutorial_step = MenuControlFlags.Get(MenuControlFlags.Type.tutorial_flag);

                Debuglogger.Log("###################EXEC ADVcmds 1 / " + tutorial_step + "/" + GachaSceneBehaviour.nowPerformance);
                if (tutorial_step > 9 || GachaSceneBehaviour.nowPerformance != false || WatchAnimeSceneBehaviour.isFromAnime)
                {
                    Debuglogger.Log("###################EXEC ADVcmds 2");
                    if (MainMenuWindow.isMainmenuOpen == true)
                    {
                        return;
                    }
                    if (BaseScene.HardButtonAction != null)
                    {
                        Debuglogger.Log("###################EXEC ADVcmds 3");
                        var act = BaseScene.HardButtonAction;
                        // The action is cleared before it runs, so it fires only once even if it
                        // raises another back event.
                        BaseScene.HardButtonAction = null;
                        act();
                        return;
                    }
                }
            }
            Button backButton = GetBackButton();
            if (backButton != null && backButton.gameObject.activeSelf)
            {
                OnClickBackButton();
            }
            else
            {
                Button skipButton = GetAllSkipButton();
                if (skipButton != null && skipButton.gameObject.activeSelf)
                {
                    OnClickAllSkipButton();
                }
                else
                {
                    onClickNoBack();
                }
            }
        }

        /// <summary>
        /// Re-binds each system button that exists. RemoveAllListeners first means repeated calls,
        /// which many handlers make, never stack duplicate handlers.
        /// </summary>
        private void SetButtonImage()
        {
            {
                Button button = GetSkipButton();
                if (button != null)
                {
                    //Button_Skip
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickSkipButton);
                }
            }
            {
                Button button = GetAutoButton();
                if (button != null)
                {
                    //Button_Auto
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickAutoButton);
                }
            }
            {
                Button button = GetBackButton();
                if (button != null)
                {
                    //Button_Back
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickBackButton);
                }
            }
            {
                Button button = GetAllSkipButton();
                if (button != null)
                {
                    //Button_AllSkip
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickAllSkipButton);
                }
            }
            {
                Button button = GetCameraButton();
                if (button != null)
                {
                    //Button_Camera
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickCameraButton);
                }
            }
            {
                Button button = GetWindowButton();
                if (button != null)
                {
                    //Button_Window
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(OnClickWindowButton);
                }
            }
        }

        /// <summary>
        /// Chooses the default text mode. Chat mode gives Limit. An explicit AutoOff or AutoOn play
        /// mode gives Tap or Limit. A tag containing "himegoto" gives Limit. Otherwise the
        /// "Scenario" scene gives Tap and every other scene gives Limit.
        /// </summary>
        private TextPlayMode GetDefaultTextMode()
        {
            if (chatCommand.IsChatMode())
            {
                //Chatモードの場合はValueを無視して通常時は常にLimit決め打ち
                return TextPlayMode.Limit;
            }
            // 現在の状態を読み取ってデフォルト値を設定する
            if (currentPlayMode != CurrentPlayMode.Default)
            {
                switch (currentPlayMode)
                {
                    case CurrentPlayMode.AutoOff:
                        return TextPlayMode.Tap;
                    case CurrentPlayMode.AutoOn:
                        return TextPlayMode.Limit;
                    default:
                        break;
                }
            }

            if (IsHimegoto())
            {
                return TextPlayMode.Limit;
            }

            return IsScenarioScene() ? TextPlayMode.Tap : TextPlayMode.Limit;
        }

        /// <summary>
        /// Fetches the battle effect bundle in the background and finishes once the loader's
        /// callback has fired.
        /// </summary>
        private IEnumerator loadBattleEffect()
        {
            bool done = false;
            yield return AssetBundleManager.AsyncLoadFileFromServer("battle_battleeffect.unity3d", (o, e) =>
            {
                done = true;
            });
            while (!done)
                yield return null;
        }

        /// <summary>
        /// Per-run setup, run from Start and again from StartPreEventAfter. Only the "Scenario"
        /// scene gets a LogWindow. It wires the touch handlers, picks the starting text mode and
        /// restores the system flash variables to their defaults.
        /// </summary>
        private void Initialize()
        {
            isFadeOut = false;
            if (!AssetLoader.IsSimurationMode())
                StartCoroutine(this.loadBattleEffect());
            if (IsScenarioScene())
            {
                this.logWindow = GetCurrentScene().gameObject.AddComponent<LogWindow>();
                this.logWindow.SetAnimationEvent(OnStartOpenLog, OnStartCloseLog);
            }
            this.fingerMotion.SetOnClick(this.OnClickScreen);
            this.fingerMotion.SetIsDisableTouch(this.IsDisableTouch);
            this.fingerMotion.SetOnFlick(this.OnFlickScreen);
            this.textPlayMode = GetDefaultTextMode();
            resetSystemFlashVars();
        }

        protected virtual void OnStart()
        {

        }

        /// <summary>
        /// Claims the hardware back key for this component before the subclass hook runs.
        /// </summary>
        public void Start()
        {
            BaseScene.GetBaseScene().SetBackButtonCallback(this.onClickSystemBackButton, true);
            ADVCmds.isADVHardButtonActive = true;
            this.Initialize();
            OnStart();
        }

        protected virtual void OnUpdate()
        {

        }

        /// <summary>
        /// Ticks everything each frame in a fixed order: input first, then the command objects,
        /// then the executor. Scenario end is delayed while GameServer is busy and tried again on a
        /// later frame.
        /// </summary>
        public void Update()
        {
            if (this.fullWindowMode)
            {
                if (Input.GetMouseButton(0))
                {
                    this.resetFullWindowMode();
                }
                // Full-window mode freezes the whole turn; any mouse press restores the UI first.
                return; // フルウィンドウモード中はターンを止める
            }

            this.fingerMotion.Update();
            this.waitCommand.Update();
            this.cameraFocusCommand.Update();
            this.stageRotateCommand.Update();
            this.stillRotateCommand.Update();
            this.scrollStageCommand.Update();
            this.stillScrollStageCommand.Update();
            this.quakeCommand.Update();
            this.chatCommand.Update();
            this._Character.Update(this.camDic, this.IsScenarioScene());
            this.touchCommand.Update();
            this.contrastCommand.Update();
            this.outCommand.Update();
            this.callOverCharacterCommand.Update();
            // The click wait does not tick while the log is open, so auto-advance pauses behind
            // the log.
            if (!IsOpenLog())
            {
                this.clickWaitCommand.Update();
            }
            this.comeOnStageCommand.Update();
            this.moveCameraCommand.Update();
            this.moveCharaCommand.Update();

            if (scenarioExecutor != null)
            {
                scenarioExecutor.OnUpdate();
                // OnUpdate can end with StopScenarioExecutor, so the field is checked again before
                // it is used.
                if (scenarioExecutor == null)
                {
                    return;
                }
                if (scenarioExecutor.IsScenarioFinished())
                {
                    if (GameServer.Instance.busy())
                        return;
                    OnEndScenario();
                }
                else if (scenarioExecutor.IsScenarioDestroy())
                {
                    if (GameServer.Instance.busy())
                        return;
                    OnEndScenario(false);
                }
            }

            if (idleWaiter != null)
            {
                idleWaiter.Update();
            }

            if (startButtonAnimation != null)
            {
                startButtonAnimation.Update(Time.deltaTime);
            }

            OnUpdate();
        }

        /// <summary>
        /// Returns true while the full-screen fader runs, after a full fade-out, with the log open,
        /// or while the app stops input.
        /// </summary>
        private bool IsIgnoreButton()
        {
            if (fadeAllCtrl.IsExec(-1))
            {
                return true; // フェードアウト中はボタンを無効化する
            }

            // シナリオ実行状態でなければタップを無視する
            return isFadeOut || IsOpenLog() || MyApplication.Instance.IsStoppingInput;
        }
        /// <summary>
        /// Toggles skip. Starting skip also clicks through the current wait and starts closing any
        /// open script dialog. Ending skip stops that coroutine and goes back to the default text
        /// mode.
        /// </summary>
        private void OnClickSkipButton()
        {
            if (IsIgnoreButton())
            {
                return;
            }

            if (nowSkipButtonStatus == true)
            {
                PlaySeTag("SkipButton");

                if (dskipcoroutine != null)
                    StopCoroutine(dskipcoroutine);

                EndSkip();
            }
            else
            {
                PlaySeTag("SkipButton");
                StartSkip();
                clickWaitCommand.Click();
                if (ADVCmds.dialog != null)
                    dskipcoroutine = StartCoroutine(skipDialog(ADVCmds.dialog, false));
                GetCurrentScene().ClosedModalWindow();
            }
        }

        /// <summary>
        /// Cycles the auto state. Tap becomes Limit with AutoOn; Limit becomes Tap with AutoOff.
        /// Starting auto also lets an open dialog close itself after its delay, while stopping auto
        /// cancels that. tapModeBak keeps the result, so a choice returns to it.
        /// </summary>
        private void OnClickAutoButton()
        {
            if (IsIgnoreButton())
            {
                return;
            }
            PlaySeTag("AutoButton");
            if (textPlayMode == TextPlayMode.Auto)
            {
                // Auto
                currentPlayMode = currentPlayMode == CurrentPlayMode.AutoOn ? CurrentPlayMode.AutoOn : CurrentPlayMode.AutoOff;
            }
            else if (textPlayMode == TextPlayMode.Limit)
            {
                // Limit
                textPlayMode = TextPlayMode.Tap;
                currentPlayMode = CurrentPlayMode.AutoOff;

                if (dskipcoroutine != null)
                    StopCoroutine(dskipcoroutine);
            }
            else
            {
                // Tap
                textPlayMode = TextPlayMode.Limit;
                currentPlayMode = CurrentPlayMode.AutoOn;
                setSkipButtonAnimation(false);

                // ダイアログが出てたら自動で移動する
                if (ADVCmds.dialog != null)
                    dskipcoroutine = StartCoroutine(skipDialog(ADVCmds.dialog, true));
            }
            tapModeBak = textPlayMode;
            setAutoButtonAnimation(true);
        }

        /// <summary>
        /// Shows or hides the auto/pause button and lights its "active" child to match
        /// currentPlayMode. RealshopEventDisplay forces it hidden.
        /// </summary>
        private void setAutoButtonAnimation(bool active)
        {
            if (Constants.Instance.RealshopEventDisplay)
            {
                active = false;
            }
            Button button = GetAutoButton();
            if (button != null)
            {
                //Button_Auto
                button.gameObject.SetActive(active);
                if (ActIsChatOpen())
                {
                    button.transform.FindChild("Button_PauseActive").gameObject.SetActive(currentPlayMode == CurrentPlayMode.AutoOff);
                }
                else
                {
                    button.transform.FindChild("Button_AutoActive").gameObject.SetActive(currentPlayMode == CurrentPlayMode.AutoOn);
                }
            }
        }

        /// <summary>
        /// Confirms an all-skip. OK advances tutorial progress from 1 to 2, fades out music and
        /// voice over 60 frames, and ends the scenario as finished, so Finish is posted with the
        /// collected state.
        /// </summary>
        private void OnClickAllSkipButton()
        {
            if (IsIgnoreButton())
            {
                return;
            }

            CommonWindow.Dialog dialog = gameObject.AddComponent<CommonWindow.Dialog>();
            dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "Dialog_Information", string.Empty, "物語をスキップして先へ進みます。\n<color=red>この物語を開始してからゲットした全ての報酬はキャンセルされます。\nよろしいですか？</color>", "DialogOpen", null);
            dialog.SetOkEvent(() =>
            {
                if (Belririx.Tutorial.InProgress() == 1)
                    MyApplication.Instance.SetTutorialProgress(2);
                PlaySeTag("SuperOk");
                ActStopBgm(60);
                ActStopVoice(60);
                OnEndScenario(true);
            });
            dialog.SetCancelEvent(() =>
            {
                PlaySeTag("Cancel");
            });
            dialog.SetSortOrder(16);
        }

        /// <summary>
        /// Used only in the "Scenario" scene when neither the back nor the all-skip button is
        /// showing. It holds the executor on a dialog wait until the notice is closed.
        /// </summary>
        private void onClickNoBack()
        {
            if (!IsScenarioScene())
                return;

            if (IsIgnoreButton())
            {
                return;
            }

            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByDialog);
            PlaySeTag("DialogOpen");
            CommonWindow.Dialog dialog = gameObject.AddComponent<CommonWindow.Dialog>();
            dialog.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", string.Empty, "このエピソードでは\n途中終了はできません。", "DialogOpen", null);
            dialog.SetOkEvent(() =>
            {
                PlaySeTag("Cancel");
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
            });
            dialog.SetSortOrder(16);
        }

        /// <summary>
        /// Confirms leaving the story. It returns early during a fader or dialog wait, and
        /// otherwise holds the executor on a dialog wait until OK or cancel.
        /// </summary>
        private void OnClickBackButton()
        {
            if (scenarioExecutor.IsWaiting(ScenarioExecutor.WaitKind.ByFader))
                return;

            if (scenarioExecutor.IsWaiting(ScenarioExecutor.WaitKind.ByDialog))
                return;

            if (IsIgnoreButton())
            {
                return;
            }

            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByDialog);

            // The completion flag is read and then cleared before the dialog opens, so a later
            // OnEndScenario starts from "0".
            bool scenario_completed = GetFlashVariable("$scenario_completed$", "0") != "0";
            ActStoreFlashVariable("$scenario_completed$", "0");

            // Home-story modes cancel the executor's exit, reset the command state and run the
            // home end routine before changing scene. Other modes only report tutorial completion
            // when the flag was set.
            if (IsHimegoto() || IsMinidate())
            {
                CommonWindow.Dialog dialog = gameObject.AddComponent<CommonWindow.Dialog>();
                dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "Dialog_Information", string.Empty, "この物語を中断して、\nリスト画面に戻ります。\n<color=red>開始してからゲットした全ての報酬はキャンセルされますが、よろしいですか？</color>", "DialogOpen", null);
                dialog.SetOkEvent(() =>
                {
                    PlaySeTag("SuperOk");
                    ActStopBgm(60);
                    ActStopVoice(60);
                    if (isShowCamera)
                    {
                        SetCamera(roomCameraList[0]);
                    }
                    GetCurrentScene().ClosedModalWindow();
                    scenarioExecutor.CancelExit();
                    Reset();
                    OnEndHomeStoryScript();
                    if (!IsScenarioScene())
                        ScenarioSelector.CallScenarioEndEvent();
                    ScenarioSelector.ChangeScene(() => { });
                    GetCurrentScene().ClosedModalWindow();

                });
                dialog.SetCancelEvent(() =>
                {
                    PlaySeTag("Cancel");
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
                });
                dialog.SetSortOrder(16);
            }
            else
            {
                CommonWindow.Dialog dialog = gameObject.AddComponent<CommonWindow.Dialog>();
                {
                    dialog.Make(CommonWindow.Dialog.Kind.OkCancel, "Dialog_Information", string.Empty, "この物語を中断して、\nリスト画面に戻ります。\n<color=red>開始してからゲットした全ての報酬はキャンセルされますが、よろしいですか？</color>", "DialogOpen", null);
                    dialog.SetOkEvent(() =>
                    {
                        PlaySeTag("SuperOk");
                        ActStopBgm(60);
                        ActStopVoice(60);
                        if (isShowCamera)
                        {
                            SetCamera(roomCameraList[0]);
                        }
                        if (scenario_completed)
                            Belririx.Tutorial.Instance.ScenarioEnd(currentScenarioTag, false);
                        ScenarioSelector.ChangeScene(() => { });
                        GetCurrentScene().ClosedModalWindow();
                    });
                    dialog.SetCancelEvent(() =>
                    {
                        PlaySeTag("Cancel");
                        scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
                    });
                    dialog.SetSortOrder(16);
                }
            }
        }

        /// <summary>
        /// Enters full-window mode by hiding chat, selection, balloon, log, dialog and system
        /// buttons. It keeps what each was showing, which resetFullWindowMode later restores.
        /// </summary>
        private void OnClickWindowButton()
        {
            if (IsIgnoreButton())
            {
                return;
            }

            if (!this.fullWindowMode)
            {
                this.fullWindowMode = true;
                this.chatShown = this.chatCommand.Show(false);
                this.selectItemShown = this.selectItemCommand.Show(false);
                this.selectWindowShown = this.selectCommand.Show(false);
                this.serifBalloonShown = this.textCommand.Show(false);
                this.logWindowShown = this.logWindow != null && this.logWindow.Show(false);
                if (dialog != null)
                {
                    dialog.setActive(false);
                }
                GetAutoButton().transform.parent.GetComponent<Image>().enabled = false;
                List<Button> list = ButtonList();
                for (int i = 0; i < list.Count(); i++)
                {
                    // Saves state by position in ButtonList, so the restore needs the same buttons
                    // in the same order.
                    buttonStatus[i] = list[i].gameObject.activeSelf;
                    list[i].gameObject.SetActive(false);
                }
            }
        }

        private void resetFullWindowMode()
        {
            this.fullWindowMode = false;
            GetAutoButton().transform.parent.GetComponent<Image>().enabled = true;
            List<Button> list = ButtonList();
            for (int i = 0; i < list.Count(); i++)
            {
                list[i].gameObject.SetActive(buttonStatus[i]);
            }

            this.chatCommand.Show(chatShown);
            this.selectItemCommand.Show(selectItemShown);
            this.selectCommand.Show(selectWindowShown);
            this.textCommand.Show(serifBalloonShown);
            if (this.logWindow != null)
            {
                this.logWindow.Show(logWindowShown);
            }
            if (dialog != null)
            {
                dialog.setActive(true);
            }
        }

        /// <summary>
        /// Steps to the next available room camera and wraps to the default camera at index 0. The
        /// list is rebuilt on each press. Example: owning cameras with Param2 "2" and "3" gives
        /// [0,1,2]; presses show 2/3, then 3/3, then 1/3.
        /// </summary>
        private void OnClickCameraButton()
        {
            if (IsIgnoreButton())
            {
                return;
            }
            List<int> camIndexes = himegotoCameraSetUp();

            // With one entry only, the default camera, there is nothing to cycle, so the cancel
            // sound plays.
            if (camIndexes.Count < 2)
            {
                PlaySeTag("Cancel");
                return;
            }
            PlaySeTag("CamButton");
            currentRoomCameraIndex++;
            if (currentRoomCameraIndex >= camIndexes.Count)
            {
                currentRoomCameraIndex = 0;
            }

            if (currentRoomCameraIndex == 0)
            {
                SetCamera(GetDefaultCamera());
            }
            else
            {
                SetCamera(roomCameraList[camIndexes[currentRoomCameraIndex]]);
            }

            string camNoText = string.Format("{0}/{1}", currentRoomCameraIndex + 1, camIndexes.Count);
            GetCameraButton().transform.FindChild("CameraNoBase/Text").GetComponent<Text>().text = camNoText;
        }

        /// <summary>
        /// Allows null, which leaves no camera enabled.
        /// </summary>
        private void SetCamera(Camera camera)
        {
            if (currentCamera != null)
            {
                currentCamera.enabled = false;
            }
            currentCamera = camera;
            if (camera != null)
            {
                currentCamera.enabled = true;
            }
        }

        /// <summary>
        /// Looks up the camera by a fixed hierarchy path and logs an error when no stage_0 clone
        /// exists.
        /// </summary>
        private Camera GetDefaultCamera()
        {
            GameObject obj = GameObject.Find("stage_0(Clone)/cam_bc");
            if (obj != null)
            {
                return obj.GetComponent<Camera>();
            }
            else
            {
                Debuglogger.LogError("stage_0(Clone)/cam_bc が見つかりません。");
                return null;
            }
        }

        public bool IsSkipping()
        {
            return textPlayMode == TextPlayMode.Skip;
        }

        private bool IsAutoPlaying()
        {
            return textPlayMode == TextPlayMode.Auto;
        }

        private bool IsLimitPlaying()
        {
            return textPlayMode == TextPlayMode.Limit;
        }

        /// <summary>
        /// Skip clears auto: the play mode becomes AutoOff and the auto highlight is refreshed to
        /// match.
        /// </summary>
        private void StartSkip()
        {
            textPlayMode = TextPlayMode.Skip;
            tapModeBak = textPlayMode;
            setSkipButtonAnimation(true);
            currentPlayMode = CurrentPlayMode.AutoOff;
            setAutoButtonAnimation(true);
        }

        /// <summary>
        /// Leaves skip by re-deriving the text mode from GetDefaultTextMode and clearing the skip
        /// highlight.
        /// </summary>
        private void EndSkip()
        {
            textPlayMode = GetDefaultTextMode();
            tapModeBak = textPlayMode;
            setSkipButtonAnimation(false);
        }

        private void setSkipButtonAnimation(bool tf)
        {
            nowSkipButtonStatus = tf;
            Button button = GetSkipButton();
            if (button != null)
            {
                button.transform.Find("Button_SkipActive").gameObject.SetActive(tf);
            }
        }

        /// <summary>
        /// Passed to Talk as a callback. It re-applies the skip and auto visibility choices,
        /// records whether the window button was active, and then forces it on.
        /// </summary>
        private void EnableSkipAutoButton()
        {
            Button button = GetSkipButton();
            if (button != null)
            {
                button.gameObject.SetActive(!Constants.Instance.RealshopEventDisplay ? showSkipButton : false);
            }
            setAutoButtonAnimation(showAutoButton);

            if (GetWindowButton() != null)
            {
                isWindowButtonActive = GetWindowButton().isActiveAndEnabled;
                GetWindowButton().gameObject.SetActive(true);
            }
        }

        private void ShowSkipButton(bool enable)
        {
            if (Constants.Instance.RealshopEventDisplay)
            {
                enable = false;
            }
            Button button = GetSkipButton();
            if (button != null)
            {
                button.gameObject.SetActive(enable);
            }
        }

        private void ShowWindowButton(bool enable)
        {
            Button button = GetWindowButton();
            if (button != null)
            {
                button.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Does nothing unless the camera flag is set or the tag contains "himegoto". When it does
        /// act, it rebuilds the camera list and marks isShowCamera, even when hiding the button.
        /// </summary>
        private void ShowCameraButton(bool enable)
        {
            if (cameraShowFlag || IsHimegoto())
            {
                Button button = GetCameraButton();
                if (button != null)
                {
                    button.gameObject.SetActive(enable);

                    himegotoCameraSetting();
                    isShowCamera = true;
                }
            }
        }

        private bool CmdFunc_Pong()
        {
            Debuglogger.Log("!!!Pong");
            return true;
        }

        /// <summary>
        /// Maps the current character's relationship to 0 to 3 for the executor. Information and
        /// tutorial scripts use 0.
        /// </summary>
        private int GetLovers()
        {
            if (IsInformation() || IsTutorial())
                return 0;
            string cid = MyApplication.Instance.GetCurrentTrinaryName(99);
            Lovers relation = MyApplication.Instance.GetCharacterStatus(cid).Lovers;
            Dictionary<Lovers, int> lovers = new Dictionary<Lovers, int> { { Lovers.Bot, 0 }, { Lovers.Friend, 1 }, { Lovers.Lover, 2 }, { Lovers.Married, 3 } };
            return lovers.CheckedAt(relation);
        }

        /// <summary>
        /// Starts the home idle loop from the "idle" array. Camera setup runs only on the first
        /// home script after a story, because isStoryPlay is cleared here.
        /// </summary>
        private bool CmdFunc_HomeScript()
        {
            this.runningOnEndScenario = false;
            this._Character.positionCommand.SetBucTable();
            if (isStoryPlay == true)
            {
                cameraSetup();
                isStoryPlay = false;
            }
            
            this._Character.LoadPoseFaceTable();
            this._Character.textCommand.SetBalloonColors(CharacterSettings.Instance.balloon_colors);
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            JSONArray array = jsonCmd.GetArray("idle");
            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();
            return true;
        }

        /// <summary>
        /// Rebuilds scroll limits from settings, storing (left, right) as horizontal and (top,
        /// bottom) as vertical.
        /// </summary>
        private void CreateScrollLimitsDictionary(JSONObject json)
        {
            scrollLimits.Clear();

            foreach (var pair in json)
            {
                string key = pair.Key;
                JSONObject limits = pair.Value.Obj;

                float left = (float)limits.GetNumber("left");
                float right = (float)limits.GetNumber("right");
                float top = (float)limits.GetNumber("top");
                float bottom = (float)limits.GetNumber("bottom");

                var horizontal = new Vector2(left, right);
                var vertical = new Vector2(top, bottom);

                scrollLimits.Add(key, new KeyValuePair<Vector2, Vector2>(horizontal, vertical));
            }
        }

        /// <summary>
        /// Needs a loaded stage with cameras. It switches to "cam_bc" and loads the camera presets
        /// from CharacterSettings.
        /// </summary>
        private void cameraSetup()
        {
            if (currentCamera == null)
            {
                Debuglogger.LogError("currentCameraが未定義のためカメラのセットアップができません");
                return;
            }
            if (camDic == null || camDic.Count == 0)
            {
                Debuglogger.LogError("camDicがセットされていなため、カメラのセットアップができません");
                return;
            }

            ActSetCamera("cam_bc");
            InitCamera(CharacterSettings.Instance.camera);
        }



        /// <summary>
        /// Starts a new buffer with the first slice of a split story, replacing any earlier buffer.
        /// </summary>
        private bool CmdFunc_StoryScriptSliced()
        {
            JSONArray array = jsonCmd.GetArray("story");
            slicedStory = array;
            return true;
        }

        /// <summary>
        /// Appends a further slice. A slice that arrives before storyScriptSliced shows error
        /// dialog 103.
        /// </summary>
        private bool CmdFunc_StoryScriptElement()
        {

            JSONArray array = jsonCmd.GetArray("story");

            if (slicedStory == null)
            {
                BaseScene.GetBaseScene().ShowErrorDialog("不正なシナリオデータです。\n<size=20>(Divide file failed)</size>", 103);
            }
            else
            {
                slicedStory.AddRange(array);
            }

            return true;
        }

        /// <summary>
        /// Starts a visual-novel story. The "story" array joins any buffered slices, so sliced
        /// [a,b], element [c] and storyScript [d] run as [a,b,c,d]. The Start API is skipped for
        /// the converter test script.
        /// </summary>
        private bool CmdFunc_StoryScript()
        {
            //ビジュアルノベルのストーリーが分割される場合の考慮
            isStoryPlay = true;

            this._Character.positionCommand.SetBucTable();
            cameraSetup();

            this._Character.LoadPoseFaceTable();
            this._Character.textCommand.SetBalloonColors(CharacterSettings.Instance.balloon_colors);
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            this.CreateScrollLimitsDictionary(CharacterSettings.Instance.scroll_limits);
            runningOnEndScenario = false;
            if (currentScriptName != "startConverterTest")
            {
                CallStartApi();
            }

            JSONArray array = jsonCmd.GetArray("story");
            if (slicedStory != null)
            {
                slicedStory.AddRange(array);
                array = slicedStory;
                slicedStory = null;
            }
            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();
            return true;
        }

        /// <summary>
        /// Replaces the executor without resetting camera, buttons or server state. A jump tag
        /// saved by ActExecuteScenario is used once and then cleared.
        /// </summary>
        private bool CmdFunc_SwitchStoryScript()
        {
            var array = jsonCmd.GetArray("story");
            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();

            if (!string.IsNullOrEmpty(switchScenarioInfo.JumpTag))
            {
                scenarioExecutor.JumpTag(switchScenarioInfo.JumpTag);
                switchScenarioInfo.JumpTag = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Like the story handler, but it first removes every character and makes no Start API
        /// call.
        /// </summary>
        private bool CmdFunc_SecretTimeScript()
        {
            isStoryPlay = true;
            this._Character.positionCommand.SetBucTable();
            cameraSetup();
            this._Character.LoadPoseFaceTable();
            this._Character.textCommand.SetBalloonColors(CharacterSettings.Instance.balloon_colors);
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            runningOnEndScenario = false;
            DeleteAllCharacter();
            JSONArray array = jsonCmd.GetArray("story");
            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();
            return true;
        }

        private bool CmdFunc_NightDefaultScript()
        {
            isStoryPlay = true;
            DeleteAllCharacter();
            this._Character.positionCommand.SetBucTable();
            cameraSetup();
            this._Character.LoadPoseFaceTable();
            this._Character.textCommand.SetBalloonColors(CharacterSettings.Instance.balloon_colors);
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            JSONArray array = jsonCmd.GetArray("story");
            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();
            return true;
        }

        /// <summary>
        /// Starts a date script: it loads selection history through CallStartApi and then runs the
        /// "story" array.
        /// </summary>
        private bool CmdFunc_DateScript()
        {
            runningOnEndScenario = false;
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            JSONArray array = jsonCmd.GetArray("story");
            CallStartApi();

            scenarioExecutor = new ScenarioExecutor(this, array, GetLovers());
            scenarioExecutor.Run();
            return true;
        }

        /// <summary>
        /// Sets the tag and buttons, loads history, and then hands over to the date handler, which
        /// reads the same "scenarioTag" and "story" keys.
        /// </summary>
        private bool CmdFunc_CostumeScript()
        {
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            CallStartApi();
            return CmdFunc_DateScript();
        }

        private JSONObject GetStartScript()
        {

            var scene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
            return (scene.GetStartScript(out noExtiScenario));
        }

        /// <summary>
        /// Fetches the next script object from the scene and hands it to ADVCore by adding it to
        /// writer2 under "data". A "switchStory" script does not replace currentScriptName, so
        /// checks such as IsSecretTime keep reflecting the mode that was started. It returns false
        /// when there is no script or no writer2.
        /// </summary>
        private bool ResponseStartScript()
        {
            JSONObject obj = GetStartScript();

            if (obj == null)
            {
                return false;
            }
            string commandName = ScriptCommand.GetCommandName(obj);
            if (commandName != "switchStory")
            {
                currentScriptName = commandName;
            }

            JSONObject writer2 = ADVCore.GetInstance().writer2;
            if (writer2 == null)
            {
                Debuglogger.LogError("ResponseStartScript:writer2 is null");
                return false;
            }
            writer2.Add("data", obj);
            isWaitingNextScript = false;
            if (noExtiScenario)
            {
                ScenarioSelector.CallScenarioEndEvent();
            }
            return true;
        }

        private bool CmdFunc_StartScript()
        {
            this.currentScenarioTag = jsonCmd.GetString("scenarioTag");
            SetButtonImage();
            ResponseStartScript();
            return true;
        }

        /// <summary>
        /// Parks command processing until ResponseStartScript delivers the next script.
        /// </summary>
        private bool CmdFunc_StartNextScript()
        {
            isWaitingNextScript = true;
            ADVCore.GetInstance().waitFunc = () => { return isWaitingNextScript; };
            return false;
        }

        /// <summary>
        /// Stores the total as a one-entry history whose Index is -1;
        /// CalculateScenarioSelectionProgress reads that entry as the total.
        /// </summary>
        public void SetTotalSelections(int numOfSelections)
        {
            SetSelectionHistory("@selections", string.Format("[{{\"Index\":-1,\"Count\":{0}}}]", numOfSelections));
        }

        /// <summary>
        /// Progress is choices seen divided by total choices, where choices seen counts the
        /// contents of every other history entry. Example: total 10 with entries of 3 and 2 gives
        /// 0.5, which is saved locally. Nothing is saved while the total is 0.
        /// </summary>
        public void CalculateScenarioSelectionProgress()
        {
            List<SelectionHistory> histories = new List<SelectionHistory>();
            int total = 0;
            int gets = 0;

            foreach (var pair in selectionHistory)
            {
                if (pair.Value.Contents[0].Index == -1)
                {
                    total = pair.Value.Contents[0].Count;
                }
                else
                {
                    gets += pair.Value.Contents.Count();
                }
            }

            if (total != 0)
            {
                MyApplication.Instance.SetScenarioSelectionProgress(currentScenarioTag, (float)gets / (float)(total));

                MyApplication.Instance.SaveLocalUserOperate();
            }
        }

        public SelectionHistory GetSelectionHistory(string tag)
        {
            if (selectionHistory.ContainsKey(tag))
            {
                return selectionHistory[tag];
            }
            else
            {
                return null;
            }
        }

        public void AddSelectionHistory(string tag, int index)
        {
            if (!selectionHistory.ContainsKey(tag))
            {
                selectionHistory.Add(tag, new SelectionHistory(index));
            }
            else
            {
                selectionHistory[tag].Add(index);
            }
        }

        /// <summary>
        /// Replaces the whole history for a tag with the parsed value.
        /// </summary>
        public void SetSelectionHistory(string tag, string value)
        {
            if (!selectionHistory.ContainsKey(tag))
            {
                selectionHistory.Add(tag, new SelectionHistory(value));
            }
            else
            {
                selectionHistory[tag] = new SelectionHistory(value);
            }
        }

        /// <summary>
        /// Combines server history into an existing entry instead of replacing it, as used by the
        /// tutorial path in CallStartApi.
        /// </summary>
        public void MergeSelectionHistory(string tag, string value)
        {
            if (!selectionHistory.ContainsKey(tag))
            {
                selectionHistory.Add(tag, new SelectionHistory(value));
            }
            else
            {
                selectionHistory[tag].Merge(value);
            }

        }

        private SelectionLogObject[] GetSelectionLogs()
        {
            return selectionHistory.Select(s => new SelectionLogObject(s.Key, s.Value.ToJson())).ToArray();
        }

        /// <summary>
        /// A new choice that costs candy is deducted from the local stock and applied to the server
        /// at once. If stock is short, only an error is logged and the Apply is still sent. Free or
        /// already-seen choices are queued for Finish instead.
        /// </summary>
        public void ActSelectResult(string serverTag, KeyValuePair<CandyEnum, int>? consumeCandy, bool already)
        {
            if (consumeCandy != null && consumeCandy.Value.Value > 0 && !already)
            {
                CandyObject targetCandy = MyApplication.Instance.GetCandyData().FindFirstOptional((c) => c.Candy.Id.Get() == (int)consumeCandy.Value.Key);
                //キャンディ残高判定
                if (targetCandy == null || targetCandy.Quantity < consumeCandy.Value.Value)
                {
                    Debuglogger.LogError("キャンディーが足りない");
                }
                else
                {
                    targetCandy.Quantity -= consumeCandy.Value.Value;
                }
                ApplyScenario(SelectionType.Sel, serverTag, "", "", (bool success) =>
                {
                    if (!success)
                    {
                        Debuglogger.LogError("サーバータグの送信に失敗。" + serverTag);
                    }
                });
            }
            else
            {
                selectionStateList.Add(new SelectionObject(SelectionType.Sel, serverTag, "", ""));
            }
        }

        public void ActSelectItemResult(string serverTag, string item)
        {
            selectionStateList.Add(new SelectionObject(SelectionType.Selitem, serverTag, item, ""));
        }

        public void ActSelectCostumeResult(string serverTag)
        {
            selectionStateList.Add(new SelectionObject(SelectionType.Selcos, serverTag, "", ""));
        }

        public void ActTouchResult(string serverTag)
        {
            selectionStateList.Add(new SelectionObject(SelectionType.Touchsel, serverTag, "", ""));
        }

        /// <summary>
        /// Returns the first touch result's tag and removes every touch entry, or returns "" when
        /// there is none.
        /// </summary>
        public string GetAndClearActTouchResult()
        {
            var found = selectionStateList.FindFirstOptional((s) => s.Type == SelectionType.Touchsel);
            if (found == null)
                return "";
            string rret = found.TagName;
            selectionStateList.RemoveAll((s) => s.Type == SelectionType.Touchsel);
            return rret;
        }

        public void ActIfResult(string serverTag)
        {
            selectionStateList.Add(new SelectionObject(SelectionType.Ifsel, serverTag, "", ""));
        }

        public void ActRandomResult(string serverTag)
        {
            selectionStateList.Add(new SelectionObject(SelectionType.Randomsel, serverTag, "", ""));
        }

        public void ActWaitFrame(int durationFrame, Action onEnd = null)
        {
            waitCommand.Act(scenarioExecutor, durationFrame, onEnd);
        }

        public void ActWaitFramePause(bool pause)
        {
            waitCommand.Pause(pause);
        }

        public void ActForceWaitEnd()
        {
            waitCommand.ForceEndWait();
            clickWaitCommand.Click();
        }

        /// <summary>
        /// Sets the fader colour while keeping its current alpha, then fades in. On the first fade
        /// in the "Scenario" scene it hides the fader and holds a fader wait instead;
        /// NotifyEndFadeIn later releases that wait.
        /// </summary>
        public void ActFadeIn(bool fadeAll, Color color, int durationFrame)
        {
            if (scenarioExecutor == null)
            {
                Debuglogger.LogError("ADVCmds.ActFadeIn scenarioExecutor is null");
                return;
            }
            uTools.uTweenCtrl fader = fadeAll ? fadeAllCtrl : fadeCtrl;
            Image image = fader.gameObject.GetComponent<Image>();
            // fadeイン前に既定の色に変更する
            image.color = new Color(color.r, color.g, color.b, image.color.a);

            if (this.isFirstFadeIn && IsScenarioScene())
            {
                //fadein前に真っ黒になる問題を回避
                this.isFirstFadeIn = false;
                image.color = new Color(image.color.r, image.color.g, image.color.b, 0);
                fader.gameObject.GetComponent<Image>().enabled = false;
                scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByFader);
                return;
            }
            Debuglogger.Log("########FADEIN-1");
            fadeCommand.ActFadeIn(scenarioExecutor, fader, durationFrame);
            if (fadeAll)
            {
                isFadeOut = false;
            }
        }

        /// <summary>
        /// Recolours and fades out. Only the full-screen fader marks isFadeOut, which then blocks
        /// buttons.
        /// </summary>
        public void ActFadeOut(bool fadeAll, Color color, int durationFrame)
        {
            uTools.uTweenCtrl fader = fadeAll ? fadeAllCtrl : fadeCtrl;
            Image image = fader.gameObject.GetComponent<Image>();
            // fadeアウト前に既定の色に変更する
            image.color = new Color(color.r, color.g, color.b, image.color.a);
            fadeCommand.ActFadeOut(scenarioExecutor, fader, durationFrame);
            if (fadeAll)
            {
                isFadeOut = true;
            }
        }

        public void ActContrast(float value, int durationFrame)
        {
            contrastCommand.Act(contrastImage, value, durationFrame, scenarioExecutor);
        }

        /// <summary>
        /// Shows a choice. answerList[0] holds the button labels and answerList[1] the text logged
        /// for each index. Tap is forced during the choice outside chat mode. Skip stops on a
        /// choice with no history or an unseen one. onSelect gets true only when the history marks
        /// the index NotSelected.
        /// </summary>
        public void ActSelect(string name, List<List<string>> answerList, List<string> needCandyList, Action<int, bool> onSelect)
        {
            tapModeBak = textPlayMode;
            if (!ActIsChatMode())
            {
                textPlayMode = TextPlayMode.Tap;
            }
            if (chatCommand.IsChatMode())
            {
                this.chatCommand.StartSelect();
            }
            var History = GetSelectionHistory(name);

            selectCommand.Act(scenarioExecutor, answerList[0], needCandyList, History, (selectedIndex) =>
            {
                textPlayMode = tapModeBak;
                if (chatCommand.IsChatMode())
                {
                    this.chatCommand.EndSelect();
                    this.chatCommand.AddMyText(answerList[1][selectedIndex], logWindow);
                }
                else if (!IsHomeScene() && !Constants.Instance.RealshopEventDisplay)
                {
                    this.logWindow.AddMyText(answerList[1][selectedIndex]);
                }
                if (!selectCommand.isSkipped)
                {
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.BySelect);
                    if (History == null)
                    {
                        if (IsSkipping())
                            EndSkip();
                    }
                    else
                    {
                        if (History.Check(selectedIndex) == SelectionHistory.Status.Unknown && IsSkipping())
                            EndSkip();
                    }
                }


                // With no history, already stays true, so onSelect receives false.
                bool already = true;
                if (History != null)
                {
                    already = History.Check(selectedIndex) == SelectionHistory.Status.NotSelected;
                }
                onSelect(selectedIndex, !already);
            },
            (pause) =>
            {
                ActWaitFramePause(pause);
            }, isSkipForActSelect);
        }

        /// <summary>
        /// Puts the executor into select-wait while the item picker is open. Both the pick path and
        /// the cancel path release select-wait and the BySelect wait before calling back.
        /// </summary>
        public void ActItemSelect(string cid, string filter, Action<string> onSelect, Action onCancel)
        {
            scenarioExecutor.StartSelectWait();
            if (chatCommand.IsChatMode())
            {
                this.chatCommand.StartSelect();
            }
            Action<string> selectItem = (string selectedItemName) =>
            {
                if (chatCommand.IsChatMode())
                {
                    this.chatCommand.EndSelect();
                }
                scenarioExecutor.EndSelectWait();
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.BySelect);

                onSelect(selectedItemName);
            };

            Action cancelItem = () =>
            {
                if (chatCommand.IsChatMode())
                {
                    this.chatCommand.EndSelect();
                }
                scenarioExecutor.EndSelectWait();
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.BySelect);

                onCancel();
            };

            selectItemCommand.Act(cid, filter, selectItem, cancelItem, chatCommand);
        }

        public void ActCostumeSelect(string cid, string tpo, Action<string> onSelect, Action onCancel)
        {
            scenarioExecutor.StartSelectWait();
            if (chatCommand.IsChatMode())
            {
                this.chatCommand.StartSelect();
            }
            Action<string> selectItem = (string selectedItemName) =>
            {
                if (chatCommand.IsChatMode())
                {
                    this.chatCommand.EndSelect();
                }
                scenarioExecutor.EndSelectWait();
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.BySelect);

                onSelect(selectedItemName);
            };

            Action cancelItem = () =>
            {
                if (chatCommand.IsChatMode())
                {
                    this.chatCommand.EndSelect();
                }
                scenarioExecutor.EndSelectWait();
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.BySelect);

                onCancel();
            };
            // The costume picker gets the current costume and a load callback that does nothing.
            selectCostumeCommand.Act(cid, tpo, selectItem, cancelItem, chatCommand, this._Character.GetCurrentCostume(), (costumeName, onLoaded) =>
            {
            });
        }

        public string ActGetLastSelectedText()
        {
            return selectCommand.GetLastSelectedText();
        }

        /// <summary>
        /// Ignored unless a stage camera set exists and the current camera is enabled. The command
        /// may replace currentCamera through the ref parameter.
        /// </summary>
        public void ActSetCamera(string cameraName)
        {
            if (camDic == null || camDic.Count == 0 || !currentCamera.enabled)
            {
                Debuglogger.LogError("カメラのデータが無いため、ActSetCameraが実行できません");
                return;
            }
            setCameraCommand.Act(ref currentCamera, camDic, cameraName);
        }

        public void ActInitializeChat()
        {
            this.chatCommand.ActInitialize();
            initWait = true;
        }

        /// <summary>
        /// Enters chat. It forces Limit text, saves the play mode, ends skip, and holds a ByWait
        /// wait that ActOpenChatCore releases one second after the buttons are rearranged.
        /// </summary>
        public void ActOpenChat(string cid)
        {
            ActChangeTextMode("LIMIT", string.Empty);
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByWait);
            this.chatCommand.ActOpen(cid);

            PlayModeBackUp = this.currentPlayMode;
            SkipBackUp = false;
            EndSkip();

            StartCoroutine(ActOpenChatCore());
        }
        private IEnumerator ActOpenChatCore()
        {
            if (IsScenarioScene())
            {
                // In the "Scenario" scene the log window is hidden, after its close animation if
                // it was open.
                if (logWindow.IsOpen())
                {
                    logWindow.StartCloseAnimation(() =>
                    {
                        logWindow.SetActive(false);
                    });
                }
                else
                {
                    logWindow.SetActive(false);
                }
            }

            if (GetAutoButton() != null)
            {
                GetAutoButton().gameObject.SetActive(true);
            }
            ShowWindowButton(true);

            currentRoomCameraIndex = 0;

            ShowCameraButton(true);

            ShowSkipButton(false);

            SetButtonImage();

            yield return new WaitForSeconds(1.0f);

            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByWait);
        }

        public void ActCloseSlect()
        {
            GetCurrentScene().ClosedModalWindow();
            selectCommand.ActClose(() => { });
        }

        /// <summary>
        /// Closes any open choice, then closes chat either at once ("FORCE") or through the
        /// executor. The restore callback is the same in both branches: the log comes back, AutoOn
        /// is restored from the backup, skip returns only if SkipBackUp is set, and text goes back
        /// to TAP.
        /// </summary>
        public void ActCloseChat(string force)
        {
            selectCommand.ActClose(() =>
                {
                    chatCommand.EndSelect();
                });

            if (force == "FORCE")
            {
                chatCommand.ActForceClose(() =>
                    {
                        if (IsScenarioScene())
                        {
                            logWindow.SetActive(true);
                            if (PlayModeBackUp == CurrentPlayMode.AutoOn)
                            {
                                textPlayMode = TextPlayMode.Limit;
                                currentPlayMode = CurrentPlayMode.AutoOn;
                            }
                            else
                            {
                                currentPlayMode = CurrentPlayMode.AutoOff;
                            }

                            if (GetAutoButton() != null)
                            {
                                GetAutoButton().gameObject.SetActive(true);
                            }
                            SetButtonImage();

                            if (SkipBackUp)
                                StartSkip();

                            ShowSkipButton(true);

                            ShowCameraButton(false);
                            ActChangeTextMode("TAP", string.Empty);
                        }
                    });
            }
            else
            {
                chatCommand.ActClose(scenarioExecutor, () =>
                    {
                        if (IsScenarioScene())
                        {
                            logWindow.SetActive(true);
                            if (PlayModeBackUp == CurrentPlayMode.AutoOn)
                            {
                                textPlayMode = TextPlayMode.Limit;
                                currentPlayMode = CurrentPlayMode.AutoOn;
                            }
                            else
                            {
                                currentPlayMode = CurrentPlayMode.AutoOff;
                            }

                            if (GetAutoButton() != null)
                            {
                                GetAutoButton().gameObject.SetActive(true);
                            }
                            SetButtonImage();

                            if (SkipBackUp)
                                StartSkip();

                            ShowSkipButton(true);

                            ShowCameraButton(false);
                            ActChangeTextMode("TAP", string.Empty);
                        }
                    });
            }
        }

        /// <summary>
        /// Auto and Skip are set directly. Any other request follows an explicit AutoOff or AutoOn
        /// play mode, or else keeps Limit or falls back to Tap. The auto highlight is then
        /// refreshed.
        /// </summary>
        private void SetTextMode(TextPlayMode mode)
        {
            if (mode == TextPlayMode.Auto)
            {
                this.textPlayMode = TextPlayMode.Auto;
            }
            else if (mode == TextPlayMode.Skip)
            {
                this.textPlayMode = TextPlayMode.Skip;
            }
            else
            {
                // 現在の状態を読み取ってデフォルト値を設定する
                if (currentPlayMode != CurrentPlayMode.Default)
                {
                    switch (currentPlayMode)
                    {
                        case CurrentPlayMode.AutoOff:
                            this.textPlayMode = TextPlayMode.Tap;
                            break;
                        case CurrentPlayMode.AutoOn:
                            this.textPlayMode = TextPlayMode.Limit;
                            break;
                    }
                }
                else
                {
                    this.textPlayMode = mode == TextPlayMode.Limit ? TextPlayMode.Limit : TextPlayMode.Tap;
                }
            }
            setAutoButtonAnimation(true);
        }

        /// <summary>
        /// Applies a script text mode ("AUTO", "LIMIT" or "TAP", upper case) and its speed. While
        /// skipping the call is ignored. An unknown mode is logged and dropped through the catch.
        /// </summary>
        public void ActChangeTextMode(string textMode, string durationStr)
        {
            if (IsSkipping()) // Skip停止中の読み命令変更はできない
                return;
            var dic = new Dictionary<string, TextPlayMode>
            {
                // 以下は仕様通り大文字モードです
                { "AUTO", TextPlayMode.Auto },
                { "LIMIT", TextPlayMode.Limit },
                { "TAP", TextPlayMode.Tap }
            };
            try
            {
                SetTextMode(dic.CheckedAt(textMode));
            }
            catch
            {
                Debuglogger.LogError("無効なテキストモードです。" + textMode);
                return;
            }
            //文字表示のスピード設定
            if (textMode == "TAP")
            {
                textDurationMode = TextDurationMode.Word;
            }
            else
            {
                if (durationStr == "VOICE")
                {
                    //未対応
                    Debuglogger.LogWarning("TEXTMODEコマンドのVOICEは未対応です");
                    textDurationMode = TextDurationMode.Word;
                }
                else if (durationStr == "WORD")
                {
                    textDurationMode = TextDurationMode.Word;
                }
                else if (!string.IsNullOrEmpty(durationStr))
                {
                    //通常モード+数字設定
                    textDurationMode = TextDurationMode.DurationFrame;
                    textDurationFrame = int.Parse(durationStr);
                }
                else
                {
                    textDurationMode = TextDurationMode.Word;
                }
            }
        }

        public bool ActIsPlayerCid(string cid)
        {
            return cid == "プレイヤー";
        }

#region Balloon Command

        public enum BalloonKind
        {
            Normal,
            Think,
            Home,
            Spiritual
        }

        /// <summary>
        /// In chat mode, player lines go in as the player's own bubbles and others go in as chat
        /// text; a "voicemail" speaker arms ActVoiceMail. Outside chat the character owner animates
        /// the balloon, plays the balloon sound unless the kind is Home or Spiritual, and routes
        /// tooltip requests to a "ToolTips" dialog.
        /// </summary>
        public void ActText(string cid, string text, BalloonParameter balloonParam, string stampName = null, string nameAlias = null)
        {
            if (chatCommand.IsChatMode())
            {
                if (ActIsPlayerCid(cid))
                {
                    chatCommand.AddMyText(text, logWindow, stampName);
                }
                else
                {
                    if (ActIsChatOpen())
                    {
                        PlaySeTag("Chat");
                    }
                    chatCommand.ActChatText(cid, text, balloonParam, logWindow, stampName);

                    if (cid == "voicemail")
                        onVoiceMailFlag = true;

                }
            }
            else
            {

                if (balloonParam.Kind.ToString() != "Home" && balloonParam.Kind.ToString() != "Spiritual")
                {
                    PlaySeTag("Balloon");

                }
                StartCoroutine(this._Character.Talk(scenarioExecutor, this.EnableSkipAutoButton, this.IsSkipping, this.logWindow, this.IsScenarioScene(), cid, text, balloonParam, this.camDic, tips =>
                {
                    this.ActDialog(
                        "ToolTips",
                        tips["picture"],
                        tips["info"],
                        "left");
                }, nameAlias));
            }
        }

        /// <summary>
        /// Acts only after a voicemail line has arrived in chat mode. It pauses the script until
        /// the voice-mail window's callback clears both flags.
        /// </summary>
        public void ActVoiceMail()
        {
            if (chatCommand != null && onVoiceMailFlag == true && chatCommand.IsChatMode() == true)
            {
                pauseScript = true;
                chatCommand.setVoiceMailWindow(() => { onVoiceMailFlag = false; pauseScript = false; });
            }
        }

        public void ActCloseText(string cid)
        {
            this._Character.TalkClose(cid);
        }

        public void ActMotion(string cid, string pose, string face)
        {
            this._Character.Motion(cid, pose, face);
        }

#endregion

#region Wait Command

        /// <summary>
        /// Word and Default timing give 2 seconds plus 0.1 per character, so a 30-character line
        /// waits 5 seconds. Fixed-frame timing converts textDurationFrame to seconds.
        /// </summary>
        public void ActClickWait(string text, Action onEnd, Action onCancel)
        {
            float duration = 0.0f;
            if (textDurationMode == TextDurationMode.Word || textDurationMode == TextDurationMode.Default)
            {
                duration = 2.0f + text.Length * 0.1f;
            }
            else
            {
                duration = TimeUtility.ConvertFrameToSec(textDurationFrame);
            }
            clickWaitCommand.Act(duration, onEnd, onCancel, scenarioExecutor, () =>
            {
                return textPlayMode;
            });
        }

        public void ActClickWaitEnd()
        {
            clickWaitCommand.Reset();
        }

#endregion

        /// <summary>
        /// Sets the background, still or middle layer. "default" means "room_" plus the current
        /// character's name; for the overlay and middle layers it hides that layer and releases
        /// LoadingWait without loading anything. Placing a new layer also resets its scroll state.
        /// </summary>
        public void ActSetBackground(string filename, Vector2 pos, float zoom, DrawOrder order)
        {
            string trueFileName = string.Empty;
            if (filename == "default")
            {
                string currentCid = MyApplication.Instance.GetCurrentTrinaryName(99);
                trueFileName = string.Format("room_{0}", currentCid);

                if (order == DrawOrder.Overray)
                    this.stillRenderer.gameObject.SetActive(false);
                if (order == DrawOrder.Middle)
                    this.middleRenderer.gameObject.SetActive(false);
            }
            else
            {
                trueFileName = filename;
            }

            stillRotateCommand.SetDrawOrder(order);

            if (order == DrawOrder.Background)
            {
                setBackgroundCommand.Act(scenarioExecutor, this.bgRenderer, trueFileName, DownloadOperation);
                stageRotateCommand.ActImmidiate(pos, zoom, order);

                scrollStageCommand.Reset();
                scrollStageCommand.SetImage(this.bgRenderer);
            }
            else
            {
                if (filename != "default")
                {
                    var renderer = order == DrawOrder.Overray ? this.stillRenderer : this.middleRenderer;

                    setStillCommand.Act(scenarioExecutor, renderer, trueFileName, DownloadOperation, true);
                    stillRotateCommand.ActImmidiate(pos, zoom, order);

                    stillScrollStageCommand.Reset();
                    stillScrollStageCommand.SetImage(renderer);
                }
                else
                {
                    scenarioExecutor.LoadingWait = false;
                }
            }
        }

        public void ActSetBackground(string filename, Action onComplete, bool isStill = false)
        {
            if (isStill)
                setStillCommand.Act(scenarioExecutor, this.stillRenderer, filename, DownloadOperation, onComplete, true);
            else
                setBackgroundCommand.Act(scenarioExecutor, this.bgRenderer, filename, DownloadOperation, onComplete);
        }

        /// <summary>
        /// The Spiritual scene uses its own timezone name. Otherwise the server time slot maps to
        /// "day" (morning and afternoon), "twilight" or "night".
        /// </summary>
        private string GetTimezoneName()
        {
            if (IsSpiritualScene())
                return "spiritual";
            return GetTimezoneNameByTimezone(MyApplication.Instance.GetTimeSlotStatus());
        }

        private string GetTimezoneNameByTimezone(Timezone timeSlot)
        {
            var dic = new Dictionary<Timezone, string>
            {
                { Timezone.Morning, "day" },
                { Timezone.Afternoon, "day" },
                { Timezone.Evening, "twilight" },
                { Timezone.Night, "night" }
            };
            return dic.CheckedAt(timeSlot);
        }

        /// <summary>
        /// Loads a character. "Default" costume means the current costume for this timezone, and
        /// "Default" model set means ModelSet_Day. Once loaded it runs onEnd, refreshes the room
        /// camera list and applies the motion; in the home idle script it also holds an animation
        /// wait until the pose ends.
        /// </summary>
        public void ActLoadCharacter(string cid, string pos, string pose, string face, bool isShow, string modelSetName, string costume, Action onEnd)
        {
            Action act = () =>
            {
                isLoadedFirstCharacter = true;
                onEnd();
                roomCameraList.Clear();
                roomCameraList = _Character.GetRoomCameraList();
                ActMotion(cid, pose, face);
                if (IsPlayingIdle() && this._Character.ExistsPose(cid, pose))
                {
                    scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
                    idleWaiter = new Waiter();
                    idleWaiter.StartWait(() =>
                    {
                        return this._Character.IsEndPose(cid, pose);
                    }, () =>
                    {
                        scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                    });
                }
            };
            if (costume == "Default")
            {
                costume = MyApplication.Instance.GetCurrentCostume(cid, GetTimezoneName()).Name;
            }
            if (modelSetName == "Default")
            {
                modelSetName = "ModelSet_Day";
            }
            this._Character.Load(scenarioExecutor, cid, costume, pos, isShow, modelSetName, positionDic, DownloadOperation, UnityEngine.Object.Instantiate, UnityEngine.Object.Destroy, act);


        }

        private void himegotoCameraSetting()
        {
            himegotoCameraSetUp();
        }

        /// <summary>
        /// Builds the list of selectable camera indices, always starting with 0 for the default
        /// camera. A positive "$camera_permit$" adds indices 0 to n-1; otherwise each owned camera
        /// item for the current character adds its 1-based Param2 minus one, so Param2 "2" gives 1.
        /// Without items it plays the disable sound, hides the counter and returns [0].
        /// </summary>
        private List<int> himegotoCameraSetUp()
        {
            List<int> camIndexes = new List<int>();
            //通常カメラ押し
            camIndexes.Add(0);
            int permit = Int32.Parse(GetFlashVariable("$camera_permit$", "0"));
            if (permit > 0)
            {
                for (int i = 0; i < permit; i++)
                {
                    camIndexes.Add(i);
                    Debuglogger.Log(string.Format("カメラ:{0}をプレゼント", i));
                }
            }
            else
            {
                string cid = MyApplication.Instance.GetCurrentTrinaryName(99);
                var items = MyApplication.Instance.GetPlayerItemList().Where(i => i.Item.Param1 == cid && i.Item.Category == Category.Camera);

                if (items.Count() == 0)
                {
                    //解禁アイテムを持っていない場合
                    this.PlaySeTag("Disable");
                    Button cameraButton = GetCameraButton();
                    //カメラノボタン対応
                    if (cameraButton != null && cameraButton.transform.FindChild("CameraNoBase") != null)
                    {
                        cameraButton.transform.FindChild("CameraNoBase").gameObject.SetActive(false);
                    }
                    Debuglogger.Log("カメラ解禁アイテムを持っていない");
                    return camIndexes;
                }

                foreach (ItemObject item in items)
                {
                    if (item.Item.Param2 != null && item.Item.Param2.Length > 0)
                    {
                        camIndexes.Add((int)(float.Parse(item.Item.Param2)) - 1);
                        Debuglogger.Log(string.Format("カメラ:{0}:{1}を持っている", item.Item.Param1, item.Item.Param2));
                    }
                }
            }
            // The counter always starts at "1/N". OnClickCameraButton rewrites it as the player
            // cycles.
            string camNoText = string.Format("1/{0}", camIndexes.Count);
            GetCameraButton().transform.FindChild("CameraNoBase/Text").GetComponent<Text>().text = camNoText;
            GetCameraButton().transform.FindChild("CameraNoBase").gameObject.SetActive(true);

            return camIndexes;
        }

        ///
        /// コスチュームの現在時間帯計算をしない疑似コスチューム切り替えに対応
        ///
        private void SetDefaultCostume()
        {
            plainDict = new Dictionary<string, string>();
            foreach (var costume in MyApplication.Instance.GetCurrentCostumeList())
            {
                if (plainDict.ContainsKey(costume.Character.Cid + costume.TimezoneName))
                {
                    Debuglogger.LogWarning("Defaultコスチュームが重複しています。" + costume.Character.Cid + costume.TimezoneName);
                    continue;
                }
                plainDict.Add(costume.Character.Cid + costume.TimezoneName, costume.Costume.Name);
            }
            foreach (var costume in DefaultCostume.All())
            {
                if (plainDict.ContainsKey(costume.Character.Cid + costume.TimezoneName))
                {
                    continue;
                }
                plainDict.Add(costume.Character.Cid + costume.TimezoneName, costume.Costume.Name);
            }
        }

        /// <summary>
        /// Resolves a costume parameter. "default" looks up the cache by cid plus target, where
        /// "event" uses the current timezone, and falls back to the live current costume. Any other
        /// value is treated as a TPO name: one matching costume is picked at random, or the value
        /// stays as a literal name. The result is cached unless the target is "event".
        /// </summary>
        private string ConvertCostumeName(string cid, string costumeParam, string savetarget)
        {
            if (plainDict == null)
            {
                SetDefaultCostume();
            }
            string key = cid + savetarget;
            if (costumeParam == "default")
            {
                if (savetarget == "event")
                {
                    key = cid + GetTimezoneName();
                }
                if (plainDict.ContainsKey(key))
                {
                    return plainDict[key];
                }
                else
                {
                    return MyApplication.Instance.GetCurrentCostume(cid, savetarget).Name;
                }
            }
            
            Tpo[] tpos = Tpo.All();       
            var list =  new List<string>();
            foreach (var tpo in tpos)
            {
                if(cid == tpo.Character.Cid && costumeParam == tpo.TpoName)
                {
                    list.Add(tpo.Costume.Name);
                }
            }
            if (list.Count > 0)
            {
                var i = UnityEngine.Random.Range(0, list.Count);
                costumeParam = list[i];
            }  
            if (savetarget != "event")
            {
                if (plainDict.ContainsKey(key))
                {
                    plainDict[key] = costumeParam;
                }
                else
                {
                    plainDict.Add(key, costumeParam);
                }
            }
            return costumeParam;
        }

        /// <summary>
        /// Equips a costume while holding an animation wait. A valid save target records the change
        /// for Finish; the local current costume is updated under the current timezone, and the
        /// model is reloaded before the wait is released.
        /// </summary>
        public void ActEquipCostume(string cid, string costumeParam, string saveTarget)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
            string costumeName = ConvertCostumeName(cid,costumeParam,saveTarget);
            var targets = new[] { "day", "twilight", "night", "spiritual", "event" };
            if (!string.IsNullOrEmpty(targets.FirstOrDefault(s => s == saveTarget)))
            {
                changeCostumeState.Add(new CostumeObject(Belririx.Masterdata.Character.Character.GetByCid(cid), saveTarget, Belririx.Masterdata.Costume.Costume.GetByName(costumeName)));
            }
            else
            {
                Debuglogger.LogError("EQUIP PRAM4 "+saveTarget+" が無効です");
            }
            MyApplication.Instance.UpdateCurrentCostume(cid, costumeName, GetTimezoneName());
            EquipCostume(cid, costumeName, () =>
                    {
                        if (scenarioExecutor != null)
                        {
                            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                        }
                    });
        }

        /// <summary>
        /// Like ActEquipCostume, but with an explicit model set: "Day", "NightA" or "NightB", and
        /// an unknown value is logged and treated as Day. For a non-default costume saved to
        /// "night", only the saved data changes and the wait is released without reloading the
        /// model.
        /// </summary>
        public void ActEquipCostume2(string modelSet, string cid, string costumeParam, string saveTarget)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);

            string costumeName = ConvertCostumeName(cid, costumeParam, saveTarget);


            var targets = new[] { "day","night","event" };
            if (!string.IsNullOrEmpty(targets.FirstOrDefault(s => s == saveTarget)))
            {
                changeCostumeState.Add(new CostumeObject(Belririx.Masterdata.Character.Character.GetByCid(cid), saveTarget, Belririx.Masterdata.Costume.Costume.GetByName(costumeName)));
            }
            else
            {
                Debuglogger.LogError("EQUIP PRAM4 "+saveTarget+" が無効です");
            }

            switch (modelSet)
            {
                case "Day":
                    modelSet = "ModelSet_Day";
                    break;
                case "NightA":
                    modelSet = "ModelSet_NightA";
                    break;
                case "NightB":
                    modelSet = "ModelSet_NightB";
                    break;
                default:
                    Debuglogger.LogError("EQUIP PRAM1 '" + modelSet + "' が無効です");
                    modelSet = "ModelSet_Day";
                    break;
            }

            MyApplication.Instance.UpdateCurrentCostume(cid, costumeName, saveTarget);
            if (saveTarget == "night" && costumeParam != "default")
            {
                //切り替えはナイト以前は無理やりのため回避
                if (scenarioExecutor != null)
                {
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                }
            }
            else{
                    EquipCostume2(modelSet,cid, costumeName, () =>
                    {
                        if (scenarioExecutor != null)
                        {
                            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                        }
                    });
            }
        }

        /// <summary>
        /// Picks NightA during secret time, or during a costume event at night, and Day otherwise.
        /// </summary>
        private void EquipCostume(string cid, string costumeName, Action onLoaded)
        {
            var modelSetName = IsSecretTime() ? "ModelSet_NightA" : "ModelSet_Day";

            Timezone timeSlot = MyApplication.Instance.GetTimeSlotStatus();

            if (IsCostumeEvent() == true && timeSlot == Timezone.Night)
                modelSetName = "ModelSet_NightA";

            EquipCostume2(modelSetName, cid, costumeName, onLoaded);
        }

        /// <summary>
        /// A character with no position is loaded fresh and hidden at "C1". Otherwise it is deleted
        /// and reloaded, shown at the same position, with the new costume.
        /// </summary>
        private void EquipCostume2(string modelSetName, string cid, string costumeName, Action onLoaded)
        {
            string positionName = ActGetCharacterPositionName(cid);
            if (string.IsNullOrEmpty(positionName))
            {
                ActLoadCharacter(cid, "C1", string.Empty, string.Empty, false, modelSetName, costumeName, onLoaded);
                return;
            }
            DeleteCharacter(cid);
            _Character.Load(scenarioExecutor, cid, costumeName, positionName, true, modelSetName, positionDic, DownloadOperation, UnityEngine.Object.Instantiate, UnityEngine.Object.Destroy, onLoaded);
        }

        /// <summary>
        /// フォーカス再生するポジション名かどうかを調べる
        /// </summary>
        /// <returns><c>true</c>, フォーカスする時, <c>false</c> 指定した値が不正。</returns>
        public bool ActIsFocusPosition(string position)
        {
            // "DEF" in any case, or any name starting with an upper-case "F", counts as a focus
            // position.
            return position.ToUpper() == "DEF" || position.StartsWith("F");
        }

        /// <summary>
        /// Preloads a character hidden, with default costume and model set, holding an animation
        /// wait until it loads.
        /// </summary>
        public void ActMemLoad(string cid)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
            Action onEnd = () =>
            {
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
            };
            string position = string.Empty;
            bool show = false;
            string pose = string.Empty;
            string face = string.Empty;
            ActLoadCharacter(cid, position, pose, face, show, "Default", "Default", onEnd);
        }

        /// <summary>
        /// Shows, moves or refocuses a character and returns a warning text for the script log, or
        /// "". A hidden character with no position goes to "C1" and cannot be focused. A visible
        /// one focuses for "F*"/"DEF" positions or walks to a new position; otherwise its motion is
        /// applied 0.1 seconds later.
        /// </summary>
        public string ActStay(string cid, string pos, string pose, string face, bool isShow)
        {
            string result = string.Empty;
            if (!IsVisibleCharacter(cid))
            {
                if (string.IsNullOrEmpty(pos))
                {
                    result = string.Format("キャラクター{0}が表示されていない状態で、表示位置が指定されていません。C1に設定します。", cid);
                    pos = "C1";
                }
                if (ActIsFocusPosition(pos))
                {
                    result = "キャラクターが表示されていない状態で、フォーカスを指定できません";
                    return result;
                }
                if (this._Character.IsAttached(cid))
                {
                    this._Character.Show(cid, isShow, pos);
                    ActMotion(cid, pose, face);
                }
                else
                {
                    scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
                    Action onEnd = () =>
                    {
                        if (scenarioExecutor != null)
                        {
                            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                        }
                    };
                    ActLoadCharacter(cid, pos, pose, face, isShow, "Default", "Default", onEnd);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(pos))
                {
                    if (ActIsFocusPosition(pos))
                    {
                        scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
                        ActFocusCamera(cid, pos, FocusDurationFrame, "SineInOut", () =>
                        {
                            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                        }, true);
                    }
                    else
                    {
                        string now = ActGetCharacterPositionName(cid);
                        if (pos != now)
                        {
                            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);

                            this._Character.WalkMove(cid, now, pos, pose, face, () =>
                            {
                                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                            });

                            // The walk applies the pose and face itself, so the delayed motion
                            // below is skipped.
                            return string.Empty;
                        }
                    }
                }
                BaseScene.GetBaseScene().DelayedExecution(() =>
                    {
                        ActMotion(cid, pose, face);
                    }, 0.1f);
            }
            return result;
        }

        public void ActWalkMove(string cid, string currentPosition, string position, string pose, string face, Action onEnd)
        {
            this._Character.WalkMove(cid, currentPosition, position, pose, face, () =>
            {
                onEnd();
            });
        }

        public bool IsVisibleCharacter(string cid)
        {
            return this._Character.IsVisible(cid);
        }

        public void ActShowCharacter(string cid, bool isShow, string position)
        {
            this._Character.Show(cid, isShow, position);
        }

        /// <summary>
        /// Shakes whichever parts are requested, using the visible cast, the current camera, the
        /// balloon and the background renderer.
        /// </summary>
        public void ActQuake(int durationFrame, int quakePixel, bool quakeCharacter, bool quakeBalloon, bool quakeBackground)
        {
            quakeCommand.Act(scenarioExecutor, durationFrame, quakePixel, quakeCharacter, quakeBalloon, quakeBackground,
                    this._Character.VisibleCast(), currentCamera, this._Character.textCommand.SerifBalloon, this.bgRenderer);
        }

        public void ActPlayBgm(string bgmName, int fadeinFrame, bool loop)
        {
            playBgmCommand.Act(bgmName, fadeinFrame, loop);
        }

        public void ActStopBgm(int fadeoutFrame)
        {
            stopBgmCommand.Act(fadeoutFrame);
        }

        public void ActBgmVolume(float volume)
        {
            BgmManager.Instance.SetVolume("script", volume);
        }

        public void ActPlaySe(string seName, int fadeinFrame, bool loop)
        {
            SeManager.Instance.Play(string.Format("SE/{0}", seName), TimeUtility.ConvertFrameToSec(fadeinFrame), loop, true);
        }

        public void ActStopSe(int fadeoutFrame)
        {
            SeManager.Instance.Stop(fadeoutFrame);
        }

        public void ActSeVolume(float volume)
        {
            SeManager.Instance.SetVolume("script", volume);
        }

        public void ActPlayVoice(string voiceName, int fadeinFrame, bool loop)
        {
            VoiceManager.Instance.Play(string.Format("Voice/{0}", voiceName), TimeUtility.ConvertFrameToSec(fadeinFrame), loop, false);
        }

        public void ActStopVoice(int fadeoutFrame)
        {
            VoiceManager.Instance.Stop(fadeoutFrame);
        }

        public void ActVoiceVolume(float volume)
        {
            VoiceManager.Instance.SetVolume("script", volume);
        }

        public void ActBackground(Vector2? location, float? scale, Vector2? anchor, float? angle, int durationFrame, string animationKind)
        {
            stageRotateCommand.Act(location, scale, anchor, angle, durationFrame, animationKind, scenarioExecutor);
        }

        public void ActStill(Vector2? location, float? scale, Vector2? anchor, float? angle, int durationFrame, string animationKind)
        {
            stillRotateCommand.Act(location, scale, anchor, angle, durationFrame, animationKind, scenarioExecutor);
        }

        public void ActScrollStage(int xPixelSpeed, int yPixelSpeed)
        {
            scrollStageCommand.Act(xPixelSpeed, yPixelSpeed);
        }

        public void ActStillScrollStage(int xPixelSpeed, int yPixelSpeed)
        {
            stillScrollStageCommand.Act(xPixelSpeed, yPixelSpeed);
        }

        /// <summary>
        /// Jumps the camera to a preset straight away; "DEF" becomes null, which picks the default
        /// preset.
        /// </summary>
        public void ActFocusCamera(string cameraPosName, float distance, Vector3 offset, Vector3 angle)
        {
            if (cameraPosName.ToUpper() == "DEF")
            {
                cameraPosName = null;
            }
            camSettings.SetPosition(cameraPosName, distance, offset, angle, currentCamera.transform);
        }

        /// <summary>
        /// カメラフォーカス演出が終了時に コールバック関数 onComplete が呼ばれます
        /// </summary>
        public void ActFocusCamera(string cid, string cameraPosName, int durationFrame, string animationKind, Action onComplete, bool cancelEndWait)
        {
            // Animated focus that also receives the skip state and the scene check, so it can
            // react to skipping while it runs.
            cameraFocusCommand.Act(cid, cameraPosName, durationFrame, animationKind, currentStageName, scenarioExecutor, this._Character.AttachedCast(),
                currentCamera, camSettings, IsSkipping, IsScenarioScene, onComplete, cancelEndWait);
        }

        public void ActSetCharacterAlpha(string cid, float alpha)
        {
            ComeOnStageCommand.SetCharacterAlpha(cid, alpha, this._Character.VisibleCast());
        }

        public void ActSetCharacterPosition(string cid, string positionName)
        {
            _Character.SetCharacterPosition(cid, positionName);
        }

        /// <summary>
        /// When the buc actually changes, every visible character is hidden so the scene can be set
        /// again.
        /// </summary>
        public void ActSetBuc(string bucName)
        {
            if (!this._Character.SetBuc(bucName))
            {
                return;
            }
            foreach (var character in this._Character.VisibleCast())
            {
                ActShowCharacter(character.Key, false, string.Empty);
            }
        }

        public void ActComeOnStage(string cid, string sourcePositionName, string targetPositionName, Action onEnd)
        {
            comeOnStageCommand.Act(cid, sourcePositionName, targetPositionName, this._Character.VisibleCast(), this._Character.positionCommand, onEnd);
        }

        public string ActGetCharacterPositionName(string cid)
        {
            return this._Character.GetPositionName(cid);
        }

        /// <summary>
        /// Holds an animation wait while the character leaves, then releases it before calling
        /// onEnd.
        /// </summary>
        public void ActOutCharacter(string cid, string position, string face, Action onEnd, float duration)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
            outCommand.Act(cid, ActGetCharacterPositionName(cid), position, face, () =>
                {
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                    onEnd();
                }, this._Character.AttachedCast(), this._Character.positionCommand, this._Character.characterAnimationCommand, duration);
        }

        public void ActMoveCamera(string cameraPosName, int speedFrame, Vector3 targetPos, Vector3 rotate)
        {
            moveCameraCommand.Act(cameraPosName, speedFrame, targetPos, rotate, camSettings, currentCamera, scenarioExecutor);
        }

        public void ActMoveChara(string cid, int speedFrame, Vector3 movePos, Vector3 rotate)
        {
            // Keeps the executor in a local, so the callback ends the wait on the same executor
            // even if the field changes while the move runs.
            ScenarioExecutor se = scenarioExecutor;
            se.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
            moveCharaCommand.Act(cid, speedFrame, movePos, rotate, this._Character.AttachedCast(), currentCamera, () =>
                {
                    se.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                });
        }

        public void StopScenarioExecutor()
        {
            scenarioExecutor = null;
        }

        public void SetCharacterPositionForHome(string cid, string targetPositionName)
        {
            this._Character.SetCharacterPosition(cid, targetPositionName);
        }

        /// <summary>
        /// Moves a home character to a named position. An undefined "C0" resets walking and touch
        /// and completes at once. Any other undefined name is logged and onEnd is never called.
        /// </summary>
        public void CallOverCharacterForHome(string cid, string targetPositionName, Action onEnd)
        {
            
            if (!this._Character.positionCommand.hasPosition(targetPositionName))
            {
                if (targetPositionName == "C0")
                {
                    this._Character.walkMoveCommand.Reset();
                    touchCommand.Reset();
                    onEnd();
                    return;
                }
                else
                {
                    Debuglogger.LogError("ポジション:" + targetPositionName + "は未定義なので何もしません");
                    return;
                }
            }
            this._Character.walkMoveCommand.Reset();
            touchCommand.Reset();
            callOverCharacterCommand.Act(cid, targetPositionName, this._Character.AttachedCast(), this._Character.positionCommand, this._Character.characterAnimationCommand, onEnd);
        }

        public void ActTouch(string cid, List<KeyValuePair<string, string>> actionList, Action<int> onTouch
            , Func<bool> isTouchEnable)
        {
            touchCommand.Act(cid, actionList, onTouch, isTouchEnable);
        }

        public void ActTouchEnd()
        {
            touchCommand.ActEnd();
        }

        /// <summary>
        /// Switches to another scenario file in SwitchStory mode. The jump tag is applied once the
        /// new story command arrives.
        /// </summary>
        public void ActExecuteScenario(string scenarioFile, string jumpTag)
        {
            ScenarioSelector.SetMode(ScenarioMode.SwitchStory, scenarioFile);
            switchScenarioInfo.JumpTag = jumpTag;
            SwitchScript();
        }

        public bool ActIsChatMode()
        {
            return this.chatCommand.IsChatMode();
        }
        public bool ActIsChatOpen()
        {
            return this.chatCommand.IsOpen();
        }
        /// <summary>
        /// Secret time only. It holds an animation wait while the character is loaded or posed. If
        /// the no-wait flag was set it continues at once, and the flag is cleared either way.
        /// </summary>
        public void ActPreEvent(string cid, string pose, string face)
        {
            if (IsSecretTime())
            {
                inPreEvent = true;
                scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);

                if (!IsVisibleCharacter(cid))
                {
                    ActLoadCharacter(cid, "C1", pose, face, true, "Default", "Default", () =>
                    {
                        // If StartPreEventAfter has not run yet when loading finishes, the wait is
                        // taken again, so StartPreEventAfter's Both release still ends it.
                        if (inPreEvent)
                            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
                        else
                            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByAnimation);
                    });
                }
                else
                {
                    ActMotion(cid, pose, face);
                }

                if (IsSecretTimeNoWait())
                {
                    StartPreEventAfter();
                }
                SetSecretTimeNoWait(false);
            }

        }

        /// <summary>
        /// Re-runs Initialize, and if a pre-event is pending, clears it and releases every wait
        /// kind.
        /// </summary>
        public void StartPreEventAfter()
        {
            Initialize();
            if (inPreEvent)
            {
                inPreEvent = false;
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.Both);
            }
        }

        public void ActRegisterEndState(string cid, string pose, string emotion)
        {
            this.optEndMotion = new EndMotion
            {
                Cid = cid,
                Pose = pose,
                Emotion = emotion
            };
        }


        /// <summary>
        /// Loads an effect by name and replaces any effect already using that name. The
        /// "Panel/Effect" child takes the position, and size becomes the effect camera's
        /// orthographic size.
        /// </summary>
        public void ActSetEffect(string name, Vector3 pos, float size)
        {
            if (this.effectList.ContainsKey(name))
            {
                Destroy(effectList[name]);
                this.effectList.Remove(name);
            }
            DownloadOperation("BundleResources/EventEffect/" + name,
                (assetobj) =>
                {
                    var effectObj = Instantiate(assetobj) as GameObject;
                    if (effectObj != null)
                    {
                        this.effectList.Add(name, effectObj);
                        var euler = effectObj.transform.FindChild("Panel/Effect");
                        euler.localPosition = pos;
                        euler.localScale = Vector3.one;
                        var cam = effectObj.GetComponent<Camera>();
                        cam.orthographicSize = size;
                        effectObj.SetActive(true);
                    }
                    else
                    {
                        Debuglogger.LogError(name + " は UI/Event/以下に見つかりませんでした");
                    }
                });
        }

        public void ActDeleteEffect(string name)
        {
            if (this.effectList.ContainsKey(name))
            {
                this.effectList[name].gameObject.SetActive(false);
                Destroy(this.effectList[name]);
                this.effectList.Remove(name);
            }
        }

        /// <summary>
        /// Opens a script dialog, or closes the current one when the type is "NULL" (recording
        /// "pass"). The result goes to "$dialog_okng$" as "ok" or "ng". "$dialog_wait_mode$"
        /// decides whether the script waits, and "$dialog_order_no$" sets the sort order. STORE,
        /// URLJUMP and WEBVIEWJUMP act on OK, with picture holding the address.
        /// </summary>
        public void ActDialog(string dialogtype, string picture, string message, string align)
        {
            if (dialogtype == "NULL")
            {
                clickPermitDialog = false;

                if (dskipcoroutine != null)
                    StopCoroutine(dskipcoroutine);

                if (ADVCmds.dialog != null)
                {
                    ADVCmds.dialog.Close();
                    ActStoreFlashVariable("$dialog_okng$", "pass");
                    GetCurrentScene().ClosedModalWindow();
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
                }
            }
            else
            {
                if (GetFlashVariable("$dialog_wait_mode$", "on") == "on")
                {
                    clickPermitDialog = false;
                    scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByDialog);
                }
                else
                {
                    clickPermitDialog = true;
                }
                Action onOk = null;
                Action onCancel = null;

                var order_no = Int32.Parse(GetFlashVariable("$dialog_order_no$", "16"));
                onOk = () =>
                {
                    if (dskipcoroutine != null)
                        StopCoroutine(dskipcoroutine);

                    PlaySeTag("Ok");
                    ActStoreFlashVariable("$dialog_okng$", "ok");
                    GetCurrentScene().ClosedModalWindow();
                    scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
                    if (dialogtype == "STORE")
                    {
                        BaseScene.gotoStore();
                    }
                    else if (dialogtype == "URLJUMP")
                    {
                        Application.OpenURL(picture);
                    }
                    else if (dialogtype == "WEBVIEWJUMP")
                    {
                        openWebview(picture);
                    }

                };
                onCancel = () =>
                    {
                        if (dskipcoroutine != null)
                            StopCoroutine(dskipcoroutine);

                        PlaySeTag("Cancel");
                        ActStoreFlashVariable("$dialog_okng$", "ng");
                        GetCurrentScene().ClosedModalWindow();
                        scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
                    };
                var dialog_temp = ADVCmds.ActDialog(dialogtype, picture, message, align, GetCurrentScene(), onOk, onCancel, order_no, true);
                bool is_auto_skip = false;
                if (IsHomeScene())
                {
                    // Auto-closing is off for tutorial dialogs and in chat mode, and outside Home
                    // also while the log is open.
                    is_auto_skip = dialogtype.Contains("Tutorial") || ActIsChatMode() ? false:true;
                }
                else
                {
                    is_auto_skip = dialogtype.Contains("Tutorial") || ActIsChatMode() || logWindow.IsOpen() ? false : true;
                }


                if (is_auto_skip)
                {

                    // Skip closes the dialog after the load plus 0.3 seconds; Limit mode waits 5
                    // seconds more.
                    if (IsSkipping())
                        dskipcoroutine = StartCoroutine(skipDialog(dialog_temp, false));
                    else if (IsLimitPlaying())
                        dskipcoroutine = StartCoroutine(skipDialog(dialog_temp, true));
                }
            }
        }

        /// <summary>
        /// Holds a dialog wait until the dialog has loaded. If touches are not permitted through
        /// dialogs, it closes the dialog as "ok" after the delay; otherwise it only releases the
        /// wait and leaves the dialog open.
        /// </summary>
        private IEnumerator skipDialog(Dialog dialog, bool isAuto)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByDialog);
            while(!dialog.isDialogLoaded())
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.3f);
            if (ADVCmds.clickPermitDialog == false)
            {
                if (isAuto)
                    yield return new UnityEngine.WaitForSeconds(5.0f);
                dialog.Close();
                ActStoreFlashVariable("$dialog_okng$", "ok");
                GetCurrentScene().ClosedModalWindow();

                ADVCmds.clickPermitDialog = false;
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
            }
            else
            {
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
            }
        }

        private IEnumerator waitDialogWait()
        {
            yield return new UnityEngine.WaitForSeconds(0.3f);
            scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
        }

        /// <summary>
        /// Maps script names such as "INFO" or "YES_NO" to a prefab and button kind; any other name
        /// is used as the prefab with Kind.Auto. The dialog is stored in the static field. align
        /// must be one of the listed keys when it is given. The OK handler also serves Yes, and
        /// cancel also serves No.
        /// </summary>
        public static Dialog ActDialog(string dialogtype, string picture, string message, string align, BaseScene scene, Action onOk, Action onCancel, int orderNo = 16, bool isHardButtonEnable = true)
        {
            MyApplication.Instance.SetIsChapterWindow(OpenAnimationType.LeftToRight);

            var alignments = new Dictionary<string, CommonWindow.Dialog.Alignment>
            {
                {"upperleft", CommonWindow.Dialog.Alignment.UpperLeft},
                {"uppercenter", CommonWindow.Dialog.Alignment.UpperCenter},
                {"upperright", CommonWindow.Dialog.Alignment.UpperRight},
                {"left", CommonWindow.Dialog.Alignment.Left},
                {"center", CommonWindow.Dialog.Alignment.Center},
                {"right", CommonWindow.Dialog.Alignment.Right},
                {"lowerleft", CommonWindow.Dialog.Alignment.LowerLeft},
                {"lowercenter", CommonWindow.Dialog.Alignment.LowerCenter},
                {"lowerright", CommonWindow.Dialog.Alignment.LowerRight}
            };

            string file;
            CommonWindow.Dialog.Kind p1;

            switch (dialogtype)
            {
                case "ToolTips":
                case "Dialog_WordInfo":
                    {
                        file = "Dialog_WordInfo";
                        p1 = CommonWindow.Dialog.Kind.Ok;
                        break;
                    }
                case "INFO":
                case "Dialog_Information":
                    {
                        file = "Dialog_Information";
                        p1 = CommonWindow.Dialog.Kind.Ok;
                        break;
                    }
                case "NOTICE":
                case "Dialog_Notice":
                    {
                        file = "Dialog_Notice";
                        p1 = CommonWindow.Dialog.Kind.Ok;
                        break;
                    }
                case "ALEART":
                case "Dialog_Alert":
                    {
                        file = "Dialog_Alert";
                        p1 = CommonWindow.Dialog.Kind.Ok;
                        break;
                    }
                case "YES_NO":
                case "Dialog_YesNo":
                    file = "Dialog_YesNo";
                    p1 = CommonWindow.Dialog.Kind.YesNo;
                    break;
                case "OK_CANCEL":
                case "Dialog_OkCancel":
                    file = "Dialog_OkCancel";
                    p1 = CommonWindow.Dialog.Kind.OkCancel;
                    break;
                case "STORE":
                    file = "Dialog_Store1";
                    p1 = CommonWindow.Dialog.Kind.OkCancel;
                    break;
                case "URLJUMP":
                    file = "Dialog_URL";
                    p1 = CommonWindow.Dialog.Kind.OkCancel;
                    break;
                case "WEBVIEWJUMP":
                    file = "Dialog_WEBVIEW";
                    p1 = CommonWindow.Dialog.Kind.OkCancel;
                    break;
                default:
                    file = dialogtype;
                    p1 = CommonWindow.Dialog.Kind.Auto;
                    break;
            }
            ADVCmds.dialog = scene.AddModalWindow<Dialog>();
            {
                dialog.Make(p1, file, picture, message, null, null);
                dialog.SetSortOrder(orderNo);
                dialog.SetEnableHardButton(isHardButtonEnable);
            }
            if (!string.IsNullOrEmpty(align))
            {
                dialog.SetAlignment(alignments.CheckedAt(align));
            }

            if (onOk != null)
            {
                dialog.SetOkEvent(onOk);
                dialog.SetYesEvent(onOk);
                dialog.SetCancelEvent(onCancel);
                dialog.SetNoEvent(onCancel);
            }
            return dialog;
        }

        /// <summary>
        /// Opens a web view holding a dialog wait until it closes, adding the player id with "?" or
        /// "&amp;" as the URL needs. A "gameEvent" message stores its data as
        /// "$webview_&lt;key&gt;$" flash variables, either from "k1=v1:k2=v2" pairs or a JSON
        /// object, and then closes the view.
        /// </summary>
        private void openWebview(string url)
        {
            scenarioExecutor.StartWait(ScenarioExecutor.WaitKind.ByDialog);
            BelririxWebView BelririxWebView = GetSceneBehaviour<BaseScene>().GetWebView("EXEC_CONNECTION_EXTERNAL/.", "異世界線接続アプリケーション", "WebView_KT", () =>
            {
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);
            });
            var tmp = (url.Contains("?") ? "&" : "?");

            BelririxWebView.OpenUrl(url + tmp + "user_id=" + MyApplication.Instance.LocalUserData.data.PlayerUniqId, () =>
            {
                Debuglogger.Log("OnClose WebView");
            }
                                    , msg =>
            {
                Debuglogger.Log("OnReceive: " + msg.rawMessage);
                if (msg.path.StartsWith("gameEvent"))
                {
                    if (msg.args.ContainsKey("data"))
                    {
                        string type = "split";
                        if (msg.args.ContainsKey("type"))
                        {
                            type = msg.args["type"].ToLower();
                        }
                        switch (type)
                        {
                            case "split":
                                {
                                    // key1=val1:key2=val2
                                    var temp = msg.args["data"].Split(':');
                                    foreach (var i in temp)
                                    {
                                        var chk = i.Split('=');
                                        ActStoreFlashVariable("$webview_" + chk[0] + "$", chk[1]);
                                        Debuglogger.Log("### StoreFlashVal:webview_" + chk[0] + "=" + chk[1]);
                                    }
                                }
                                break;
                            case "json":
                                {
                                    var json = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(msg.args["data"]);
                                    foreach (var kv in json)
                                    {
                                        ActStoreFlashVariable("$webview_" + kv.Key + "$", kv.Value);
                                        Debuglogger.Log("### StoreFlashVal:webview_" + kv.Key + "=" + kv.Value);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    if (msg.args.ContainsKey("error"))
                    {
                        Debuglogger.Log("error=" + msg.args["error"]);
                    }
                    BelririxWebView.OnCloseButton();
                }
            }
, null, true, false);
        }

        public static void closeDialog()
        {
            if (ADVCmds.dialog != null)
                ADVCmds.dialog.Close();
        }


        public bool HasModalWindow()
        {
            return GetCurrentScene().HasModalWindow();
        }

        /// <summary>
        /// Stops the visual commands, returns text to Tap and re-arms the first-fade guard. It
        /// drops the executor and idle waiter, so Update stops driving the script until a new
        /// *Script command arrives.
        /// </summary>
        protected void Reset()
        {
            cameraFocusCommand.Reset();
            stageRotateCommand.Reset();
            stillRotateCommand.Reset();
            scrollStageCommand.Reset();
            stillScrollStageCommand.Reset();
            quakeCommand.Reset();
            playBgmCommand.Reset();
            stopBgmCommand.Reset();
            chatCommand.Reset();

            textPlayMode = TextPlayMode.Tap;

            isFirstFadeIn = true;
            isLoadedFirstCharacter = false;

            idleWaiter = null;
            scenarioExecutor = null;
            optEndMotion = null;
            touchCommand.Reset();
            clickWaitCommand.Reset();
        }

        /// <summary>
        /// Switches the selector mode and loads the next script. If no script is available, the
        /// previous mode is restored and false is returned.
        /// </summary>
        public bool SwitchScript(ScenarioMode mode)
        {
            ScenarioMode prev = ScenarioSelector.SetMode(mode);
            if (!SwitchScriptNoReload())
            {
                ScenarioSelector.SetMode(prev);
                return false;
            }
            isLoadedFirstCharacter = false;
            return true;
        }

        public bool SwitchScript()
        {
            if (!SwitchScriptNoReload())
                return false;
            isLoadedFirstCharacter = false;
            return true;
        }

        public bool IsWaitingScenario()
        {
            return (scenarioExecutor != null && scenarioExecutor.IsWaiting());
        }

        /// <summary>
        /// Tears down in order: camera reset (which needs InitCamera to have run), characters,
        /// stage, command state, stage object. It then loads the next script and calls onError if
        /// that fails.
        /// </summary>
        public void ResetScript(Action onError = null)
        {
            ResetCamera();
            DeleteAllCharacter();
            DeleteStage();

            Reset();
            ResetStage();

            if (!SwitchScript())
            {
                if (onError != null)
                {
                    onError();
                }
            }
        }

        /// <summary>
        /// Sends the next script first and resets the executor and character commands only when
        /// that succeeded.
        /// </summary>
        public bool SwitchScriptNoReload()
        {
            if (!ResponseStartScript())
            {
                return false;
            }
            scenarioExecutor = null;
            idleWaiter = null;
            touchCommand.Reset();
            this._Character.textCommand.Close();
            this._Character.walkMoveCommand.Reset();
            touchCommand.Reset();
            outCommand.Reset();
            callOverCharacterCommand.Reset();
            this._Character.characterAnimationCommand.StartAcceptCommand();
            return true;
        }

        /// <summary>
        /// The order is fixed (back, all-skip, skip, camera, auto/pause, window) because
        /// buttonStatus depends on it. Missing buttons are dropped.
        /// </summary>
        private List<Button> ButtonList()
        {
            var buttonList = new List<Button>
                { GetBackButton(), GetAllSkipButton(), GetSkipButton(), GetCameraButton(), GetAutoButton(), GetWindowButton() };
            return buttonList.Where(x => x != null).ToList();
        }

        private float GetMenuButtonHidePos()
        {
            return GetMenuButtonShowPos() - 100;
        }

        private float GetMenuButtonShowPos()
        {
            return 0;
        }

        /// <summary>
        /// Runs a 0.5 second easing from startX to targetX, ticked by Update and cleared when it
        /// finishes.
        /// </summary>
        private void StartMenuButtonAnimation(EasingPattern animationPattern, float startX, float targetX)
        {
            startButtonAnimation = new Easing();
            startButtonAnimation.Start(animationPattern, 0.5f, startX, targetX);

            startButtonAnimation.SetOnUpdate((x) =>
                    {
                        foreach (var button in ButtonList())
                        {
                        }
                    });

            startButtonAnimation.SetFinishEvent(() =>
                    {
                        startButtonAnimation = null;
                    });
        }

        /// <summary>
        /// Opening the log pauses the script.
        /// </summary>
        private void OnStartOpenLog()
        {
            pauseScript = true;
            StartMenuButtonAnimation(EasingPattern.ElasticInOut, GetMenuButtonShowPos(), GetMenuButtonHidePos());
        }

        /// <summary>
        /// Closing the log resumes the script and releases a dialog wait, unless a script dialog is
        /// still open.
        /// </summary>
        private void OnStartCloseLog()
        {
            pauseScript = false;
            if (ADVCmds.dialog == null)
                scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByDialog);

            StartMenuButtonAnimation(EasingPattern.ElasticInOut, GetMenuButtonHidePos(), GetMenuButtonShowPos());
        }

        private void OnStartSecretTime()
        {
            foreach (var button in ButtonList())
            {
                button.gameObject.SetActive(true);
            }
            setAutoButtonAnimation(true);
            SetButtonImage();
        }

        /// <summary>
        /// Cleans up after a home story. It applies the registered end motion, closes chat and
        /// choice windows, and hides the system buttons. Outside costume and date scripts it
        /// restores the first room camera when cameras were unlocked, and otherwise resets to the
        /// default camera. Last, it clears the selector mode.
        /// </summary>
        private void OnEndHomeStoryScript()
        {
            if (optEndMotion != null)
            {
                ActMotion(optEndMotion.Cid, optEndMotion.Pose, optEndMotion.Emotion);
            }
            this.chatCommand.Close();
            this.selectCommand.Close();
            this.selectItemCommand.Close();

            foreach (var button in ButtonList())
            {
                button.gameObject.SetActive(false);
            }

            GameObject Temp__canvas = GameObject.Find("Canvas");
            if (Temp__canvas != null)
            {
                Transform buttonObject = Temp__canvas.transform.FindChild("Panel/EventSystemIcons/SystemBase");
                if (buttonObject != null)
                    buttonObject.gameObject.SetActive(false);
            }

            if (!IsCostumeEvent() && !IsMinidate())
            {
                if (isShowCamera)
                {
                    //カメラボタンを押した直後のカメラにしておく
                    if (roomCameraList != null && roomCameraList.Count > 0)
                    {
                        SetCamera(roomCameraList[0]);
                    }
                }
                else
                {
                    ResetCamera();
                    SetCamera(GetDefaultCamera());
                }
            }
            ScenarioSelector.SetMode(ScenarioMode.None);
        }

        /// <summary>
        /// These mode checks look at the scenario tag or the script command name that
        /// ResponseStartScript recorded.
        /// </summary>
        private bool IsHimegoto()
        {
            return currentScenarioTag.IndexOf("himegoto") != -1;
        }

        private bool IsSecretTime()
        {
            return currentScriptName == "startSecretTime" || currentScriptName == "startNightDefault";
        }

        private bool IsMinidate()
        {
            return currentScriptName == "startDate";
        }

        private bool IsCostumeEvent()
        {
            return currentScriptName == "startCostumeSelect";
        }

        private bool IsInformation()
        {
            return currentScriptName == "startInformation";
        }

        private bool IsTutorial()
        {
            return currentScriptName == "startTutorial";
        }

        public void SetSecretTimeNoWait(bool value)
        {
            isSecretTimeNoWait = value;
        }

        private bool IsSecretTimeNoWait()
        {
            return isSecretTimeNoWait;
        }

        private bool IsPlayingIdle()
        {
            return currentScriptName == "startHome";
        }

        /// <summary>
        /// Chains to the next queued scenario behind a black fade. It fades in only after the first
        /// character has loaded, and it clears isFirstFadeIn so the script's own first fade runs
        /// normally.
        /// </summary>
        private void StartNextScenario()
        {
            ScreenFadeManager.Instance.FadeOut(0.5f, Color.black, () =>
            {
                ResetScript(null);
                isFirstFadeIn = false;
                ScreenFadeManager.Instance.StartWait(() => { return isLoadedFirstCharacter; }, () =>
                    {
                        ScreenFadeManager.Instance.FadeIn(0.5f, Color.black, () => {});
                    });
            });
        }

        /// <summary>
        /// Sends the queued choices. With both tags given, once that Apply returns it either
        /// fetches the other scenario's rewards now (plain Home) or queues them until Finish
        /// succeeds. The queue is cleared right after the request is built.
        /// </summary>
        public void ApplyScenario(string scenarioTag, string serverTag)
        {
            if (string.IsNullOrEmpty(scenarioTag) || string.IsNullOrEmpty(serverTag))
            {
                ApplyScenario(selectionStateList.ToArray(), null);
            }
            else
            {
                ApplyScenario(selectionStateList.ToArray(), (bool no_use) =>
                {
                    if (this.IsHomeScene() && this.IsCostumeEvent() == false && this.IsMinidate() == false)
                    {
                        StartCoroutine(getScenarioItemCore(scenarioTag, serverTag));
                    }
                    else
                    {
                        forceApplyList.Add(scenarioTag, serverTag);
                    }
                });

            }
            selectionStateList.Clear();
        }

        /// <summary>
        /// Fetches rewards from a second scenario by posting Start and then Finish with a single
        /// choice tag. It stops after logging if either call fails, and otherwise applies the
        /// returned variables, items and points.
        /// </summary>
        private IEnumerator getScenarioItemCore(string scenarioTag ,string serverTag)
        {
            List<SelectionObject> tags = new List<SelectionObject>();
            tags.Add(new SelectionObject(SelectionType.Sel, serverTag, "", ""));
            var req1 = new Start.Request(Scenario.GetByTag(scenarioTag));
            var scenarioStartF = Belririx.Api.Net.Scenario.Start.Post(req1);
            scenarioStartF.SetCallback((r) =>
            {});
            foreach (object v in scenarioStartF)
            {
                yield return v;
            }
            if (scenarioStartF.HasException)
            {
                Debug.LogError("ForceApply : シナリオタグエラー >> "+ scenarioTag + " || " + scenarioStartF.Exception);
                yield break;
            }
            CostumeObject[] changeCostumeState = new CostumeObject[] { };
            SelectionLogObject[] selection_logs = new SelectionLogObject[] { };
            var req2 = new Finish.Request(Scenario.GetByTag(scenarioTag), tags.ToArray(), changeCostumeState, selection_logs);
            var scnarioFinishF = Finish.Post(req2);
            scnarioFinishF.SetCallback((r) =>
            {});
            foreach (object v in scnarioFinishF)
            {
                yield return v;
            }
            if (scnarioFinishF.HasException)
            {
                Debug.LogError("ForceApply : サーバータグエラー >> "+ serverTag + " || " + scnarioFinishF.Exception);
                yield break;
            }

            updateScenarioParams(scnarioFinishF);
        }

        public void ApplyScenario(SelectionType type, string serverTag, string param1, string param2, Action<bool> result = null)
        {
            var tag = new SelectionObject(type, serverTag, param1, param2);
            ApplyScenario(new List<SelectionObject> {tag}.ToArray(), result);
        }

        /// <summary>
        /// Posts the choices with the full selection logs and lets RunApply send them. A successful
        /// response updates touch count, mood points, progress, variables, items, jewels and
        /// characters, and keeps the rewards for the affection animation. An error reports false to
        /// the caller.
        /// </summary>
        private void ApplyScenario(SelectionObject[] selections, Action<bool> result)
        {
            Action<Future<Apply.Response>> respAct = (respF) =>
            {
                if (respF != null)
                {
                    if (respF.HasException || respF.Result.IsError)
                    {
                        if (result != null)
                            result(false);
                        Debuglogger.LogError("APPLY命令に失敗しました。");
                        return;
                    }
                }
                MyApplication.Instance.SetPhysicalContactCount(respF.Result.RemainingTouchCount);

                // A remaining touch count of 4 starts a 30-minute countdown from now.
                if (respF.Result.RemainingTouchCount == 4)
                {
                    MyApplication.Instance.physicalCountRemain = DateTime.Now + new TimeSpan(0,30,0);
                }
                int wk = MyApplication.Instance.GokigenPoint;
                wk += respF.Result.GokigenPoint;
                MyApplication.Instance.SetGokigenPoint(wk);

                CalculateScenarioSelectionProgress();
                MyApplication.Instance.UpdateVariables(respF.Result.PlayerVariables,respF.Result.PlayerCharacterVariables);
                GameServer.Instance.UpdateScenarioItems(respF.Result.NewItems);

                MyApplication.Instance.AddFreeJwel(respF.Result.JewelCount);
                MyApplication.Instance.UpdateCharacterObjects(respF.Result.ChangedCharacters);

                gotItems.Add(respF.Result.GotItems);

                if (result != null)
                    result(!respF.Result.IsError);
                Debuglogger.Log("ApplyScenarioに成功しました");
            };
            var sc = Scenario.GetByTag(currentScenarioTag);
            Debuglogger.LogWarning("ApplyScenario tag:" + sc );
            CalculateScenarioSelectionProgress();
            var req = new Apply.Request(Scenario.GetByTag(currentScenarioTag), selections, GetSelectionLogs());
            var resF = Apply.Post(req);
            resF.SetCallback(respAct);
            ress.Add(resF);
            if (!CoroutineRunning)
                StartCoroutine(RunApply());
        }

        /// <summary>
        /// Waits 0.1 seconds, then sends the queued requests one at a time. The newest is taken
        /// first, so A, B, C queued together are sent as C, B, A.
        /// </summary>
        private IEnumerator RunApply()
        {
            CoroutineRunning = true;
            yield return new WaitForSeconds(0.1f);
            while (ress.Count != 0)
            {
                while (ApplyRunning)
                {
                    yield return null;
                }
                ApplyRunning = true;
                int cnt = ress.Count - 1;
                Debuglogger.Log("#########QUE : " + cnt);
                yield return ress[cnt].GetEnumerator();
                ress.Remove(ress[cnt]);
                ApplyRunning = false;
            }
            CoroutineRunning = false;
        }

        /// <summary>
        /// Ends the scenario once. In the home idle script it only fires the end event. Test
        /// scripts, anime transitions and unfinished exits move to the next scene at once.
        /// Otherwise it posts Finish with the collected choices and costumes, and the response
        /// refreshes story data before moving on.
        /// </summary>
        protected void OnEndScenario(bool isFinishedScenario = true)
        {
            if (this.runningOnEndScenario)
                return;
            this.runningOnEndScenario = true;
            ActStoreFlashVariable("$scenario_completed$", "0");
            Belririx.Tutorial.Instance.ScenarioEnd(currentScenarioTag, scenarioExecutor.IsGoAnime());
            // Picks the next scene: the tutorial battle, the anime scene, a home-story return, the
            // next queued information scenario, or the default scene change. Each scene change
            // deletes characters and the stage once the new scene is ready.
            Action goNextScene = () =>
            {
                if (scenarioExecutor.IsGoBattle())
                {
                    ADVCore.GetInstance().CancelCmdAll();
                    ActStoreFlashVariable("$FROM_BATTLE$", "1");
                    // The scene it goes to plays BattleLogic3's tutorial battle.
                    belririx.BattleLogic3.Instance.Initialize(Util.TaggedInt32<Belririx.Masterdata.Battle.BattleTag>.Make(belririx.BattleLogic3.TutorialBattleId), null);
                    MyApplication.Instance.SetTutorialFlag(3, () =>
                    {
                        ScenarioSelector.ChangeScene(SceneType.Tutorialbattle, () =>
                        {
                            this.DeleteAllCharacter();
                            this.DeleteStage();
                        });
                    });
                }
                else if (scenarioExecutor.IsGoAnime())
                {
                    ADVCore.GetInstance().CancelCmdAll();
                    ActStoreFlashVariable("$FROM_WATCHANIME$", "1");
                    ScenarioSelector.DuplicateScenarioScquence();
                    ScenarioSelector.ChangeScene(SceneType.Watchanime, () =>
                    {
                        // Delete Character
                        this.DeleteAllCharacter();
                        // Delete Stage
                        this.DeleteStage();
                    });
                }
                else
                {
                    ActStoreFlashVariable("$FROM_WATCHANIME$", "0");
                    if (IsSecretTime() || IsMinidate() || IsCostumeEvent())
                    {
                        OnEndHomeStoryScript();
                        ScenarioSelector.CallScenarioEndEvent();

                        // HomeSceneの衣装情報をアップデートするためのフラグ
                        StoryProgressCheck.Instance.needLoadStory = true;
                        StartCoroutine(StoryProgressCheck.Instance.SetNewStory(GameServer.StoryGroup.Both, () =>
                        {
                                Debuglogger.Log("#######SET_NEWSTORY_END");
                        }));
                    }
                    else
                    {
                        if (IsHimegoto())
                        {
                            OnEndHomeStoryScript();
                        }
                        if (IsInformation() && !ScenarioSelector.IsEmptyScenarioSequence())
                        {
                            StartNextScenario();
                            return;
                        }
                        else
                        {
                            ADVCore.GetInstance().CancelCmdAll();
                            ScenarioSelector.ChangeScene(() => {
                                    // Delete Character
                                    this.DeleteAllCharacter();
                                    // Delete Stage
                                    this.DeleteStage();
                            });
                        }
                    }
                }
            };

            // On failure it shows error dialog 104 or 105; on success it applies results and sends
            // the queued reward fetches. Either way it clears the choice and costume lists and
            // goes on to the next scene after the story data update.
            Action<Future<Finish.Response>> respAct = (respF) =>
            {
                if (respF.HasException)
                {
                    Debug.LogException(respF.Exception);
                    BaseScene.GetBaseScene().ShowErrorDialog("不正なシナリオ処理が行われました。\n<size=20>(Code:201)</size>", 104);
                }
                else if (respF.Result.IsError)
                {
                    Debuglogger.LogError("Scenario.Finish Response Error: " + respF.Result.ErrorCode);
                    BaseScene.GetBaseScene().ShowErrorDialog("不正なシナリオ処理が行われました。\n<size=20>(Code:202)</size>", 105);
                }
                else
                {
                    updateScenarioParams(respF);
                    foreach (KeyValuePair<string, string> kvp in forceApplyList)
                    {
                        StartCoroutine(getScenarioItemCore(kvp.Key, kvp.Value));
                    }
                    forceApplyList.Clear();
                }
                selectionStateList.Clear();
                changeCostumeState.Clear();
                
                Func<IEnumerator> act =() =>{
                    return StoryProgressCheck.Instance.UpdateStoryData(GameServer.StoryGroup.Both, () =>
                    {
                                goNextScene();
                            }
                    );};
                
                GameServer.Coroutine(act);

            };
            if (IsPlayingIdle())
            {
                ScenarioSelector.CallScenarioEndEvent();
            }
            else
            {
                BgmManager.Instance.SetVolume("script", 1);
                SeManager.Instance.SetVolume("script", 1);
                VoiceManager.Instance.SetVolume("script", 1);
                if (currentScriptName == "startModelTest" || currentScriptName == "startConverterTest" || scenarioExecutor.IsGoAnime())
                {
                    goNextScene();
                }
                else
                {
                    if (isFinishedScenario)
                    {
                        //もし中断ExITならば、報酬の受け取りは無し！
                        CalculateScenarioSelectionProgress();
                        var req = new Finish.Request(Scenario.GetByTag(currentScenarioTag), selectionStateList.ToArray(), changeCostumeState.ToArray(), GetSelectionLogs());
                        var finishF = Finish.Post(req);
                        finishF.SetCallback(respAct);
                        StartCoroutine(finishF.GetEnumerator());
                    }
                    else
                    {
                        goNextScene();
                    }
                }
            }
        }

        /// <summary>
        /// Applies variables, items and mood points from a Finish response and flags story data for
        /// reload.
        /// </summary>
        private void updateScenarioParams(Future<Finish.Response> respF)
        {
            MyApplication.Instance.UpdateVariables(respF.Result.PlayerVariables, respF.Result.PlayerCharacterVariables);
            GameServer.Instance.UpdateScenarioItems(respF.Result.NewItems);

            // シナリオで獲得した後機嫌ポイントぶん反映
            int wk = MyApplication.Instance.GokigenPoint;
            wk += respF.Result.GokigenPoint;
            MyApplication.Instance.SetGokigenPoint(wk);

            StoryProgressCheck.Instance.needLoadStory = true;
        }

        public void OnScenarioStarted()
        {
            ScenarioSelector.CallScenarioStartedEvent();
        }

        public void OnScenarioEnd()
        {
            ScenarioSelector.CallScenarioEndEvent();
        }

        public string GetBackgroundName()
        {
            return this.setBackgroundCommand.GetBackgroundName();
        }

        public bool IsReadyFadeIn()
        {
            return !isFirstFadeIn;
        }

        public bool IsReadyHome()
        {
            return isLoadedFirstCharacter;
        }

        public void NotifyEndFadeIn()
        {
            this.scenarioExecutor.EndWait(ScenarioExecutor.WaitKind.ByFader);
        }

        /// <summary>
        /// Picks the folder used for a switched story from the recorded script mode and the scene.
        /// </summary>
        public string GetScenarioDirectoryForSwitchStory()
        {
            if (IsSecretTime())
            {
                return "himegoto";
            }
            else if (IsMinidate())
            {
                return "date";
            }
            else if (IsCostumeEvent())
            {
                return "cos";
            }
            else if (IsScenarioScene())
            {
                return "daydra";
            }
            else
            {
                return "home";
            }
        }

        /// <summary>
        /// Strips the first and last characters, so "$foo$" becomes "foo". Only known menu-control
        /// flags are stored, and the value must parse as an integer.
        /// </summary>
        public bool ActStoreServerVariable(string variable, string value)
        {
            var varName = variable.Substring(1, variable.Length - 2);
            if (MenuControlFlags.Contain(varName))
            {
                MenuControlFlags.Set(varName, Int32.Parse(value));
                return true;
            }
            return false;
        }

        private void resetSystemFlashVars()
        {
            this.ActStoreFlashVariable("$dialog_wait_mode$", "on");
            this.ActStoreFlashVariable("$dialog_order_no$", "16");
            this.ActStoreFlashVariable("$BalloonMode$", "0");
            this.ActStoreFlashVariable("$set_chatPos$", "-1,-1,-1");
            this.ActStoreFlashVariable("$disable_chatwindow_move$", "0");
            this.ActStoreFlashVariable("$disable_selbutton$", "0");
        }

        /// <summary>
        /// Names matching a menu-control flag are stored there as integers; all others go to the
        /// static dictionary under the full "$name$" key. The loop then also sets any flag whose
        /// enum name equals the full variable string.
        /// </summary>
        public void ActStoreFlashVariable(string variable, string value)
        {
            var varName = variable.Substring(1, variable.Length - 2);
            if (MenuControlFlags.Contain(varName))
            {
                MenuControlFlags.Set(varName, Int32.Parse(value));
            }
            else
            {
                variableList[variable] = value;
            }
            foreach (KeyValuePair<MenuControlFlags.Type, int> s in MenuControlFlags.Data)
            {
                if (s.Key.ToString() == variable)
                {
                    MenuControlFlags.Set(variable, value);
                }
            }

        }

        public static void FlashVairableList()
        {
            variableList.Clear();
        }

        /// <summary>
        /// Adds an integer to a stored flash variable, so "$a$"="3" plus "2" gives "5". A missing
        /// key or a non-numeric value is only logged.
        /// </summary>
        public void ActAddFlashVariable(string variable, string addValue)
        {
            try
            {
                var str = variableList[variable];
                var val = Convert.ToInt32(str) + Convert.ToInt32(addValue);
                variableList[variable] = val.ToString();
            }
            catch
            {
                Debuglogger.LogError(string.Format("未定義の変数{0}に対してADD_PARAM命令が実行されました", variable));
            }
        }

        /// <summary>
        /// Returns the stored value, else the given default, else "".
        /// </summary>
        public string GetFlashVariable(string key, string noent = null)
        {
            if (variableList.ContainsKey(key))
            {
                return variableList[key];
            }
            if (noent != null)
            {
                return noent;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Replaces the first "$Has_&lt;Category&gt;_&lt;Place&gt;[_chNN]$" token with "1" or "0",
        /// depending on whether the player owns a matching item. Parts are split on "_"; a fourth
        /// part "ch03$" yields character index 2. A default category or Place.Both leaves the text
        /// unchanged.
        /// </summary>
        private string ReplaceHasItemCheck(string text)
        {
            int start = text.IndexOf("$Has_");
            string matched = text.Substring(start, text.IndexOf("$", start + 1) - start + 1);

            string[] parms = matched.Split('_');

            var category = default(Category);
            var place = Place.Both;
            int trinaryIndex = -1;
            for (int i = 1; i < parms.Count(); ++i)
            {
                if (i == 1)
                {
                    foreach(var c in (Category[])Enum.GetValues(typeof(Category)))
                    {
                        if(c.ToString() == parms[i])
                        {
                            category = c;
                        }
                    }
                }
                if (i == 2)
                {
                    foreach(var c in (Place[])Enum.GetValues(typeof(Place)))
                    {
                        if(c.ToString() == parms[i])
                        {
                            place = c;
                        }
                    }
                }
                if (i == 3 && parms[i].StartsWith("ch") && parms[i].Length > 4)
                {
                    // The two digits after "ch" are 1-based, so "03" becomes index 2.
                    trinaryIndex = int.Parse(parms[i].Substring(2, 2)) - 1; // 01始まり
                }
            }

            if (category == default(Category) || place == Place.Both)
            {
                Debuglogger.LogError("カテゴリか場所の値が不正です: " + matched);
                return text;
            }

            var ret = MyApplication.Instance.GetPlayerItemList()
                    .Any(i =>   i.Item.Category == category && 
                                i.Item.Place == place && 
                                (trinaryIndex == -1 || NameUtil.CidToIndex(i.Item.Param1) == trinaryIndex)) ? "1" : "0";

            return text.Replace(matched, ret);
        }

        /// <summary>
        /// Expands server variables and, for a 19-character "YYYY-MM-DD hh:mm:ss" result, returns
        /// the minutes elapsed since then; any other length gives "0".
        /// </summary>
        private string getPastTime(string text)
        {
            var time = MyApplication.Instance.ReplaceServerVariable(text);
            if (time.Length == 19) // DateTime.ParseでYYYY-MM-DD hh:mm:ss形式のみにしているため...
            {
                var sTime = DateTime.Parse(time);
                return (DateTime.Now - sTime).TotalMinutes.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Expands script text. GET_PAST_TIME(...) returns elapsed minutes, and text without "$"
        /// returns unchanged. Otherwise it replaces, in order, item checks, flash variables, menu
        /// flags, then player, chapter, date and per-character values, and finally server and
        /// tutorial variables. Information scripts stop after the menu flags.
        /// </summary>
        public string ReplaceVariable(string text)
        {
            // get_date_paramによる経過時間の取得処理
            if (text.StartsWith("GET_PAST_TIME("))
            {
                const string key = "GET_PAST_TIME(";
                int from = key.Length;
                // The argument runs up to the last ")", so nested parentheses stay inside it.
                int len = text.LastIndexOf(")") - from;

                return getPastTime(text.Substring(from, len));
            }

            if (!text.Any(c => c == '$'))
            {
                return text;
            }

            if (text.Contains("$Has_"))
            {
                text = ReplaceHasItemCheck(text);
            }

            foreach (var v in variableList)
            {
                text = text.Replace(v.Key, v.Value);
            }

            foreach (var s in MenuControlFlags.Data)
            {
                text = text.Replace("$" + s.Key.ToString() + "$", s.Value.ToString());
            }

            if (IsInformation())
            {
                return text;
            }

            Dictionary<Lovers, string> lovers = new Dictionary<Lovers, string> {
                { Lovers.Bot, "bot" },
                { Lovers.Friend, "friend" },
                { Lovers.Lover, "lovers" },
                { Lovers.Married, "married" }
            };

            int currentChapterNo = MyApplication.Instance.GetCurrentChapter();
            text = text.Replace("$handle$", ParamWatcher.Instance.Nickname());
            text = text.Replace("$lastsel$", this.ActGetLastSelectedText());
            text = text.Replace("$me$", MyApplication.Instance.GetFirstPerson());
            text = text.Replace("$now_chapter$", currentChapterNo.ToString());
            text = text.Replace("$now_channel$", MyApplication.Instance.GetCurrentTrinaryName(99));
            text = text.Replace("$tutorial$", (Tutorial.InProgress() + 1).ToString());
            text = text.Replace("$night_mode$", CharacterAnimationCommand.NightMotion);

            int maxChapter = 1;
            if (text.Contains("$now_"))
            {
                GameServer.Instance.GetServerTime(time =>
                        {
                            text = text.Replace("$now_year$", time.Year.ToString());
                            text = text.Replace("$now_month$", time.Month.ToString());
                            text = text.Replace("$now_day$", time.Day.ToString());
                            text = text.Replace("$now_hour$", time.Hour.ToString());
                            text = text.Replace("$now_min$", time.Minute.ToString());
                            text = text.Replace("$now_sec$", time.Second.ToString());
                        });
            }

            // Expands per-character tokens for each character number, formatted as two digits
            // (ch01, ch02 and so on), and tracks the highest chapter reached for "$max_chapter$".
            foreach (var pair in NameUtil.GetTrinaryNumberDictionary())
            {
                var characterStatus = MyApplication.Instance.GetCharacterStatus(pair.Key);
                var chapterStatus = MyApplication.Instance.GetChapterCharacterStatus(pair.Key, currentChapterNo);
                text = text.Replace(string.Format("$love2_ch{0:D2}$", pair.Value), chapterStatus.Love2heart.ToString());
                text = text.Replace(string.Format("$nade2_ch{0:D2}$", pair.Value), characterStatus.GokigenPoint.ToString());
                text = text.Replace(string.Format("$stance_ch{0:D2}$", pair.Value), lovers.CheckedAt(characterStatus.Lovers));
                text = text.Replace(string.Format("$nowcos_ch{0:D2}$", pair.Value), MyApplication.Instance.GetCurrentCostume(pair.Key, GetTimezoneName()).Name);
                text = text.Replace(string.Format("$cos_day_ch{0:D2}$", pair.Value), MyApplication.Instance.GetCurrentCostume(pair.Key, "day").Name);
                text = text.Replace(string.Format("$cos_twilight_ch{0:D2}$", pair.Value), MyApplication.Instance.GetCurrentCostume(pair.Key, "twilight").Name);
                text = text.Replace(string.Format("$cos_night_ch{0:D2}$", pair.Value), MyApplication.Instance.GetCurrentCostume(pair.Key, "night").Name);
                text = text.Replace(string.Format("$cos_spiritual_ch{0:D2}$", pair.Value), MyApplication.Instance.GetCurrentCostume(pair.Key, "spiritual").Name);

                var chnum = characterStatus.Chapter.Id.Get();
                maxChapter = Mathf.Max(maxChapter, chnum);
                text = text.Replace(string.Format("$max_chapter_CH{0:D2}$", pair.Value), chnum.ToString());
            }
            text = text.Replace("$max_chapter$", maxChapter.ToString());
            text = MyApplication.Instance.ReplaceServerVariable(text);
            text = MyApplication.Instance.ReplaceTutorialFlags(text);

            return text;
        }

        public enum ButtonType
        {
            AutoButton,
            SkipButton,
            BackButton,
            AllSkipButton,
            WindowButton,
            CameraButton
        }

        /// <summary>
        /// Shows or hides one system button and remembers the auto and skip choices for
        /// EnableSkipAutoButton. Showing the back button hides all-skip and the reverse, so at most
        /// one of those two appears.
        /// </summary>
        public void ActSystemButton(ButtonType btn, bool show)
        {
            switch (btn)
            {
                case ButtonType.AutoButton:
                    showAutoButton = show;
                    setAutoButtonAnimation(show);
                    break;
                case ButtonType.SkipButton:
                    showSkipButton = show;
                    ShowSkipButton(show);
                    break;
                case ButtonType.BackButton:
                {
                    var button = GetBackButton();
                    if (button != null)
                    {
                        button.gameObject.SetActive(show);
                        var skipButton = GetAllSkipButton();
                        if (skipButton != null && show)
                        {
                            skipButton.gameObject.SetActive(!show);
                        }
                    }
                    break;
                }
                case ButtonType.AllSkipButton:
                {
                    var button = GetAllSkipButton();
                    if (button != null)
                    {
                        button.gameObject.SetActive(show);
                        var backButton = GetBackButton();
                        if (backButton != null && show)
                        {
                            backButton.gameObject.SetActive(!show);
                        }
                    }
                    break;
                }
                case ButtonType.WindowButton:
                    ShowWindowButton(show);
                    break;
                case ButtonType.CameraButton:
                    // The camera flag must be set before ShowCameraButton, which checks it.
                    this.cameraShowFlag = show;
                    ShowCameraButton(show);
                    break;
            }
        }

        public void FlashVariableClear()
        {
            FlashVairableList();
        }
    }
}
