/*
 * Builds a scrolling list of choice buttons for a selection window, where a choice may cost
 * candies. Callers must call SetChoiceList, SetClickEvent and SetCandyData before OnStart runs,
 * because OnStart reads the choice count and the candy counts while building buttons. Cost strings
 * such as "Y2" or "SR3" are parsed by GetNeedCandyCount. A button whose cost exceeds the owned
 * count, and which was not selected before, gets BandedMarkImage and opens the shop instead of
 * selecting. userCandyDict is shared state: it is lowered when a paid choice is picked and
 * reloaded when the shop closes. disableClick blocks overlapping clicks across the coroutines.
 */
namespace CommonWindow {
  using UnityEngine;
  using System.Collections;
  using System.Collections.Generic;
  using System;

  using UI;
  using Belririx;
  using Util.Extension;
  using Belririx.Masterdata.Candy;

  using UnityEngine.UI;

  public class SelectWindow : Window {
    /// <summary>
    /// Display texts, one button per entry; candyList is read at the same index, so it must have at
    /// least as many entries.
    /// </summary>
    private List<string> choiceList;
    private List<string> candyList;
    /// <summary>
    /// Queried per index in AddChoice to show first/already-selected flags; when null, no flags are
    /// shown.
    /// </summary>
    private SelectionHistory history;

    /// <summary>
    /// Invoked with true when the shop is opened and with false when it closes; may be left null.
    /// </summary>
    public Action<bool> Pausing;

    public Transform CandyPanel;
    private Button buttonPrefab;
    /// <summary>
    /// Filled in the same order as choiceList so UpdateChoice can pair a text, a cost and a button
    /// by index.
    /// </summary>
    private List<Button> buttonList = new List<Button>();

    private Texture2D buttonTexture;
    private Texture2D nonSelectButtonTexture;
    private Texture2D texRed;
    private Texture2D texGreen;
    private Texture2D texBlue;
    private Texture2D texYellow;
    private Texture2D texRedL;
    private Texture2D texGreenL;
    private Texture2D texBlueL;
    private Texture2D texYellowL;

    private Action<int> onSelect;

    /// <summary>
    /// Non-null only while the slide-in runs; OnUpdate advances it and its finish event sets it
    /// back to null.
    /// </summary>
    private Shand.Easing openAnimation = null;
    bool isSkipping = false;   // skip中どうかを保持
    public bool isSkipped = false; // skip中に自動決定したかどうかを保持
    /// <summary>
    /// Set as soon as a click starts being handled and cleared when that flow finishes, so a second
    /// choice click or the heart button is ignored meanwhile.
    /// </summary>
    bool disableClick = false;
    /// <summary>
    /// Recomputed every frame in OnUpdate from a tutorial flash variable.
    /// </summary>
    bool disableClickFromTutorial = false;
    //チュートリアル用
    BranoTo.ADVCmds adv = new BranoTo.ADVCmds();
    private SelectWindowSetting setting;
    public bool candyPanelActive = true;

    //　最後に選択したキャンディー
    Dictionary<CandyEnum, int> userCandyDict = new Dictionary<CandyEnum, int>();

    /// <summary>
    /// Collects each candy type whose texture GetCandyTexture returns; cleared in OnStart.
    /// </summary>
    List<CandyEnum> needCandys = new List<CandyEnum>();

    #region Window相当メソッド
    public override string GetWindowName() {
      return "SelectWindow";
    }

    protected override string GetWindowPrefabName() {
      // The setting asset is loaded here and kept in the field, and its WindowPrefabName picks the
      // prefab.
      setting = this.GetWindowSetting<SelectWindowSetting>("UI/SelectWindowSetting");
      return setting.WindowPrefabName;
    }

    public override OpenAnimationType GetOpenAnimationType() {
      return OpenAnimationType.None;
    }
    #endregion
    #region メソッド

    private Transform GetScrollContent() {
      return GetPanel("Panel").FindChild("ScrollView").transform.FindChild("ScrollMask/ScrollContent").transform;
    }

