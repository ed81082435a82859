/*
 * Runs the anime-viewing scene. OnStart wires the native video player's callbacks and a
 * WatchAnimeScript's play, stop, exit and status hooks. OnReady then either loads the video named
 * by the static PlayVideoId, which is the scenario entry, or shows a selection menu whose choice
 * builds a "stream_NNN" tag for the script. Each frame OnUpdate re-skins both play buttons when
 * the player status changes and ticks the script; once a video is chosen it also feeds touch
 * input, whose clicks and flicks become script events suffixed with sectorId. OnMenu and OnClose
 * tear playback down, and OnClose returns to the scenario or the title depending on the entry
 * path.
 */
using BranoTo;
using Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using static UI.Window;
using UnityEngine;
using UnityEngine.UI;
using CommonWindow;

/// <summary>
/// Watch anime scene behaviour.
/// </summary>
public class WatchAnimeSceneBehaviour : BaseScene
{
  /// <summary>
  /// When non-empty, the scene acts as entered from a scenario: OnReady plays this video directly,
  /// ReturnToScenario closes instead of reopening the menu, and gotoScenario clears it on the way
  /// out.
  /// </summary>
  public static string PlayVideoId = string.Empty;                  //!< 実行する動画ID

  public static string PlayVideoName = string.Empty;                //!< 動画タイトル

  /// <summary>
  /// Passed to the script's Load together with the video tag; the menu path overwrites it with the
  /// selected character.
  /// </summary>
  public static int PlayVideoCharacterId = 0;                       //!< 再生したアニメのキャラID

  /// <summary>
  /// While true, OnPlayButton returns at once, so neither pause nor resume nor the OnPlay/OnStop
  /// events happen.
  /// </summary>
  public static bool disablePlayButton = false;                     //!< 再生ボタン押下不可のフラグ

  /// <summary>
  /// While true, OnClickFullscreenButton does nothing; it also sets the portrait button's
  /// fullscreen-lock icon when the menu window finishes building.
  /// </summary>
  public static bool disableFullscreenButton = false;               //!< フルスクリーンボタン押下不可のフラグ

  /// <summary>
  /// Set true in OnReady; cleared when the user declines the notice dialog and when OnClose tears
  /// down.
  /// </summary>
  public static bool isFromAnime = false;                           //!< アニメ画面からの遷移フラグ

  /// <summary>
  /// Appended to every OnPlay, OnStop, OnTouch and OnFlick event name, so script handlers have to
  /// listen for the suffixed name.
  /// </summary>
  public static string sectorId = string.Empty;                     //!< 参照するID（シーン単位でUniqueにするためにキース文字列の末尾に付与）

  public VideoPlayerPlugin VideoPlayerPlugin;                       //!< ネイティブプレイヤー呼び出しの参照

  private CommonWindow.Dialog dialogWindow;                         //!< 警告ダイアログの参照

  private WatchAnimeScript watchAnimeScript = new WatchAnimeScript();   //!< アニメスクリプトのコマンド

  private Entity.Option option;                                     //!< オプション設定

  public UnityEngine.UI.Dropdown Dropdown;                          //!< リピート用のプルダウン

  [SerializeField]
  public System.Collections.Generic.List<BranoTo.PositionSettingParam> BucTable = new System.Collections.Generic.List<BranoTo.PositionSettingParam>();  //バスト描写指定いれる用

  public static float scrollY;

  public UnityEngine.UI.Text MessageAnimeview;

  public UnityEngine.UI.Text MessageScenario;

  public UnityEngine.UI.Text MessageLandscape;

  public UnityEngine.GameObject Sheld;

  private VideoPlayerPlugin.Status nowBuckup;

  /// <summary>
  /// Last status seen by OnUpdate; both buttons are re-skinned only on the frame the player status
  /// differs from it.
  /// </summary>
  private VideoPlayerPlugin.Status statusBak;

  /// <summary>
  /// Gates touch processing in OnUpdate; it becomes true only once a video is being loaded, either
  /// on scenario entry or on a menu choice.
  /// </summary>
  private bool animeReady;

