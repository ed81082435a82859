/*
 * One row of the mission list: it shows a mission's title, progress, reward box and status, and
 * forwards a tap on an achieved mission to its owner. Show stores the server mission object and
 * its master record. From the mission's status it then sets the clear marker, the progress text
 * and gauge, the reward box and the button listener. The getters read the stored server object, so
 * they work only after Show. SetPanelComplete switches a row to the received state by removing its
 * tap handler and showing the complete marker.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Belririx;


public class MissionRewardPanel : MonoBehaviour
{
    [SerializeField]
    private Image imagePanel;
    [SerializeField]
    private Text textRewardCount;
    [SerializeField]
    private Text textMissionCondition;
    [SerializeField]
    private GameObject objClear;
    [SerializeField]
    private GameObject objComplete;
    [SerializeField]
    private Image_BOX imageBox;
    [SerializeField]
    private Color colorAlready;
    [SerializeField]
    private Color colorChallenge;
    [SerializeField]
    private Color colorCompTap;
    [SerializeField]
    private Transform transAchieveGauge;
    [SerializeField]
    private Text textMissionProgress;
    [SerializeField]
    private Button buttonPanel;

    private Belririx.Api.Models.Mission.MissionObject missionObject;
    private Belririx.Masterdata.Mission.Mission missionMaster;
    /// <summary>
    /// Receives the MissionId when an achieved row is tapped. It is read when the click fires, so a
    /// later Show changes which callback runs.
    /// </summary>
    public System.Action<int> onClick;

    void Start ()
    {

	}

    void Update ()
    {
	}


    public T GetSceneBehaviour<T>()
    {
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }
    public void PlaySeTag(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }

    /// <summary>
    /// Changes the panel color only when the mission is achieved. Passing false hides the clear
    /// marker but keeps any color set earlier.
    /// </summary>
    public void SetAchieve(bool isAchieved)
    {
        if (isAchieved)
        {
            this.gameObject.GetComponent<Image>().color = colorCompTap;
        }
        objClear.SetActive(isAchieved);
    }

    public void SetPanelColor(bool isAchieved)
    {
    }

    public void SetPanelComplete()
    {
        // Listeners are removed and the button is disabled so that a received mission cannot be
        // tapped again.
        buttonPanel.onClick.RemoveAllListeners();
        buttonPanel.interactable = false;
        SetAchieve(false);
        SetPanelColor(true);
        SetComplete(true);
    }

    public void SetComplete(bool isComplete)
    {
        objComplete.SetActive(isComplete);
    }

    public int GetMissionId()
    {
        return missionObject.MissionId;
    }

    public Belririx.Masterdata.Mission.MissionCategoryType GetMissionCategoryType()
    {
        return missionObject.MissionCategoryType;
    }

    public string GetUniqueId()
    {
        return missionObject.UniqueId;
    }

    public void Show(Belririx.Api.Models.Mission.MissionObject mission, Belririx.Masterdata.Mission.Mission master, System.Action<int> onClick)
    {
        this.missionObject = mission;
        this.missionMaster = master;
        this.onClick = onClick;

        this.gameObject.SetActive(true);

        // Status 2 means achieved but not yet received. It drives the clear marker here and the
        // tap handler below.
        bool isAchieved = this.missionObject.MissionStatusId == 2;

        this.SetAchieve(isAchieved);

        this.SetPanelColor(isAchieved);

        this.textMissionCondition.text = mission.Title;

        // Progress is clamped to the need, so ProgressValue 7 with NeedValue 5 shows 5/5. The
        // gauge's x scale is value divided by need in floats: 3 of 4 gives 0.75, where integer
        // division would give 0.
        var value = Mathf.Min(this.missionObject.ProgressValue, this.missionObject.NeedValue);
        this.textMissionProgress.text = value.ToString() + "/" + this.missionObject.NeedValue.ToString();
        // The gauge is filled only when the master's RewardValue is positive. Otherwise it is
        // drawn empty whatever the progress.
        if (this.missionMaster.RewardValue > 0)
        {
            transAchieveGauge.localScale = new Vector3((float)value / (float)(this.missionObject.NeedValue), 1, 1);
        }
        else
        {
            transAchieveGauge.localScale = new Vector3(0, 1, 1);
        }

        if (this.missionMaster.RewardType != null)
        {
            // A missing RewardId is passed to the box as 0.
            int rewardValue = this.missionMaster.RewardId.HasValue ? this.missionMaster.RewardId.Value : 0;

            imageBox.gameObject.SetActive(true);

            Debuglogger.Log($"----MissionId:{this.missionMaster.Id.Get()}, RewardType:{this.missionMaster.RewardType.Value}, RewardId{rewardValue}, RewardValue:{this.missionMaster.RewardValue}");

            this.imageBox.Setup(this.missionMaster.RewardType.Value, rewardValue, this.missionMaster.RewardValue, false, false);
        }

        // The serialized reference is replaced by the Button on this GameObject. When there is
        // none, the earlier listeners and interactable state stay as they were.
        this.buttonPanel = this.gameObject.GetComponent<Button>();
        if (this.buttonPanel != null)
        {
            // Show can run again on the same panel, so old listeners are removed first to keep
            // handlers from stacking.
            this.buttonPanel.onClick.RemoveAllListeners();
            if (this.missionObject.MissionStatusId == 2)
            {
                this.buttonPanel.interactable = true;
                this.buttonPanel.onClick.AddListener(() =>
                {
                    if (this.onClick != null)
                    {
                        PlaySeTag("Ok");
                        this.onClick(this.missionObject.MissionId);
                    }
                });
            }
            else
            {
                this.buttonPanel.interactable = false;
            }
        }
    }

    private string CreateMissionTitle()
    {
        return string.Format("ミッション{0}", this.missionMaster.Id);
    }
}
