/*
 * A debug menu that lists BGM tracks as play buttons, shows stored request timing logs and runs
 * load tests against the game server. The dummy client test first signs up a number of fresh
 * accounts. It then replays a clan list load and deck setup as each account, swapping credentials
 * into the shared object returned by Api.Net.Requests.AuthOperate, and restores the original state
 * at the end. ClanFormTest serves both the clan button and that test, and both use the same
 * clanDeck.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Belririx;
using Entity;
using System.Linq;
using static Belririx.Api.Net.Clan.List;
using Belririx.Api.Net.Player;
using Belririx.Api.Models.Clan;

public class DebugMenu : MonoBehaviour
{
    public InputField BgmName;
    public Transform BgmContent;
    public Transform AccessLogContent;

    public UnityEngine.UI.Button DummyClientTestButton;
    public InputField ClientCount;
    public UnityEngine.UI.Text Message;

    // Use this for initialization
    void Start()
    {
        setupBgmButton();
        setupAccessLog();
        // Default account count for the dummy client test; OnClickDummyClientTest reads it with
        // int.Parse, which throws on non-numeric text.
        ClientCount.text = "100";
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// BGM再生
    /// </summary>
    /// <param name="text"></param>
    public void PlayBgm(string text)
    {
        var b = BaseScene.GetBaseScene();
        BgmManager.Instance.Stop(0.1f);
        b.PlayBgm(text, true);
    }

    /// <summary>
    /// メニューを閉じる
    /// </summary>
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// クランソートテスト
    /// </summary>
    public void OnClickClanFormTest()
    {
        StartCoroutine(ClanFormTest(1, () => { OnClickClose(); }));
    }

    /// <summary>
    /// ダミークライアント通信テスト
    /// </summary>
    public void OnClickDummyClientTest()
    {
        // Disabled while the test runs; DummyClientTest re-enables it when it reaches its end,
        // including after a signup failure breaks its first loop.
        DummyClientTestButton.interactable = false;
        StartCoroutine(DummyClientTest(int.Parse(ClientCount.text)));
    }

    /// <summary>
    /// One deck helper reused by every ClanFormTest run, whichever account is active.
    /// </summary>
    ClanDecks clanDeck = new ClanDecks();

    /// <summary>
    /// BGMのボタンをリストアップする
    /// </summary>
    void setupBgmButton()
    {
        string[] bgms = new string[]{ "M04","M05","M06","M07","M08","M09","M10","M11","M12","M13",
            "M14","M15","M16","M17","M18","M18_2","M19","M20","M21","M22","M23","M23_S",
            "M24","M25","M26","M27","M28","M29","M30","M31","M32","M33","M34","M35","M36",
            "M37","M38","M39","M40","M41","M42","M43","M44","M45","M46"
        };
        foreach (string text in bgms)
        {
            // Each name clones the "Button" child as a template, moves the clone under BgmContent
            // and activates it.
            var button = GameObject.Instantiate(BgmContent.FindChild("Button").gameObject);
            button.transform.SetParent(BgmContent);
            button.transform.localScale = Vector3.one;
            button.SetActive(true);
            // Each listener captures this per-iteration copy, so each button plays the name shown
            // on it.
            string clonetext = text.Clone() as string;
            BaseScene.SetText(button.transform.FindChild("Text"), clonetext);
            button.GetComponent<Button>().onClick.AddListener(() => PlayBgm(clonetext));
        }
    }

    /// <summary>
    /// アクセスログのクリア
    /// </summary>
    public void OnClickResetAccessLog()
    {
        var LocalUserData = MyApplication.Instance.LocalUserData;
        LocalUserData.data.AccessTimeLog.Clear();
        // Only the stored log is cleared. Rows already built stay until setupAccessLog runs again,
        // which in this class happens only in Start.
        MyApplication.Instance.SaveLocalUserOperate();
    }

    /// <summary>
    /// アクセスログをリストアップする
    /// </summary>
    void setupAccessLog()
    {
        // Entries with the largest total time come first.
        var accessOrder = MyApplication.Instance.LocalUserData.data.AccessTimeLog.OrderByDescending(d => d.Value.totalTime);
        foreach (var log in accessOrder)
        {
            var button = GameObject.Instantiate(AccessLogContent.FindChild("Body").gameObject);
            button.transform.SetParent(AccessLogContent, false);
            button.transform.localScale = Vector3.one;
            button.SetActive(true);
            string text = string.Format("{0,4}, {1,4}, {2,4}, {3,10}, {4}", log.Value.TryCount, log.Value.ResCount, log.Value.ErrCount, log.Value.totalTime / (log.Value.ResCount + log.Value.ErrCount), log.Key);
            BaseScene.SetText(button.transform.FindChild("Try"), log.Value.TryCount.ToString());
            BaseScene.SetText(button.transform.FindChild("Res"), log.Value.ResCount.ToString());
            BaseScene.SetText(button.transform.FindChild("Err"), log.Value.ErrCount.ToString());
            // Shows the average time per completed request: totalTime 300 with 2 responses and 1
            // error shows 100.
            BaseScene.SetText(button.transform.FindChild("Time"), string.Format("{0}", log.Value.totalTime / (log.Value.ResCount + log.Value.ErrCount)));
            BaseScene.SetText(button.transform.FindChild("URL"), log.Key);
        }
    }

    public IEnumerator ClanFormTest(int count, Action act = null)
    {
        // Loads the clan list and then sets up decks; act runs only after both have finished.
        yield return clanDeck.LoadClanList();
        yield return clanDeck.SetupDecks();
        if (act != null) { act(); }
    }

    /// <summary>
    /// ダミークライアント通信テスト
    /// </summary>
    /// <returns></returns>
    public IEnumerator DummyClientTest(int users)
    {
        yield return clanDeck.Initialize();
        // The current credentials are saved under "auth_save" before they are overwritten, and
        // loaded back at the end.
        Api.Net.Requests.AuthOperate().SaveState("auth_save");

        var authlist = new List<AuthOperate>();
        for (int user = 0; user < users; ++user)
        {
            // Names are zero-padded to four digits, e.g. user 7 becomes TEST0007.
            var myname = string.Format("TEST{0:0000}", user);
            Message.text = string.Format("Player.Signup {0}  {1}/{2}", myname, user + 1, users);
            // Clearing the auth data and the token makes the Signup below register a new account
            // instead of reusing the current one.
            Api.Net.Requests.AuthOperate().auth.Clear();
            Api.Net.Requests.AuthOperate().accessToken = "";
            var signupF = Signup.Post(new Signup.Request(myname));
            foreach (var v in signupF)
            {
                yield return v;
            }
            if (signupF.HasException)
            {
                Debug.LogError("ゲームサーバーに接続できません。\n<size=20>(Code:101)</size>");
                // Stops signing up at the first failure; accounts created so far still run the
                // second phase.
                break;
            }
            // A clone is stored because the shared auth object is cleared again on the next
            // iteration.
            authlist.Add(Api.Net.Requests.AuthOperate().Clone());
        }

        var cnt = 0;
        foreach (var auth in authlist)
        {
            Message.text = string.Format("ClanList and ClanForm {0}/{1}", ++cnt, authlist.Count);
            // The device id, secret key and token of each saved account are copied into the shared
            // object, so the requests that follow run as that account.
            Api.Net.Requests.AuthOperate().auth.DeviceId = auth.auth.DeviceId;
            Api.Net.Requests.AuthOperate().auth.SecretKey = auth.auth.SecretKey;
            Api.Net.Requests.AuthOperate().accessToken = auth.accessToken;
            yield return ClanFormTest( 1 );
        }
        Message.text = string.Format("signup and clan list, form test done.");
        Api.Net.Requests.AuthOperate().LoadState("auth_save");
        DummyClientTestButton.interactable = true;
        yield break;
    }

}
