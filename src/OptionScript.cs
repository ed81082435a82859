/*
 * Runs an options panel that keeps the official-notice push setting in PlayerPrefs and reports
 * changes to a server. It also forwards three notice toggles to callbacks set by the caller. Start
 * loads the stored value into the AlertOfficial toggle and registers a listener that saves and
 * sends each change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;


public class OptionScript : MonoBehaviour
{
    public const string AlertOfficialKey = "AlertOfficial";

    public Slider BgmSlider;
    public Slider SeSlider;
    public Slider VoiceSlider;

    public Transform NoticeFromOfficialButton;
    public Transform NoticeFromFriendButton;
    public Transform NoticeActFullButton;

    public Toggle AlertRankOver;
    public Toggle AlertLevelOver;
    public Toggle AlertOfficial;
    public Toggle AlertFriend;
    public Toggle AlertAct;

    public Action<bool> OnNoticeFromOfficial;
    public Action<bool> OnNoticeFromFriend;
    public Action<bool> OnNoticeActFull;

    public Toggle ScreenSaverButton;
    public Slider ScreenSaverSlider;
    public Text ScreenSaverText;

    public Slider PerformanceSlider;
    public Text PerformanceText;

    public Toggle SleepButton;
    public Slider SleepSlider;
    public Text SleepText;

    public GameObject Processing;

    public Action OnClose;
    
    /// <summary>
    /// A missing key counts as enabled. A stored 1 means enabled, and any other stored value means
    /// disabled.
    /// </summary>
    public static bool IsAlertOfficalOn
    {
        get
        {
            if (PlayerPrefs.HasKey(AlertOfficialKey))
            {
                Debug.Log("AlertOfficial have");
                if (PlayerPrefs.GetInt(AlertOfficialKey) == 1)
                {
                    Debug.Log("Push Notification enable");
                    return true;
                }
                else
                {
                    Debug.Log("Push Notification disable");
                    return false;
                }
            }
            else
            {
                Debug.Log("AlertOfficial not have");
                Debug.Log("Push Notification enable");
                return true;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        AlertOfficial.isOn = IsAlertOfficalOn;
        AlertOfficial.onValueChanged.AddListener((on) => {
            Debug.Log("AlertOfficial Toggle " + on);
            // Without a stored registration ID, the change is neither saved nor sent, so the next
            // Start shows the old stored value again.
            if (PlayerPrefs.HasKey("GcmRegistrationID"))
            {
                PlayerPrefs.SetInt(AlertOfficialKey, on ? 1 : 0);

                //サーバーにレジアイでpush来るかくるかの登録
                string token = PlayerPrefs.GetString("GcmRegistrationID");
                StartCoroutine(PushSettingToKT(token, on));
            }
        });
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPushCloseButton()
    {
        if(OnClose != null)
        {
            OnClose();
        }
    }

    /// <summary>
    /// Hides the button's Image while the toggle is on and shows it while off.
    /// </summary>
    bool getToggle(Transform trans)
    {
        Toggle t = trans.GetComponent<Toggle>();
        Image im = trans.GetComponent<Image>();
        im.enabled = !t.isOn;
        

        // Reports the Toggle's isOn value.
        return t.isOn;
    }

    /// <summary>
    /// Called from the toggle's value-changed event. When no callback is set nothing happens, not
    /// even the image swap.
    /// </summary>
    public void OnValuChangeNoticeFromOfficial()
    {
        if (OnNoticeFromOfficial != null)
        {
            OnNoticeFromOfficial(getToggle(NoticeFromOfficialButton));
        }
    }

    public void OnValuChangeNoticeFromFriend()
    {
        if (OnNoticeFromFriend != null)
        {
            OnNoticeFromFriend(getToggle(NoticeFromFriendButton));
        }
    }

    public void OnValueChangeNoticeActFull()
    {
        if (OnNoticeActFull != null)
        {
            OnNoticeActFull(getToggle(NoticeActFullButton));
        }
    }

    /// <summary>
    /// Shows the Processing object while the request runs and hides it once the future finishes,
    /// without checking the result.
    /// </summary>
    IEnumerator PushSettingToKT(string token, bool on)
    {
        Processing.SetActive(true);

        Debug.Log("Android push setting send to KT server");
        
        //サーバーにトークンと登録結果を送る
        var future = Api.Net.RequestToKtServer.PushSetting(token, on);
        foreach (var wait in future)
        {
            yield return wait;
        }

        Processing.gameObject.SetActive(false);
    }
}
