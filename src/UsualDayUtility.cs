/*
 * Drives a home-screen UI by looking up canvases, icon roots and buttons by name every time they
 * are needed, keeping a per-icon enabled flag that gates visibility, running a one-shot timer, and
 * moving the icon cluster over the character's head. The owner calls OnStart once for textures and
 * the icon list, then OnUpdate each frame so a timer started by StartTimer can advance. Idle
 * circling needs SetRotateIconPositionParam before UpdateIdleIconAnimation, and the gokigen badge
 * needs SetGokigenPointNewArrivalData before UpdateGokigenPointNewArrival. Click gating depends on
 * SetIconActive having set isIconActive, which CheckButtonClick reads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Plain class with no Unity base, so nothing here runs on its own; every frame-based effect
/// depends on the owner calling OnUpdate or UpdateIdleIconAnimation.
/// </summary>
public class UsualDayUtility
{
  public enum TutorialKind{
    goHome,
    firstHome,
    secondHome,
    firstSpiritual,

    firstBossWin,
    goDaydra,
    firstDaydra,
    goNightTime,
    firstNightTime,
    goSecret,
    firstSecret,
    secret2,
    endTutorial,
  }
  // Canvasのローカル識別
  public enum CanvasKind
  { Canvas, 
    Fixing, 
    Menu, 
    Icon, 
    Slide, 
    Circle, 
    /// <summary>
    /// Click has no entry in GetCanvasName's dictionary, so looking up its name throws
    /// KeyNotFoundException.
    /// </summary>
    Click, 
  }
  // Home時のアイコン種別
  public enum IconKind
  {
    /// <summary>
    /// The numeric value of each member (0 for Profile, counting up) indexes the enabled array.
    /// That array is sized from the member count, so new members get a flag automatically, but
    /// reordering shifts which flag belongs to which icon.
    /// </summary>
    Profile,  // プロフィールボタン
    Omoide,   // おもいでボタン
    Date,     // データデートボタン
    Costume,  // 服着替えボタン
    Bye,      // いってきますボタン
    Dive,     // 探索
    Present,  // プレゼント
    Battle,   // バトルボタン
    Boost,    // ブーストボタン
    Secret,   // シークレットボタン（ドーズ登場）
    Sleep,   // おやすみボタン（現在保険）
    WakeUp,   // おはようボタン（現在保険）
    Buy,      // 純石消費コンテニュー
    Gokigen,  // ごきげんポイント消費ショップ
    Chapter, // チャプター選択
    NextTime, // 次の時間帯へ
    BackTiem, // 前の時間帯へ

    Vacances, // ドーズの長期旅行から戻るボタン
    GoVacances, // ドーズの長期旅行に行くボタン

    Mission,
  };

  /// <summary>
  /// Compared against HomeSceneBehaviour.idleSequenceNo when deciding whether the tap button may
  /// appear.
  /// </summary>
  public enum HomeScriptKind
  {
    Initialize,
    Idle,
    Menu,
  };

  /// <summary>
  /// One icon's circular idle motion around the local position captured when its transform getter
  /// is set.
  /// </summary>
  public class IconAnimationParam
  {
    public IconKind iconKind;
    public float radius;
    public float theta;
    public float duration;

    /// <summary>
    /// Kept as a getter so the transform is re-found by name on each call rather than stored.
    /// </summary>
    System.Func<Transform> getTransform;
    /// <summary>
    /// Centre of the circle, taken once in SetTransformGetter.
    /// </summary>
    Vector3 originalPos;

    public IconAnimationParam() { }

    public void SetTransformGetter(System.Func<Transform> f)
    {
      getTransform = f;
      // Invokes the getter immediately, so the target object must already exist at setup time or
      // this throws.
      originalPos = f().localPosition;
    }

    public Transform GetTransform()
    {
      return getTransform();
    }

    /// <summary>
    /// Returns the position for the current angle, then advances the angle by 2π/(60·duration).
    /// That completes one loop per duration seconds at 60 calls a second. Example: duration 4 gives
    /// a step of 2π/240 ≈ 0.026 rad, so 240 calls make one full circle.
    /// </summary>
    public Vector3 Update()
    {
      // The offset uses theta before the increment, so the first call returns the position at the
      // starting angle.
      Vector3 posOffset = new Vector3(Mathf.Cos(theta) * radius, Mathf.Sin(theta) * radius, 0);
      theta += 2.0f * Mathf.PI / (60 * duration);
      return originalPos + posOffset;
    }
  }
    //Easeと対応させる
    Shand.Easing timer;
    List<IconKind> iconList;
    /// <summary>
    /// Empty until SetRotateIconPositionParam fills it, so UpdateIconMenu moves nothing before
    /// that.
    /// </summary>
    List<IconAnimationParam> idleIconAnimationList = new List<IconAnimationParam>();
    /// <summary>
    /// One flag per IconKind, all true at first; visibility requests are ANDed with the icon's
    /// flag.
    /// </summary>
    bool[] enabled = Enumerable.Repeat<bool>(true, System.Enum.GetNames(typeof(IconKind)).Length).ToArray();
	/// <summary>
	/// False until SetIconActive sees the Bye or Dive idle animation, so CheckButtonClick rejects
	/// clicks until then.
	/// </summary>
	public bool isIconActive=false;
	public bool isEventRunning=false;
	public Texture2D homeBarPresentImage;
	public Texture2D  homeBarProfileImage;
	/// <summary>
	/// Badge transform stored by SetGokigenPointNewArrivalData; UpdateGokigenPointNewArrival
	/// dereferences it without a check.
	/// </summary>
	Transform gokigenPointArrival1;
	public UsualDayUtility()
  {
  }
  //初期化
  public void OnStart()
  {
	// Uses Resources.Load with an as-cast, so a missing or wrongly typed asset leaves the field
	// null instead of throwing here.
	SetTexture();

    iconList = new List<IconKind>();
    iconList.Add(IconKind.Profile);
    iconList.Add(IconKind.Omoide);
    iconList.Add(IconKind.Date);
    iconList.Add(IconKind.Costume);
    iconList.Add(IconKind.Bye);
    iconList.Add(IconKind.Dive);
    iconList.Add(IconKind.Battle);
    iconList.Add(IconKind.Boost);
    iconList.Add(IconKind.Secret);
    iconList.Add(IconKind.Sleep);
    iconList.Add(IconKind.WakeUp);
  }

  /// <summary>
  /// Advances the running timer by this frame's elapsed seconds; with no timer it does nothing.
  /// </summary>
  public void OnUpdate()
  {
    if (timer != null)
    {
      timer.UpdateValue(Time.deltaTime);
    }
  }

  /// <summary>
  /// Night gets white text and every other timezone black. GetObjectText returns null when the
  /// canvas or child is missing, and setting color on that would throw.
  /// </summary>
  public void ChangeTimeTextColor(Belririx.Masterdata.Scenario.Timezone kind)
  {
	Color timeTextColor;
	if (Belririx.Masterdata.Scenario.Timezone.Night == kind)
    {
		//黒の時は文字色を白に
		timeTextColor = Color.white;
    }
    else
    {
		timeTextColor = Color.black;
    }
    GetObjectText(CanvasKind.Fixing, "TimeText").color = timeTextColor;
	GetObjectText(CanvasKind.Fixing, "BattText").color = timeTextColor;
  }
  void SetTexture()
  {
	homeBarPresentImage = Resources.Load("Textures/HomeBarImage_Present") as Texture2D;
	homeBarProfileImage = Resources.Load("Textures/HomeBarImage_Profile") as Texture2D;
  }
 /// <summary>
 /// Follows IconCanvas/IconRoot/&lt;root name&gt;. It throws if any link is missing, or if the kind
 /// has no root name (Buy, Gokigen, Chapter, NextTime, BackTiem).
 /// </summary>
 public Transform GetIconRootTransform(IconKind kind)
  {
    return GameObject.Find(GetCanvasName(CanvasKind.Icon)).transform.FindChild("IconRoot").transform.FindChild(GetIconRootName(kind)).transform;
  }
  // Canvas名取得
  public string GetCanvasName(CanvasKind canvasKind)
  {
    // The dictionary is rebuilt on every call.
    Dictionary<CanvasKind, string> canvasDictionary = new Dictionary<CanvasKind, string>()
    {
      { CanvasKind.Canvas, "Canvas" },
      { CanvasKind.Fixing, "FixingObjectCanvas" },
      { CanvasKind.Menu, "MenuCanvas" },
      { CanvasKind.Icon, "IconCanvas" },
      { CanvasKind.Slide, "SlideCanvas" },
      { CanvasKind.Circle, "CircleMenuCanvas" },
    };

    return canvasDictionary[canvasKind];
  }

  // ボタン名取得
  public string GetButtonName(IconKind iconKind)
  {
    // No entry for Vacances, GoVacances, Chapter, NextTime or BackTiem, so those kinds throw here.
    Dictionary<IconKind, string> buttonDictionary = new Dictionary<IconKind, string>()
    {
      { IconKind.Profile,"ProfileButton" },
      { IconKind.Omoide, "DaydraButton" },
      { IconKind.Date, "DateButton" },
      { IconKind.Costume, "CostumeButton" },
      { IconKind.Bye, "ByeButton" },
      { IconKind.Dive, "DiveButton" },
      { IconKind.Present, "PresentButton" },
      { IconKind.Battle, "BattleButton" },
      { IconKind.Boost, "BoostButton" },
      { IconKind.Secret, "SecretButton" },
      { IconKind.Sleep, "SleepButton" },
      { IconKind.WakeUp, "WakeUpButton" },
      { IconKind.Buy, "JewelBuyButton" },
      { IconKind.Gokigen, "GokigenButton" },
      { IconKind.Mission, "MissionButton" },
    };

    return buttonDictionary[iconKind];
  }

  // ルート名取得
  public string GetIconRootName(IconKind iconKind)
  {
    Dictionary<IconKind, string> buttonDictionary = new Dictionary<IconKind, string>()
    {
      { IconKind.Profile,"ProfileRoot" },
      { IconKind.Omoide, "DaydraRoot" },
      { IconKind.Date, "DateRoot" },
      { IconKind.Costume, "CostumeRoot" },
      { IconKind.Bye, "ByeRoot" },
      { IconKind.Dive, "DiveRoot" },
      { IconKind.Present, "PresentRoot" },
      { IconKind.Battle, "BattleRoot" },
      { IconKind.Boost, "BoostRoot" },
      { IconKind.Secret, "SecretRoot" },
      { IconKind.Sleep, "SleepRoot" },
      { IconKind.WakeUp, "WakeUpRoot" },
      { IconKind.Vacances, "VacancesRoot" },
      { IconKind.GoVacances, "GoVacancesRoot" },
      { IconKind.Mission, "MissionRoot" },
    };
    return buttonDictionary[iconKind];
  }

  // 位置調整Object名取得
  public string GetIconPosAnimationName(IconKind iconKind)
  {
    // Only reached from GetIconTransform's default branch, whose kinds all have entries here.
    Dictionary<IconKind, string> buttonDictionary = new Dictionary<IconKind, string>()
    {
      { IconKind.Profile,"ProfilePosAnimation" },
      { IconKind.Omoide, "DaydraPosAnimation" },
      { IconKind.Date, "DatePosAnimation" },
      { IconKind.Costume, "CostumePosAnimation" },
      { IconKind.Bye, "ByePosAnimation" },
      { IconKind.Dive, "DivePosAnimation" },
      { IconKind.Battle, "BattlePosAnimation" },
      { IconKind.Boost, "BoostPosAnimation" },
      { IconKind.Secret, "SecretPosAnimation" },
      { IconKind.Sleep, "SleepPosAnimation" },
      { IconKind.WakeUp, "WakeUpPosAnimation" },
      { IconKind.Vacances, "VacancesPosAnimation" },
      { IconKind.GoVacances, "GoVacancesPosAnimation" },


    };
    return buttonDictionary[iconKind];
  }
  // ボタンテクスチャー取得
  public string GetButtonTextureName(IconKind iconKind)
  {
    // Resource paths for button textures, keyed like the other lookup tables.
    Dictionary<IconKind, string> buttonDictionary = new Dictionary<IconKind, string>()
    {
      { IconKind.Profile,"Textures/ProfileButtonIcon" },
      { IconKind.Omoide, "Textures/DaydraButtonIcon" },
      { IconKind.Date, "Textures/DateButtonIcon" },
      { IconKind.Costume, "Textures/CostumeButtonIcon" },
      { IconKind.Bye, "Textures/ByeButtonIcon" },
      { IconKind.Dive, "Textures/DiveButtonIcon" },
      { IconKind.Present, "Textures/PresentButtonIcon" },
      { IconKind.Battle, "Textures/BattieIcon" },
      { IconKind.Boost, "Textures/BoostButtonIcon" },
      { IconKind.Secret, "Textures/SecretButtonIcon" },
      { IconKind.Sleep, "Textures/SleepButtonIcon" },
      { IconKind.WakeUp, "Textures/WakeUpButtonIcon" },
      { IconKind.Buy, "Textures/JewelBuyButton" },
      { IconKind.Vacances, "Textures/VacancesButtonIcon" },
      { IconKind.GoVacances, "Textures/GoVacancesButtonIcon" },
      { IconKind.Mission, "Textures/MissionButtonIcon" },
    };
    return buttonDictionary[iconKind];
  }

  // Image取得
  public Image GetObjectImage(CanvasKind kind, string objectName)
  {
    // Unlike GetObjectText, this throws when the canvas or child is missing.
    return GameObject.Find(GetCanvasName(kind)).transform.FindChild(objectName).GetComponent<Image>();
  }

  // Button取得
  public Button GetObjectButton(CanvasKind kind, string objectName)
  {
    return GameObject.Find(GetCanvasName(kind)).transform.FindChild(objectName).GetComponent<Button>();
  }

  // テキスト取得
  public Text GetObjectText(CanvasKind kind, string objectName)
  {
    // Null-tolerant lookup: a missing canvas or child yields null instead of an exception.
    var canvas = GameObject.Find(GetCanvasName(kind));
    if (canvas == null) return null;
    var text = canvas.transform.FindChild(objectName);
    if (text == null) return null;
    return text.GetComponent<Text>();
  }

  // Object取得
  Transform GetIconTransform(IconKind kind)
  {
    var canvas = GameObject.Find(GetCanvasName(CanvasKind.Icon));
    if (canvas == null) return null;
    Transform objectTransform = canvas.transform;
    // Example: Dive resolves to IconCanvas/IconRoot/DiveRoot/DivePosAnimation if that child
    // exists, otherwise IconCanvas/IconRoot/DiveRoot.
    switch (kind)
    {
      case IconKind.NextTime:
      		// Time-slot buttons live on the Slide canvas, not under IconRoot.
      		objectTransform = GameObject.Find(GetCanvasName(CanvasKind.Slide)).transform;
			objectTransform = objectTransform.FindChild("NextTimeSlotButton").transform;
		  break;
      case IconKind.BackTiem:
				objectTransform = GameObject.Find(GetCanvasName(CanvasKind.Slide)).transform;
				objectTransform = objectTransform.FindChild("BackTimeSlotButton").transform;
	      break;
      case IconKind.Chapter:
        objectTransform = GameObject.Find(GetCanvasName(CanvasKind.Fixing)).transform.FindChild("ChapterSelectButton").transform;
        break;

      case IconKind.Present:
      case IconKind.Buy:
      case IconKind.Gokigen:
      case IconKind.Vacances:
      case IconKind.GoVacances:
      case IconKind.Mission:
        // These kinds are looked up directly under the Icon canvas by their button name rather
        // than through IconRoot.
        objectTransform = objectTransform.FindChild(GetButtonName(kind)).transform;
        break;
      default:
        var root = objectTransform.FindChild("IconRoot").transform.FindChild(GetIconRootName(kind)).transform;
        var posAnimationRoot = root.transform.FindChild(GetIconPosAnimationName(kind));
        if (posAnimationRoot != null)
        {
          objectTransform = posAnimationRoot.transform;
        }
        else
        {
          objectTransform = root.transform;
        }
        break;
    }
    return objectTransform;
  }

  // アイコンボタン取得
  public Button GetIconButton(IconKind kind)
  {
    // Same lookup path as GetIconObject, returning its Button component.
    return GetIconObject(kind).GetComponent<Button>();
  }

  // アイコンオブジェクト
  public GameObject GetIconObject(IconKind kind)
  {
    // Finds the child named by GetButtonName under the container from GetIconTransform.
    return GetIconTransform(kind).FindChild(GetButtonName(kind)).gameObject;
  }

  public void SetImage(Image image, Texture2D tex)
  {
    // Builds a new sprite on each call, covering the whole texture with its pivot at the
    // bottom-left corner (0,0).
    image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
  }

  // ルート表示設定
  public void SetButtonRootVisible(IconKind kind, bool status)
  {
    // Acts on the root object; it is shown only if both the request and the icon's enabled flag
    // are true.
    GetIconRootTransform(kind).gameObject.SetActive(status && enabled[(int)kind]);
  }

  /// <summary>
  /// Ignores the enabled flags and sets both the root and the inner container that GetIconTransform
  /// returns.
  /// </summary>
  public void SetButtonRootVisibleImmidiate(IconKind kind, bool status)
  {
    GetIconRootTransform(kind).gameObject.SetActive(status);
    GetIconTransform(kind).gameObject.SetActive(status);
  }

  // 全ボタンリセット
  public void ResetButtonVisible()
  {
    // Only resets the flags; already hidden objects stay hidden until the next visibility call.
    for (int i = 0; i < enabled.Count<bool>(); ++i)
    {
      enabled[i] = true;
    }
  }

  // ボタン有効設定
  public void SetIconButtonEnable(IconKind kind, bool status)
  {
    // Records the flag only; it takes effect on the next SetButtonRootVisible or
    // SetIconButtonVisible call.
    enabled[(int)kind] = status;
  }

  // ボタン有効判定
  public bool IsEnable(IconKind kind)
  {
    return enabled[(int)kind];
  }

  // アイコン表示設定
  public void SetIconButtonVisible(IconKind kind, bool status)
  {
    // Acts on the inner container (the PosAnimation child when one exists), not on the root.
    GetIconTransform(kind).gameObject.SetActive(status && enabled[(int)kind]);
  }

  // アニメーター取得
  public Animator GetIconAnimator(IconKind kind)
  {
    // Uses the Animator on the same container GetIconTransform returns; Trigger1 and Trigger2
    // below are fired on it.
    return GetIconTransform(kind).GetComponent<Animator>();
  }

  // HomeIconアニメーション開始
  public void StartIconAnimation(IconKind kind)
  {
    GetIconAnimator(kind).SetTrigger("Trigger1");
  }

  // HomeEraseIconアニメーション開始
  public void StartEraseIconAnimation(IconKind kind)
  {
    GetIconAnimator(kind).SetTrigger("Trigger2");
  }

  // プロフィールアイコンが押されたときのの処理
  public void OnClickProfileButton()
  {
    StartIconAnimation(IconKind.Profile);
  }

  // 服着替えアイコンが押されたときのの処理
  public void OnClickCostumeButton()
  {
    StartIconAnimation(IconKind.Costume);
  }

  // いってきますアイコンが押されたときのの処理
  public void OnClickByeButton()
  {
    StartIconAnimation(IconKind.Bye);
  }

  // プレゼントアイコンが押されたときの処理
  public void OnClickPresentButton()
  {
    StartIconAnimation(IconKind.Present);
  }

  // 探索アイコンが押されたときのの処理
  public void OnClickDiveButton()
  {
    StartIconAnimation(IconKind.Dive);
  }

  // ホームバーを更新
  public void ReWriteHomeBar(Texture2D homeBarTexture)
  {
    // Forces the bar on before swapping its sprite; it throws if the Fixing canvas or HomeBarImage
    // is missing.
    Image homeBarImage = GetObjectImage(CanvasKind.Fixing, "HomeBarImage");
    homeBarImage.gameObject.SetActive(true);
    SetImage(homeBarImage, homeBarTexture);
  }

  // 現在プレゼントルームに入れない旨を表示して
  public void TimeUpPresent(System.Action closeFunction)
  {
    // Shows the present-room bar image, then calls closeFunction at once in the same call.
    ReWriteHomeBar(homeBarPresentImage);
    closeFunction();
  }

  // 純石個数を設定
  public void HasJewelText(string hasJewel)
  {
    // Writes the given string unchanged into the HasJewelText child of the jewel buy button.
    Button buyButton = GetObjectButton(CanvasKind.Icon, "JewelBuyButton");
    Text hasJewelText = buyButton.transform.FindChild("HasJewelText").GetComponent<Text>();
    hasJewelText.text = hasJewel;
  }

  /// <summary>
  /// Writes the count into the HasPointText child of the gokigen button.
  /// </summary>
  public void HasGokigenPointText(int hasPoint)
  {
    Button gokigenButton = GetObjectButton(CanvasKind.Icon, "GokigenButton");
    Text hasPointText = gokigenButton.transform.FindChild("HasPointText").GetComponent<Text>();
    hasPointText.text = hasPoint.ToString();
  }

  /// <summary>
  /// Jewel, present and mission buttons simply follow isShow; the gokigen button does so only while
  /// the tutorial does not switch off GokigenShop.
  /// </summary>
  public void ShowCandyControl(bool isShow)
  {
    GetObjectButton(CanvasKind.Icon, "JewelBuyButton").gameObject.SetActive(isShow);
    GetObjectButton(CanvasKind.Icon, "PresentButton").gameObject.SetActive(isShow);
    GetObjectButton(CanvasKind.Icon, "MissionButton").gameObject.SetActive(isShow);

    bool enable = true;
    // enable is read right after ButtonVisibleSetup returns, so only reports made during that call
    // count; if GokigenShop is never reported, the button follows isShow.
    Belririx.Tutorial.Instance.ButtonVisibleSetup((string name, bool en) =>
      {
        if (name == "GokigenShop")
        {
          enable = en;
        }
      }
    );

    if (!enable)
    {
      GetObjectButton(CanvasKind.Icon, "GokigenButton").gameObject.SetActive(false);
    }
    else
    {
      GetObjectButton(CanvasKind.Icon, "GokigenButton").gameObject.SetActive(isShow);
    }
  }

  // Canvasの描画優先度を設定
  public void SetCanvasSortNumber(CanvasKind kind, int orderNumber)
  {
    // Higher sortingOrder draws above other canvases; a missing canvas throws.
    GameObject.Find(GetCanvasName(kind)).GetComponent<Canvas>().sortingOrder = orderNumber;
  }

  // タイマーを開始
  public void StartTimer(System.Action timeUpFunc, int durationFrame)
  {
    // Converts the frame count with Util.TimeUtility. The eased 0→1 value is never read; only the
    // finish callback matters.
    float durationSec = Util.TimeUtility.ConvertFrameToSec(durationFrame); 
    // A new timer replaces any running one, and OnUpdate advances only the current one.
    timer = new Shand.Easing();
    // 終了時のイベント
    timer.SetFinishEvent(() =>
                             {
                               // Cleared before the callback runs, so the callback can start a new
                               // timer without it being nulled afterwards.
                               timer = null;
                               timeUpFunc();
                             });
    timer.Start(Shand.EasingPattern.Linear, durationSec, 0f, 1f);
  }

  //ボタン押下を跳ねる
  public bool CheckButtonClick(bool hasModal)
  {
    //入力を停止していれば
    if (MyApplication.Instance.IsStoppingInput)
    {
      // True means the click should be ignored. Checks run in order: input stopped, icons not
      // active, then a modal open.
      return true;
    }
    // 服を脱〜戻モーション中であれば
    if (!isIconActive)
    {
      return true;
    }
    if (hasModal)
    {
      return true;
    }

    return false;
  }
  
  // 選択状態で変更がないことを確認
  public bool CheckIconActive()
  {
    // Returns the flag last set by SetIconActive.
    return isIconActive;
  }
  
  // サービスを開始していいかの判断
  public void SetIconActive()
  {
    // GameObject.Find by path returns null when the object is inactive or absent, so both checks
    // below need the null test.
    GameObject byeRootObjecct = GameObject.Find(GetCanvasName(CanvasKind.Icon) + "/IconRoot/" + GetIconRootName(IconKind.Bye));
    GameObject diveRootObjecct = GameObject.Find(GetCanvasName(CanvasKind.Icon) + "/IconRoot/" + GetIconRootName(IconKind.Dive));
    
	//いってきます等のアイコンが稼動中であれば
    if (byeRootObjecct != null && byeRootObjecct.gameObject.activeSelf)
    {
		//Byeアイコンのアニメーションを取りに行く
      AnimatorStateInfo state = GetIconAnimator(IconKind.Bye).GetCurrentAnimatorStateInfo(0);
      // Bye takes priority: Dive is checked only when the Bye root is not found active. If neither
      // root is active, isIconActive keeps its previous value.
      if (state.IsName("ByeIconAnimation"))
      {
        isIconActive = true;
      }
      else
      {
        isIconActive = false;
      }
    }
    else if (diveRootObjecct != null && diveRootObjecct.gameObject.activeSelf)
    {
      if (GetIconAnimator(IconKind.Dive).GetCurrentAnimatorStateInfo(0).IsName("DiveIconAnimation"))
      {
        isIconActive = true;
      }
      else
      {
        isIconActive = false;
      }
    }
  }
    
  /// <summary>
  /// Logs an error and returns null when no SceneCtrl object exists, so callers must check the
  /// result.
  /// </summary>
  public static BranoTo.ADVCtrl GetScenarioEngine()
  {
    var g = GameObject.Find("SceneCtrl");
    if (g != null)
    {
      return g.GetComponent<BranoTo.ADVCtrl>();
    }
    else
    {
      Debug.LogError("BranoTo.ADVCtrl GetScenarioEngine is null");
      return null;
    }
  }

  public Transform GetControlPanel()
  {
    // Throws if ControlCanvas or its UnControllablePanel child is missing.
    var controlCanvasObj = GameObject.Find("ControlCanvas");

    var unControllablePanel = controlCanvasObj.transform.FindChild("UnControllablePanel");
    return unControllablePanel.transform;
  }


  public void SetGokigenPointNewArrivalData(Transform arrival1)
  {
    this.gokigenPointArrival1 = arrival1;
  }
  public void UpdateGokigenPointNewArrival(int count)
  {
    // Hidden first, so a count of zero or less leaves the badge off.
    gokigenPointArrival1.gameObject.SetActive(false);
    if (count > 0)
    {
      if (count >= 100)
      {
        // Caps the display at two digits; for example, 150 is shown as "99".
        count = 99;
      }
      gokigenPointArrival1.FindChild("Text").GetComponent<Text>().text = count.ToString();
      gokigenPointArrival1.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Repositions the icon cluster on every call, and circles the icons only when not idle.
  /// </summary>
  public void UpdateIdleIconAnimation(bool isIdle) {
    CorrectIconPositionToCharacterOffsetPosition();

    if (!isIdle) UpdateIconMenu();
  }

  // キャラクター挙動からの補正
  public void CorrectIconPositionToCharacterOffsetPosition()
  {
    var iconRoot = GameObject.Find(GetCanvasName(CanvasKind.Icon) + "/IconRoot");
    if (iconRoot == null) return;
    var tapher = iconRoot.transform.FindChild("TapHerButton");
    if(tapher == null) return;
    var diveRoot = iconRoot.transform.FindChild(GetIconRootName(IconKind.Dive));
    
    // Head bone path inside the stage clone; {0} is the model name from GetCurrentTrinaryName(99).
    var character = GameObject.Find(string.Format("stage_0(Clone)/pos_bc_Root/pos_bc/quake_pos/{0}_move/{0}/skeleton/Hip/Spine00/Spine01/Spine02/Neck00/Neck01/Head", MyApplication.Instance.GetCurrentTrinaryName(99)));
    var camera = GameObject.Find("stage_0(Clone)/cam_bc");
    // Screen-space shift applied after projecting the head position.
    var iconOffset = new Vector3(-50, 30, 0);
	//idle状態のオブジェクトを取得する
	var homeObj = GameObject.Find("SceneBehaviour");
	HomeSceneBehaviour homeScript = homeObj.GetComponent<HomeSceneBehaviour>();
	
    if (iconRoot != null && character != null && camera != null)
    {
		
      // With the Dive root inactive outside the Idle sequence, the tap button keeps its current
      // state.
      if (false == diveRoot.gameObject.activeSelf && homeScript!=null)
      {
		if(homeScript.idleSequenceNo==HomeScriptKind.Idle){
			tapher.gameObject.SetActive(true);
		}
      }
      else if (tapher != null)
      {
        tapher.gameObject.SetActive(false);
      }

      // Converts the head's world position to a screen point through cam_bc and assigns it as
      // IconRoot's world position.
      iconRoot.transform.position = camera.GetComponent<Camera>().WorldToScreenPoint(character.transform.position) + iconOffset;
      Vector3 localPos = iconRoot.transform.localPosition;
		//探索が起動していなければ
	  if (!tapher.gameObject.activeSelf)
      {
		//最初の位置を左にして
		localPos.x = -140;
		iconRoot.transform.localPosition = localPos;
		//Y座標が80以上なら80に戻す
		if(localPos.y>=80){
			localPos.y = 80;
			iconRoot.transform.localPosition = localPos;
		}
      }
      else
      {
		//それ以外なら探索用のローカル座標を入れる
        iconRoot.transform.localPosition = localPos;
		// The projected position stays on IconRoot, and the tap button sits at (100, 200) inside
		// it, keeping its z.
		localPos.x = 100;
		localPos.y = 200;
        tapher.transform.localPosition = localPos;
      }
    }
  }

  public void UpdateIconMenu() {
    // Tests the button object's activity, while the movement below is applied to the icon root
    // from SetRotateIconPositionParam.
    System.Predicate<IconKind> iconActive = (iconKind) => { return GetIconObject(iconKind).activeSelf; };

    foreach (var animParam in idleIconAnimationList)
    {
      if (iconActive(animParam.iconKind))
      {
        var t = animParam.GetTransform();
        t.localPosition = animParam.Update();
      }
    }
  }

  public void SetRotateIconPositionParam()
  {
    // Two presets: radius 3.5 from 0.18 rad and radius 10 from 0.26 rad, each looping in 4
    // seconds; the different starts keep neighbouring icons out of step.
    idleIconAnimationList = new List<IconAnimationParam>
    {
      new IconAnimationParam(){ iconKind = IconKind.Profile, radius = 3.5f, theta = 0.18f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Omoide, radius = 10f, theta = 0.26f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Date, radius = 10f, theta = 0.26f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Costume, radius = 3.5f, theta = 0.18f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Bye, radius = 3.5f, theta = 0.18f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Secret, radius = 10f, theta = 0.26f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.Sleep, radius = 10f, theta = 0.26f, duration = 4.0f },
      new IconAnimationParam(){ iconKind = IconKind.WakeUp, radius = 3.5f, theta = 0.18f, duration = 4.0f },

    };
    System.Func<IconKind,Transform> getIconTransform = (iconKind) => { return GetIconRootTransform(iconKind); };
    foreach (var animParam in idleIconAnimationList)
    {
      // Copied to a local so each closure captures its own kind rather than the loop variable.
      var iconKind = animParam.iconKind;
      // SetTransformGetter records each root's current local position as the circle centre, so
      // calling this again mid-orbit re-centres on wherever the icon is then.
      animParam.SetTransformGetter(() => { return getIconTransform(iconKind); });
    }
  }
}
