/*
 * Runs the post-battle result sequence as a chain of coroutines that poll flags set by button
 * callbacks. OnStart loads level masterdata, routes the back button into the hardbutton flag,
 * starts ShowResult and fetches the friend list in the background. For a boss stage, ShowResult
 * shows coins and clan points, counts up the experience bars and shows level-up and tutorial
 * dialogs, then the gokigen and event point panels. It then runs ShowReward, which records and
 * shows the stage rewards, and may show the friend invite. OnClick then picks the next scene. The
 * wait loops share hardbutton and allSkip.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using belririx;
using Belririx;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Character;
using Belririx.Api.Models.Friend;
using Belririx.Api.Models.Player;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Scenario;
using Belririx.Masterdata;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Character;

/// <summary>
/// Each child lookup in this scene uses a path under PanelRoot, so renaming or moving a panel in
/// the prefab breaks the matching string here.
/// </summary>
public class BattleResultSceneBehaviour : BaseScene
{
    /// <summary>
    /// Root for every FindChild path used by setText, setButton, setReward and ShowResult.
    /// </summary>
    public Transform PanelRoot;
    /// <summary>
    /// Face icons picked by character cid in the scenario overload of showReward; a cid with no
    /// field here leaves the icon unchanged.
    /// </summary>
    public Sprite Icon_tsubame;
    public Sprite Icon_ayami;
    public Sprite Icon_gabriella;
    public Sprite Icon_miyabi;
    public Sprite Icon_kagura;
    /// <summary>
    /// Each Get/Total text has a second copy, and ShowResult writes the same value into both
    /// members of each pair.
    /// </summary>
    public Text GetCoin;
    public Text TotalCoin;
    public Text GetClanPoint;
    public Text TotalClanPoint;
    public Text GetCoin2;
    public Text TotalCoin2;
    public Text GetClanPoint2;
    public Text TotalClanPoint2;
    /// <summary>
    /// Must carry a BattleTutorial component; the properties below read it through this transform.
    /// </summary>
    public Transform TutorialCanvas;

    /// <summary>
    /// Calls GetComponent on every access instead of keeping the component in a field.
    /// </summary>
    BattleTutorial battleTutorial
    {
        get { return TutorialCanvas.GetComponent<BattleTutorial>(); }
    }

    public bool EnableTutorial
    {
        get { return battleTutorial.EnableTutorial; }
    }
    bool inTutorial
    {
        get { return battleTutorial.inTutorial; }
    }

    /// <summary>
    /// Indexed by GetCurrentTrinaryIndex, the same index used for beforeCharacters and the
    /// character list in ShowResult.
    /// </summary>
    public Transform[] Trinaries = new Transform[5];
    public Transform[] TrinariesAllPlayer = new Transform[5];

    enum ResultType
    {
        Draw,
        Win,
        Lose,
        Completed,
    }

    /// <summary>
    /// Set in ShowResult from GetBattleFinish and read by OnClick to choose between the home story
    /// scene and the next battle.
    /// </summary>
    BattleResultType result;
    /// <summary>
    /// Raised only by the back-button callback; every wait loop sets it to false before waiting, so
    /// a back press ends only the wait that is running.
    /// </summary>
    bool hardbutton;

    /// <summary>
    /// Filled by the request started in OnStart and left null if that request fails or has not
    /// returned; the invite dialog counts friends from it.
    /// </summary>
    Belririx.Api.Net.Friend.List.Response friendList = null;

    int friendNum = -1;

    /// <summary>
    /// Returns null, so this scene names no BGM of its own.
    /// </summary>
    public override string GetBgmName()
    {
        return null;
    }

    /// <summary>
    /// Loaded in OnStart; SetupExp filters it to find a character's maximum level, so OnStart has
    /// to run before any SetupExp.
    /// </summary>
    Belririx.Masterdata.Character.LevelStatus[] levelStatusAll = null;    

    protected override void OnStart()
    {
        // Releases assets that no object still references before the result UI loads its icons.
        Resources.UnloadUnusedAssets();

        levelStatusAll = Belririx.Masterdata.Character.LevelStatus.All();
        // The callback only raises hardbutton; the coroutines notice it on their next poll.
        BaseScene.GetBaseScene().SetBackButtonCallback(() =>
        {
            hardbutton = true;
        }, true);
        // ShowResult starts before the friend list arrives and does not wait for it.
        StartCoroutine(ShowResult());

        var request = new Belririx.Api.Net.Friend.List.Request();
        var future = Belririx.Api.Net.Friend.List.Post(request);
        // BackbuttonLock is cleared whether or not the request succeeded; on failure friendList
        // stays null.
        future.SetCallback((future2) =>
        {
            BaseScene.BackbuttonLock = false;
            if (future2.HasException)
            {
                return;
            }
            friendList = future2.Result;
        });
        // The request future is advanced by running its enumerator as a coroutine on this
        // behaviour.
        StartCoroutine(future.GetEnumerator());
    }

    protected override void OnUpdate()
    {
        // Each press of the left button or a touch draws the tap effect at the pointer position.
        if (Input.GetMouseButtonDown(0))
        {
            DrawMouseDownAnimation(Input.mousePosition);
        }
    }

    /// <summary>
    /// Removes old listeners first, so a panel reused for several rewards (Panel_GET) ends up with
    /// one handler instead of a growing stack. Unlike setText it expects the path to exist.
    /// </summary>
    void setButton(string name, UnityEngine.Events.UnityAction cb)
    {
        var button = PanelRoot.FindChild(name).GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(cb);
    }

    /// <summary>
    /// Does nothing when the path is missing, so optional labels can be set without checks.
    /// </summary>
    void setText(string name, string text)
    {
        var obj = PanelRoot.FindChild(name);
        if (obj != null)
        {
            obj.GetComponent<Text>().text = text;
        }
    }

    /// <summary>
    /// Writes the gained amount and the amount still needed for the next level. With exp 30 and
    /// next 70 it shows "+ 30 EXP" and "70 EXP"; with max set the next field shows " - ". Two panel
    /// layouts keep the next field at different paths, so both are tried.
    /// </summary>
    void setExp(Transform name, int exp, int next, bool max = false)
    {
        SetText(name.FindChild("Text _ExpNum"), "+ " + exp.ToString() + " EXP");
        var textnext = name.FindChild("Text_Next/Text_NextExpNum");
        if (textnext == null)
        {
            textnext = name.FindChild("Panel_EXP/Text_NextExpNum");
        }

        if (!max)
        {
            SetText(textnext, next.ToString() + " EXP");
        }
        else
        {
            SetText(textnext, " - ");
        }
    }

    /// <summary>
    /// Variant for a character already at its maximum level: the next field is always " - ", and
    /// the gained label is hidden when nothing was gained.
    /// </summary>
    void setExpMax(Transform name, int exp, int next)
    {
        SetText(name.FindChild("Text _ExpNum"), "+ " + exp.ToString() + " EXP");
        if(exp == 0)
        {
            name.FindChild("Text _ExpNum").gameObject.SetActive(false);
        }
        var textnext = name.FindChild("Text_Next/Text_NextExpNum");
        if (textnext == null)
        {
            textnext = name.FindChild("Panel_EXP/Text_NextExpNum");
        }

        SetText(textnext, " - ");
    }

    /// <summary>
    /// Clones the hidden template named root + "_mini" into the scroll content of Panel_ALL, one
    /// clone per reward shown. The label is the bare name for a value of 1 or less, else "name x3"
    /// for 3. Returns null when the template is missing, and callers check for that before using
    /// the clone.
    /// </summary>
    GameObject createMiniPanel(string root, string name, int val)
    {
        var toscroll = PanelRoot.FindChild("Panel_ALL/Scroll View/Viewport/Content");
        var panel = toscroll.FindChild(root + "_mini");
        if (panel == null)
        {
            Debuglogger.LogError(root + "_mini が見つかりません");
            return null;
        }
        var newpanel = Instantiate(panel.gameObject);
        newpanel.transform.SetParent(toscroll);
        newpanel.transform.localScale = Vector3.one;
        newpanel.transform.FindChild("Text_Num").GetComponent<Text>().text = name + (val <= 1 ? string.Empty : " x" + val);
        newpanel.SetActive(true);

        return newpanel;
    }

    /// <summary>
    /// Path of the most recently requested reward icon. Download callbacks compare against it so
    /// only the latest request updates the large icon. Static, so it is shared by every instance.
    /// </summary>
    static string nowfile = string.Empty;

    /// <summary>
    /// Builds the panel for a scenario reward. The icon comes from the character cid. Daydra and
    /// Himegoto map to their own panels. Vacance and any other type return null, which makes
    /// showRewardAction skip its animation.
    /// </summary>
    Transform showReward(ListItemObject scenarioid, bool show)
    {
        Func<string, string, string, Transform> baseaction = (root, name, cid) =>
        {
            Sprite icon = null;
            switch(cid)
            {
                case "tsubame":
                    icon = Icon_tsubame;
                    break;
                case "ayami":
                    icon = Icon_ayami;
                    break;
                case "gabriella":
                    icon = Icon_gabriella;
                    break;
                case "miyabi":
                    icon = Icon_miyabi;
                    break;
                case "kagura":
                    icon = Icon_kagura;
                    break;
            }
            // When show is false no mini panel is made and no icon is set; only the name text
            // below is written.
            if (show)
            {
                var miniPanel = createMiniPanel(root, name, 1);
                if (icon != null)
                {
                    PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>().sprite = icon;
                    
                    if (miniPanel != null)
                    {
                        miniPanel.transform.FindChild("Image/Image").GetComponent<Image>().sprite = icon;
                    }
                }
            }
            // The name text is written even when show is false.
            setText("Panel_GET/" + root + "/Panel_AddPoint/Text_Num", name);

            return PanelRoot.FindChild("Panel_GET/" + root);
        };

        var scenario = scenarioid.Scenario;
        switch (scenario.ScenarioType)
        {
            case ScenarioType.Daydra:
                // Both mapped scenario types use the same lambda and differ only in the panel
                // root.
                return baseaction("Panel_Get_DayDra", scenario.ScenarioName, scenario.Character.Cid);
            case ScenarioType.Himegoto:
                return baseaction("Panel_Get_Himegoto", scenario.ScenarioName, scenario.Character.Cid);
            case ScenarioType.Vacance:
            default:
                return null;
        }
    }

    /// <summary>
    /// Fills Panel_GET/root for one reward: "+val", the item name, a mini panel, an icon download,
    /// the count before and after, and the rarity stars. With oldcount 2 and val 3 the left field
    /// shows 2 and the right 5. An empty icon path skips the download, which the Jewel and Candy
    /// cases rely on. The panel transform is returned even when show is false.
    /// </summary>
    Transform setReward(bool show, string root, string ele, string name, int val, int rarity, string icon, int oldcount = 0)
    {
        var panel = PanelRoot.FindChild("Panel_GET/" + root);
        if (show)
        {
            setText("Panel_GET/" + root + "/" + ele, "+" + val.ToString());
            var itemnameobj = PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/ItemName");
            if (itemnameobj != null)
                itemnameobj.GetComponent<Text>().text = name;

            var minii = createMiniPanel(root, name, val); // 2015/07/26 以下の読み込みの番号にずれが発生して正しく表示されていなかったので読み込みよりも先に取る

            if (icon.Length > 0)
            {
                // The spinner stays on and the mini icon stays empty until the download callback
                // replaces them.
                PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/Image_FaceIcon/kuru2").gameObject.SetActive(true); //くるくる
                if (minii != null)
                {
                    minii.transform.FindChild("Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>().sprite = null;
                }
                // Set before the download starts so that a later setReward call overwrites it and
                // makes this callback's check fail.
                nowfile = icon;
                StartCoroutine(AssetLoader.DownloadOperation<Sprite>(icon, (sprite) =>
                {
                    // If another reward has requested a different icon since, this sprite is
                    // dropped, and the spinner and mini icon for this reward are left as they are.
                    if (icon == nowfile) // stop対策
                    {
                        PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/Image_FaceIcon/kuru2").gameObject.SetActive(false); //くるくる
                        PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>().sprite = sprite;
                        if (minii != null)
                        {
                            minii.transform.FindChild("Image_ICON_BASE/Image_FaceIcon").GetComponent<Image>().sprite = sprite;
                        }
                    }
                }));
            }

            setText("Panel_GET/" + root + "/Panel_Point_L/Text_Num", oldcount.ToString());
            setText("Panel_GET/" + root + "/Panel_Point_R/Text_Num", (oldcount + val).ToString());

            var star = panel.FindChild("Image_ICON_BASE/Panel_RealityStar");
            if (star != null)
            {
                // Stars 1 to 5 are switched on up to rarity; rarity 3 shows stars 1 to 3 and hides
                // 4 and 5. Missing star objects are skipped.
                for (var i = 1; i <= 5; i++)
                {
                    var s = star.FindChild("ImageStar_" + i);
                    if (s != null)
                    {
                        s.gameObject.SetActive(i <= rarity);
                    }
                }
            }
        }

        return panel;
    }

    /// <summary>
    /// Same layout as setReward, but the clan icon is loaded directly through KuranIcon with no
    /// spinner or name check, and there are no rarity stars.
    /// </summary>
    Transform setRewardClan(bool show, string root, string ele, string name, int val, Belririx.Masterdata.Clan.Clan clan, int oldcount = 0)
    {
        var panel = PanelRoot.FindChild("Panel_GET/" + root);
        if (show)
        {
            setText("Panel_GET/" + root + "/" + ele, "+" + val.ToString());
            var itemnameobj = PanelRoot.FindChild("Panel_GET/" + root + "/Image_ICON_BASE/ItemName");
            if (itemnameobj != null)
                itemnameobj.GetComponent<Text>().text = name;

            var minii = createMiniPanel(root, name, val); // 2015/07/26 以下の読み込みの番号にずれが発生して正しく表示されていなかったので読み込みよりも先に取る

            var iconsprite = KuranIcon.LoadClanIcon(clan);
            // The path is fixed to Panel_Get_Curan instead of being built from root; showReward
            // passes that same root.
            var pget = PanelRoot.FindChild("Panel_GET/Panel_Get_Curan/Image_ICON_BASE/Panel_Curan/Image_Curan_Icon");
            pget.GetComponent<Image>().sprite = iconsprite;

            if(minii != null)
            {
                minii.transform.FindChild("Panel_Curan/Image_Curan_Icon").GetComponent<Image>().sprite = iconsprite;
            }

            setText("Panel_GET/" + root + "/Panel_Point_L/Text_Num", oldcount.ToString());
            setText("Panel_GET/" + root + "/Panel_Point_R/Text_Num", (oldcount + val).ToString());
        }

        return panel;
    }

    /// <summary>
    /// Converts a stored reward entry to a RewardObject so both kinds of reward go through one
    /// dispatcher.
    /// </summary>
    private Transform showReward(HosyuItem hosyu, bool show)
    {
        var reward = RewardObject.Make(hosyu.RewardType, hosyu.RewardId, hosyu.RewardValue);
        return showReward(reward, show);
    }

    /// <summary>
    /// Chooses the panel and counts the amount held before this reward for each reward type, then
    /// returns the panel that showRewardAction animates. A null return means nothing is animated.
    /// </summary>
    Transform showReward(RewardObject reward, bool show)
    {
        var bl = BattleLogic3.Instance;

        switch (reward.RewardType)
        {
            case Belririx.Masterdata.Reward.RewardType.Scenario:
                {
                    // Each scenario reward takes the next entry from the front of NewSenarios and
                    // removes it, so the number of calls has to match the list. A call with show
                    // false still takes an entry. An empty list is logged and returns null.
                    if (bl.NewSenarios != null && bl.NewSenarios.Count > 0)
                    {
                        var sc = bl.NewSenarios.ElementAt(0);
                        bl.NewSenarios.RemoveAt(0);
                        return showReward(sc, show);
                    }
                    else
                    {
                        Debuglogger.LogError("シナリオが付与されていないのに、バトル報酬にシナリオが設定されていた");
                        return null;
                    }
                }
            case Belririx.Masterdata.Reward.RewardType.Clan:
                {
                    // Clans count as the number of owned entries with this id, not a sum of
                    // quantities.
                    var oldcnt = bl.ClanDecks.GetClanList().Where(c => c.Clan.Id == reward.Clan.Id).Count();
                    return setRewardClan(show, "Panel_Get_Curan", "Panel_AddPoint/Text_Num", reward.Clan.Name, reward.Value.Value, reward.Clan, oldcnt);
                }
            case Belririx.Masterdata.Reward.RewardType.Costume:
                {
                    var oldcnt = MyApplication.Instance.GetCostumeList().Where(i => i.Costume.Id == reward.Costume.Id).Count();
                    return setReward(show, "Panel_Get_Costume", "Panel_AddPoint/Text_Num", reward.Costume.Name, reward.Value.Value, reward.Costume.Rarelity,
                                     "BundleResources/Individual/Textures/CostumeIcon/" + reward.Costume.IconName, oldcnt);
                }
            case Belririx.Masterdata.Reward.RewardType.Item:
                {
                    // Items and candy sum the Quantity of every matching entry.
                    var oldcnt = MyApplication.Instance.GetPlayerItemList().Where(i => i.Item.Id == reward.Item.Id).Sum(i => i.Quantity);
                    return setReward(show, "Panel_Get_Dateitem", "Panel_AddPoint/Text_Num", reward.Item.Name, reward.Value.Value, reward.Item.Rarity,
                                     "BundleResources/Individual/Textures/Item/" + reward.Item.ImageName, oldcnt);
                }
            case Belririx.Masterdata.Reward.RewardType.Jewel:
                {
                    // Jewels have no name or icon, a fixed rarity of 1, and use the jewel count
                    // kept by the battle logic as the old count.
                    return setReward(show, "Panel_Get_Jewel", "Panel_AddPoint/Text_Num", string.Empty, reward.Value.Value, 1, string.Empty, bl.JewelCount);
                }
            case Belririx.Masterdata.Reward.RewardType.Candy:
                {
                    string objname = null;
                    // Candy ids 2 to 8 each have their own panel; any other id uses
                    // Panel_Get_kokoroki.
                    switch (reward.Candy.Id.Get())
                    {
                        case 2: objname = "Panel_Get_kokoroDo"; break;
                        case 3: objname = "Panel_Get_kokoroRaku"; break;
                        case 4: objname = "Panel_Get_kokoroAi"; break;
                        case 5: objname = "Panel_Get_kokoroKanki"; break;
                        case 6: objname = "Panel_Get_kokoroFunnu"; break;
                        case 7: objname = "Panel_Get_kokoroKairaku"; break;
                        case 8: objname = "Panel_Get_kokoroHiai"; break;
                        default: objname = "Panel_Get_kokoroki"; break;
                    }
                    var oldcnt = MyApplication.Instance.GetCandyData().Where(i => i.Candy.Id == reward.Candy.Id).Sum(i => i.Quantity);
                    return setReward(show, objname, "Panel_AddPoint/Text_Num", reward.Candy.Name, reward.Value.Value, 1, string.Empty, oldcnt);
                }
            // ClanPoint falls through to the warning below and returns null. PlayerExp and Money
            // return null with no warning, since ShowResult shows coins and experience itself. Any
            // type not listed also reaches the warning.
            case Belririx.Masterdata.Reward.RewardType.ClanPoint:
                break;
            case Belririx.Masterdata.Reward.RewardType.PlayerExp:
                return null;
            case Belririx.Masterdata.Reward.RewardType.Money:
                return null;
        }

        Debuglogger.LogWarning(reward.RewardType.ToString() + "は報酬用画像がありません");
        return null;
    }

    /// <summary>
    /// Shows one reward: opens Panel_GET, grows the reward panel from scale 0 to 1 in 0.2 s, and
    /// holds it for up to 2 s or until OK, back or all-skip. It then shrinks the panel over 0.2 s
    /// and closes Panel_GET. With no panel, Panel_GET opens and closes in the same frame.
    /// </summary>
    IEnumerator showRewardAction(HosyuItem item)
    {
        bool panelGet = false;
        PanelRoot.FindChild("Panel_GET").gameObject.SetActive(true);
        setButton("Panel_GET/Button_OK", () =>
        {
            PlaySeTag("btlresult_ok");
            panelGet = true;
        });
        var duration = 0.6f;
        panelGet = false;
        var trans = showReward(item, true);
        if (trans != null)
        {
            PlaySeTag("btlresult_showcard");
            trans.localScale = Vector3.zero;
            trans.gameObject.SetActive(true);
            duration = 0.2f;
            // Each frame adds deltaTime / 0.2, so at 60 fps roughly 0.083 per frame and about 12
            // frames in all. The last step can pass 1, which is why the scale is reset to one
            // afterwards.
            for (var sc = 0.0f; sc < 1.0f; )
            {
                sc += Time.deltaTime / duration;
                trans.localScale = new Vector3(sc, sc, 1.0f);
                yield return null;
            }
            trans.localScale = Vector3.one;
            duration = 2.0f;
            // Cleared here so a back press during an earlier reward does not cut this one short.
            hardbutton = false;
            // Ends after about 2 s even with no input.
            while (!panelGet && !hardbutton && duration > 0f && !allSkip)
            {
                duration -= Time.deltaTime;
                yield return null;
            }
            duration = 0.2f;
            // Mirrors the growth; the scale can dip just below zero on the last frame before the
            // object is hidden.
            for (var sc = 0.0f; sc < 1.0f; )
            {
                sc += Time.deltaTime / duration;
                trans.localScale = new Vector3(1.0f - sc, 1.0f - sc, 1.0f);
                yield return null;
            }
            trans.gameObject.SetActive(false);
        }
        PanelRoot.FindChild("Panel_GET").gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts experience up one point per frame from oldexp to newexp. Each frame it updates the
    /// bar scale, the gained and next texts, and the level label when a threshold is passed.
    /// Players use RequirePlayerExp. Characters use RequireTrinaryExp and take their maximum level
    /// from levelStatusAll.
    /// </summary>
    IEnumerator SetupExp(int oldlevel, int oldexp, int newlevel, int newexp, Transform root, Transform expimage, bool isPlayer)
    {
        List<Belririx.Masterdata.Character.LevelStatus> trinaryLevelStatus = new List<Belririx.Masterdata.Character.LevelStatus>();

        if (!isPlayer)
        {
            foreach (var status in levelStatusAll)
            {
                // The zero-based trinary index plus one is matched against character ids, so index
                // 0 selects character id 1.
                if (status.Character.Id.Get() == (MyApplication.Instance.GetCurrentTrinaryIndex() + 1))
                {
                    trinaryLevelStatus.Add(status);
                }
            }
        }

        // Stays 0 for the player, so the maxLevel checks below only matter for characters.
        int maxLevel = 0;
        if (!isPlayer)
        {
            maxLevel = trinaryLevelStatus.Select(s => s.Level).Max();
        }

        var levelupimage = root.FindChild("LevelUp");
        if (levelupimage != null)
        {
            levelupimage.gameObject.SetActive(false);
        }

        var leveltext = root.FindChild("Text_Level");
        if (leveltext != null)
        {
            SetText(leveltext, string.Format("LV.{0}", oldlevel));
        }

        root.gameObject.SetActive(true);

        var exp = oldexp;

        // A target below the start is logged and raised to the start, so the loop below runs once.
        if(newexp < exp)
        {
            Debuglogger.LogError(string.Format("newexp:{0}が異常ですexp:{1}", newexp, exp));
            newexp = exp;
        }
        bool levelMax = false;
        if (!isPlayer)
        {
            if (oldlevel == maxLevel)
            {
                levelMax = true;
            }
        }

        // The bound is inclusive, so 100 to 130 takes 31 frames. Large gains keep the bar moving
        // for many frames after the dialogs open.
        while (exp <= newexp)
        {
            // Require*Exp(level) is used as the total at which the current level ends and
            // Require*Exp(level - 1) as where it began. At level 3 with 100 and 250 as those
            // totals and exp 160, range is 150 and progress is 0.4.
            var nextlevelexp = isPlayer ? MyApplication.RequirePlayerExp(oldlevel) : MyApplication.RequireTrinaryExp(oldlevel);
            var baselevelexp = isPlayer ? MyApplication.RequirePlayerExp(oldlevel - 1) : MyApplication.RequireTrinaryExp(oldlevel - 1);
            if (oldlevel == 1) baselevelexp = 0;
            // Keeps progress from going negative when the start total is below the previous
            // threshold.
            if (exp < baselevelexp) baselevelexp = exp;
            var range = nextlevelexp - baselevelexp;
            var progress = (float)(exp - baselevelexp) / (float)range;

            expimage.transform.localScale = new Vector3(progress, 1f, 1f);
            // A character already at max level at the start shows only dashes through setExpMax.
            // Otherwise setExp shows a dash for next when the new level equals the maximum.
            if (!levelMax || isPlayer) setExp(root, exp - oldexp, nextlevelexp - exp, newlevel == maxLevel ? true : false);
            else if (levelMax && !isPlayer) setExpMax(root, exp - oldexp, nextlevelexp - exp);

            var curexp = root.FindChild("CurrentExp");
            if (curexp != null)
            {
                if (!levelMax && newlevel != maxLevel)
                {
                    SetText(root.FindChild("CurrentExp"), string.Format("{0} / {1}", (exp - baselevelexp), (int)range));
                }
                else
                {
                    SetText(root.FindChild("CurrentExp"), "- / -");
                }
            }

            // The level goes up only once exp passes the threshold. oldlevel then serves as the
            // running level, so the next frame uses the new level's thresholds. The level-up image
            // stays visible from then on.
            if (exp > nextlevelexp)
            {
                if (levelupimage != null)
                {
                    levelupimage.gameObject.SetActive(true);
                }

                oldlevel++;

                if (leveltext != null)
                {
                    SetText(leveltext, string.Format("LV.{0}", oldlevel));
                }
            }

            exp++;
            yield return null;
        }
    }

    /// <summary>
    /// Plays the level-up voice for characters only, opens an OK dialog whose prefab name ends in
    /// the cid ("player" for the player), writes the message when the dialog starts, and returns
    /// after OK is pressed.
    /// </summary>
    IEnumerator showLevelUpDialog(string message, string cid)
    {
        bool done = false;
        if (cid != "player")
        {
            PlayVoiceSysChr("sys_lvup", cid, 1);
        }
        var dialog = gameObject.AddComponent<CommonWindow.Dialog>();
        dialog.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_LevelUp_" + cid, string.Empty, string.Empty, "btlresult_levelup");
        dialog.OnStartHook = () =>
        {
            SetText(dialog.GetPanel("Panel").FindChild("Message"), message);
        };
        dialog.SetOkEvent(() =>
        {
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Asks whether to send a friend request to the battle's helper player. The dialog shows the
    /// helper's support clan, or the first clan if none is set. On Yes it checks the friend limit
    /// against the cached list, fetches the list again and applies if the player is not in it. The
    /// flow finishes when a notice closes, No is pressed or the list fetch fails.
    /// </summary>
    IEnumerator ShowInviteFrinedDialog()
    {
        var bl = BattleLogic3.Instance;
        bool done = false;
        bool stopsend = false;
        yield return AssetLoader.DownloadOperation<GameObject>("Battle/BattleUI/Panel_FriendBase", (prefab) =>
        {
            var dialog = AddModalWindow<CommonWindow.Dialog>();
            dialog.Make(CommonWindow.Dialog.Kind.YesNo, "Dialog_RequestFriendInBattle", null, null, "DialogOpen");
            dialog.OnStartHook = () =>
            {
                // Assumes the helper has at least one clan.
                var clan = bl.FriendPlayer.Clans[0];
                if (bl.FriendPlayer.SupportClan != null)
                {
                    clan = bl.FriendPlayer.SupportClan; 
                }
                var friendFuruki = GameObject.Instantiate(prefab);
                friendFuruki.transform.SetParent(dialog.GetPanel("Panel").FindChild("Panel_Friend"), false);
                friendFuruki.transform.localPosition = Vector3.zero;
                var proc = friendFuruki.GetComponent<Panel_FriendBase>();
                proc.OnStartHook = () => {
                    // FavoriteCharacter ids are made zero-based here, matching the trinary
                    // indexing elsewhere.
                    proc.Setup(bl.FriendPlayer.FavoriteCharacter.Id.Get() - 1, clan, bl.FriendPlayer.Name , bl.FriendPlayer.Level, false,
                        bl.FriendPlayer.LastSignedInAt);
                };
                SetText(friendFuruki.transform.FindChild("Panel_EXP/Text_NextExpNum_HP"), clan.Hp.ToString());
                SetText(friendFuruki.transform.FindChild("Panel_EXP/Text_NextExpNum_ATK"), clan.Attack.ToString());
                SetText(friendFuruki.transform.FindChild("Panel_EXP/Text_NextExpNum_DEF"), clan.Defense.ToString());
                SetText(friendFuruki.transform.FindChild("Panel_EXP/Text_NextExpNum_HEAL"), clan.Heal.ToString());
            };
            dialog.SetOkEvent(() =>
            {
                int friendPoint = 0;
                // Friends and pending applications both count. When friendList is null the count
                // stays 0 and the limit check below passes.
                if (friendList != null)
                foreach (FriendPlayerObject item in friendList.Friends)
                {
                    if (item.Status == Belririx.Masterdata.Friend.Status.Friend || item.Status == Belririx.Masterdata.Friend.Status.Applying)
                    {
                        friendPoint++;
                    }
                }
                // With a limit of 30 and 30 counted entries, the notice opens and no request is
                // sent.
                if (MyApplication.Instance.FriendMax <= friendPoint)
                {
                    var msg = string.Format("あなたのフレンド数がいっぱいのため、申請することができません。\n\n<color=blue>尚、フレンド数には、現在あなたが申請中のフレンドも含まれます。ご注意ください。</color>");
                    var dialog2 = AddModalWindow<CommonWindow.Dialog>();
                    dialog2.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", null, msg, "DialogOpen");
                    dialog2.OnCloseWindow = () => { done = true; };
                    stopsend = false;
                }
                else
                {
                    var friendListRequest = Belririx.Api.Net.Friend.List.Post(new Belririx.Api.Net.Friend.List.Request());
                    friendListRequest.SetCallback((future) =>
                    {
                        if (future.HasException == false)
                        {
                            var response = future.Result;
                            bool dosent = true;
                            // An entry with this player id at any status means a request already
                            // exists, and no new one is sent.
                            foreach (var f in response.Friends)
                            {
                                if (f.PlayerId == bl.FriendPlayer.PlayerId)
                                {
                                    dosent = false;
                                    break;
                                }
                            }
                            if (dosent == true)
                            {
                                // On success only stopsend is raised; the polling loop below opens
                                // the confirmation dialog.
                                var request_result = Belririx.Api.Net.Friend.Apply.Post(new Belririx.Api.Net.Friend.Apply.Request(bl.FriendPlayer.PlayerId));
                                request_result.SetCallback((future2) =>
                                {
                                    if (future2.HasException)
                                    {
                                        Debuglogger.LogError("Belririx.Api.Net.Friend.Applyに失敗");
                                        var msg = string.Format("{0}さん、\nもしくはあなたのフレンド数が\nいっぱいのため、申請することが\nできません。\n\n<color=blue>尚、フレンド数には、現在あなたが申請中のフレンドも含まれます。ご注意ください。</color>", bl.FriendPlayer.Name);
                                        var dialog2 = AddModalWindow<CommonWindow.Dialog>();
                                        dialog2.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", null, msg, "DialogOpen");
                                        dialog2.OnCloseWindow = () => { done = true; };
                                        stopsend = false;
                                    }
                                    else
                                    {
                                        Debuglogger.Log(bl.FriendPlayer.Name + "さんにフレンド申請を送りました");
                                        stopsend = true;
                                    }
                                });
                                StartCoroutine(request_result.GetEnumerator());
                            }
                            else
                            {
                                var msg = string.Format("<color=red>{0}さんは\n既にフレンド申請されています。</color>\nあなた、もしくは相手が\n申請している可能性があります。", bl.FriendPlayer.Name);
                                var dialog2 = AddModalWindow<CommonWindow.Dialog>();
                                dialog2.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_Notice", null, msg, "DialogOpen");
                                dialog2.OnCloseWindow = () => { done = true; };
                                stopsend = false;
                                return;
                            }
                        }
                        else
                        {
                            // If the list fetch fails the flow ends without any dialog.
                            done = true;
                        }
                    });
                    StartCoroutine(friendListRequest.GetEnumerator());
                }
            });
            dialog.SetNoEvent(() =>
            {
                done = true;
            });
        });
        // The invite flow only ends when done is set by one of the dialogs closing, by No, or by
        // a failed list request in the Yes handler.
        while (!done)
        {
            // stopsend is raised inside a network callback; the loop opens the confirmation once,
            // resets the flag, and ends the flow when that dialog closes.
            if (stopsend)
            {
                var msg = string.Format("{0}さんに\nフレンド申請を送りました。", bl.FriendPlayer.Name);
                var dialog2 = AddModalWindow<CommonWindow.Dialog>();
                dialog2.Make(CommonWindow.Dialog.Kind.Ok, "Dialog_RequestFriendInBattle2", null, msg, "DialogOpen");
                dialog2.OnCloseWindow = () =>
                {
                    done = true;
                };
                stopsend = false;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Main sequence of the scene. For a non-boss stage the System header is hidden and the coin,
    /// experience, gokigen, event and invite steps are skipped. Non-boss stages still run
    /// ShowReward, which records the rewards without showing them, and then OnClick.
    /// </summary>
    IEnumerator ShowResult()
    {
        var bl = BattleLogic3.Instance;
        var isBoss = bl.WasBossStage;
        if (isBoss == false)
        {
            PanelRoot.Find("System").gameObject.SetActive(false);
        }
        
        result = bl.GetBattleFinish();
        // Every result other than YouLose shows the win text, including draws and Completed.
        PanelRoot.FindChild("System/ImageTOPBAR/Text_YouWin").gameObject.SetActive(result != BattleResultType.YouLose);
        PanelRoot.FindChild("System/ImageTOPBAR/Text_YouLose").gameObject.SetActive(result == BattleResultType.YouLose);
        bool panelClear = false;
        var player = MyApplication.Instance.GetPlayerObject();
        var newCharacters = MyApplication.Instance.GetCharacterObjects();
        int getclanpoint = 0;
        int getcoin = 0;
        if (bl.StageRewards != null)
        {
            // ClanPoint and Money entries are assigned, not summed, so the last matching entry
            // wins; a null value counts as 0.
            foreach (var item in bl.StageRewards.Where(r => r.RewardType == Belririx.Masterdata.Reward.RewardType.ClanPoint || r.RewardType == Belririx.Masterdata.Reward.RewardType.Money))
            {
                if (item.RewardType == Belririx.Masterdata.Reward.RewardType.ClanPoint)
                    getclanpoint = item.Value ?? 0;
                else if (item.RewardType == Belririx.Masterdata.Reward.RewardType.Money)
                    getcoin = item.Value ?? 0;
            }
        }

        if (isBoss == true)
        {
            AssetBundleManager.SeqBundleSwitch = false;

            GetCoin.text = "+ " + getcoin;
            GetCoin2.text = "+ " + getcoin;
            GetClanPoint.text = "+ " + getclanpoint;
            GetClanPoint2.text = "+ " + getclanpoint;
            // Totals show the player's current values, not the old values plus the gain.
            TotalCoin.text = player.Player.Money.ToString();
            TotalCoin2.text = player.Player.Money.ToString();
            TotalClanPoint.text = player.ClanPoint.ToString();
            TotalClanPoint2.text = player.ClanPoint.ToString();

            int dummyexp = 0;
            // The gain is the current total minus the total stored before battle. Next is the
            // current level's threshold minus the current total.
            int exp = player.Exp - bl.beforePlayer.Exp;
            int nextlevelexp = MyApplication.RequirePlayerExp(player.Level) - player.Exp;
            var levelup = player.Level > bl.beforePlayer.Level;
            setExp(PanelRoot.FindChild("Panel_ALL/Panel_All/Panel_Player"), exp, nextlevelexp);
            SetText(PanelRoot.FindChild("Panel_Clear/Panel_Player/Image_Base_Red/Image_Base_Black/Image_Face_Base/Text_Level"), player.Level.ToString());
            SetText(PanelRoot.FindChild("Panel_Clear/Panel_Player/Image_TopBar/Text_Lv/Text_Name"), player.Player.Name);
            SetText(PanelRoot.FindChild("Panel_ALL/Panel_All/Panel_Player/Text_title"), player.Player.Name);
            PanelRoot.FindChild("Panel_Clear/Panel_Player/Image_Base_Red/Image_Base_Black/Image_LevelUpPanel").gameObject.SetActive(levelup);

            // The four SetupExp coroutines run in parallel and are not awaited, so the bars keep
            // counting while the dialogs below open.
            StartCoroutine(SetupExp(bl.beforePlayer.Level, bl.beforePlayer.Exp, player.Level, player.Exp + dummyexp,
                                    PanelRoot.FindChild("Panel_Clear/Panel_Player/Image_Base_Red/Image_Base_Black"),
                                    PanelRoot.FindChild("Panel_Clear/Panel_Player/Image_Base_Red/Image_Base_Black/Image_Exp_Bar/Image_Exp"),
                                    true));
            StartCoroutine(SetupExp(bl.beforePlayer.Level, bl.beforePlayer.Exp, player.Level, player.Exp + dummyexp,
                                    PanelRoot.FindChild("Panel_ALL/Panel_All/Panel_Player"),
                                    PanelRoot.FindChild("Panel_ALL/Panel_All/Panel_Player/Panel_EXP/Image_Exp_Bar/Image_Exp"),
                                    true));

            // The same index selects the before and after character data and both trinary panels.
            var tri = MyApplication.Instance.GetCurrentTrinaryIndex();
            StartCoroutine(SetupExp(bl.beforeCharacters[tri].Level, bl.beforeCharacters[tri].Exp, newCharacters[tri].Level, newCharacters[tri].Exp + dummyexp,
                                    Trinaries[tri], Trinaries[tri].FindChild("Image_Exp_Bar/Image_Exp"), false));
            StartCoroutine(SetupExp(bl.beforeCharacters[tri].Level, bl.beforeCharacters[tri].Exp, newCharacters[tri].Level, newCharacters[tri].Exp + dummyexp,
                                    TrinariesAllPlayer[tri], TrinariesAllPlayer[tri].FindChild("Panel_EXP/Image_Exp_Bar/Image_Exp"), false));

            PanelRoot.FindChild("Loading_Standard").gameObject.SetActive(false);
            PanelRoot.FindChild("Panel_Clear").gameObject.SetActive(true);

            // The player dialog adds the ACT and friend-limit lines only when those maximums
            // changed.
            if (bl.beforePlayer.Level != player.Level)
            {
                var msg = "<size=34>Player の LVがアップ！ ACT全快！</size>\n";
                if (bl.beforePlayer.ActPointMax != player.ActPointMax)
                {
                    msg += string.Format("           　 <size=25>ACT最大値　{0} → {1}</size>\n", bl.beforePlayer.ActPointMax, player.ActPointMax);
                }
                if (bl.beforePlayer.FriendsMax != player.FriendsMax)
                {
                    msg += string.Format("　             <size=25>フレンド数最大値　{0} → {1}</size>\n", bl.beforePlayer.FriendsMax, player.FriendsMax);
                }
                yield return showLevelUpDialog(msg, "player");
            }

            var oldcost = bl.beforeCharacters[tri].MaxDeckCost;
            var newcost = newCharacters[tri].MaxDeckCost;
            // The character dialog adds the deck cost line only when the maximum deck cost
            // changed.
            if (bl.beforeCharacters[tri].Level != newCharacters[tri].Level)
            {
                var msg = string.Format("{0}のLVがアップ！\n　<size=30>各種ステータスUP!</size>\n", newCharacters[tri].Character.Name);
                if (oldcost != newcost)
                {
                    msg += string.Format("　 <size=30>デッキコストUP!　{1} → {2}</size>\n", newCharacters[tri].Character.Name, oldcost, newcost);
                }
                yield return showLevelUpDialog(msg, newCharacters[tri].Character.Cid);
            }

            // Each tutorial opens only for its stage id and tutorial progress range, and only if
            // its name is not yet recorded; it is recorded after it finishes, so it shows once.
            if (Belririx.Tutorial.InProgress() <= 6 && bl.LastBattleStage != null)
            {
                if (bl.LastBattleStage.Id.Get() == 1112)
                {
                    if (!MyApplication.Instance.TutorialShown.Exists(s => (s == "Tutorial8A")))
                    {
                        yield return battleTutorial.Show("Tutorial8A");
                        MyApplication.Instance.AddTutirialShown("Tutorial8A");
                    }
                }
            }
            if (Belririx.Tutorial.InProgress() <= 8 && bl.LastBattleStage != null)
            {
                if (bl.LastBattleStage.Id.Get() == 3311)
                {
                    if (!MyApplication.Instance.TutorialShown.Exists(s => (s == "Tutorial10")))
                    {
                        yield return battleTutorial.Show("Tutorial10");
                        MyApplication.Instance.AddTutirialShown("Tutorial10");
                    }
                }
            }

            setButton("Panel_Clear/Button_OK", () =>
            {
                PlaySeTag("btlresult_ok");
                panelClear = true;
            });
            hardbutton = false;
            // Waits for OK, the back button or the all-skip button.
            while (!panelClear && !hardbutton)
            {
                if (allSkip)
                {
                    break;
                }
                yield return null;
            }
            PanelRoot.FindChild("Panel_Clear").gameObject.SetActive(false);
        }
                
        int eventpoint = 0;
        if (bl.StageRewards != null)
        {
            foreach (var item in bl.StageRewards.Where(r => r.RewardType == Belririx.Masterdata.Reward.RewardType.EventPoint))
            {
                if (item.Value != null)
                    eventpoint += item.Value.Value;
            }
        }
        // Total gokigen points: the clear bonus plus every perfect-clear bonus.
        int gokigenpoint = bl.BattleClearGp + bl.PerfectGP.Sum();
        
        if (isBoss == true)
        {
            if (eventpoint > 0 || gokigenpoint > 0)
            {
                if (gokigenpoint > 0)
                {
                    PlaySeTag("btlresult_coin");
                    var gokigenPoint = false;
                    var totalgp = MyApplication.Instance.GokigenPoint;
                    PanelRoot.FindChild("Panel_Gokigen").gameObject.SetActive(true);
                    setText("Panel_Gokigen/Panel_GokigenUP/Panel_AddPoint/Text_Num", gokigenpoint.ToString());
                    setText("Panel_Gokigen/Panel_GokigenUP/Panel_BattleClear/Text _ExpNum", string.Format("{0} Pts", bl.BattleClearGp));
                    int gpcnt = 0;
                    // Lists this stage's non-Battle perfect-clear rewards into the Panel_Perfect
                    // slots. gpcnt is raised before the test, so after the fourth entry it is 4,
                    // the loop stops, and at most Panel_Perfect1 to Panel_Perfect4 are filled.
                    foreach (var br in Belririx.Masterdata.Battle.BattleReward.All().Where(br => br.Stage.Id == bl.LastBattleStage.Id && br.PerfectClear != Belririx.Masterdata.Battle.PerfectClearType.Battle))
                    {
                        var panel = string.Format("Panel_Gokigen/Panel_GokigenUP/Panel_Perfect{0}/", gpcnt + 1);
                        setText(panel + "Text _Title", BattleLogic3.MissionName(br.PerfectClear.Value, true));
                        // PerfectGP is indexed by the numeric value of the perfect-clear type.
                        setText(panel + "Text _ExpNum", string.Format("{0} Pts", bl.PerfectGP[(int)br.PerfectClear.Value]));
                        if (++gpcnt > 3) break;
                    }
                    setButton("Panel_Gokigen/Button_OK", () =>
                    {
                        PlaySeTag("btlresult_ok");
                        gokigenPoint = true;
                    });
                    hardbutton = false;
                    while (!gokigenPoint && !hardbutton)
                    {
                        if (allSkip)
                        {
                            break;
                        }
                        yield return null;
                    }
                    PanelRoot.FindChild("Panel_Gokigen").gameObject.SetActive(false);
                    // The loading panel covers the gap until the event window hides it again.
                    PanelRoot.FindChild("Loading_Standard").gameObject.SetActive(true);
                    yield return null;
                }
                if (eventpoint > 0)
                {
                    var eventPointDone = false;
                    var totalgp = bl.InitialEventPoint + eventpoint;
                    var evpWindow = PanelRoot.FindChild("EventInfoDialogBR");
                    PanelRoot.FindChild("Loading_Standard").gameObject.SetActive(false);
                    evpWindow.gameObject.SetActive(true);
                    evpWindow.Find("Panel/EventPoint/Evp/Plus/PlusWaku/PlusPts").GetComponent<Text>().text = string.Format("+{0}", eventpoint);
                    evpWindow.Find("Panel/EventPoint/Evp/Evp").GetComponent<Text>().text = string.Format("{0}", bl.InitialEventPoint);
                    var evpInfo = evpWindow.GetComponent<Belririx.EventInfoDialog>();
                    evpInfo.EventInfoSetup(null, BattleLogic3.evpId, null, null, "UI/LoginBonus/RewardContentEVP_BR");
                    evpInfo.setPointList(BattleLogic3.evpId, bl.InitialEventPoint);
                    PlaySeTag("UrtlaOk");
                    // Counts the displayed total up one point per step. WaitForSeconds resumes no
                    // sooner than the next frame, so this adds roughly one point per frame.
                    for (int i = 1; i <= eventpoint; i++)
                    {
                        evpWindow.Find("Panel/EventPoint/Evp/Evp").GetComponent<Text>().text = string.Format("{0}", bl.InitialEventPoint + i);
                        yield return new WaitForSeconds(0.004f);
                    }
                    setButton("EventInfoDialogBR/Panel/Button_OK", () =>
                    {
                        PlaySeTag("btlresult_ok");
                        eventPointDone = true;
                    });
                    hardbutton = false;
                    while (!eventPointDone && !hardbutton)
                    {
                        if (allSkip)
                        {
                            break;
                        }
                        yield return null;
                    }
                    PanelRoot.FindChild("EventInfoDialogBR").gameObject.SetActive(false);
                }
            }
        }

        // Waits for the whole reward sequence before the invite step.
        yield return StartCoroutine(ShowReward());

        if (isBoss == true)
        {
            bool panelGet = false;
            PanelRoot.FindChild("Panel_GET").gameObject.SetActive(true);
            setButton("Panel_GET/Button_OK", () =>
            {
                PlaySeTag("btlresult_ok");
                panelGet = true;
            });

            PanelRoot.FindChild("Panel_GET").gameObject.SetActive(false);
        }
        

        #region InviteFrined
        // The invite is offered only after a boss stage with a helper player. The list is fetched
        // again here, into a local that hides the field of the same name.
        if (isBoss == true && bl.FriendPlayer != null)
        {
            bool done = false;
            bool nofriend = false;
            var friendList = Belririx.Api.Net.Friend.List.Post(new Belririx.Api.Net.Friend.List.Request());
            friendList.SetCallback((future) =>
            {
                // On failure done is set and the invite is skipped.
                if (future.HasException)
                {
                    Debuglogger.LogError("FriendList Post HasException");
                    done = true;
                    return;
                }
                // When the request failed, the invite is skipped.
                var response = future.Result;

                // Only Friend status counts, so a helper with a pending application still gets the
                // dialog, where the Yes handler reports the existing request.
                if (!response.Friends.Any(f => f.PlayerId == bl.FriendPlayer.PlayerId && f.Status == Belririx.Masterdata.Friend.Status.Friend))
                {
                    nofriend = true;
                } else
                {
                    done = true;
                }
            });

            // Yields each value the future produces, which drives the request from this coroutine.
            foreach (object v in friendList)
            {
                yield return v;
            }

            // Waits until the callback has chosen between skipping and inviting.
            while (!done && !nofriend)
            {
                yield return null;
            }

            if (nofriend)
            {
                yield return ShowInviteFrinedDialog();
            }
        }
        yield return null;
        #endregion

        // Moves on to the next scene once every step has finished.
        OnClick();
    }

    /// <summary>
    /// Turns this battle's stage rewards and drops into HosyuItem entries marked GetNow. It adds
    /// the stage's already-acquired rewards that are not in this battle as Gotton. It records the
    /// new ids as acquired, saves, and appends everything to BattleHosyu. After a boss stage it
    /// animates each GetNow entry and then shows the reward box panel.
    /// </summary>
    IEnumerator ShowReward()
    {
        Belririx.GameServer.Instance.RequestHome(null); // ！！！ HomeScene遷移までサーバー最後通信のまま残されないようにする
        var bl = BattleLogic3.Instance;

        //宝箱枠_1
        var panelBox = PanelRoot.FindChild("Panel_HOUSHU_2/Panel_BOX").GetComponent<Belririx.Panel_BOX>();

        List<HosyuItem> hosyulist = new List<HosyuItem>();
        bool getRewords = false;
        if (bl.StageRewards != null)
        {
            // 報酬をHosyuItemに変換
            foreach (var reward in bl.StageRewards)
            {
                // Only stage rewards set this flag; drops alone do not play the get-item sound.
                getRewords = true;
                hosyulist.Add(new HosyuItem() { id = reward.BattleRewardId.Value, type = HosyuItem.Type.GetNow, kind = HosyuItem.IsPerfectWin(reward) ? HosyuItem.Kind.PerfectWin : HosyuItem.Kind.Battle });
            }
        }
        if (bl.Rewards != null)
        {
            foreach (var reward in bl.Rewards)
            {
                // A drop without an id is logged and left out.
                if (reward.DropTableDetailId == null)
                {
                    Debuglogger.LogError("battle drop reward has null id");
                    continue;
                }
                hosyulist.Add(new HosyuItem() { id = reward.DropTableDetailId.Value, type = HosyuItem.Type.GetNow, kind = HosyuItem.Kind.Drop });
            }
        }

        var acquire = MyApplication.Instance.GetAcquiredBattleRewardList(bl.LastBattleStage.Id);
        foreach (var got in acquire)
        {
            // Entries are matched by acquire id, so a reward gained in this battle is not added a
            // second time as Gotton.
            if (!hosyulist.Any(h => h.GetAquireId() == got))
            {
                hosyulist.Add(new HosyuItem() { id = HosyuItem.AcquireIdToId(got), type = HosyuItem.Type.Gotton, kind = HosyuItem.GetKind(got) });
            }
        }
        // ローカルの場合はここで獲得済報酬を更新しないと次表示したときに再度獲得表示が出る
        hosyulist.ForEach(h => {
            // Only new entries are written back, and the Contains check keeps ids from repeating
            // in the acquired list.
            if (h.type != HosyuItem.Type.Gotton)
            {
                if (!acquire.Contains(h.GetAquireId()))
                    acquire.Add(h.GetAquireId());
            }
        });
        MyApplication.Instance.SaveLocalUserOperate();

        // The loop below walks all of BattleHosyu, so GetNow entries already in it before this
        // append are shown as well.
        bl.BattleHosyu.AddRange(hosyulist);

        if (bl.WasBossStage)
        {
            // All-skip drops every per-reward animation, but the box panel below still waits for
            // input.
            if (!allSkip)
            {
                foreach (var hosyu in bl.BattleHosyu)
                {
                    if (hosyu.type != HosyuItem.Type.GetNow)
                    {
                        continue;
                    }

                    yield return StartCoroutine(showRewardAction(hosyu));
                }
            }
            if (getRewords)
            {
                PlaySeTag("btlresult_getitem");
            }
            bool panelHousyu = false;
            PanelRoot.FindChild("Panel_HOUSHU_2").gameObject.SetActive(true);

            // Setup returns the value shown in Text_per.
            int progress = panelBox.Setup(bl.LastBattleStage.Battle, bl.BattleHosyu);
            SetText(PanelRoot.FindChild("Panel_HOUSHU_2/Text_per"), progress.ToString());

            setButton("Panel_HOUSHU_2/Button_OK", () =>
            {
                PlaySeTag("btlresult_ok2");
                panelHousyu = true;
            });
            hardbutton = false;
            // Unlike the other waits this one has no all-skip check; only OK or the back button
            // closes the panel.
            while (!panelHousyu && !hardbutton)
            {
                yield return null;
            }
            // Stops the BGM with an argument of 1.0 before the panel closes and the scene moves
            // on.
            StopBgmForScript(1.0f);
            PanelRoot.FindChild("Panel_HOUSHU_2").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A lose or completed result returns to the home story scene. Any other result sets up the
    /// next stage and switches to the battle scene from the loading panel callback.
    /// </summary>
    public void OnClick()
    {
        if (result == BattleResultType.YouLose || result == BattleResultType.Completed)
        {
            ChangeScene(SceneType.HomeStory, 1.0f);
        }
        else
        {
            var bl = BattleLogic3.Instance;
            bl.StageSteup();
            StartCoroutine(bl.SetupLoadingPanel(()=>
            {
                PlaySeTag("btlsetup_impact");
                ChangeScene(SceneType.Battle, 1.0f);
            }));
        }
    }

    /// <summary>
    /// Leaves for the Spiritual scene without going through the result sequence.
    /// </summary>
    public void OnExitClick()
    {
        Debuglogger.Log("BattleResultSceneBehaviour.OnExitClick");
        ChangeScene(SceneType.Spiritual, 1.0f);
    }

    /// <summary>
    /// Only logs which scene the fade-in came from.
    /// </summary>
    public override void OnFadeIn(SceneType previousScene)
    {
        Debuglogger.Log("BattleResultSceneBehaviour.OnFadeIn from:"+previousScene);
    }

    /// <summary>
    /// Set by the skip button and never cleared in this class. It ends the reward animations and
    /// the clear, gokigen and event point waits, but not the reward box wait.
    /// </summary>
    bool allSkip = false;
    public void OnClickAllSkipButton ()
    {
        allSkip = true;
    }
}
