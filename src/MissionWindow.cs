/*
 * Lists the player's missions for one category and lets the player claim the rewards of achieved
 * ones. Show locks the back button, selects the Beginner tab and posts the list request. The
 * response fills listCleard and listChallenge, and CreateMissionPanelView then rebuilds one
 * MissionRewardPanel per mission of the current tab. Tapping an achieved row runs
 * ReceiveRewardRequest, which posts the row's category and unique id, replaces both lists with the
 * reply, rebuilds the rows and opens a MissionRewardNotice. OnCloseRewardNotice destroys the
 * notice and restores the window's back handler.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Belririx;
using Belririx.Api.Net.Mission;
using System.Linq;
using UnityEngine.Events;
using Belririx.Masterdata.Loginbonus_type;
using Belririx.Api.Models.Mail;
using MasterdataItem = Belririx.Masterdata.Item;
using Belririx.Masterdata.Mission;
using Belririx.Api.Models.Character;

using Belririx.Masterdata.Reward;
using MasterClan = Belririx.Masterdata.Clan;

public class MissionWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private GameObject objLoadingMini;
    [SerializeField]
    private Transform transMissiontList;
    [SerializeField]
    private Transform transScrollViewport;
    [SerializeField]
    private MissionRewardPanel missionRewardPanel;
    [SerializeField]
    private Transform transMissionList;
    [SerializeField]
    private MissionRewardNotice missionRewardNotice;
    [SerializeField]
    private GameObject[] objMissionTypeTabArray = new GameObject[4];
    [SerializeField]
    private GameObject objShieldLoading;
    [SerializeField]
    private GameObject objTouchMask;

    /// <summary>
    /// Only missions whose MissionCategoryType equals this value get rows. Within this class, only
    /// Show assigns it, to Beginner.
    /// </summary>
    private Belririx.Masterdata.Mission.MissionCategoryType currentTabType;

    /// <summary>
    /// Rebuilt by CreateMissionPanelView. GetMissionPanel searches it to map a tapped mission id
    /// back to its row.
    /// </summary>
    private List<MissionRewardPanel> listMissionRewardPanel = new List<MissionRewardPanel>();
    private MissionRewardNotice instMissionRewardNotice;

    public Color ItemListNowColor;
    public Color ItemListNextColor;

    public System.Action OnOkButton;
    public System.Action OnAllReceiveButton;
    public System.Action<MailObject, System.Action> OnDescriptionReceiveButton;

    public Transform MessageBoxInfo;

    private ScrollRect scrollView;
    
    private List<Belririx.Api.Models.Mission.MissionObject> listCleard = new List<Belririx.Api.Models.Mission.MissionObject>();
    private List<Belririx.Api.Models.Mission.MissionObject> listChallenge = new List<Belririx.Api.Models.Mission.MissionObject>();
    int contentsCount;
    /// <summary>
    /// Update advances it each frame while it is non-null. The finish event set in
    /// AnimationWindowXY sets it back to null.
    /// </summary>
    Shand.Easing windowMoveAnimation;
    public int Page = 1;
    public int MaxPage = 1;
    public int LinePerPage = 10;
    public bool fanfaleBusy = false;
    public bool fanfalePreBusy = false;
    private int? firstBonusId;
    Dictionary<int, BonusBOX> rewards = new Dictionary<int, BonusBOX>();
    Dictionary<int, int> rewardLine = new Dictionary<int, int>();
    bool enableGetIcon = true;
    public bool isDescriotionOpen;
    GameObject rcobj;

    private System.Action onClose;
    
    public T GetSceneBehaviour<T>()
    {
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }
    public void PlaySeTag(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }

    private void Update()
    {
        if (windowMoveAnimation != null)
        {
            windowMoveAnimation.Update(Time.deltaTime);
        }
    }

    public void Show(System.Action onClose)
    {
        this.onClose = onClose;
        this.gameObject.SetActive(true);

        BaseScene scene = BaseScene.GetBaseScene();
        scene.SetBackButtonCallback(OnClickClose, true);
        // The back button stays locked until OnFinishedMissionListApi handles the list response.
        BaseScene.BackbuttonLock = true;

        currentTabType = Belririx.Masterdata.Mission.MissionCategoryType.Beginner;
        GetMissionList();
    }

    private void InitializeTab()
    {
    }

    private void GetMissionList()
    {
        Belririx.Api.Net.Mission.List.Request    request = new Belririx.Api.Net.Mission.List.Request();
        Util.Future<Belririx.Api.Net.Mission.List.Response>          future  = Belririx.Api.Net.Mission.List.Post(request);

        future.SetCallback((Util.Future<Belririx.Api.Net.Mission.List.Response> result) =>
        {
            this.OnFinishedMissionListApi(result.Result);
        });

        this.StartCoroutine(future.GetEnumerator());
    }

    private void OnFinishedMissionListApi(Belririx.Api.Net.Mission.List.Response response)
    {
        // Clear empties the old list objects, and the next lines replace both fields with new
        // lists built from the response arrays.
        this.listCleard.Clear();
        this.listChallenge.Clear();
         
        this.listChallenge = response.Missions.ToList();
        this.listCleard = response.MissionsCleared.ToList();

        this.CreateMissionPanelView();

        BaseScene.BackbuttonLock = false;
    }

    private void CreateMissionPanelView()
    {
        BaseScene.DestroyAllChildlen(transScrollViewport);
        // A normalized vertical position of 1 scrolls the view to its top.
        transMissiontList.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

        listMissionRewardPanel.Clear();

        // This sound plays on every rebuild that has a cleared mission, including the rebuild
        // after each claim.
        if (this.listCleard.Count() > 0)
        {
            PlaySeTag("UrtlaOk");
        }

        // Rows are added in this order: cleared missions, then status 1, then status 3. Entries of
        // listChallenge with any other status get no row.
        foreach (var mission in this.listCleard)
        {
            this.InitializeRewardPanel(mission);
        }

        //未達成
        foreach (var mission in this.listChallenge)
        {
            if (mission.MissionStatusId == 1)
            {
                this.InitializeRewardPanel(mission);
            }

        }

        //報酬受取済み
        foreach (var mission in this.listChallenge)
        {
            if (mission.MissionStatusId == 3)
            {
                this.InitializeRewardPanel(mission);
            }
        }
    }

    private void InitializeRewardPanel(Belririx.Api.Models.Mission.MissionObject mission)
    {
        // Missions of other categories get no row, so GetMissionPanel cannot find them.
        if (this.currentTabType == mission.MissionCategoryType)
        {
            var panel = GameObject.Instantiate(this.missionRewardPanel);
            panel.Show(mission, Belririx.Masterdata.Mission.Mission.Get(Util.TaggedInt32<Belririx.Masterdata.Mission.MissionTag>.Make(mission.MissionId)), OnClickMissionPanel);
            panel.transform.SetParent(transScrollViewport);
            // SetParent keeps world transforms by default, so the local scale is reset to 1
            // afterwards.
            panel.transform.localScale = new Vector3(1, 1, 1);

            //missionStatusId = 1:未達成 2:単体達成 3:報酬受取済み 4:リスト集計達成
            panel.SetAchieve(mission.MissionStatusId == 2); //単体ミッションが達成
            // Show does not call SetComplete, so this line is what marks status 3 rows as
            // received.
            panel.SetComplete(mission.MissionStatusId == 3);
            panel.SetPanelColor(mission.MissionStatusId != 1); //未達成んにはしない
            listMissionRewardPanel.Add(panel);
        }
    }

    private void OnClickMissionPanel(int missionId)
    {
        
        StartCoroutine(ReceiveRewardRequest(missionId));
    }

    private IEnumerator ReceiveRewardRequest(int missionId)
    {
        // Locks the back button and shows the loading shield until the reply arrives. Both are
        // released at the top of the callback, before the error check, so a failed claim also
        // unlocks them.
        BaseScene.BackbuttonLock = true;
        objShieldLoading.SetActive(true);

        MissionRewardPanel panel = this.GetMissionPanel(missionId);

        // The category and unique id come from the row, so the tapped mission must still have a
        // row in listMissionRewardPanel.
        var request = new Belririx.Api.Net.Mission.ReceiveReward.Request(panel.GetMissionCategoryType(), panel.GetUniqueId());

        Util.Future<Belririx.Api.Net.Mission.ReceiveReward.Response> receiveRewardFuture = Belririx.Api.Net.Mission.ReceiveReward.Post(request);
        receiveRewardFuture.SetCallback((Util.Future<Belririx.Api.Net.Mission.ReceiveReward.Response> response) =>
        {
            objShieldLoading.SetActive(false);
            BaseScene.BackbuttonLock = false;
            // On failure the error code is logged, and the lists, rows and badge count stay as
            // they were.
            if (response.HasException)
            {
                Debuglogger.Log(string.Format("ミッション報酬受け取り失敗:{0}", response.Result.ErrorCode));
                BaseScene.BackbuttonLock = false;
                return;
            }

            this.listChallenge.Clear();
            this.listChallenge = response.Result.Missions.ToList();
            this.listCleard.Clear();
            this.listCleard = response.Result.MissionsCleared.ToList();

            // The rows are rebuilt before the notice opens, so the claimed mission already shows
            // its new status behind it.
            CreateMissionPanelView();

            this.instMissionRewardNotice = GameObject.Instantiate(this.missionRewardNotice);
            this.instMissionRewardNotice.transform.SetParent(this.transform);
            this.instMissionRewardNotice.transform.localPosition = new Vector3(0, 200, 0);
            this.instMissionRewardNotice.transform.localScale = new Vector3(1, 1, 0);
            // Show makes the notice register its own back handler. The window's handler is then
            // passed with false, and OnCloseRewardNotice passes it with true again.
            this.instMissionRewardNotice.Show(missionId, OnCloseRewardNotice);

            // The touch mask stays active until OnCloseRewardNotice turns it off.
            this.objTouchMask.SetActive(true);
            BaseScene scene = BaseScene.GetBaseScene();
            scene.SetBackButtonCallback(OnClickClose, false);

            // The badge count becomes the number of cleared missions in the reply.
            MyApplication.Instance.missionBadgeCount = listCleard.Count;
            PlaySeTag("mission_clear");
        });

        // Iterating the future here drives the request step by step, instead of the separate
        // StartCoroutine used in GetMissionList.
        foreach (var step in receiveRewardFuture)
        {
            yield return step;
        }
    }

    private void OnCloseRewardNotice(int missionId)
    {
        this.instMissionRewardNotice.transform.parent = null; // dont  destroy parent
        GameObject.DestroyObject(this.instMissionRewardNotice.gameObject);
        BaseScene.BackbuttonLock = false;

        BaseScene scene = BaseScene.GetBaseScene();
        scene.SetBackButtonCallback(OnClickClose, true);

        this.objTouchMask.SetActive(false);
    }
    
    /// <summary>
    /// A linear search that returns the first row with this id, or null when no row has it.
    /// </summary>
    private MissionRewardPanel GetMissionPanel(int missionId)
    {
        foreach (var panel in this.listMissionRewardPanel)
        {
            if (panel.GetMissionId() == missionId)
            {
                return panel;
            }
        }
        return null;
    }

    /// <summary>
    /// The window does not hide itself. That is left to onClose, which MissionWindowManager uses to
    /// close the window.
    /// </summary>
    public void OnClickClose()
    {
        BaseScene scene = BaseScene.GetBaseScene();
        scene.SetBackButtonCallback(OnClickClose, false);
        BaseScene.BackbuttonLock = false;
        if (this.onClose != null)
        {
            this.onClose();
        }
    }

    private void SetVisibleTab(Belririx.Masterdata.Mission.MissionCategoryType type, bool isVisible)
    {
        // Category value 1 maps to element 0. A value of 0 gives index -1 and throws
        // IndexOutOfRangeException.
        this.objMissionTypeTabArray[((int)type)-1].SetActive(isVisible);
    }

    //-----------------------ポップアップ画面用関数

    public void setSetup(Belririx.Masterdata.Loginbonus_type.LoginBonusType lbtype, MailObject mail)
    {
        firstBonusId = mail.LoginbonusReward;
        enableGetIcon = true;

        rewardLine.Clear();

        fanfaleBusy = false;
    }

    /// <summary>
    /// Does the same clearing and scroll reset as the start of CreateMissionPanelView, but builds
    /// no rows.
    /// </summary>
    public void deleteIconPresent()
    {
        var contents = transScrollViewport;
        BaseScene.DestroyAllChildlen(contents);
        transMissiontList.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }


    /// <summary>
    /// ScrollRectの位置を変えるコルーチン
    /// </summary>
    /// <param name="target">変えたい位置 0.0 - 1.0</param>
    /// <param name="step">何回に分けて変えるか？Updateの回数分かかる</param>
    public IEnumerator ScrollTo(float target, int step = 20)
    {
        if (scrollView == null) { yield break; }

        float current = scrollView.verticalNormalizedPosition;

        // Linear interpolation, one step per frame. From 1 toward 0 with step 20, n = 10 gives a
        // position of 0.5. The last loop pass sets 0.95, and the line after the loop sets the
        // exact target. A step of 0 jumps straight to the target.
        for (int n = 0; n < step; ++n)
        {
            float progress = (float)n / step;
            float p = current * (1f - progress) + target * progress;
            scrollView.verticalNormalizedPosition = p;

            yield return null;
        }

        scrollView.verticalNormalizedPosition = target;
    }

    /// <summary>
    /// [Unity Interface]
    /// OKボタンがクリックされたときのハンドラー
    /// 親モードに対して信号を発信する
    /// </summary>
    public void OnOkButtunClicked()
    {
        if (OnOkButton != null)
        {
            OnOkButton();
        }
    }

    public void OnClickAllReceiveButton()
    {
        if (OnAllReceiveButton != null)
        {
            OnAllReceiveButton();
        }
    }

    public void AnimationWindowXY(float diffY, Action onEnd)
    {
        // A QuadraticOut easing from 0 to 1 over 0.5 seconds, advanced by Update. The field is
        // cleared before onEnd runs, so onEnd may start another animation. onEnd must not be null.
        windowMoveAnimation = new Shand.Easing();
        windowMoveAnimation.Start(Shand.EasingPattern.QuadraticOut, 0.5f, 0, 1);
        windowMoveAnimation.SetFinishEvent(() =>
        {
            windowMoveAnimation = null;
            onEnd();
        });
    }

    //▼▼▼▼▼▼▼▼▼▼ Dialog内で使用するメソッド群

    /// <summary>
    /// タブのテキストの色を変える
    /// </summary>
    /// <param name="isActive"></param>
    /// <param name="objTab"></param>
    private void SetTabTextColor(bool isActive, GameObject objTab)
    {
        // Skips a null tab, and skips each of the Text and SubText children that is missing.
        if (objTab == null)
        {
            return;
        }

        var text = objTab.transform.FindChild("Text");
        if (text != null)
        {
            ChangeTextColor(text.GetComponent<Text>(), isActive);
        }

        var subText = objTab.transform.FindChild("SubText");
        if (subText != null)
        {
            ChangeTextColor(subText.GetComponent<Text>(), isActive);
        }
    }

    private void ChangeTextColor(Text text, bool isActive)
    {
        // Index 1 (white) is used when active, and index 0 (dark grey, 63, 63, 63) when inactive.
        Color32[] colors = new Color32[] { new Color32(63, 63, 63, 255), new Color32(255, 255, 255, 255) };
        if (text != null)
        {
            text.color = colors[isActive ? 1 : 0];
        }
    }
}
