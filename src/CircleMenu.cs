/*
 * Runs a circular on-screen menu: each frame it slides its root between a hidden and a home
 * height, turns pointer input into a selected bar, and rotates a ring of character transforms so
 * the one nearest CurrentTrinaryAngle becomes current. Update works in one of two modes chosen by
 * shortcutSelected. In ring mode, a press is hit-tested in a 720x1280 virtual space, drags move
 * the ring or a bar value, and a release goes through ClickMenu to the selection callbacks. In
 * shortcut mode, the OpenShortcut/CloseShortcut coroutines animate a panel and raycast clicks
 * report collider names. Start must run before the ring transforms are used.
 */
using Shand;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CircleMenu : MonoBehaviour {

    // Enable/Disable buttons on shortcut menu
    public GameObject[] disableOnShortcut;
    /// <summary>
    /// disableOnShortcut is hidden when OpenShortcut starts and shown again at the end of
    /// CloseShortcut; enableOnShortcut is shown only once the opening slide finishes and is hidden
    /// first when closing.
    /// </summary>
    public GameObject[] enableOnShortcut;

    /// <summary>
    /// Used as the modulus for ring neighbours; Start forces it to 4 and hides TChara5, so at
    /// runtime only four ring members are laid out and eased.
    /// </summary>
    public int NumTrinaries = 5;
    public Transform CircleMenuRoot;
    public Transform CanvasRoot;

    public Transform TChara1;
    public Transform TChara2;
    public Transform TChara3;
    public Transform TChara4;
    public Transform TChara5;
    public Transform TrinaryCircle;
    public Transform KaguraShortcutImage;

    public Transform Camera;

    /// <summary>
    /// Start negates every entry once, so the first four become 12 and the last stays 0; ClickMenu
    /// moves the chosen bar's targetPosition to this value, while homePosition is all zero.
    /// </summary>
    private float[] activePosition = { -12, -12, -12, -12, 0 };
    private float[] homePosition = new float[5];
    /// <summary>
    /// Both are indexed by (int)BarType; onDragging writes currentPosition for a dragged non-ring
    /// bar, and CloseShortcut reads currentPosition[1] as the angle the ring turns back to.
    /// </summary>
    private float[] currentPosition = new float[5];
    private float[] targetPosition = new float[5];
    private const float zforward = -1f;
    /// <summary>
    /// The resting angle of the current ring member; onDragging picks the member whose target plus
    /// drag offset lands closest to it.
    /// </summary>
    public float CurrentTrinaryAngle = 90;
    /// <summary>
    /// The displayed z rotation of each ring member; after release Update eases it toward
    /// targetTrinaryRotate.
    /// </summary>
    private float[] trinaryRotation = new float[5];

    // ショートカットメニュー用の位置調整
    private float[] shortcutMenuTrinaryPos_3 = { 0.5f, -0.08f, -0.66f }; // y座標
    private float[] shortcutMenuTrinaryPos_4 = { 0.5f, 0.07f, -0.36f, -0.79f };
    private float[] shortcutMenuTrinaryPos_5 = { 0.5f, 0.15f, -0.2f, -0.55f, -0.9f };
    private float[] shortcutMenuColiderYPos_3 = { 1.91f, 1.33f, 0.76f }; // ColliderのY座標
    private float[] shortcutMenuColiderYPos_4 = { 1.91f, 1.48f, 1.05f, 0.61f };
    private float[] shortcutMenuColiderYPos_5 = { 1.91f, 1.55f, 1.21f, 0.86f, 0.5f };
    /// <summary>
    /// SetCircleMenuPos interpolates only y, between -999 (hidden) and -200 (home), and takes x and
    /// z from the home vector.
    /// </summary>
    private Vector3 circleMenuHome = new Vector3(2400f, -200f, -10f);
    private Vector3 circleMenuHide = new Vector3(2400f, -999f, -10f);
    private BarType activeBar = CircleMenu.BarType.NoBar;
    /// <summary>
    /// isEnableShortCutMenu is forced false while the menu slides and restored from
    /// shortcutMenuRequested afterwards; shortcutMenuRequested holds the value callers asked for.
    /// </summary>
    private bool isEnableShortCutMenu = true;
    private bool shortcutMenuRequested = true;
    private bool isAnimating = false;
    /// <summary>
    /// Set by EnableAllTouches(false); blocks both the start of a press and any dragging in ring
    /// mode.
    /// </summary>
    private bool forceDisable = false;
    /// <summary>
    /// Thresholds in the 720x1280 virtual space from getMousePosition; getSelectedBar reads only
    /// barYpos[3..5] and barXpos[4..6].
    /// </summary>
    private float[] barXpos = { 0, 128, 265, 416, 519, 642, 720 };
    private float[] barYpos = { 1000, 1000, 1000, 1000, 800, 925 };
    private Transform[] trinarysTrans;
    /// <summary>
    /// Slide progress from 0 (hidden) to 1 (home), changed by 0.1 per frame, so each slide takes
    /// about ten frames.
    /// </summary>
    private float circleMenuCur = 0f;

    /// <summary>
    /// When true, drags that start on the ring are ignored entirely.
    /// </summary>
    public bool FixTrinary = false;

    // 計算用トリナリー番号
    private int currentTrianryIndex = 0;

    private bool active_ = false;
    /// <summary>
    /// True from the start of OpenShortcut until the end of CloseShortcut; while set, Update skips
    /// ring input and the menu slide and handles raycast clicks instead.
    /// </summary>
    private bool shortcutSelected = false;
    private bool isMenuAnimation = false;
    /// <summary>
    /// Spans the whole open-and-close cycle of the shortcut panel, not just one of its animations.
    /// </summary>
    private bool isShortcutAniamtion = false;

    /// <summary>
    /// Created by ClickMenu for non-ring bars and set back to null by its own finish event.
    /// </summary>
    private Easing pichUpAnimation = null;
    /// <summary>
    /// Set on every drag frame over a bar; nothing in this class clears it except EndProcess.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// When assigned and returning true, a release does not turn into a ClickMenu call.
    /// </summary>
    public Func<bool> IsInactiveMenu;

    private Vector3 buttonDownPos = new Vector3();
    /// <summary>
    /// Mirrors the Fire1 state with one step of lag; onButtonEdge flips it, which is how Update
    /// detects presses and releases.
    /// </summary>
    private bool buttonPressed = false;
    private float selectedBarAngle;

    /// <summary>
    /// Saved by OpenShortcut before sliding the panel out and used by CloseShortcut as the return
    /// point, so closing depends on a prior open.
    /// </summary>
    private float oldShortcutPosX;
    private float oldShortcutPosY;

    /// <summary>
    /// Values double as indices into currentPosition, targetPosition and onSelectMenuBar.
    /// </summary>
    public enum BarType {
        ShortCutMenu = 0,
        TrinaryCircle = 1,
        NoBar = 2,
    }

    private BarType selectedBar = BarType.NoBar;

    private Action<int> onSelectTrinaryCb = null;
    /// <summary>
    /// Six slots called with true when a bar opens and false when it closes; each call is guarded
    /// by a null check.
    /// </summary>
    private Action<bool>[] onSelectMenuBar = new Action<bool>[6];
    /// <summary>
    /// Resting angle each ring member eases toward after release; drags leave it unchanged.
    /// </summary>
    private float[] targetTrinaryRotate = new float[5];

    public CircleMenu() {
    }

    public void SetSelectTrinaryCallback(Action<int> cb)
    {
        onSelectTrinaryCb = cb;
    }

    private Action<string> onShortcutMenu = null;

    public void SetSelectShortcutCallback(Action<string> cb)
    {
        onShortcutMenu = cb;
    }

    /// <summary>
    /// Acts only when activeBar is ShortCutMenu, the only value below TrinaryCircle; calling
    /// ClickMenu with the already active bar takes its closing branch, sending the bar home and
    /// setting activeBar to NoBar.
    /// </summary>
    public void CloseBar() {
        if (activeBar < BarType.TrinaryCircle)
        {
            ClickMenu(activeBar);
        }
    }

    public T GetSceneBehaviour<T>()
    {
        // Looks the object up by name on every call; if no such object exists, GetComponent is
        // called on null and throws.
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }

    public void PlaySeTag(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }

    public void SetCurrentTrinaryIndex(int index)
    {
        currentTrianryIndex = index;
        SetCurrentTrinary(index);
    }

    private Func<bool> isStoppingInput;

    public void SetStopInputChecker(Func<bool> isStoppingInput)
    {
        this.isStoppingInput = isStoppingInput;
    }

    /// <summary>
    /// An index outside 0..4 falls back to 0 and is logged without pinning any target; a valid
    /// index pins that member's target to CurrentTrinaryAngle before the neighbours are laid out
    /// and the label is refreshed.
    /// </summary>
    private void SetCurrentTrinary(int index) {
        currentTrianryIndex = index;
        if (index < 0 || index > 4)
        {
            currentTrianryIndex = 0;
            Debug.LogError("SetCurrentTrinary index is " + index);
        }
        else {
            targetTrinaryRotate[index] = CurrentTrinaryAngle;
        }

        SetupTrinaryAngles(false);

        setTrinaryIndexUI();
    }

    /// <summary>
    /// Lays out up to two neighbours on each side of the current member, 49 degrees apart. With
    /// forceangle false, targets are rewritten too: CurrentTrinaryAngle 90 and current index 1 give
    /// targets 41 for index 2 and 139 for index 0. With forceangle true, as while dragging, only
    /// displayed rotations move, so a release eases back to the old targets.
    /// </summary>
    private void SetupTrinaryAngles(bool forceangle) {
        // 表示上の角度を計算
        float gap = 49f;

        // Neighbours are placed from the current member's displayed rotation, so during a drag the
        // whole ring follows it rigidly.
        float curAngle = trinaryRotation[currentTrianryIndex];
        for (int i = 1; i < 3; i++)
        {
            int index2 = (currentTrianryIndex + i) % NumTrinaries;
            int index3 = (currentTrianryIndex + NumTrinaries - i) % NumTrinaries;

            if (!forceangle)
            {
                targetTrinaryRotate[index2] = CurrentTrinaryAngle + i * -gap;
                targetTrinaryRotate[index3] = CurrentTrinaryAngle + i * gap;
            }

            float angle2 = curAngle + i * -gap;
            float angle3 = curAngle + i * gap;
            trinaryRotation[index2] = angle2;
            // With four members, i = 2 maps index2 and index3 to the same opposite member, and
            // this guard leaves its displayed rotation at curAngle - 2*gap.
            if (i == 1 || NumTrinaries == 5)
            {
                trinaryRotation[index3] = angle3;
            }
        }

        // Null until Start fills it, so calls made before Start update only the arrays.
        if (trinarysTrans != null)
        {
            for (int i = 0; i < NumTrinaries; i++)
            {
                trinarysTrans[i].localRotation = Quaternion.Euler(0, 0, trinaryRotation[i]);
            }
        }
    }

    private void Start() {
        trinarysTrans = new Transform[] { TChara1, TChara2, TChara3, TChara4 ,TChara5 };

        homePosition[4] = 0;

        // シートメニューのトリナリー角度仕様変更対応の準備
        float angle = CurrentTrinaryAngle;
        float gap = -50f;
        angle -= gap * 2;

        for (int i = 0; i < 5; i++)
        {
            trinaryRotation[i] = angle;
            angle += gap;
            if (angle > 180f) angle -= 180;
            if (angle < -180f) angle += 180;

            // Runs once per Start and turns the -12 entries into 12 while leaving the last entry
            // at 0.
            activePosition[i] = -activePosition[i];
            trinarysTrans[i].localRotation = Quaternion.Euler(0, 0, trinaryRotation[i]);
        }

        // 5人対応してないので、すみに
        TChara5.gameObject.SetActive(false);
        KaguraShortcutImage.gameObject.SetActive(false);
        // Set after the loop so all five members get an initial rotation, but before the layout
        // call so the neighbour modulo uses four.
        NumTrinaries = 4;
        // Applies whatever index is stored: 0 by default, or one a caller set earlier through
        // SetCurrentTrinaryIndex.
        SetCurrentTrinaryIndex(currentTrianryIndex);

        SetShortcutTrinary();
    }

    private void Update()
    {
        // dragging
        if (!shortcutSelected)
        {
            // Runs every frame outside shortcut mode, including while inactive, so the menu slides
            // out after SetActive(false).
            SetCircleMenuPos();
            if (active_)
            {
                Vector3 mousePos = getMousePosition();
                // The press position and the bar hit are captured once per press; a later drag is
                // measured against buttonDownPos.
                if (Input.GetButtonDown("Fire1") && !forceDisable)
                {
                    buttonDownPos = mousePos;
                    selectedBar = getSelectedBar();

                    // ボタン判定
                    if (selectedBar == BarType.ShortCutMenu)
                    {
                        if (isEnableShortCutMenu)
                        {
                            openShortCutMenu();
                        }
                    }
                    else if (selectedBar != BarType.NoBar)
                    {
                        // Snapshot of the bar's value at press time; onDragging adds the drag
                        // offset to this rather than accumulating per frame.
                        selectedBarAngle = currentPosition[(int)selectedBar];
                    }
                }
                // A change in the Fire1 state flips buttonPressed; a release then runs the click
                // logic.
                if (buttonPressed != Input.GetButton("Fire1"))
                {
                    onButtonEdge();
                }
                // Because the edge flip happens just above, dragging already applies on the frame
                // of the press, with a zero delta.
                if (buttonPressed && !forceDisable)
                {
                    onDragging(ref mousePos);
                }
                else if (!buttonPressed)
                {
                    // Eases each member 10% of the remaining gap per frame: with target 90 and
                    // rotation 60 it goes 63, 65.7 and so on; gaps over 90 degrees snap at once.
                    for (int i = 0; i < NumTrinaries; i++)
                    {
                        if (Mathf.Abs(targetTrinaryRotate[i] - trinaryRotation[i]) > 90)
                        {
                            trinaryRotation[i] = targetTrinaryRotate[i];
                        }
                        else
                        {
                            trinaryRotation[i] = targetTrinaryRotate[i] * 0.1f + trinaryRotation[i] * 0.9f;
                        }
                        trinarysTrans[i].localRotation = Quaternion.Euler(0, 0, trinaryRotation[i]);
                    }
                }
            }
        }
        else
        {
            // Any collider hit closes the panel; a hit on "Close" only plays the cancel sound, any
            // other hit passes its object name to onShortcutMenu. Clicks that hit nothing leave
            // the panel open. isStoppingInput must have been set through SetStopInputChecker.
            if (Input.GetMouseButtonDown(0))
            {
                if (isStoppingInput())
                {
                    return;
                }
                RaycastHit hit = new RaycastHit();

                // The Camera field is a Transform, so the Camera component is fetched from it
                // here.
                Ray ray = Camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out hit))
                {
                    if (hit.collider.gameObject.name == "Close")
                    {
                        PlaySeTag("Cancel");
                        StartCoroutine(CloseShortcut());
                    }
                    else
                    {
                        if (onShortcutMenu != null)
                        {
                            PlaySeTag("ExecSCMenu");
                            onShortcutMenu(hit.collider.gameObject.name);
                        }
                        StartCoroutine(CloseShortcut());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless the shortcut panel is open or still animating.
    /// </summary>
    public void CloseShortCutMenu()
    {
        if (shortcutSelected)
        {
            StartCoroutine(CloseShortcut());
        }
    }

    /// <summary>
    /// Turns on NoEffectPanel, which only the end of CloseShortcut turns off again, and resets
    /// selectedBar so that the release of this same press neither drags nor clicks a bar.
    /// </summary>
    private void openShortCutMenu()
    {
        PlaySeTag("SCMenu");
        GameObject.Find("FixingObjectCanvas").transform.FindChild("NoEffectPanel").gameObject.SetActive(true);

        isMenuAnimation = true;
        StartCoroutine(OpenShortcut());

        selectedBar = BarType.NoBar;
        return;
    }

    /// <summary>
    /// Uses virtual coordinates from getMousePosition; selectedObject is not read. Points with y
    /// over 1000 count as menu. Otherwise the sign of the 2D cross product with the line from
    /// (507,993) to (715,708) decides: (700,900) gives 35661, so true; (400,900) gives -49839, so
    /// false.
    /// </summary>
    public bool isMenuObject(GameObject selectedObject, Vector3 pos)
    {
        if (!active_)
        {
            return false;
        }

        // クリックした座標がシート変更領域内か否か判定
        if (pos.y > 1000)
        {
            return true;
        }

        Vector2 r_p = new Vector2(507, 993);  //赤点P
        Vector2 r_vec = new Vector2(715 - r_p.x, 708 - r_p.y);  //赤ベクトル
        Vector2 r_q = new Vector2(pos.x - r_p.x, pos.y - r_p.y);  //赤ベクトルから見たQの位置


        float dp = r_vec.x * r_q.y - r_q.x * r_vec.y;

        return dp > 0;
    }

    /// <summary>
    /// Returns the previously requested value so a caller can restore it; during a slide
    /// SetCircleMenuPos still forces the flag false and applies the request only once the slide
    /// ends.
    /// </summary>
    public bool EnableShortCutMenu(bool en)
    {
        bool ret = shortcutMenuRequested;
        shortcutMenuRequested = en;
        isEnableShortCutMenu = en;

        return ret;
    }

    /// <summary>
    /// Same as EnableShortCutMenu and additionally blocks presses and drags through forceDisable.
    /// </summary>
    public bool EnableAllTouches(bool en) {
        bool ret = shortcutMenuRequested;
        shortcutMenuRequested = en;
        isEnableShortCutMenu = en;
        forceDisable = !en;

        return ret;
    }

    /// <summary>
    /// Maps the pointer to a 720x1280 space with y measured from the top: viewport (0.5, 0.25)
    /// becomes (360, 960).
    /// </summary>
    private Vector3 getMousePosition() {
        Vector3 p = Input.mousePosition;
        p.z = 10f;
        Vector3 viewportPoint = Camera.GetComponent<Camera>().ScreenToViewportPoint(p);
        viewportPoint.x = viewportPoint.x * 720;
        viewportPoint.y = (1 - viewportPoint.y) * 1280;
        viewportPoint.z = 0;

        return viewportPoint;
    }

    /// <summary>
    /// Only the release edge does work; a release on ShortCutMenu or TrinaryCircle reaches
    /// ClickMenu unless IsInactiveMenu vetoes it.
    /// </summary>
    private void onButtonEdge() {
        buttonPressed = !buttonPressed;
        if (buttonPressed)
        {
        }
        else
        {
            if (selectedBar != BarType.NoBar)
            {
                if (IsInactiveMenu == null || !IsInactiveMenu()) { 
                    if ((int)selectedBar < (int)BarType.NoBar || selectedBar == BarType.TrinaryCircle)
                    {
                        ClickMenu(selectedBar);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets a caller see that a drag has happened since its last EndProcess call.
    /// </summary>
    public bool IsProcessing() {
        return isProcessing;
    }

    public void EndProcess() {
        isProcessing = false;
    }

    /// <summary>
    /// Presses in the bottom-left corner (y &gt; 1154 and x &lt; 497) are rejected first. The i = 3
    /// pass never returns, because x &lt; 519 rules out x &gt; 642. i = 4 takes y &gt; 800 with x
    /// &lt; 642 as the ring; i = 5 takes 642 &lt; x &lt; 720 with 925 &lt; y &lt; 1130 as the
    /// shortcut area, so (680, 1000) gives ShortCutMenu and (300, 900) gives TrinaryCircle.
    /// </summary>
    private BarType getSelectedBar() {
        if (buttonDownPos.y > 1154 && buttonDownPos.x < 497)
        {
            return BarType.NoBar;
        }

        for (int i = 3; i < 6; i++)
        {
            if (buttonDownPos.y > barYpos[i] && buttonDownPos.x < barXpos[i + 1])
            {
                if (i == 4) return BarType.TrinaryCircle;
                if (buttonDownPos.x > barXpos[5] && buttonDownPos.y < 1130)
                {
                    return BarType.ShortCutMenu;
                }
            }
        }

        return BarType.NoBar;
    }

    /// <summary>
    /// Drag distance is scaled by 1/7, so 70 pixels equal 10 degrees; virtual y grows downward, so
    /// dragging down is positive.
    /// </summary>
    private void onDragging(ref Vector3 pos) {

        if (selectedBar == BarType.NoBar)
        {
            return;
        }

        isProcessing = true;
        Vector3 delta = pos - buttonDownPos;

        float tryAngle;

        if (selectedBar != BarType.TrinaryCircle)
        {
            // Dragging down lowers the bar value; dragging up raises it by at most 30 degrees
            // because of the clamp.
            tryAngle = selectedBarAngle - Mathf.Max(delta.y / 7, -30);
        }
        else {
            if (FixTrinary)
            {
                return;
            }
            // トリナリーの回転を実行
            tryAngle = trinaryRotation[currentTrianryIndex] + delta.y / 7;
            if (tryAngle > 180f)
            {
                tryAngle -= 360;
            }
            if (tryAngle < -180f)
            {
                tryAngle += 360;
            }


            // 一番近そうなトリナリーを選択する
            float r = 180f;
            float tryDelta = delta.y / 7;

            for (int i = 0; i < NumTrinaries; i++)
            {
                float angle = Mathf.Abs(targetTrinaryRotate[i] + tryDelta - CurrentTrinaryAngle);
                if (angle < r)
                {
                    r = angle;
                    currentTrianryIndex = i;
                }
            }
            Debug.Log(String.Format("tryAngle{0} : index:{1} {2}", tryDelta, currentTrianryIndex, trinaryRotation[currentTrianryIndex]));

            // 計算用トリナリー角度調整
            trinaryRotation[currentTrianryIndex] = targetTrinaryRotate[currentTrianryIndex] + tryDelta;
            SetupTrinaryAngles(true);
            return;
        }

        int j = (int)selectedBar;
        // A drag on ShortCutMenu reaches here only when the shortcut menu was disabled at press
        // time, so this guard blocks it from writing.
        if (isEnableShortCutMenu && j < 5)
        {
            currentPosition[j] = tryAngle;
            targetPosition[j] = currentPosition[j];
        }
    }

    /// <summary>
    /// The ring reports the current member's index; other bars get their slot callback with true.
    /// </summary>
    private void OnSelectMenu()
    {
        if (activeBar == BarType.TrinaryCircle)
        {
            if (onSelectTrinaryCb != null)
            {
                onSelectTrinaryCb(currentTrianryIndex);
            }
        }
        else if (onSelectMenuBar[(int)activeBar] != null)
        {
            onSelectMenuBar[(int)activeBar](true);
        }
    }

    /// <summary>
    /// Returns null for the ring, and also once the bar's pick-up easing has finished and cleared
    /// itself.
    /// </summary>
    public Easing GetPichUpAnimation(){
        if (activeBar != BarType.TrinaryCircle)
        {
            return pichUpAnimation;
        }

        return null;
    }

    /// <summary>
    /// Opens barType when it differs from activeBar, and always re-selects when it is the ring;
    /// clicking an already open non-ring bar takes the else branch and closes it.
    /// </summary>
    private void ClickMenu(BarType barType) {
        if (activeBar != barType || barType == BarType.TrinaryCircle)
        {
            SetCurrentTrinary(currentTrianryIndex);
            setTrinaryIndexUI();

            // The current member is pinned and labelled before this check, so a blocked
            // ShortCutMenu click still updates the ring.
            if (!isEnableShortCutMenu && barType == 0) return;
            // ShortCutMenu,
            targetPosition[(int)barType] = activePosition[(int)barType];
            // Every bar slot except the chosen one is sent home, and the previously active bar
            // gets its false callback.
            for (int i = 0; i < 4; i++)
            {
                if (i == (int)barType) continue;
                targetPosition[i] = homePosition[i];
                if (i == (int)activeBar && onSelectMenuBar[(int)activeBar] != null)
                {
                    onSelectMenuBar[(int)activeBar](false);
                }
            }

            activeBar = barType;

            // The ring selects at once; other bars select only when their 0.5-second ElasticOut
            // easing from currentPosition to the active position finishes.
            if (barType == BarType.TrinaryCircle)
            {
                OnSelectMenu();
            }
            else {
                pichUpAnimation = new Easing();
                pichUpAnimation.Start(EasingPattern.ElasticOut, 0.5f, currentPosition[(int)barType], targetPosition[(int)barType]);
                pichUpAnimation.SetFinishEvent(() =>
                {
                    pichUpAnimation = null;
                    OnSelectMenu();
                });
            }
        }
        else
        {
            targetPosition[(int)barType] = homePosition[(int)barType];

            if (onSelectMenuBar[(int)activeBar] != null)
            {
                onSelectMenuBar[(int)activeBar](false);
            }
            activeBar = BarType.NoBar;
        }
    }

    private void setTrinaryIndexUI() {
        // The label is one-based: index 0 shows "1". The child path must exist or Find returns
        // null and this throws.
        CircleMenuRoot.Find("Shortcut/Center/Morning/4ch/Cid").GetComponent<Text>().text = (currentTrianryIndex + 1).ToString();
    }

    /// <summary>
    /// Switching state resets activeBar to NoBar without firing bar callbacks; onActivate is
    /// notified on every call, even when the state is unchanged.
    /// </summary>
    public void SetActive(bool active) {
        CircleMenuRoot.localPosition = new Vector3(400, active ? -200 : -1000, 0);
        if (active_ != active)
        {
            activeBar = BarType.NoBar;
        }
        active_ = active;

        if (onActivate != null)
        {
            onActivate(active);
        }
    }

    private Action<bool> onActivate = null;

    // Actionが本体
    public void OnActivate(Action<bool> cb) {
        onActivate = cb;
    }

    public bool GetMenuAnimationStatus() {
        return isMenuAnimation;
    }

    public bool GetMenuActive() {
        return active_;
    }
    /// <summary>
    /// Moves circleMenuCur one 0.1 step per frame toward 1 when active or 0 when inactive; at 0.5
    /// the y is -200*0.5 + -999*0.5 = -599.5.
    /// </summary>
    private void SetCircleMenuPos()
    {
        if (CircleMenuRoot != null)
        {
            if (active_)
            {
                if (circleMenuCur < 1f)
                {
                    isEnableShortCutMenu = false;
                    isMenuAnimation = true;
                    circleMenuCur += 0.1f;
                }
                else
                {
                    isEnableShortCutMenu = shortcutMenuRequested;
                    isMenuAnimation = false;
                }
            }
            else
            {
                if (circleMenuCur > 0f)
                {
                    isEnableShortCutMenu = false;
                    isMenuAnimation = true;
                    circleMenuCur -= 0.1f;
                }
                else
                {
                    isEnableShortCutMenu = shortcutMenuRequested;
                    isMenuAnimation = false;
                }
            }

            float y = (circleMenuHome.y * circleMenuCur + circleMenuHide.y * (1f - circleMenuCur));

            CircleMenuRoot.localPosition = new Vector3(circleMenuHome.x, y, circleMenuHome.z);
        }
    }

    /// <summary>
    /// Waits delay seconds, eases over 0.5 s with CubicIn from the current z toward 60 less, writes
    /// the eased value negated, and deactivates the transform once the easing ends.
    /// </summary>
    private IEnumerator AnimateRotation(Transform trans, float delay) {
        yield return new WaitForSeconds(delay);

        Easing ease = new Easing();
        ease.Start(EasingPattern.CubicIn, 0.5f, trans.localEulerAngles.z, trans.localEulerAngles.z - 60f);

        while (true)
        {
            float val = ease.UpdateValue(Time.deltaTime);
            trans.localEulerAngles = new Vector3(0, 0, val * -1f);

            if (ease.Ended)
            {
                break;
            }
            yield return null;
        }

        trans.gameObject.SetActive(false);
    }

    private IEnumerator AnimateRotationReverse(Transform trans, float angle, float delay, Action onFinish)
    {
        yield return new WaitForSeconds(delay);

        trans.gameObject.SetActive(true);
        Easing ease = new Easing();

        float startAngle = trans.localEulerAngles.z;
        // Unwinds the start angle until it is no greater than the target so the turn runs upward:
        // start 350 with target 90 becomes -10 and eases to 90.
        while (startAngle > angle)
        {
            startAngle -= 360f;
        }
        ease.Start(EasingPattern.CubicOut, 0.5f, startAngle, angle);

        while (true)
        {
            float val = ease.UpdateValue(Time.deltaTime);
            trans.localEulerAngles = new Vector3(0, 0, val);

            if (ease.Ended)
            {
                break;
            }
            yield return null;
        }

        // onFinish is called without a null check, so callers must pass a delegate.
        onFinish();
    }

    public bool GetShortcutAnimationStatus() {
        return isShortcutAniamtion;
    }

    /// <summary>
    /// Hides the ring by turning it to 140 degrees, then slides the Shortcut child to (-1.5, 3);
    /// the objects in enableOnShortcut appear only after both steps finish.
    /// </summary>
    private IEnumerator OpenShortcut() {

        // 新しいトリナリー
        SetShortcutTrinary();

        isShortcutAniamtion = true;
        shortcutSelected = true;
        foreach(var go in disableOnShortcut) { 
            go.SetActive(false);
        }
        yield return 0.2f;

        Easing ease = new Easing();
        float angle = TrinaryCircle.localEulerAngles.z;

        // Keeps the turn increasing: a current z of 300 becomes -60 and eases up to 140.
        if (angle > 140f)
        {
            angle -= 360;
        }
        ease.Start(EasingPattern.CubicIn, 0.5f, angle, 140f);

        while (true)
        {
            float val = ease.UpdateValue(Time.deltaTime);
            TrinaryCircle.localEulerAngles = new Vector3(0, 0, val);

            if (ease.Ended)
            {
                break;
            }
            yield return null;
        }

        TrinaryCircle.gameObject.SetActive(false);

        Transform trans = CircleMenuRoot.FindChild("Shortcut");
        Easing easeX = new Easing();//x座標のイージング
        Easing easeY = new Easing();//y座標のイージング

        easeX.Start(EasingPattern.CubicOut, 0.3f, trans.localPosition.x, -1.5f);
        easeY.Start(EasingPattern.CubicIn, 0.3f, trans.localPosition.y, 3f);

        // The pre-slide position is saved so CloseShortcut can return the panel to exactly where
        // it was.
        oldShortcutPosX = trans.localPosition.x;
        oldShortcutPosY = trans.localPosition.y;

        while (true)
        {
            float valueX = easeX.UpdateValue(Time.deltaTime);
            float valueY = easeY.UpdateValue(Time.deltaTime);


            trans.localPosition = new Vector3(valueX, valueY, trans.localPosition.z);
            // Both easings last 0.3 s, so the loop waits only on the x easing.
            if (easeX.Ended)
            {
                break;
            }
            yield return null;
        }
        foreach (var go in enableOnShortcut)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Reverses OpenShortcut: slides the panel back to the saved position, shows the ring and turns
    /// it from 140 to currentPosition[1], then restores the hidden objects and leaves shortcut
    /// mode.
    /// </summary>
    private IEnumerator CloseShortcut() {

        foreach (var go in enableOnShortcut)
        {
            go.SetActive(false);
        }

        Transform trans = CircleMenuRoot.FindChild("Shortcut");
        Easing easeX = new Easing();//x座標のイージング
        Easing easeY = new Easing();//y座標のイージング

        easeX.Start(EasingPattern.CubicIn, 0.3f, -1.5f, oldShortcutPosX);
        easeY.Start(EasingPattern.CubicOut, 0.3f, 3f, oldShortcutPosY);

        while (true)
        {
            float valueX = easeX.UpdateValue(Time.deltaTime);
            float valueY = easeY.UpdateValue(Time.deltaTime);
            CircleMenuRoot.FindChild("Shortcut").localPosition = new Vector3(valueX, valueY, trans.localPosition.z);

            if (easeX.Ended)
            {
                break;
            }
            yield return null;
        }

        TrinaryCircle.gameObject.SetActive(true);
        Easing ease = new Easing();
        float angle = currentPosition[1];

        // Keeps the turn increasing from 140: a stored value of 0 becomes 360, and with the
        // 15-degree offset written below the ring ends at z 345.
        if (angle < 140f)
        {
            angle += 360;
        }
        ease.Start(EasingPattern.CubicOut, 0.5f, 140f, angle);

        while (true)
        {
            float val = ease.UpdateValue(Time.deltaTime);
            TrinaryCircle.localEulerAngles = new Vector3(0, 0, val - 15f);

            if (ease.Ended)
            {
                break;
            }
            yield return null;
        }
        foreach (var go in disableOnShortcut)
        {
            go.SetActive(true);
        }
        shortcutSelected = false;

        isShortcutAniamtion = false;
        GameObject.Find("FixingObjectCanvas").transform.FindChild("NoEffectPanel").gameObject.SetActive(false);
    }

    /// <summary>
    /// Any count outside 3..5 is treated as 5. Every image and collider is hidden first, then only
    /// the first count names are placed and shown: a count of 4 uses the four-entry tables and
    /// leaves the fifth name hidden.
    /// </summary>
    public void SetShortcutTrinary()
    {
        int num = MyApplication.Instance.GetTrinaryCount();
        if (num < 3 || num > 5)
        {
            num = 5;
        }
        EraseShortcutTrinary();
        SetPosition("tsubame", 0, num);
        SetPosition("ayami", 1, num);
        SetPosition("gabriella", 2, num);

        switch (num)
        {
            case 3:
                break;
            case 4:
                SetPosition("miyabi", 3, num);
                break;
            default:
                SetPosition("miyabi", 3, num);
                SetPosition("kagura", 4, num);
                break;
        }
    }

    private Transform GetShortcutMenuTrinary(string name)
    {
        // Logs and returns null when the image is missing.
        GameObject go = GameObject.Find(String.Format("CircleMenuCanvas/AnchorImage/CircleMenu4/Shortcut/{0}ShortcutImage", name));

        if (go != null)
        {
            return go.transform;
        }

        Debug.LogError(String.Format("CircleMenuCanvas/AnchorImage/CircleMenu4/Shortcut/{0}ShortcutImage が見つかりません", name));
        return null;
    }

    private Transform GetShortcutMenuCollider(string name, int timeNo)
    {
        // Each name has three colliders, suffixed 1 to 3, found by scene path.
        return GameObject.Find(String.Format("CircleMenuCanvas/AnchorImage/CircleMenu4/Shortcut/Colliders/{0}-{1}", name, timeNo)).transform;
    }

    /// <summary>
    /// Only y is changed, and all three colliders of a name share one y: count 5 and slot 2 give an
    /// image y of -0.2 and a collider y of 1.21.
    /// </summary>
    private void SetPosition(string name, int idx, int count)
    {
        Vector3 position = GetShortcutMenuTrinary(name).localPosition;

        // Colliderの位置      
        Vector3 pos1 = GetShortcutMenuCollider(name, 1).localPosition;
        Vector3 pos2 = GetShortcutMenuCollider(name, 2).localPosition;
        Vector3 pos3 = GetShortcutMenuCollider(name, 3).localPosition;

        switch (count)
        {
            case 3:
                position.y = shortcutMenuTrinaryPos_3[idx];
                pos1.y = shortcutMenuColiderYPos_3[idx];
                pos2.y = shortcutMenuColiderYPos_3[idx];
                pos3.y = shortcutMenuColiderYPos_3[idx];
                break;
            case 4:
                position.y = shortcutMenuTrinaryPos_4[idx];
                pos1.y = shortcutMenuColiderYPos_4[idx];
                pos2.y = shortcutMenuColiderYPos_4[idx];
                pos3.y = shortcutMenuColiderYPos_4[idx];
                break;
            case 5:
                position.y = shortcutMenuTrinaryPos_5[idx];
                pos1.y = shortcutMenuColiderYPos_5[idx];
                pos2.y = shortcutMenuColiderYPos_5[idx];
                pos3.y = shortcutMenuColiderYPos_5[idx];
                break;
        }

        GetShortcutMenuTrinary(name).localPosition = position;
        GetShortcutMenuCollider(name, 1).localPosition = pos1;
        GetShortcutMenuCollider(name, 2).localPosition = pos2;
        GetShortcutMenuCollider(name, 3).localPosition = pos3;

        bool isVisible = true;
        GetShortcutMenuTrinary(name).gameObject.SetActive(isVisible);
        SetShortcutCollider(name, isVisible);
    }

    /// <summary>
    /// Hides all five names and their colliders so that names beyond the current count stay hidden
    /// after re-placement.
    /// </summary>
    private void EraseShortcutTrinary()
    {
        GetShortcutMenuTrinary("tsubame").gameObject.SetActive(false);
        GetShortcutMenuTrinary("ayami").gameObject.SetActive(false);
        GetShortcutMenuTrinary("gabriella").gameObject.SetActive(false);
        GetShortcutMenuTrinary("miyabi").gameObject.SetActive(false);
        GetShortcutMenuTrinary("kagura").gameObject.SetActive(false);
        SetShortcutCollider("tsubame", false);
        SetShortcutCollider("ayami", false);
        SetShortcutCollider("gabriella", false);
        SetShortcutCollider("miyabi", false);
        SetShortcutCollider("kagura", false);
    }

    private void SetShortcutCollider(string name, bool isVisible)
    {
        GetShortcutMenuCollider(name, 1).gameObject.SetActive(isVisible);
        GetShortcutMenuCollider(name, 2).gameObject.SetActive(isVisible);
        GetShortcutMenuCollider(name, 3).gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Plays the button sound and clicks the bar directly, without the IsInactiveMenu check that a
    /// pointer release goes through.
    /// </summary>
    private void onClickButton(BarType bar)
    {
        PlaySeTag("CircleButton");
        selectedBar = bar;
        ClickMenu(selectedBar);
    }

    public void OnClickHomeButton() {
    }

}