  [SerializeField]
  private PlayControlButton landscapePlayButton_;

  [SerializeField]
  private PlayControlButton portratePlayButton_;

  private Action onEnd;

  /// <summary>
  /// Holds the key built by the latest PlayStandby and handed to the player's start procedure.
  /// </summary>
  private BgnCryptoKey currentBgnCryptoKey;

  /// <summary>
  /// Guard for OnMenu: OnMenu clears it and only showMenu's start hook sets it again, so repeated
  /// OnMenu calls in between return early.
  /// </summary>
  private bool isOnMenuCall = true;

  private Util.TouchMotion fingerMotion = new Util.TouchMotion();

  /// <summary>
  /// シーン名取得
  /// </summary>
  /// <returns>The bgm name.</returns>
  public override string GetBgmName()
  {
    if (string.IsNullOrEmpty(PlayVideoId))
    {
      return null;
    }
    return "NULL";
  }

  /// <summary>
  /// 初期化
  /// </summary>
  protected override void OnStart()
  {
    // Player events are routed into the scene: finishing becomes the script's OnFinish event,
    // position feeds the script clock, and errors open a dialog.
    this.VideoPlayerPlugin.OnPlayFinished = this.onPlayFinished;
    this.VideoPlayerPlugin.OnPlayError = this.onPlayError;

    this.VideoPlayerPlugin.OnChangePosition = this.onChangePosition;
    this.VideoPlayerPlugin.OnChangeStatus = this.onChangeStatus;

    // The script controls playback only through these delegates, so its play and stop requests
    // pass through doPlayMode and doStopMovie and are filtered by the player's current status.
    watchAnimeScript.BucTable = BucTable;
    watchAnimeScript.doPlayMovie = this.doPlayMode;
    watchAnimeScript.doStopMovie = this.doStopMovie;
    watchAnimeScript.doExit = this.doExit;
    watchAnimeScript.isPlaying = this.isPlaying;

    // The touch helper reports clicks and flicks; IsDisableTouch returns false for every position,
    // so nothing is filtered out.
    fingerMotion.SetOnClick(OnClickScreen);
    fingerMotion.SetIsDisableTouch(IsDisableTouch);
    fingerMotion.SetOnFlick(OnFlickScreen);

    // Loading starts here, but IsReady stays false until AnimeInfo reports ready; a failed load
    // shows an error dialog.
    StartCoroutine(AnimeInfo.Load(delegate (bool success)
    {
      if (!success) BaseScene.GetBaseScene().ShowErrorDialog("データサーバに接続できません。\n<size=20>(Datafile 10 failed.)</size>", 124, null, null, false);
    }));

    // The hardware back handler is taken and cleared before it runs, so it fires once per
    // assignment and may install a new handler without having it wiped; nothing happens while ADV
    // hardware button handling is active.
    SetBackButtonCallback(delegate () {
      if (!BranoTo.ADVCmds.isADVHardButtonActive)
      {
        if (BaseScene.HardButtonAction != null)
        {
          var temp = BaseScene.HardButtonAction;
          BaseScene.HardButtonAction = null;
          temp();
        }
      }
    }, true);

  }

  bool IsDisableTouch(Vector3 pos)
  {
    return false;
  }

  /// <summary>
  /// 準備完了チェック
  /// </summary>
  /// <returns>The ready.</returns>
  public override bool IsReady()
  {
    // Ready only when both the base readiness and the AnimeInfo load started in OnStart report
    // done.
    if (!base.IsReady())
    {
      return false;
    }

    return AnimeInfo.IsReady();
  }

