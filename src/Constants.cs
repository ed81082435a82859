/*
 * Holds game-wide tuning values as public fields on a MonoBehaviour, reached through the lazily
 * resolved static Instance property. The getter first looks for a Constants component already in
 * the loaded scenes. Only if it finds none does it instantiate the "Constants" prefab from
 * Resources. It then marks the object to survive scene loads. Field initializers are only
 * defaults, because values serialized in the Inspector replace them. Balloon and nameplate offsets
 * form a 3×3 grid per balloon style, indexed by line count (1–3) and character width (4, 8, 12).
 */
using UnityEngine;

//***********************************
//***********************************
//***********************************

//　定数クラス

//***********************************
//***********************************
//***********************************

public class Constants : MonoBehaviour {
    #region シングルトン

    //　自分自身のインスタンス
    private static Constants instance;

    //　別シーンでも残存させておくかどうか
    private static bool dontDestroy;

    //　外部公開インスタンス
    public static Constants Instance {
        // Lookup runs only while the cached field compares equal to null. Unity's overloaded
        // equality also treats a destroyed component as null, so a destroyed instance is looked up
        // again on the next access.
        get {
            if (instance == null) {
                // The `as` cast leaves instance null when no Constants component is active in the
                // loaded scenes, which sends control to the prefab branch.
                instance = FindObjectOfType(typeof(Constants)) as Constants;
                if (instance == null) {
                    //　もしインスペクター上で未設定の場合は、プレハブからインスタンス生成
                    GameObject prefab = Resources.Load("Constants") as GameObject;
                    GameObject instannceGameObject = Instantiate(prefab) as GameObject;
                    // Renaming removes the "(Clone)" suffix that Instantiate appends, so the
                    // object keeps the plain name "Constants".
                    instannceGameObject.name = "Constants";

                    // The component comes from the freshly instantiated copy, not from the prefab
                    // asset, so the scene and the cache share one object.
                    instance = instannceGameObject.GetComponent(typeof(Constants)) as Constants;
                }

                //　別シーンでも残存させておくチェック
                if (!dontDestroy) {
                    DontDestroyOnLoad(instance.gameObject);
                    dontDestroy = true;
                }
            }

            // Once resolved, every later access returns the cached component without searching the
            // scene again.
            return instance;
        }
    }

    #endregion

    //*******************
    //　共通パラメータ
    //*******************
    [Tooltip("アニメスクリプトの取得先")]
    public bool loadAnimeFromRes = false;

    /// <summary>
    /// The Header attribute on the next line places the section label above this field in the
    /// Inspector, even though it is written after the Tooltip.
    /// </summary>
    [Tooltip("ショップ店頭用モードON（イベント時にイベントを離脱する一切のボタンを無くす）")]
    [Header("店頭公開イベントモード")]
    public bool RealshopEventDisplay = false;

    // shop event limited.
    [Tooltip("期間限定ジュエルショップの開催")]
    public bool LimitedShopOpen = true;
    /// <summary>
    /// Header attributes draw the section label above the field they decorate, so "ヘッダー" appears
    /// directly above nickName.
    /// </summary>
    [Header("ヘッダー")]
    [Tooltip("ニックネーム")]
    public string nickName = "ガスト";

    /// <summary>
    /// At the 1/60 frame unit in the tooltip, the default of 12 frames lasts 12 / 60 = 0.2 seconds.
    /// </summary>
    [Tooltip("TALKコマンドで自動的にカメラフォーカスで移動する時間(1/60フレーム)")]
    public int focusDurationFrame = 12;

    /// <summary>
    /// With the default zero vector, focus lands exactly on the base position named in the tooltip.
    /// </summary>
    [Tooltip("カメラフォーカス時のデフォルト位置（脳幹座標）からのオフセット")]
    public Vector3 focusOffset = new Vector3(0, 0, 0);

    /// <summary>
    /// The default of 30 frames at 1/60 second each gives a 0.5 second fade-in.
    /// </summary>
    [Tooltip("フェードでキャラクタが登場する時間(1/60フレーム)")]
    public int comeOnStageFrame = 30;

    [Tooltip("チャット画面で自動折り返しする文字数")]
    public int chatAutoBreakLineLength = 15;

