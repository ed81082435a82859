/*
 * Holds the references for a clan detail screen and slides its info panel in and out horizontally.
 * OnDrag picks a target x from how far the pointer has moved since the press. Update then eases
 * the panel's anchored x toward that target each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Belririx.Api.Models.Clan;

public class CuranDetailCanvas : MonoBehaviour
{
    public Transform KuranCard;                 // クランカード
    public Transform KuranPanel;                // クランパネル

    // ボードのパラメーター（装備品含む）
    // 基礎ステータス
    public Text CurrentLevelText;               // 現在レベル
    public Text MaxLevelText;                   // 最大レベル
    public Text HpText;
    public Text AtkText;
    public Text DefText;
    public Text HealText;
    public Text DexText;
    public Text EnergyText;                     // カード使用必要エナジー(カード使用回数)
    public Text DeckCostText;                   // デッキコスト
    public Text SkillNameText;                  // スキル名テキスト
    public Text SkillDetailText;                // スキル解説テキスト
    public Text PassiveSkillNameText;           // パッシブスキル名テキスト
    public Text PassiveSkillDetailText;         // パッシブスキル詳細説明
    public Text CardHpText;                     // カードHP(体力)
    public Text CardAtkText;                    // カードAtk(攻撃力)
    public Text FlavorText;                     // フレーバーテキスト

    public UnityEngine.UI.Toggle LockButton;    // クランロックボタン

    // アイコン画像（各クラン毎に設定）
    public Transform IconTsubame;
    public Transform IconAyami;
    public Transform IconGabriella;
    public Transform IconMiyabi;
    public Transform IconKagura;

    public Transform InfoPanel;                 // 情報パネル

    // クランキャラ限界突破状況（クランのレア度に合わせて表示）
    // 0=1つ星
    // 1=2つ星
    // 2=3つ星
    // 3=4つ星
    // 4=5つ星    
    public Transform[] LimitBreak;

    // Use this for initialization
    void Start () {
        // The panel starts out heading to the closed position, taking whatever value InfoClosePos
        // holds in place of the field's initial 600.
        InfoTargetPos = InfoClosePos;
    }

    // Update is called once per frame
    void Update () {
        if (InfoPanel.position.x != InfoTargetPos)
        {
            var pos = InfoPanel.GetComponent<RectTransform>().anchoredPosition;
            // Moves 10% of the remaining gap each frame: going from 600 toward 10, the next x is
            // 600 × 0.9 + 10 × 0.1 = 541, then 487.9.
            pos.x = pos.x * 0.9f + InfoTargetPos * 0.1f;
            InfoPanel.GetComponent<RectTransform>().anchoredPosition = pos;
        }
    }

    public float InfoOpenPos = 10;
    public float InfoClosePos = 600;
    float InfoTargetPos = 600;

    // ドラッグ操作時に呼ばれる
    public void OnDrag(UnityEngine.EventSystems.BaseEventData data)
    {
        // 値操作
        var dpoint = (UnityEngine.EventSystems.PointerEventData)data;
        // Measured from the press point, so it reflects the whole drag so far rather than the last
        // frame's motion.
        var move = (dpoint.position - dpoint.pressPosition);

        // クランインポ表示
        if (move.x < 20)
        {
            // A drag of less than 20 units to the right, including any leftward drag, opens the
            // panel. More than 20 closes it, and exactly 20 leaves the target unchanged.
            InfoTargetPos = InfoOpenPos;
        }
        if (move.x > 20)
        {
            InfoTargetPos = InfoClosePos;
        }
    }
}
