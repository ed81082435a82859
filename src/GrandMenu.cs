/*
 * Drives the bottom menu bar, whose toggles switch scenes. SetCurrentScene places the bar and
 * rebuilds the scene-to-toggle map with fresh listeners. When a toggle turns on outside the
 * tutorial, onValueChanged locks input through isReady and Block and plays a bounce animation. It
 * then opens the modal main menu, closes it, or changes scene, unless OnSelectMenuHook cancels.
 * Update polls the unread story count, and UpdateClanPointNewArrival shows clan point badges.
 * menuPrevScene and onMenuOpen carry the modal menu's state between presses.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Belririx.Masterdata.Scenario;

/// <summary>
/// メニューバー (Grand Menu)
/// </summary>
public class GrandMenu : MonoBehaviour
{
    /// <summary>
    /// The x and y set the bar position. The z is used as the bar's width in SetCurrentScene.
    /// </summary>
    public Vector3 HomePosition;			// ホーム時メニュー表示座標
    public Vector3 OtherPosition;			// ホーム以外のメニュー表示座標

    public Transform Panel;
    public RectTransform Buttons;

    public Transform HomeButton;			// ホーム(タイトル)
    public Transform StoryButton;			// ストーリー
    public Transform GachaButton;			// メダル(ガチャ)
    public Transform ShopButton;			// とくべつなおみせ
    public Transform CuranButton;			// クラン編成
    public Transform MenuButton;			// メニュー
    public Transform ClanPointArrival1;		// クランポイントに表示する赤い●（1〜9の場合）
    public Transform ClanPointArrival2;		// クランポイントに表示する赤い●（10〜99の場合）
    public Transform StoryNewCountIcon;		// ストーリー未読数表示アイコン

    public GameObject Sheld;				// 非操作設定用
    public GameObject Block;				// ボタン押下操作制限用

    /// <summary>
    /// When null, every press takes the default path.
    /// </summary>
    public Func<SceneType, bool> OnSelectMenuHook;	// ボタンが押された際に開くドアのフック（返値がTRUEだと標準動作、FALSEだとボタン押下キャンセル動作)

    /**
     * ボタン操作可否設定.
     * 可操作=true/不可=false
     */
    public bool isReady = false;
    /**
     * ストーリー読み込み完了状態.
     * 読了=true/未了=false
     */
    public bool isStoryLoaded = false;

    /// <summary>
    /// Both matches no toggle, so no toggle shows as on until SetCurrentScene is called.
    /// </summary>
    private SceneType currentScene = SceneType.Both;
    private SceneType menuPrevScene = SceneType.Both;
    /// <summary>
    /// The count currently on screen. Update redraws the icon only when the polled count differs.
    /// </summary>
    private int lastNewStory        = 0;
    private Dictionary<SceneType, Toggle> buttonMap;
    private int nowTutorialNo = 0;
    /// <summary>
    /// Set while the main menu may be open. Cleared when the window closes or the hook cancels.
    /// </summary>
    private bool onMenuOpen = false;
    private CommonWindow.MainMenuWindow menuWindow = null;


    void Start()
    {
        UpdateClanPointNewArrival(MyApplication.Instance.ClanPoint);
        // Presses are ignored until Start has run, because onValueChanged requires isReady.
        isReady = true;
    }

    void Update()
    {
        // Polled every frame, but the icon is touched only when the count changes.
        int cnt = StoryProgressCheck.Instance.GetNewStory();
        if( lastNewStory != cnt ) {
            lastNewStory = cnt;
            setNewStory( cnt );
        }
    }

    public static GrandMenu GetInstance()
    {
        // The menu is found by its object name "GrandMenuCanvas". The method returns null when no
        // such object exists.
        var obj = GameObject.Find( "GrandMenuCanvas" );
        if( obj != null ) {
            return obj.GetComponent<GrandMenu>();
        }
        return null;
    }

    public void Show(bool show = true)
    {
        // Showing or hiding always lifts both input blockers.
        Sheld.gameObject.SetActive( false );
        Block.gameObject.SetActive( false );
        Panel.gameObject.SetActive(show);

        if ( show )
        {
            UpdateClanPointNewArrival ( MyApplication.Instance.ClanPoint );
            // Resetting to 0 makes the next Update redraw the story icon whenever the count is not
            // zero.
            lastNewStory = 0;
        } else
        {
            StoryNewCountIcon.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// ボタンの有効設定
    /// </summary>
    public void DisableButton( bool tf ) {
        // Sheld covers the whole bar, so true blocks every button.
        Sheld.gameObject.SetActive( tf );
    }

    public SceneType GetCurrentScene()
    {
        return currentScene;
    }

    public void SetCurrentScene(SceneType currentScene)
    {
        this.currentScene = currentScene;

        var pos =
            currentScene == SceneType.Home ?
            HomePosition : OtherPosition;

        // The height is fixed at 200, and the width comes from the chosen position's z.
        Buttons.localPosition = new Vector3(pos.x, pos.y, 0);
        Buttons.sizeDelta = new Vector2(pos.z, 200);

        buttonMap = new Dictionary<SceneType, Toggle>()
        {
            { SceneType.Home     , HomeButton .GetComponent<Toggle>() },
            { SceneType.HomeStory, StoryButton.GetComponent<Toggle>() },
            { SceneType.Gacha    , GachaButton.GetComponent<Toggle>() },
            { SceneType.Shop     , ShopButton .GetComponent<Toggle>() },
            { SceneType.Clanmenu , CuranButton.GetComponent<Toggle>() },
            { SceneType.Homemenu,  MenuButton .GetComponent<Toggle>() },
        };
        foreach (var kv in buttonMap)
        {
            var scene  = kv.Key;
            var toggle = kv.Value;
            // Old listeners are removed before isOn is set, so the change from setting isOn does
            // not run a stale handler.
            toggle.onValueChanged.RemoveAllListeners();
            toggle.isOn = kv.Key == currentScene;
            // scene and toggle are declared inside the loop, so each listener keeps its own pair.
            toggle.onValueChanged.AddListener(on =>
            {
                if ( on ) {
                    // While the tutorial flag is below 10, turning a toggle on is swallowed.
                    // Turning one off still reaches onValueChanged.
                    nowTutorialNo = Entity.MenuControlFlags.Get( Entity.MenuControlFlags.Type.tutorial_flag );
                    if ( nowTutorialNo < 10 ) {
                        // チュートリアル中
                        return;
                    }
                }
                onValueChanged(toggle, scene, on);
            });
        }

        /**
         * ニューアイコン（メダルチャージ付き）.
         */
        StoryNewCountIcon.Find( "Balloon" ).gameObject.SetActive( currentScene == SceneType.Home );
    }

    /**
     * メニューバーの操作.
     */
    public void ClickButton( SceneType st ) {
        // Only Gacha, Clanmenu and Home act. Every other scene is ignored.
        switch( st ) {
            case SceneType.Gacha:
                GachaButton.GetComponent<Toggle>().isOn = true;
                // The direct call covers a toggle that was already on, because setting isOn raises
                // no event then.
                onValueChanged( GachaButton.GetComponent<Toggle>(), SceneType.Gacha, true );
                break;
            case SceneType.Daydra:
            case SceneType.Homemenu:
                break;
            case SceneType.Clanmenu:
                CuranButton.GetComponent<Toggle>().isOn = true;
                onValueChanged( CuranButton.GetComponent<Toggle>(), SceneType.Clanmenu, true );
                break;
            case SceneType.Home:
                HomeButton.GetComponent<Toggle>().isOn = true;
                onValueChanged( HomeButton.GetComponent<Toggle>(), SceneType.Home, true );
                break;
        }
    }

    public bool busy()
    {
        return !isReady;
    }

    IEnumerator waittime( Action onEnd )
    {
        while( !isReady ) {
            yield return null;
        }
        onEnd();
        yield break;
    }

    /**
     * ボタンを押下した時の処理.
     */
    private void onValueChanged( Toggle button, SceneType target, bool on )
    {
        // The sound plays for every change, including turning off and pressing the current scene.
        BaseScene.GetBaseScene().PlaySeTag( "MenuButton" );

        if (target == currentScene)
        {
            // 何もしない
            return;
        }

        bool isOn = button.isOn;
        // isReady works as a lock: it is cleared here and restored by the menu-close, toggle-close
        // and cancel paths.
        if( isOn && isReady ) {

            isReady = false;
            Block.SetActive( true );

            // メニュー画面が開いている状態では、処理しない
            if (target == SceneType.Homemenu && onMenuOpen)
                return;

            // メニューを開いているかもしれない
            onMenuOpen = true;

            // The chosen action runs only after the bounce animation ends.
            StartCoroutine(buttonAnimation(button.transform, () => {
                // ボタンが押された際のハック処理.
                if( OnSelectMenuHook == null || OnSelectMenuHook( target ) ) {
                    // 標準動作.
                    if (target == SceneType.Homemenu) {
                        // メニュー画面は、モーダルで表示する.
                        menuPrevScene = currentScene;
                        // Marking Homemenu as current lights the menu toggle. menuPrevScene lets
                        // closing the menu restore the earlier toggle.
                        SetCurrentScene(target);
                        ShowMainMenuWindow(null, () => {
                            isReady = true;
                            Block.SetActive(false);
                            SetCurrentScene(menuPrevScene);
                            BaseScene.GetBaseScene().ClosedModalWindow();
                        });

                    } else if (currentScene == SceneType.Homemenu && target == menuPrevScene) {
                        // モーダル画面を閉じるタイミングで、再度同じボタンを押下された場合は、モーダルを閉じる.
                        if (menuWindow != null)
                        {
                            menuWindow.Close();
                            menuWindow = null;
                        }
                        isReady = true;
                        Block.SetActive(false);
                        SetCurrentScene(menuPrevScene);

                    } else {
                        BaseScene b = BaseScene.GetBaseScene();
                        b.ChangeScene( target, (target == SceneType.HomeStory) ? "top" : string.Empty, 1.0f );
                    }
                } else {
                    // 中断した
                    isReady = true;
                    Block.SetActive( false );
                    onMenuOpen = false;
                }
            }));
        }
    }

    public void UpdateClanPointNewArrival( int point )
    {
        ClanPointArrival1.gameObject.SetActive ( false );
        ClanPointArrival2.gameObject.SetActive ( false );

        // Each 1000 points is one unit. For example, 2500 shows "2" on the small badge, 150000
        // shows 99 on the large badge, and under 1000 shows no badge.
        int count = point / 1000;

        if ( count > 0 && count < 10 )
        {
            ClanPointArrival1.FindChild ( "Text" ).GetComponent<Text> ().text = count.ToString ();
            ClanPointArrival1.gameObject.SetActive ( true );
        }
        else if ( count >= 10 )
        {
            if ( count > 99 )
                count = 99;
            ClanPointArrival2.FindChild ( "Text" ).GetComponent<Text> ().text = count.ToString ();
            ClanPointArrival2.gameObject.SetActive ( true );
        }
    }

    /// <summary>
    /// ボタン押下アニメーション (GrandMenu.onValueChanged)
    /// </summary>
    /// <param name="button">Button</param>
    /// <param name="act">指定Handler</param>
    IEnumerator buttonAnimation(Transform button, Action act)
    {
        // The scale is (4 + value) * 0.2, with value eased from 0 to 1, so the button bounces from
        // 0.8 to 1.0.
        const float StartScale = 4.0f;
        const float Duration = 0.7f;

        var easing = new Shand.Easing();
        easing.Start(Shand.EasingPattern.BounceOut, Duration, 0.0f, 1.0f);

        while(!easing.Ended)
        {
            var value = easing.UpdateValue(Time.deltaTime);
            var scale = (StartScale + value) * 0.2f;

            button.localScale = new Vector3(scale, scale, 1);
            yield return null;
        }

        // The scale snaps to exactly one, whatever the last eased frame left.
        button.localScale = Vector3.one;
        act();
    }

    public void ShowMainMenuWindow(Action<CommonWindow.MainMenuWindow> makeHook = null, Action closeHook = null)
    {
        // メニュー画面を開いた.
        onMenuOpen = true;
        // The hooks are attached right after the window is created. OnStartedHook runs makeHook,
        // then centres the window's "Panel".
        menuWindow = BaseScene.GetBaseScene().AddModalWindow<CommonWindow.MainMenuWindow>();
        menuWindow.OnStartedHook = () => {
            if (makeHook != null)
            {
                makeHook.Invoke(menuWindow);
            }
            menuWindow.GetPanel("Panel").localPosition = Vector3.zero;
        };
        // On close, closeHook runs first, then the menu state is cleared.
        menuWindow.OnCloseWindow = () => {
            if (closeHook != null)
            {
                closeHook.Invoke();
            }
            menuWindow = null;
            onMenuOpen = false;
        };
    }

    private void setNewStory( int newStory )
    {
        // A count of zero hides the icon. Any other count is written into "NewIcon/Text".
        if( newStory == 0 ) {
            StoryNewCountIcon.gameObject.SetActive( false );
        }
        else {
            StoryNewCountIcon.Find( "NewIcon/Text" ).GetComponent<Text>().text = newStory.ToString();
            StoryNewCountIcon.gameObject.SetActive( true );
        }
    }
}