  /// <summary>
  /// 準備完了
  /// </summary>
  protected override void OnReady()
  {
    isFromAnime = true;
    // The script is initialized before any Load; the menu path initializes it again for each
    // selection.
    watchAnimeScript.Initialize(this);

    if (string.IsNullOrEmpty(PlayVideoId))
    {
      // シナリオから来てない？
      if (MyApplication.Instance.GetCharacterObjects() == null)
      {
        // With no character objects, the "sample1" script is loaded with character 0, skipping
        // both the notice and the menu.
        StartCoroutine(watchAnimeScript.Load("sample1", 0, delegate ()
        {
          StartCoroutine(watchAnimeScript.Run());
        }
        ));
      }
      else
      {
        //メニュー画面の初回表示ポップアップ
        option = MyApplication.Instance.GetOptionData();

        //確認済みかを確認
        //確認済みだったら通常のメニュー展開
        if (option.NoticeAnime)
        {
          // The notice dialog appears only until it is accepted once; accepting saves the option,
          // so later visits open the menu directly.
          showMenu();
        }
        //未確認なら、まず警告ダイアログを表示し、閲覧済みに更新
        else
        {
          DrawDialogMassage(
                  "",
                  Dialog.Kind.OkCancel,
                  "Dialog_NoticeAnime",
                  "DialogOpen",
                  null,
                delegate ()
                {
                  //確認した時
                  option.NoticeAnime = true;
                  MyApplication.Instance.SaveOptionData();

                  PlaySeTag("SuperOk");
                  ClosedModalWindow();
                  showMenu();
                  return;
                },
                delegate ()
                {
                  //確認しなかった時
                  PlaySeTag("Cancel");

                  // Declining leaves the notice unseen, cancels all asset loads and changes to the
                  // title scene.
                  isFromAnime = false;

                  ClosedModalWindow();
                  StopBgmForScript(1.5f);
                  StartCoroutine(AssetBundleManager.AllLoadingCancel(null));
                  ChangeScene(Belririx.Masterdata.Scenario.SceneType.Title, 0.5f);
                  return;
                });
        }
      }
    }
    else
    {
      // Scenario entry: touch is enabled at once and the scenario-style background, top bar and
      // back button replace the menu ones.
      animeReady = true;

      //背景
      var BgCanvasPanel = GameObject.Find("BackgroundCanvas").transform;
      BgCanvasPanel.Find("BackgroundQuake/fromMenu").gameObject.SetActive(false);
      BgCanvasPanel.Find("Panel/Temporary/TopBar").gameObject.SetActive(false);
      BgCanvasPanel.Find("Panel/Temporary/BackButton").gameObject.SetActive(false);
      BgCanvasPanel.Find("BackgroundQuake/fromScenario").gameObject.SetActive(true);
      BgCanvasPanel.Find("Panel/Temporary/TopBarScenario").gameObject.SetActive(true);
      BgCanvasPanel.Find("Panel/Temporary/BackButtonScenario").gameObject.SetActive(true);

      //ハード戻る
      BaseScene.HardButtonAction = delegate ()
      {
        // PlayVideoId is read when the button is pressed, not when this handler is assigned.
        if (HasModalWindow())
        {
          ClosedModalWindow();
        }

        OnClose(!string.IsNullOrEmpty(PlayVideoId)); //PlayVideoIdがあったらシナリオからの遷移
      };

      //メッセージの背景設定
      var BgStatusBarGraphic = BgCanvasPanel.Find("Panel/Background/statusbar").GetComponent<Image>();
      BgStatusBarGraphic.color = new Color32(32, 32, 32, 255);
      //メッセージの色設定
      var MessageBarText = BgCanvasPanel.Find("Panel/Background/statusbar/Message").GetComponent<Text>();
      MessageBarText.color = new Color32(255, 255, 255, 255);

      // The same mvTitle entry for PlayVideoId goes to all three labels (animeview, scenario and
      // landscape).
      MessageAnimeview.text = string.Format("{0}", AnimeInfo.Get(PlayVideoId)["mvTitle"].ToString());
      MessageScenario.text = string.Format("{0}", AnimeInfo.Get(PlayVideoId)["mvTitle"].ToString());
      MessageLandscape.text = string.Format("{0}", AnimeInfo.Get(PlayVideoId)["mvTitle"].ToString());

      StartCoroutine(watchAnimeScript.Load(
      PlayVideoId, 
      PlayVideoCharacterId, 
      delegate ()
      {
        StartCoroutine(watchAnimeScript.Run());
      }));
    }

    // Fades in at the end of OnReady on every path.
    ScreenFadeManager.Instance.FadeIn(0.1f, Color.black, delegate () {
    });
  }

