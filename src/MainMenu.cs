/*
 * Forwards the main menu's button events to delegates set by its owner, and does nothing when a
 * delegate is null. The URL fields are only held here for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Scenario;

/// <summary>
/// メインメニュー
/// </summary>
public class MainMenu : MonoBehaviour
{
    public Transform Panel;
    public Transform ButtonRoot;

    public Transform BackupPanel;
    public Text UserIdText;
    public InputField UserIdInput;

    public Transform ItemWindow;

    /// <summary>
    /// Each URL field has a Sdbx counterpart. This class holds the values but never reads them.
    /// </summary>
    public string CreditUrlText;
    public string CreditUrlTextSdbx;
    public string TermUrl;
    public string TermUrlSdbx;
    public string InformationUrl;
    public string InformationUrlSdbx;
    public string KTSDK_ToiawaseUrl;
    public string KTSDK_ToiawaseUrlSdbx;
    public string KTSDK_Twitter;

    public System.Action OnClose;

    public System.Action OnClickBackup;
    public System.Action<string> OnClickRestore;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClickBackButton()
    {
        if (OnClose != null)
            OnClose();
    }

    public void OnClickBackupButton()
    {
        if (OnClickBackup != null)
            OnClickBackup();
    }

    /// <summary>
    /// The Text is passed in by the button event, and its current string is handed to
    /// OnClickRestore.
    /// </summary>
    public void OnClickRestoreButton(Text text)
    {
        if (OnClickRestore != null)
            OnClickRestore(text.text);
    }

    public void OnCloseBackupPanel()
    {
        // Only hides the panel. No delegate is called.
        BackupPanel.gameObject.SetActive(false);
    }

}
