using UnityEngine;

/// <summary>
/// Only holds inspector references for the clan deck menu. Start and Update do nothing.
/// </summary>
public class ClanMenuSetting : MonoBehaviour
{
    public GameObject ClanIconFrame;    // クランアイコンのプレハブ
    public GameObject ClanBar; // クラン表示バー

    public UnityEngine.UI.Button PrevDeckButton;
    public UnityEngine.UI.Button NextDeckButton;
    public UnityEngine.UI.Text DeckNumText;
    public UnityEngine.UI.Text TrinaryName;
    public UnityEngine.UI.Button SelfChooseButton;
    public UnityEngine.UI.Button AutoFormationButton;

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {
    }

}