  private void showMenu()
  {
    // Also scheduled by name from OnMenu through Invoke, so renaming this method breaks that call.
    var window = AddModalWindow<AnimeSelectWindow>();
    window.OnStartHook = delegate ()
    {
      // Everything is wired when the window starts: the OnMenu guard is re-armed, menu BGM and
      // voice start, and the end, back and close hooks are set.
      isOnMenuCall = true;
      PlayBgm("M09", true);
      PlayVoiceSysRndomChr("sys_anime", 1, false, false);

      window.GetPanel("Panel").transform.localPosition = new Vector3(0, 0, 0);

      window.onEnd = delegate ()
      {
        // Goes through endWithRot so a landscape screen is rotated back before the menu reopens.
        StartCoroutine(endWithRot());
      };

      window.OnBackCB = delegate ()
      {
        // Back waits for all pending asset loads to be cancelled, and only then closes the window
        // and leaves for the title through OnClose(false).
        StartCoroutine(AssetBundleManager.AllLoadingCancel(null, delegate ()
        {
          window.Close();
          OnClose(false);
        }));
      };

      window.OnCloseCB = delegate ()
      {
        StartCoroutine(AssetBundleManager.AllLoadingCancel(null, delegate ()
        {
          window.Close();
        }));
      };

      window.Make(delegate ()
      {
        int episode = window.nowChapter;
        StopBgmForScript(1.5f);
        animeReady = true;
        // Chapter times ten, zero-padded to three digits: chapter 3 gives "stream_030", chapter 12
        // gives "stream_120".
        string tag = string.Format("stream_{0:000}", episode * 10);

        //バナー下のタイトル文言
        MessageAnimeview.text = string.Format("{0}", AnimeInfo.Get(tag)["mvTitle"].ToString());
        MessageScenario.text = string.Format("{0}", AnimeInfo.Get(tag)["mvTitle"].ToString());
        MessageLandscape.text = string.Format("{0}", AnimeInfo.Get(tag)["mvTitle"].ToString());

        PlayVideoCharacterId = window.nowChara;
        // The script is re-initialized before each selection's load, the same order OnReady uses.
        watchAnimeScript.Initialize(this);

        StartCoroutine(watchAnimeScript.Load(tag, PlayVideoCharacterId, delegate ()
        {
          StartCoroutine(watchAnimeScript.Run());
        }));
      },
       delegate ()
       {
         // Second callback: the portrait fullscreen-lock icon follows disableFullscreenButton, and
         // the seek bar is reset.
         portratePlayButton_.DisableFullscreenObject.SetActive(disableFullscreenButton);
         VideoPlayerPlugin.ResetSeekBar();
       });

      // Sheld, raised by OnMenu and OnClose, is lowered once the menu window has started.
      Sheld.SetActive(false);
    };
  }

  private IEnumerator endWithRot()
  {
    // In landscape the orientation toggle is pushed and half a second passes before OnMenu; in
    // portrait OnMenu runs straight away.
    if (Screen.orientation == ScreenOrientation.Landscape)
    {
      // [Design] 画面回転終了まで少し遅延
      this.VideoPlayerPlugin.OnPushChangeOrientation();
      yield return new WaitForSeconds(0.5f);
    }

    this.OnMenu();
    yield return null;
  }

  /// <summary>
  /// 更新処理
  /// </summary>
  protected override void OnUpdate()
  {
    // statusBak starts at the enum default, so the first frame whose status differs from it
    // triggers the first re-skin.
    if (statusBak != this.VideoPlayerPlugin.VideoStatus)
    {
      statusBak = this.VideoPlayerPlugin.VideoStatus;

      this.setupPlayButton(portratePlayButton_, this.VideoPlayerPlugin.VideoStatus);
      this.setupPlayButton(landscapePlayButton_, this.VideoPlayerPlugin.VideoStatus);
    }

    watchAnimeScript.Update();

    // Touch input is ignored until animeReady is set.
    if (animeReady)
    {
      fingerMotion.Update();
    }
  }