    [Tooltip("フリックしたと判断する距離")]
    public float flickDistance = 30;

    /// <summary>
    /// The comparison is inclusive. At the default of 0.2, a move of exactly 0.2 runs and a move of
    /// 0.19 walks.
    /// </summary>
    [Tooltip("キャラクターが移動する際に走り出す距離。「距離 >= DashDistance」の場合に走る")]
    public float DashDistance = 0.2f;

    /// <summary>
    /// Per the tooltip scale, where 1.0 covers 0.1 per second, the default of 10.0 covers 10 × 0.1
    /// = 1.0 unit per second.
    /// </summary>
    [Tooltip("キャラクターが歩く or 走る、のどちらかで移動する速度。\n1.0を設定した場合、BUCで0.1進むのに1秒")]
    public float WalkSpeed = 10.0f;

    /// <summary>
    /// By the same scale, the default of 30.0 gives 30 × 0.1 = 3.0 units per second, three times
    /// WalkSpeed.
    /// </summary>
    [Tooltip("ホーム画面でキャラクターを呼び寄せるときの、走る速度。\n1.0を設定した場合、BUCで0.1進むのに1秒")]
    public float CallOverRunSpeed = 30.0f;

    [Tooltip("イベントタグと名前。イベントは「スクリプトコンバートテスト」で実行する。")]
    public string RealshopEventTag = string.Empty;
    /// <summary>
    /// This field has no tooltip of its own. The tooltip on RealshopEventTag describes both the tag
    /// and the name, and both default to empty.
    /// </summary>
    public string RealshopEventName = string.Empty;