    /// <summary>
    /// Single spacing constant used for button offsets, content height per choice and top/bottom
    /// padding.
    /// </summary>
    private float ButtonDistance() {
      return 130.0f;
    }

    public void setSkipping(bool tf) {
      isSkipping = tf;
    }

    protected override void OnStart() {
      CandyPanel = GetWindow().transform.Find("CandyPanel");

      // While the tutorial flag is "1" the candy panel is hidden and candyPanelActive records
      // that.
      if (adv.GetFlashVariable("$tutorial_candybutton$", "0") == "1")
      {
        CandyPanel.gameObject.SetActive(false);
        candyPanelActive = false;
      }
      needCandys.Clear();

      // The finish event may call OnSelect, but it only fires once OnUpdate has advanced the
      // easing, after this method has built the buttons.
      StartOpenAnimation();

      // 要素として使うDataを取得する
      buttonPrefab = GetScrollContent().FindChild("BalloonButton").GetComponent<Button>();
      buttonTexture = Resources.Load("Textures/Event/normalSelectWindow_msg") as Texture2D;
      // Small textures are used for normal candies and the big ones for the special kinds, as
      // mapped in GetCandyTexture.
      texRed = Resources.Load("Textures/Event/candy/kokoroCandy_do_small") as Texture2D;
      texGreen = Resources.Load("Textures/Event/candy/kokoroCandy_raku_small") as Texture2D;
      texBlue = Resources.Load("Textures/Event/candy/kokoroCandy_ai_small") as Texture2D;
      texYellow = Resources.Load("Textures/Event/candy/kokoroCandy_ki_small") as Texture2D;
      texRedL = Resources.Load("Textures/Event/candy/kokoroCandy_do_big") as Texture2D;
      texGreenL= Resources.Load("Textures/Event/candy/kokoroCandy_raku_big") as Texture2D;
      texBlueL= Resources.Load("Textures/Event/candy/kokoroCandy_ai_big") as Texture2D;
      texYellowL= Resources.Load("Textures/Event/candy/kokoroCandy_ki_big") as Texture2D;

      PlaySeTag("SelectionIn");

      // contentContainerの設定
      RectTransform contentContainer = GetScrollContent().GetComponent<RectTransform>();
      // Height is the larger of 400 and count × 130: 5 choices give 650, while 2 choices give
      // max(400, 260) = 400.
      contentContainer.sizeDelta = new Vector2(420.0f, Math.Max(400.0f, this.choiceList.Count * ButtonDistance()));

      // Stays 0, so both position assignments put the content top at y = 0.
      float yPosition = 0.0f;

      // scrを上にもっていく
      contentContainer.localPosition = new Vector3(
        contentContainer.localPosition.x, -yPosition,
        contentContainer.localPosition.z
        );

      // padding
      if (this.choiceList.Count < 3){
        VerticalLayoutGroup vlg = GetScrollContent().GetComponent<VerticalLayoutGroup>();
        var distance = (int)(this.ButtonDistance());
        vlg.padding.top = distance / this.choiceList.Count;
        vlg.padding.bottom = distance / this.choiceList.Count;
      }

      if (choiceList.Count > 3)
      {
        GetPanel("Panel").Find("ScrollView/JougeInfo").gameObject.SetActive(true);
      }

      int index = 0;
      foreach (var v in choiceList)
      {
        // index is declared outside the loop, so each lambda needs its own copy; otherwise every
        // button would call OnSelect with the final count.
        int indexCopy = index;

        buttonList.Add (
          AddChoice (
            yPosition,
            v, candyList[index], index,
            () => { OnSelect(indexCopy); }
          )
        );

        index++;
      }
      
      // 所持数の表示
      DrawPossessionCandy();
    
      // Contentが画像から途切れないように強制的にスクロール位置を復元
      contentContainer.localPosition = new Vector3 (
        contentContainer.localPosition.x, -yPosition,
        contentContainer.localPosition.z
      );

      //　ハートのボタン
      var btn = CandyPanel.FindChild("HeartGetButton").GetComponent<Button>();
      //ボタン内のメソッドをすべて削除
      btn.onClick.RemoveAllListeners();
      //新しいメソッドを追加
      btn.onClick.AddListener(dvl);
    }