  /// <summary>
  /// 再生要求処理
  /// </summary>
  private void doPlayMode()
  {
    // Script play requests: Pause resumes; Playing, NotReady and PLAY_END are ignored; any other
    // status, including INITIALIZE and BUFFER through default, starts the script's VideoTag with
    // autoplay.
    switch (this.VideoPlayerPlugin.VideoStatus)
    {
      case VideoPlayerPlugin.Status.Pause:
        // リジューム
        this.VideoPlayerPlugin.Resume();

        break;

      case VideoPlayerPlugin.Status.Playing:
      case VideoPlayerPlugin.Status.NotReady:
      case VideoPlayerPlugin.Status.PLAY_END:
        // なにもしない
        break;

      case VideoPlayerPlugin.Status.STOP:
      case VideoPlayerPlugin.Status.Ready:
      case VideoPlayerPlugin.Status.PLAY:
      default:
        // 初回再生
        this.PlaySetup(watchAnimeScript.VideoTag, true);
        break;
    }
  }

  /// <summary>
  /// 停止要求処理
  /// </summary>
  private void doStopMovie()
  {
    // Only Playing pauses; every other status, listed or not, leaves the player as it is.
    switch (this.VideoPlayerPlugin.VideoStatus)
    {
      case VideoPlayerPlugin.Status.Playing:

        // 一時停止
        this.VideoPlayerPlugin.Pause();

        break;

      case VideoPlayerPlugin.Status.NotReady:
      case VideoPlayerPlugin.Status.STOP:
      case VideoPlayerPlugin.Status.Ready:
      case VideoPlayerPlugin.Status.PLAY_END:
      case VideoPlayerPlugin.Status.Pause:
        // なにもしない
        break;
    }
  }

  /// <summary>
  /// 動画再生中かを返す
  /// </summary>
  /// <returns>The playing.</returns>
  private bool isPlaying()
  {
    // Only Playing counts, so PLAY and BUFFER report false.
    switch (this.VideoPlayerPlugin.VideoStatus)
    {
      case VideoPlayerPlugin.Status.Playing:
        {
          // 再生中
          return true;
        }
    }
    // 再生中じゃない
    return false;
  }

  /// <summary>
  /// 再生終了したら終了イベントとして呼び送る
  /// </summary>
  private void onPlayFinished()
  {
    // The end of a video reaches the script as OnFinish, without the sectorId suffix that input
    // events carry.
    this.watchAnimeScript.EventOccurred("OnFinish");
  }

  /// <summary>
  /// Ons the play error.
  /// </summary>
  /// <param name="onEnd">On end.</param>
  /// <param name="onDestroy">On destroy.</param>
  private void onPlayError(Action onEnd, Action onDestroy)
  {
    // The end and destroy actions come from the player and run from the dialog's two callbacks.
    ShowErrorDialog("動画サーバーに接続できません。\n<size=20>(Code:201)</size>", 402, delegate ()
    {
      onEnd();
    }, delegate ()
    {
      onDestroy();
    }, true);
  }

  /// <summary>
  /// 動画終了時のアクション設定
  /// </summary>
  private void doExit()
  {
    // Script exit goes through ReturnToScenario, which chooses menu or close from PlayVideoId.
    StartCoroutine(ReturnToScenario());
  }

  /// <summary>
  /// ポジション移動
  /// </summary>
  /// <param name="pos">Position.</param>
  private void onChangePosition(float pos)
  {
    // Keeps the script's current time equal to the position the player reports.
    this.watchAnimeScript.SetCurrentTime(pos);
  }

  /// <summary>
  /// シナリオに戻る
  /// </summary>
  private IEnumerator ReturnToScenario()
  {
    // [Design] タップ操作に応じたエフェクト(ボタンへのスケールなど)を出して欲しいとリクエストだったので
    yield return new WaitForSeconds(0.1f);

    // ビデオ再生終わったら↓を呼ぶ
    if (string.IsNullOrEmpty(PlayVideoId))
    {
      OnMenu();
    }
    else
    {
      OnClose(true);
    }
  }