    //　ロビー
    [Tooltip("1行4文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    [Header("Talk吹き出し")]
    public Vector2 TalkBalloonPositionLine1Width4 = new Vector2(0, 0.4f);

    /// <summary>
    /// All nine Talk balloon offsets default to (0, 0.4). Line count and width change placement
    /// only after values are edited in the Inspector.
    /// </summary>
    [Tooltip("2行4文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine2Width4 = new Vector2(0, 0.4f);

    [Tooltip("3行4文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine3Width4 = new Vector2(0, 0.4f);

    [Tooltip("1行8文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine1Width8 = new Vector2(0, 0.4f);

    [Tooltip("2行8文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine2Width8 = new Vector2(0, 0.4f);

    [Tooltip("3行8文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine3Width8 = new Vector2(0, 0.4f);

    [Tooltip("1行12文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine1Width12 = new Vector2(0, 0.4f);

    [Tooltip("2行12文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine2Width12 = new Vector2(0, 0.4f);

    [Tooltip("3行12文字幅のTalk吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 TalkBalloonPositionLine3Width12 = new Vector2(0, 0.4f);

    /// <summary>
    /// Nameplate offsets are measured from the balloon's bottom-left corner rather than from the
    /// character. The default (-0.03, 0.05) moves the plate slightly left of and above that corner.
    /// </summary>
    [Tooltip("1行4文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine1Width4 = new Vector2(-0.03f, 0.05f);

    [Tooltip("2行4文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine2Width4 = new Vector2(-0.03f, 0.05f);

    [Tooltip("3行4文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine3Width4 = new Vector2(-0.03f, 0.05f);

    [Tooltip("1行8文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine1Width8 = new Vector2(-0.03f, 0.05f);

    [Tooltip("2行8文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine2Width8 = new Vector2(-0.03f, 0.05f);

    [Tooltip("3行8文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine3Width8 = new Vector2(-0.03f, 0.05f);

    [Tooltip("1行12文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine1Width12 = new Vector2(-0.03f, 0.05f);

    [Tooltip("2行12文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine2Width12 = new Vector2(-0.03f, 0.05f);

    [Tooltip("3行12文字幅のTalk吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 TalkNameplatePositionLine3Width12 = new Vector2(-0.03f, 0.05f);

    /// <summary>
    /// This Header decorates the first Think balloon field below it, the same as the Headers placed
    /// before Tooltips in the other groups.
    /// </summary>
    [Header("Think吹き出し")]

    [Tooltip("1行4文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine1Width4 = new Vector2(0.03f, 0.4f);

    [Tooltip("2行4文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine2Width4 = new Vector2(0.03f, 0.4f);

    [Tooltip("3行4文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine3Width4 = new Vector2(0.03f, 0.4f);

    [Tooltip("1行8文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine1Width8 = new Vector2(0.03f, 0.4f);

    [Tooltip("2行8文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine2Width8 = new Vector2(0.03f, 0.4f);

    [Tooltip("3行8文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine3Width8 = new Vector2(0.03f, 0.4f);

    [Tooltip("1行12文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine1Width12 = new Vector2(0.03f, 0.4f);

    [Tooltip("2行12文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine2Width12 = new Vector2(0.03f, 0.4f);

    [Tooltip("3行12文字幅のThink吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 ThinkBalloonPositionLine3Width12 = new Vector2(0.03f, 0.4f);

    /// <summary>
    /// The Think nameplate default (0, 0.04) sits flush with the balloon's left edge, unlike the
    /// -0.03 horizontal shift used for Talk nameplates.
    /// </summary>
    [Tooltip("1行4文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine1Width4 = new Vector2(0f, 0.04f);

    [Tooltip("2行4文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine2Width4 = new Vector2(0f, 0.04f);

    [Tooltip("3行4文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine3Width4 = new Vector2(0f, 0.04f);

    [Tooltip("1行8文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine1Width8 = new Vector2(0f, 0.04f);

    [Tooltip("2行8文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine2Width8 = new Vector2(0f, 0.04f);

    [Tooltip("3行8文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine3Width8 = new Vector2(0f, 0.04f);

    [Tooltip("1行12文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine1Width12 = new Vector2(0f, 0.04f);

    [Tooltip("2行12文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine2Width12 = new Vector2(0f, 0.04f);

    [Tooltip("3行12文字幅のThink吹き出しのネームプレートを表示する、吹き出し左下位置からの相対位置")]
    public Vector2 ThinkNameplatePositionLine3Width12 = new Vector2(0f, 0.04f);

    //　ホーム（脳幹部分トーク属性BALLOON_ZONE_HOME用）
    [Tooltip("1行4文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    [Header("Home吹き出し")]
    public Vector2 HomeBalloonPositionLine1Width4 = new Vector2(0, -0.4f);

    [Tooltip("2行4文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine2Width4 = new Vector2(0, -0.4f);

    [Tooltip("3行4文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine3Width4 = new Vector2(0, -0.4f);

    [Tooltip("1行8文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine1Width8 = new Vector2(0, -0.4f);

    [Tooltip("2行8文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine2Width8 = new Vector2(0, -0.4f);

    [Tooltip("3行8文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine3Width8 = new Vector2(0, -0.4f);

    [Tooltip("1行12文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine1Width12 = new Vector2(0, -0.4f);

    [Tooltip("2行12文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine2Width12 = new Vector2(0, -0.4f);

    [Tooltip("3行12文字幅のHome吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 HomeBalloonPositionLine3Width12 = new Vector2(0, -0.4f);

    //　精神と時の部屋（脳幹部分トーク属性BALLOON_ZONE_SPIRITUAL用）
    [Tooltip("1行4文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    [Header("Spiritual吹き出し")]
    public Vector2 SpiritualBalloonPositionLine1Width4 = new Vector2(0, -0.4f);

    [Tooltip("2行4文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine2Width4 = new Vector2(0, -0.4f);

    [Tooltip("3行4文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine3Width4 = new Vector2(0, -0.4f);

    [Tooltip("1行8文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine1Width8 = new Vector2(0, -0.4f);

    [Tooltip("2行8文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine2Width8 = new Vector2(0, -0.4f);

    [Tooltip("3行8文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine3Width8 = new Vector2(0, -0.4f);

    [Tooltip("1行12文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine1Width12 = new Vector2(0, -0.4f);

    [Tooltip("2行12文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine2Width12 = new Vector2(0, -0.4f);

    [Tooltip("3行12文字幅のSpiritual吹き出しを表示する、キャラクターの脳幹座標からの相対位置")]
    public Vector2 SpiritualBalloonPositionLine3Width12 = new Vector2(0, -0.4f);
}
