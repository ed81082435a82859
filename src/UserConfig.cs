/*
 * Drives a user settings screen: switching trinary panels, a birthday picker built from year,
 * month and day dropdowns, and choosing a support clan. DrawYears parses the birthday text into
 * the year, month and day texts and fills the year list. DrawDays rebuilds the day list from those
 * texts, and the SetCenter methods scroll an open list so the selected entry sits near the middle.
 * setupCuran loads the clan decks, shows the support clan on the icon and hooks the icon's click
 * to OnClickClanIcon. That opens a ClanWeaponListWindow, and picking a clan there runs
 * SelectSupportClan.
 */
using Belririx;
using Api.Net;
using CommonWindow;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Belririx.Api.Models.Clan;

public class UserConfig : MonoBehaviour
{
    public Transform[] trinarys;
    public Button backButton;
    public Button commentSelectBtn;
    public Transform commentSelector;
    public Button commentOkBtn;
    public Button commentCancelBtn;
    public Button birthdaySelectBtn;
    public Transform birthDaySelector;
    public Button birthdayOkBtn;
    public Button birthdayCancelBtn;
    public Text year;
    public Text month;
    public Text day;
    public Dropdown years;
    public Dropdown days;
    public Dropdown months;
    public Button firstPersonSelectBtn;
    public Transform firstPersonSelector;
    public Button firstPersonOkBtn;
    public Button firstPersonCancelBtn;
    public Text firstPersonKind;
    public Button nameSelectBtn;
    public Transform nameSelector;
    public Button nameOkBtn;
    public Button nameCancelBtn;
    public Text name;
    public Text trinaryName;
    public Text playerName;
    public Text firstPerson;
    public Text birthday;
    public Text comment;
    public Text verifyYear;
    public Text verifyMonth;
    public Text verifyDay;
    public GameObject CuranIcon;
    public GameObject sheld;

    private Action<ClanObject> onSetSupportClan;

    /// <summary>
    /// Option counts set by DrawYears and DrawDays, used as divisors by the SetCenter methods.
    /// </summary>
    private int yearCount;
    private int dayCount;

    /// <summary>
    /// Applied to the list window's Canvas by OnStartClanWeaponListWindow.
    /// </summary>
    private int sortingOrder = 0;
    private ClanDecks clanDeck = new ClanDecks();

    public void EraseTrinary()
    {
        foreach (Transform trinary in trinarys)
        {
            trinary.gameObject.SetActive(false);
        }
    }

    public void SetTrinary(int index)
    {
        EraseTrinary();
        // index is 1-based: 1 shows trinarys[0], while 0 or anything above the array length
        // throws.
        trinarys[index - 1].gameObject.SetActive(true);
        years.options.Clear();
    }

    public void DrawYears()
    {
        var now = System.DateTime.Now;
        int yy = 0;
        int mm = 0;
        int dd = 0;

        // Maps the parsed date to dropdown indexes: 1995 gives year index 95, month 3 gives index
        // 2, and day 14 gives index 13.
        System.Action SetToday = () =>
        {
            year.text = yy.ToString(); 
            month.text = mm.ToString();
            day.text = dd.ToString(); 

            years.value = yy - 1900;
            months.value = mm - 1;
            days.value = dd - 1;
        };        
        
        // Accepts "1995-03-14". IndexOf must be above 0, so a leading dash does not count. An
        // empty text skips both branches and leaves the texts unchanged.
        if (birthday.text.IndexOf("-") > 0)
        {
            string[] split = birthday.text.Split('-');
            yy = int.Parse(split[0]);
            mm = int.Parse(split[1]);
            dd = int.Parse(split[2]);
            SetToday();
        }
        else if (birthday.text.Length > 0)
        {
            // Accepts the "1995年3月14日" form by splitting on the year, month and day characters in
            // turn.
            string[] split = birthday.text.Split('年');
            string[] split2 = split[1].Split('月');
            string[] split3 = split2[1].Split('日');
            yy = int.Parse(split[0]);
            mm = int.Parse(split2[0]);
            dd = int.Parse(split3[0]);
            SetToday();
        }

        // The options are cleared and rebuilt here, so years.value is set again below once the
        // list exists.
        var tyear = now.Year;
        years.options.Clear();
        yearCount = 0;
        // Adds one option per year from 1900 up to the current year, so option index = year -
        // 1900.
        for (int i = 1900; i <= tyear; i++)
        {
            var yearMake = new Dropdown.OptionData();
            yearMake.text = i.ToString();
            years.options.Add(yearMake);
            yearCount++;
        }
        // A year of 1900 is shown as 2000 instead. Month and day keep their values.
        if(int.Parse(year.text) == 1900)
        {
            year.text = "2000";
        }
        years.value = int.Parse(year.text) - 1900;
    }