  /// <summary>
  /// プレイ準備（指定されたタグで開始する)
  /// </summary>
  /// <param name="tag">Tag.</param>
  /// <param name="autoplay">If set to <c>true</c> autoplay.</param>
  private IEnumerator PlayStandby(string tag, bool autoplay = true)
  {
    // Polls each frame until the player reports Ready, then waits another half second before
    // building the key.
    while (!this.VideoPlayerPlugin.Ready)
    {
      yield return null;
    }

    yield return new WaitForSeconds(0.5f);

    // A null tag falls back to PlayVideoId. A failed key setup shows an error dialog, but the key
    // is still passed to PlayStartProc.
    if (tag == null)
    {
      this.currentBgnCryptoKey = this.GetBgnCryptoKey(WatchAnimeSceneBehaviour.PlayVideoId);
    }
    else
    {
      this.currentBgnCryptoKey = this.GetBgnCryptoKey(tag);
    }
    yield return VideoPlayerPlugin.PlayStartProc(this.currentBgnCryptoKey, autoplay);
  }

  /// <summary>
  /// 再生ボタン操作
  /// </summary>
  public void OnPlayButton()
  {
    if (disablePlayButton)
    {
      return;
    }

    // Pause resumes and fires OnPlay plus sectorId; Playing pauses and fires OnStop plus sectorId;
    // other states do nothing and fire nothing.
    switch (this.VideoPlayerPlugin.VideoStatus)
    {
      // 停止中
      case VideoPlayerPlugin.Status.Pause:
        {
          this.PlaySeTag("play");
          // リジューム
          this.VideoPlayerPlugin.Resume();

          // なんかボタン押されたらイベント飛ばす
          this.watchAnimeScript.EventOccurred("OnPlay" + WatchAnimeSceneBehaviour.sectorId);

          break;
        }

      // 再生中
      case VideoPlayerPlugin.Status.Playing:
        {
          this.PlaySeTag("play");
          // 一時停止
          this.VideoPlayerPlugin.Pause();

          // なんかボタン押されたらイベント飛ばす
          this.watchAnimeScript.EventOccurred("OnStop" + WatchAnimeSceneBehaviour.sectorId);

          break;
        }

      default:
        {
          break;
        }
    }
  }

  /// <summary>
  /// シナリオから指定して遷移させるとき用に
  /// </summary>
  /// <param name="videotag">Videotag.</param>
  /// <param name="autoplay">If set to <c>true</c> autoplay.</param>
  private void PlaySetup(string videotag, bool autoplay)
  {
    // BGM fades over 1.5 seconds while PlayStandby waits for the player.
    this.StopBgmForScript(1.5f);
    StartCoroutine(this.PlayStandby(videotag, autoplay));
  }

  /// <summary>
  /// 何かしらにより状態が変更されたとき
  /// </summary>
  /// <param name="old">Old.</param>
  /// <param name="now">Now.</param>
  public void onChangeStatus(VideoPlayerPlugin.Status old, VideoPlayerPlugin.Status now)
  {
  }

  /// <summary>
  /// ボタン群のセットアップ
  /// </summary>
  /// <param name="playbutton">playボタン</param>
  /// <param name="now">Now.</param>
  private void setupPlayButton(PlayControlButton playbutton, VideoPlayerPlugin.Status now)
  {
    // A null button is skipped.
    if (playbutton != null)
    {
      playbutton.Setup(now);
    }
  }

  /// <summary>
  /// ボタン初期化
  /// </summary>
  private void BtnStatusInitialize()
  {
    this.initSetupPlayButton(this.portratePlayButton_);
    this.initSetupPlayButton(this.landscapePlayButton_);
  }

  /// <summary>
  /// 初期化時のプレイボタンセットアップ
  /// </summary>
  /// <param name="playButton">プレイボタン.</param>
  private void initSetupPlayButton(PlayControlButton playButton)
  {
    if (playButton != null)
    {
      playButton.Initialize();
    }
  }