    /// <summary>
    /// Re-runs CheckNeedCandy for every button after counts change, repainting the need/owned
    /// numbers and the shortage mark; the click listeners and the cost they captured are not
    /// rebuilt.
    /// </summary>
    private void UpdateChoice() {
      int index = 0;
      foreach (var v in choiceList)
      {
        CheckNeedCandy(candyList[index], buttonList[index], v);
        index++;
      }
    }


    // 所持キャンディー表示
    void DrawPossessionCandy()
    {
      DrawPossessionCandy("HeartPlate1", CandyEnum.Yellow, CandyEnum.SpecialYellow);
      DrawPossessionCandy("HeartPlate2", CandyEnum.Red, CandyEnum.SpecialRed);
      DrawPossessionCandy("HeartPlate3", CandyEnum.Blue, CandyEnum.SpecialBlue);
      DrawPossessionCandy("HeartPlate4", CandyEnum.Green, CandyEnum.SpecialGreen);
    }

    /// <summary>
    /// Waits 0.1 s, hides the log window panel if one exists, then adds a ShopWindow to the scene
    /// object and hooks its start to Make2, passing the needed candy (null from the heart button)
    /// and a close callback.
    /// </summary>
    IEnumerator OnClicnCandyShopButton(KeyValuePair<CandyEnum, int>? needCandy = null)
    {
      // 制約のため、Endを受け何かしてからでないとGachaWindowを起動できない
      yield return new WaitForSeconds(0.1f);

      GameObject log = GameObject.Find("LogWindow(Clone)");
      if (log != null)
      {
        log.transform.FindChild("Panel").gameObject.SetActive(false);
      }

      // ※!!C#の地獄に注意!! ラムダ式内で使われるローカル変数
      // 第三者から見た変数の実体は構造体であり、
      // そのアクセッサ関数を生成した後、値を書き換えて使う
      // その為、生成した構造体に値を書かず、直接キャプチャする
      // 実行時ローカルで生成した変数はNG
      // =====>ラムダ式の定義時に必要な値をいれてあげる形にすればA OK

      var scene = GameObject.Find("SceneBehaviour").GetComponent<BaseScene>();
      ShopWindow shopWindow = scene.gameObject.AddComponent<ShopWindow>();
      shopWindow.OnStartHook = () =>
      {
        shopWindow.Make2(needCandy, () => {
          // こっちが先ね
          // キャンディーの状態を最新化

          SetCandyData(MyApplication.Instance.GetCandyData());
          DrawPossessionCandy();
          UpdateChoice();

          // Clears the reference captured by this lambda.
          shopWindow = null;
          if (Pausing != null)
          {
            Pausing(false);
          }
          // Clears the flag set by the click that opened the shop, so choices become clickable
          // again.
          disableClick = false;

          // Found again by name at close time, and shown only if it exists then.
          log = GameObject.Find("LogWindow(Clone)");
          if (log != null)
          {
            log.transform.FindChild("Panel").gameObject.SetActive(true);
          }
        },0, GachaSceneBehaviour.ShortCutKind.Candy, null);
      };
      yield return null;
    }

    // Skip中のみ(OnStartで１時的にSkipを解除する) or チュートリアル中
    // 画面がでるまいにwaitが入ることで画面が一瞬でなくなってしまうバグの改修
    private void StartOpenAnimation() {

      // 画面外からスライドを開始するように設定
      var sx = GetXPosition();
      var ex = 500.0f;
      SetXPosition(ex);

      openAnimation = new Shand.Easing();
      openAnimation.Start(Shand.EasingPattern.QuadraticOut, 0.25f, ex, sx);
      openAnimation.SetOnUpdate((float x) => {
        SetXPosition(x);
      });
      // isSkipped ends true only when skipping with exactly one choice, in which case index 0 is
      // chosen automatically.
      openAnimation.SetFinishEvent(() => {
        isSkipped = false;
        openAnimation = null;
        if (isSkipping && (choiceList.Count == 1))
        {
          isSkipped = true;
          OnSelect(0);
        }
      });
    }