    public void DrawDays()
    {
        int yy = int.Parse(year.text);
        int mm = int.Parse(month.text);
        // Reads the year and month texts, so February of a leap year gives 29.
        int ddCount = System.DateTime.DaysInMonth(yy, mm);
        days.options.Clear();
        
        foreach(var op in days.options)
        {
            days.options.Remove(op);
        }
        dayCount = 0;
        for (int i = 1; i <= ddCount; i++)
        {
            var dayMake = new Dropdown.OptionData();
            dayMake.text = i.ToString();
            days.options.Add(dayMake);
            dayCount++;
        }
        
        // Only the day text is clamped, so 31 becomes 30 for April. days.value is not changed
        // here.
        if(ddCount < int.Parse(day.text))
        {
            day.text = ddCount.ToString();
        }
    }

    public void SetCenterYearItem()
    {
        if (CheckViewScrollArea(years))
        {
            return;
        }
        int Index = years.value;
        // Centres the selected option: index 95 of 125 gives 95.5 / 125 = 0.764. The newest year
        // is pinned to 1.0.
        float normalizePos = (Index + 0.5f) / yearCount;
        if (int.Parse(year.text) == (1900 + yearCount - 1))
        {
            normalizePos = 1.0f;
        }
        SetScrollPosition(years, normalizePos);
    }

    public void SetCenterMonthItem()
    {
        if (CheckViewScrollArea(months))
        {
            return;
        }
        int Index = months.value;
        // Month index 5 gives 5.5 / 12 = 0.458. December and January are pinned to the two ends.
        float normalizePos = (Index + 0.5f) / 12;
        if (int.Parse(month.text) == 12)
        {
            normalizePos = 1.0f;
        }else if(int.Parse(month.text) == 1)
        {
            normalizePos = 0.0f;
        }
        SetScrollPosition(months, normalizePos);
    }

    public void SetCenterDayItem()
    {
        if (CheckViewScrollArea(days))
        {
            return;
        }
        int Index = days.value;

        // Uses the same centring over dayCount, with the last and first days pinned to 1.0 and
        // 0.0.
        float normalizePos = (Index + 0.5f) / dayCount;
        if (int.Parse(day.text) == dayCount)
        {
            normalizePos = 1.0f;
        }else if (int.Parse(day.text) == 1)
        {
            normalizePos = 0.0f;
        }
        SetScrollPosition(days, normalizePos);
    }

    // ドロップリストの表示領域チェック
    // ドロップダウンリストとscroll viewの領域参照
    // scrollViewの表示領域がリストよりも小さいかどうか
    private bool CheckViewScrollArea(Dropdown dropdown)
    {
        // Returns true, meaning no scrolling, when the dropdown's own height is no more than its
        // parent's. Both heights are read from sizeDelta.
        bool isSmallList = false;
        RectTransform viewRect = dropdown.transform.parent as RectTransform;
        float viewHeight = viewRect.sizeDelta.y;
        float listHeight = (dropdown.transform as RectTransform).sizeDelta.y;

        if (listHeight <= viewHeight)
        {
            isSmallList = true;
        }
        return isSmallList;
    }
    
    //-------------------------------
    // ドロップダウン選択位置設定
    private void SetScrollPosition(Dropdown dropdown, float y)
    {
        
        // "Dropdown List" is the child that Unity's Dropdown creates while its list is open, so
        // these calls need the list to be shown. A verticalNormalizedPosition of 1 is the top,
        // hence 1 - y, which turns 0.764 into 0.236.
        ScrollRect scroll = dropdown.transform.FindChild("Dropdown List").GetComponent<ScrollRect>();
        scroll.verticalNormalizedPosition = Mathf.Clamp(1.0f - y, 0.0f, 1.0f);
    }

    //----------------
    // クランアイコン
    public IEnumerator setupCuran()
    {
        // Hides the lock, the label and the attribute, rank and relationship marks before the
        // decks load.
        CuranIcon.transform.Find("Lock").gameObject.SetActive(false);
        CuranIcon.transform.Find("Text").gameObject.SetActive(false);
        CuranIcon.transform.Find("Panel_Curan/Image_Curan_Att").gameObject.SetActive(false);
        CuranIcon.transform.Find("Panel_Curan/Image_Curan_Rank").gameObject.SetActive(false);
        CuranIcon.transform.Find("Panel_Curan/Image_Curan_RELATIONSHIP").gameObject.SetActive(false);
        var decks = new ClanDecks();
        // Initializes the field's deck, but SetClanDeck below replaces it with the freshly built
        // decks.
        yield return clanDeck.Initialize();
        yield return decks.LoadClanList();
        yield return decks.SetupDecks();

        SetClanDeck(decks);

        if (decks.GetDecks() != null)
        {
            var script = CuranIcon.GetComponent<KuranIcon>();
            // サポートクランが決定なしであれば、
            // 現在のデッキからプレイヤーのお気に入りクランを探す
            if (string.IsNullOrEmpty(MyApplication.Instance.SupportClanUniqueId))
            {
                var player = MyApplication.Instance.GetPlayerObject();
                var favCid = player.FavoriteCharacter.Cid;
                // Picks the current deck's first-slot entry whose character is the player's
                // favourite. If several match, the last one wins; if none match, the icon is left
                // as it is.
                foreach (var x in decks.GetDecks())
                {
                    if (x.Character.Cid == favCid && x.DeckNumber == decks.CurrentDeckNumber && x.InDeckOrder == 0)
                        script.UpdateClan(decks.GetClan(x.PlayerClanUniqueId), true);
                }
            }
            else
            {
                script.UpdateClan(decks.GetClan(MyApplication.Instance.SupportClanUniqueId), true);
            }

            var text = CuranIcon.transform.Find("Text");
            if (text != null)
            {
                text.gameObject.SetActive(true);
            }
            // The click handler is attached only when GetDecks returned a list.
            script.OnButtonClick = () =>
            {
                OnClickClanIcon();
            };
        }
    }