  public void OnMenu()
  {
    // 複数回呼ぶな
    if (!isOnMenuCall)
    {
      return;
    }
    // Cleared here and set again only in showMenu's start hook, so a second call before the menu
    // reopens returns early.
    isOnMenuCall = false;

    Sheld.SetActive(true);
    this.PlaySeTag("Cancel");

    // Stopping the player and then all coroutines on this behaviour cancels pending script runs
    // and PlayStandby; the Invoke below still fires, because StopAllCoroutines does not cancel
    // Invoke.
    this.VideoPlayerPlugin.PlayStop();

    base.StopAllCoroutines();

    this.BtnStatusInitialize();
    this.watchAnimeScript.ClearScript();
    // showMenu is scheduled by name after 1.3 seconds.
    this.Invoke("showMenu", 1.3f);
  }

  /// <summary>
  /// 閉じる
  /// </summary>
  /// <param name="isScenario">If set to <c>true</c> シナリオから来ているか</param>
  public void OnClose(bool isScenario)
  {
    Sheld.SetActive(true);

    // Teardown destroys the video, resets both buttons, clears three player callbacks and closes
    // modals, then goes to the title or the scenario.
    Action onPreLoad = delegate ()
    {
      isFromAnime = false;
      this.VideoPlayerPlugin.DestroyVideo();
      this.BtnStatusInitialize();
      this.VideoPlayerPlugin.OnPlayFinished = null;
      this.VideoPlayerPlugin.OnChangePosition = null;
      this.VideoPlayerPlugin.OnChangeStatus = null;

      this.ClosedModalWindow();

      // From the menu: fade BGM, cancel loads and change to the title. From a scenario: stop
      // playback, clear the back handler and move on through gotoScenario.
      if (!isScenario)
      {
        this.StopBgmForScript(1.5f);
        PlaySeTag("movieskip");
        StartCoroutine(AssetBundleManager.AllLoadingCancel(null));
        ChangeScene(Belririx.Masterdata.Scenario.SceneType.Title, 0.5f);
      }
      else
      {
        PlaySeTag("movieskip");
        this.VideoPlayerPlugin.PlayStop();
        BaseScene.HardButtonAction = null;
        BaseScene.HardButtonDefaultAction = false;
        StartCoroutine(gotoScenario());
      }
    };


    // In landscape the orientation is toggled first and teardown waits 3 seconds; in portrait it
    // runs at once.
    if (Screen.orientation == ScreenOrientation.Landscape)
    {
      VideoPlayerPlugin.OnPushChangeOrientation();
      DelayedExecution(onPreLoad, 3.0f);
    }
    else
    {
      onPreLoad();
    }
  }

  IEnumerator gotoScenario()
  {
    // After 1.3 seconds, PlayVideoId is cleared so the next entry starts in menu mode unless it is
    // set again.
    yield return new WaitForSeconds(1.3f);

    MyApplication.Instance.SetIsChapterWindow(OpenAnimationType.LeftToRight);
    ClosedModalWindow();
    PlayVideoId = string.Empty;

    ScenarioSelector.SetLastMode();
    TutorialFader.ChangeSceneToScenario(this, delegate ()
    {
      return UsualDayUtility.GetScenarioEngine();
    }, delegate ()
    {
    });
  }

  /// <summary>
  /// 暗号化キーを取得する
  /// </summary>
  /// <returns>The bgn crypto key.</returns>
  /// <param name="tag">Tag.</param>
  private BgnCryptoKey GetBgnCryptoKey(string tag)
  {
    // A false result from Setup only raises a dialog; the caller still receives this key.
    BgnCryptoKey bgnCryptoKey = new BgnCryptoKey();
    if (!bgnCryptoKey.Setup(tag))
    {
      ShowErrorDialog(string.Format("動画データの取得に失敗しました。\n<size=20>({0})</size>", tag), 403, null, null, false);
    }
    return bgnCryptoKey;
  }

  /// <summary>
  /// フルスクリーンボタン操作(ui側で参照)
  /// </summary>
  public void OnClickFullscreenButton()
  {
    if (disableFullscreenButton)
    {
      return;
    }

    this.PlaySeTag("fullscreen");

    this.VideoPlayerPlugin.OnPushChangeOrientation();
  }