    protected override void OnUpdate() {
      if (openAnimation != null) {
        openAnimation.Update (Time.deltaTime);
      }
      // Read every frame so the tutorial can enable or disable choice clicks while the window is
      // open.
      if (adv.GetFlashVariable("$disable_selbutton$", "0") == "1") {
        disableClickFromTutorial = true;
      } else {
      disableClickFromTutorial = false;
      }
    }

    // 外部から呼び出される関数
    public void SetChoiceList(List<string> list, List<string> candy, SelectionHistory history) {
      this.choiceList = list;
      this.candyList = candy;
      this.history = history;
    }

    // 外部から呼び出される関数
    public void SetClickEvent(Action<int> f) {
      this.onSelect = f;
    }

    // キャンディー情報をセットする
    public void SetCandyData(Belririx.Api.Models.Candy.CandyObject[] candy) {
      // A null array is logged and leaves the stored counts unchanged.
      if (candy == null)
      {
        Debug.LogError("SelectWindow:SetCandyData: candy is null");
        return;
      }
      // Quantities replace earlier values rather than adding to them; if a type appears twice, the
      // later entry wins.
      foreach (var i in candy)
      {
        if (userCandyDict.ContainsKey((CandyEnum)i.Candy.Id.Get()))
        {
          userCandyDict[(CandyEnum)i.Candy.Id.Get()] = i.Quantity;
        }else{
          userCandyDict.Add((CandyEnum)i.Candy.Id.Get(), i.Quantity);
        }
      }
    }

    #region 非公開関数------------
    // 選択時の処理
    private void OnSelect(int index) {
      // 閉じて次へ
      Close();
      if (onSelect != null) {
        onSelect(index);
      }

    }
    #endregion