    public void SetSortOrder(int sortOrder)
    {
        sortingOrder = sortOrder;
    }

    public void OnStartClanWeaponListWindow()
    {
        // Looks the window up by its instantiated name. GameObject.Find returns null when no such
        // object is active, and .transform then throws.
        var window = GameObject.Find("ClanListWindow3(Clone)").transform.GetComponent<Canvas>();
        if (window)
        {
            window.sortingOrder = sortingOrder;
        }
    }

    public void OnClickClanIcon()
    {
        // Reuses a list window component already on this object, or adds a new one.
        var listWindow = base.gameObject.GetComponent<ClanWeaponListWindow>();
        if (listWindow == null)
        {
            listWindow = base.gameObject.AddComponent<ClanWeaponListWindow>();
        }

        listWindow.Mode = ClanWeaponListWindow.ModeType.SelectHelper;

        // The window reads and replaces this screen's clanDeck through these two accessors.
        listWindow.GetClanDeck = GetClanDeck;
        listWindow.SetClanDeck = SetClanDeck;

        // The other callbacks are cleared so that handlers left from an earlier use of the
        // component do not run in helper-select mode.
        listWindow.clanIndex = 0;
        listWindow.OnClickOption = null;
        listWindow.ChangeDisplayKind = null;
        listWindow.EraseClanSelected = null;
        listWindow.UpdateTrinaryStatus = null;
        listWindow.setStatusValue = null;
        listWindow.ListUpdate = null;
        listWindow.UpdateClanBar = null;
        listWindow.GetCurrentTrinary = null;
        listWindow.GetExchangeOrigin = null;
        listWindow.SetExchangeClan = null;
        listWindow.CheckCostOver = null;
        listWindow.SetSelectClanUniqueId = null;

        listWindow.onStart = OnStartClanWeaponListWindow;

        listWindow.OnClickClan = (clan) =>
        {
                StartCoroutine(SelectSupportClan(clan));
        };

        var baseScene = BaseScene.GetBaseScene();
        baseScene.PlaySeTag("ClickCuran");
    }

    IEnumerator SelectSupportClan(ClanObject clan)
    {
        var setSupport = Belririx.Api.Net.Clan.SetSupportClan.Post(new Belririx.Api.Net.Clan.SetSupportClan.Request(clan.UniqueId));
        bool isEnd = false;
        setSupport.SetCallback((response) =>
        {
            // On an exception an error dialog is shown and isEnd stays false. The loop below then
            // keeps yielding, so the id is never stored and the window stays open.
            if (setSupport.HasException)
            {
                Debug.LogError("Api.SetSupportClanに失敗");
                BaseScene.GetBaseScene().ShowErrorDialog("助っ人選択に失敗しました。\n<size=20>(Code:008)</size>");
            }
            else
            {
                KuranIcon script = CuranIcon.GetComponent<KuranIcon>();
                script.UpdateClan(clan,true);
                isEnd = true;
            }
        });
        // The request is driven by its own coroutine while this one polls isEnd.
        StartCoroutine(setSupport.GetEnumerator());

        while (!isEnd)
        {
            yield return null;
        }

        // Stored locally only after the server call has succeeded, and the list window is closed
        // afterwards.
        MyApplication.Instance.SetSupportClanId(clan.UniqueId);

        var window = gameObject.GetComponent<ClanWeaponListWindow>();
        window.Close();
    }

    public void SetSupportClanDelegate(Action<ClanObject> onSetSupportClan)
    {
        this.onSetSupportClan = onSetSupportClan;
    }

    private void SetClanDeck(ClanDecks newDeck)
    {
        clanDeck = newDeck;
    }

    public ClanDecks GetClanDeck()
    {
        return clanDeck;
    }
}