  /// <summary>
  /// 画面クリックの設定をfingerMotionの機能で行う
  /// </summary>
  /// <param name="selectedObject">Selected object.</param>
  /// <param name="pos">Position.</param>
  /// <param name="rawPos">Raw position.</param>
  private void OnClickScreen(GameObject selectedObject, Vector3 pos, Vector3 rawPos)
  {
    // When the script disables clicks, a touch is dropped entirely and MouseClicked is not set.
    if (!watchAnimeScript.enableClickEvent)
    {
      return;
    }

    // 当たり判定あったらクリックイベント飛ばす
    if (Character.CollisionCheck(rawPos, delegate (UnityEngine.GameObject obj, string collisionName, Vector3 clickPos)
    {
      Debug.Log(obj.name + "がタッチされた");
      return watchAnimeScript.EventOccurred("OnTouch" + obj.name + sectorId);
    }, null))
    {
    }

    watchAnimeScript.MouseClicked = true;
  }

  /// <summary>
  /// 画面フリックの設定をfingerMotionの機能で行う
  /// </summary>
  /// <param name="deltaPos">Delta position.</param>
  /// <param name="pos">Position.</param>
  private void OnFlickScreen( Vector3 deltaPos, Vector3 pos)
  {
    // Unlike clicks, flicks ignore enableClickEvent; when CollisionCheck returns true, the flick
    // gesture is ended.
    if (Character.CollisionCheck(pos, delegate (UnityEngine.GameObject obj, string collisionName, Vector3 clickPos)
    {
      Debug.Log(obj.name + "がフリックされた");
      return watchAnimeScript.EventOccurred("OnFlick" + obj.name + sectorId);
    }, null))
    {
      fingerMotion.EndFlick();
    }

    watchAnimeScript.MouseClicked = true;
  }

  /// <summary>
  /// リピート用のプルダウン変更された時に呼ばれる
  /// </summary>
  /// <param name="n">N.</param>
  public void OnVideoTagChanged(int n)
  {
    // The selected caption text is used as the video tag, so dropdown option labels must be valid
    // tags.
    string tag = Dropdown.captionText.text;

    StartCoroutine(RestartAnimation(tag, PlayVideoCharacterId));
  }

  /// <summary>
  /// プルダウンの結果でアニメーションスクリプト再生しなおす
  /// </summary>
  /// <param name="tag">Tag.</param>
  /// <param name="id">Identifier.</param>
  IEnumerator RestartAnimation(string tag, int id)
  {
    // The video is destroyed and the script stopped before reloading; the restarted video is set
    // up without autoplay.
    this.VideoPlayerPlugin.DestroyVideo(); // ビデオ削除
    yield return watchAnimeScript.Stop();
    StartCoroutine(watchAnimeScript.Load(tag, id, delegate ()
    {
      StartCoroutine(watchAnimeScript.Run());
      PlaySetup(tag, false);
    }));
  }

  /// <summary>
  /// Dialog描画
  /// </summary>
  /// <param name="msg"></param>
  /// <param name="kind"></param>
  /// <param name="prefab"></param>
  /// <param name="setag"></param>
  /// <param name="OptionParam"></param>
  /// <param name="onOk"></param>
  /// <param name="onCancel"></param>
  private void DrawDialogMassage(string msg, Dialog.Kind kind, string prefab, string setag = "DialogOpen", System.Collections.Generic.Dictionary<string, string> OptionParam = null, Action onOk = null, Action onCancel = null)
  {
    // Each call adds a new Dialog component; Make runs now and again in the start hook.
    dialogWindow = gameObject.AddComponent<Dialog>();

    dialogWindow.Make(kind, prefab, "", msg, setag, OptionParam);
    dialogWindow.OnStartHook = delegate ()
    {
      dialogWindow.Make(kind, prefab, "", msg, setag, OptionParam);
    };

    dialogWindow.SetOkEvent(onOk);
    dialogWindow.SetCancelEvent(onCancel);
  }
}