    /// <summary>
    /// Plays the candy-payment effect, then selects. A "-N" label is placed on the matching plate
    /// and a ring is placed beside it, the local count is lowered, and each frame the label rises,
    /// grows and fades until the easing ends. Clicks are re-enabled only after that, and then
    /// onClick runs.
    /// </summary>
    IEnumerator selectWithConsumeCandyEffect(KeyValuePair<CandyEnum, int> needCandy, Action onClick)
    {
      yield return new WaitForSeconds(.1f);
      disableClick = true;

      // 種類別の設定
      var consume = CandyPanel.FindChild("ConsumeEffect");
      Transform plate = null;
      Color color = Color.white;
      Color ringColor = Color.white;
      // Picks the plate image and the tint by candy type; each special kind uses its colour's
      // RareHeartImage with the same colours as the normal kind.
      switch (needCandy.Key)
      {
        case CandyEnum.Yellow: // 黄
          plate = CandyPanel.FindChild("HeartPlate1/HeartImage");
          color = Color.yellow;
          ringColor = new Color(1.0f, 0.9f, 0.45f, 1.0f);
          break;
        case CandyEnum.SpecialYellow:    // 黄　レア
          plate = CandyPanel.FindChild("HeartPlate1/RareHeartImage");
          color = Color.yellow;
          ringColor = new Color(1.0f, 0.9f, 0.45f, 1.0f);
          break;
        case CandyEnum.Red:    // 赤
          plate = CandyPanel.FindChild("HeartPlate2/HeartImage");
          color = Color.red;
          ringColor = new Color(1.0f, 0.6f, 0.6f, 1.0f);
          break;
        case CandyEnum.SpecialRed:    // 赤　レア
          plate = CandyPanel.FindChild("HeartPlate2/RareHeartImage");
          color = Color.red;
          ringColor = new Color(1.0f, 0.6f, 0.6f, 1.0f);
          break;
        case CandyEnum.Blue:    // 青
          plate = CandyPanel.FindChild("HeartPlate3/HeartImage");
          color = Color.blue;
          ringColor = new Color(0.6f, 0.85f, 1.0f, 1.0f);
          break;
        case CandyEnum.SpecialBlue:    // 青　レア
          plate = CandyPanel.FindChild("HeartPlate3/RareHeartImage");
          color = Color.blue;
          ringColor = new Color(0.6f, 0.85f, 1.0f, 1.0f);
          break;
        case CandyEnum.Green:    // 緑
          plate = CandyPanel.FindChild("HeartPlate4/HeartImage");
          color = Color.green;
          ringColor = new Color(0.6f, 1.0f, 0.6f, 1.0f);
          break;
        case CandyEnum.SpecialGreen:    // 緑　レア
          plate = CandyPanel.FindChild("HeartPlate4/RareHeartImage");
          color = Color.green;
          ringColor = new Color(0.6f, 1.0f, 0.6f, 1.0f);
          break;
        default:
          break;
      }

      consume.position = plate.position;
      var consumeText = consume.FindChild("Text").GetComponent<Text>();
      // A cost of Y2 shows "-2" over HeartPlate1/HeartImage in yellow.
      consumeText.text = "-" + needCandy.Value;
      var consumeImage = consume.FindChild("ImageBase").GetComponent<Image>();

      consumeImage.color = color;

      var easing = new Shand.Easing();
      var pos = consume.localPosition;
      // Same argument order as the open animation: duration 1, from 0 to 1; its value t later
      // lifts the label by t × 150.
      easing.Start(Shand.EasingPattern.QuarticOut, 1, 0, 1);

      consume.gameObject.SetActive(true);

      var ring = CandyPanel.FindChild("RingEffect");
      var ringImage = ring.GetComponent<Image>();

      // pos is the label position just moved onto the plate, so the ring sits 10 units to its
      // left.
      ring.localPosition = new Vector3(pos.x - 10, pos.y, pos.z);
      ringImage.color = ringColor;

      ring.gameObject.SetActive(true);

      // ユーザーのキャンディーから減らす
      userCandyDict[needCandy.Key] = userCandyDict[needCandy.Key] - needCandy.Value;
      DrawPossessionCandy();

      PlaySeTag("SelectionCandy");
      float alpha = 1;
      float size = 1;
      while (!easing.Ended)
      {
        var t = easing.UpdateValue(Time.deltaTime);
        consume.localPosition = new Vector3(pos.x, pos.y + (t * 150), pos.z);
        consume.localScale = new Vector3(size,size,1);

        color.a = alpha;
        consumeImage.color = color;
        consumeText.color = new Color(0, 0, 0, alpha);

        // Over the one-second ease alpha falls by about 1 and scale rises from 1 toward 2.
        alpha -= Time.deltaTime;
        size += Time.deltaTime;
        yield return null;
      }
      consume.gameObject.SetActive(false);
      ring.gameObject.SetActive(false);
      yield return null;
      // Cleared before onClick, which closes the window through OnSelect.
      disableClick = false;
      onClick();

    }

    /// <summary>
    /// Clones the prototype, places it at index × −130 below startY, shows history flags, draws the
    /// cost, and wires the click flow; index 2 gives y = −260.
    /// </summary>
    private Button AddChoice(float startY, string choiceText, string candyText ,int index, Action onClick) {

      // 複製
      Button button = Instantiate(buttonPrefab);

      // 表示して親を指定
      button.gameObject.SetActive(true);
      button.transform.SetParent(GetScrollContent());

      button.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
      button.transform.GetComponent<Image>().color = new Color32(162, 255, 0, 255);

      // 位置を調整
      int distance = index * (-1 * (int)(this.ButtonDistance()));
      button.transform.localPosition = new Vector3(10.0f, startY + distance, 0.0f);

      // Flags appear only with a history and when RealshopEventDisplay is off; FirstSelect turns
      // on both the first and the already flags.
      if (history != null &&  ! Constants.Instance.RealshopEventDisplay){
        switch (history.Check(index)) {
          case SelectionHistory.Status.FirstSelect:
          button.transform.FindChild("FirstFlag").gameObject.SetActive(true);
          button.transform.FindChild("AlreadyFlag").gameObject.SetActive(true);
          break;
          case SelectionHistory.Status.Selected:
          case SelectionHistory.Status.MostSelected:
          button.transform.FindChild("AlreadyFlag").gameObject.SetActive(true);
          break;
        }
      }

      // 因子が足りない時のフラグ描画
      var needCandy = CheckNeedCandy(candyText, button, choiceText);

      // クリックイベントを追加
      button.onClick.AddListener(delegate {
        if(this.disableClickFromTutorial){
          return;
        } // disableが有効な時は反応しない
        if (this.disableClick) { return; } // disableが有効な($Treeなど)時は処理を行わない
        disableClick = true;
        // 足りないカードの数 と 不足メッセージ＆遷移を行うのは別
        if (!button.transform.FindChild("BandedMarkImage").gameObject.activeSelf)
        {
          var isSelected = button.transform.FindChild("AlreadyFlag").gameObject.activeSelf;
          // A previously selected choice is free even when it has a cost.
          if (!needCandy.HasValue || isSelected  )
          {
            // 何かしてEndしshop窓をCloseすると、なんか怒られる
            PlaySeTag("SelectionChoice");
            StartCoroutine(DelayMethod(.5f, () => { onClick(); }));
          }else {
            StartCoroutine(selectWithConsumeCandyEffect(needCandy.Value, onClick));
          }
        }
        else
        {
          PlaySeTag("CandyButton");
          if (Pausing != null)
          {
            Pausing(true);
          }

          StartCoroutine(OnClicnCandyShopButton(needCandy));
        }
      });

      return button;
    }

    /// <summary>
    /// Runs action after waitTime seconds of WaitForSeconds.
    /// </summary>
    private IEnumerator DelayMethod(float waitTime, Action action) {
      yield return new WaitForSeconds(waitTime);
      action();
    }
    #region ハート表示系
    /// <summary>
    /// 持っているハートの数を表示する
    /// </summary>
    /// <param name="plateName">Hierarchy上でHeartPlate1,2,3,4の順で番号がついている</param>
    /// <param name="heart">通常のハートの種類</param>
    /// <param name="specialHeart">レアなハートの種類</param>
    void DrawPossessionCandy(string plateName, CandyEnum heart, CandyEnum specialHeart)
    {
      // Any missing plate or child is caught and logged with the plate name instead of stopping
      // the redraw.
      try
      {
        var plateTrans = CandyPanel.FindChild(plateName).transform;
        var htf = plateTrans.FindChild("HeartNum").GetComponent<Text>();
        // ハートの枚数ではなく、イベントなどの希少なハートの枚数
        var specialf = plateTrans.FindChild("RareHeartNum").GetComponent<Text>();

        htf.text = GetUserCandyCount(heart).ToString();
        specialf.text = GetUserCandyCount(specialHeart).ToString();
      }
      catch
      {
        Debug.LogError(string.Format("DrawPossessionCandy: {0}がみつかりません", plateName));
      }

    }

    /// <summary>
    /// キャンディーを端末が保持していればその数量、そうでなければ０
    /// </summary>
    /// <param name="e">キャンディー種類</param>
    /// <returns>保持している数量</returns>
    int GetUserCandyCount(CandyEnum e)
    {
      return userCandyDict.ContainsKey(e) ? userCandyDict.CheckedAt(e) : 0;
    }

    /// <summary>
    /// 選択肢に必要となるキャンディーの種類とその数量
    /// 
    /// 例： Y2[Y : Yellow][2 : 2個]
    /// </summary>
    /// <param name="needCandy"></param>
    /// <returns>文字列が空の時は、Nullを返す</returns>
    public static KeyValuePair<CandyEnum, int>? GetNeedCandyCount(string needCandy){
      if (string.IsNullOrEmpty(needCandy)) {
        return null;
      }

      var candyTypeString = needCandy.Substring(0, needCandy[0] == 'S' ? 2 : 1);
      var candyCount = Convert.ToInt32(needCandy.Substring(candyTypeString.Length));

      var CandyEnumTable = new Dictionary<string, CandyEnum>() {
          { "Y" , CandyEnum.Yellow },
          { "R" , CandyEnum.Red },
          { "G" , CandyEnum.Green },
          { "B" , CandyEnum.Blue },

          { "SY" , CandyEnum.SpecialYellow },
          { "SR" , CandyEnum.SpecialRed },
          { "SG" , CandyEnum.SpecialGreen },
          { "SB" , CandyEnum.SpecialBlue },
      };



      return new KeyValuePair<CandyEnum, int>(CandyEnumTable.CheckedAt(candyTypeString), candyCount);
    }
      
    // レアなキャンディーかを判定
    private bool IsRare(CandyEnum e)
    {
      // Anything other than the four plain colours counts as rare.
      switch (e)
      {
        case CandyEnum.Red:
        case CandyEnum.Blue:
        case CandyEnum.Yellow:
        case CandyEnum.Green:
          return false;
        default:
          return true;
      }
    }

    // 必要な因子表示
    private KeyValuePair<CandyEnum, int>? CheckNeedCandy(string needCandy, Button btn, string choiceText)
    {
      // Parses the cost, draws it on the button, and returns it so AddChoice can pass it to the
      // click listener.
      var needCandyList = GetNeedCandyCount(needCandy);

      DrawNeedCandy(btn, needCandyList, choiceText);
      return needCandyList;

    }

    Texture2D GetCandyTexture(CandyEnum e)
    {
      // Records the type on every call, so repeated redraws through UpdateChoice add it again.
      needCandys.Add(e);
      switch (e)
      {
        case CandyEnum.Yellow:
          return texYellow;
        case CandyEnum.SpecialYellow:
          return texYellowL;
        case CandyEnum.Red:
          return texRed;
        case CandyEnum.SpecialRed:
          return texRedL;
        case CandyEnum.Green:
          return texGreen;
        case CandyEnum.SpecialGreen:
          return texGreenL;
        case CandyEnum.Blue:
          return texBlue;
        case CandyEnum.SpecialBlue:
          return texBlueL;
        // Unknown types fall back to the small blue texture.
        default:
          return texBlue;
      }
    }

    /// <summary>
    /// Takes the Image colour if there is one, else the Text colour, else white. It sets that
    /// colour's alpha and writes it to every present component, so with both present the Text takes
    /// the Image's colour.
    /// </summary>
    void setHalfTransparent(Transform trans, float alpha = 0.5f) {
      var txt = trans.GetComponent<Text>();
      var img = trans.GetComponent<Image>();
      Color color = Color.white;
      if (txt != null) {
        color = txt.color;
      }

      if (img != null) {
        color = img.color;
      }

      color.a = alpha;
      if (txt != null) {
        txt.color = color;
      }

      if (img != null) {
        img.color = color;
      }
    }

    // 必要なキャンディーの数と種類を選択肢に表示する
    private void DrawNeedCandy(Button btn, KeyValuePair<CandyEnum, int>? needCandy, string choiceText)
    {

      var isCandy = true;

      // With no cost, only the text is drawn and the button gets the normal green tint.
      if (needCandy == null)
      {

        isCandy = false;
        DrawChoiceText(btn, choiceText, false, isCandy);
        btn.transform.GetComponent<Image>().color = new Color32(162, 255, 0, 255);

      }else{

        var needHeartText = btn.transform.FindChild("Hearts/HeartNum2").GetComponent<Text>();
        var userHeartText = btn.transform.FindChild("Hearts/HeartNum").GetComponent<Text>();
        var needHeartCount = needCandy.Value.Value;
        var userHeartCount = GetUserCandyCount(needCandy.Value.Key);
        needHeartText.text = needHeartCount.ToString();
        userHeartText.text = userHeartCount.ToString();
        btn.transform.FindChild("Hearts").gameObject.SetActive(true);
        Debug.Log(string.Format("need:{0} candy:{1}", needHeartCount, userHeartCount));
        var isSelected = btn.transform.FindChild("AlreadyFlag").gameObject.activeSelf;
        // Need 3 with 1 owned on a never-selected choice gets the yellow tint and BandedMarkImage;
        // need 3 with 1 owned on a selected choice stays green.
        if (needHeartCount > userHeartCount && !isSelected)
        {
          btn.transform.GetComponent<Image>().color = new Color32(255, 255, 0, 255);

          btn.transform.FindChild("BandedMarkImage").gameObject.SetActive(true);
        }
        else
        {
          btn.transform.GetComponent<Image>().color = new Color32(162, 255, 0, 255);
          btn.transform.FindChild("BandedMarkImage").gameObject.SetActive(false);
          if (needHeartCount > 0 )
          {
            // Selected paid choices show Already and have their heart numbers and icons faded to
            // alpha 0.5.
            if (isSelected)
            {
              btn.transform.FindChild("Already").gameObject.SetActive(true);
              setHalfTransparent(btn.transform.FindChild("Hearts/HeartNum"));
              setHalfTransparent(btn.transform.FindChild("Hearts/Heartslash"));
              setHalfTransparent(btn.transform.FindChild("Hearts/HeartNum2"));
              setHalfTransparent(btn.transform.FindChild("Hearts/Heart/HeartImage"));
              setHalfTransparent(btn.transform.FindChild("Hearts/Heart/RareHeartImage"));
            }

          }
        }

        // The icon slot and the texture both follow IsRare, so special kinds use RareHeartImage
        // with the big texture.
        var plateName = !IsRare(needCandy.Value.Key) ? "HeartImage" : "RareHeartImage";
        var img = btn.transform.FindChild("Hearts/Heart/" + plateName).GetComponent<Image>();
        SetImage(img, GetCandyTexture(needCandy.Value.Key));

        img.gameObject.SetActive(true);

        DrawChoiceText(btn, choiceText, IsRare(needCandy.Value.Key), isCandy);
      }

    }

    void DrawChoiceText(Button btn, string choiceText, bool isRare, bool isCandy) {
      Text txt = btn.transform.FindChild("Text/Text").GetComponent<Text>();

      // Turns literal backslash-n sequences from the data into real line breaks.
      txt.text = choiceText.Replace("\\n", "\n");

      if (isCandy) {
        StartCoroutine(candySelect(txt, choiceText));
      }

    }

    IEnumerator candySelect(Text text, string choiceText) {
      // Waits for the frame end so the text's RectTransform height reflects the new text before it
      // is measured.
      yield return new WaitForEndOfFrame();

      string lastN = string.Empty;

      var h = text.transform.GetComponent<RectTransform>().sizeDelta.y;
      Debug.Log("#######TEXT_H:" + h);
      // Only heights strictly between 50 and 70 get one trailing line break appended.
      if (h > 50f && h < 70f) {
        lastN = "\n";
      }

      text.text = choiceText.Replace("\\n", "\n") + lastN;
    }
#endregion
    // キャンディーボタンが押された場合の処理
    private void dvl()
    {
      if(disableClick){ return; } // $Treeなど　disableが有効な時は処理を行わない。
      disableClick = true;
      PlaySeTag("CandyButton");
      if (Pausing != null) {
        Pausing(true);
      }

      StartCoroutine(OnClicnCandyShopButton());
    }
#endregion
}
}
