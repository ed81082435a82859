/*
 * Drives a ten-slot skill picker. Initialize creates the icon frames, Setup binds each frame to a
 * clan skill and its click handler, and updateClanSkillButton recolors and animates the frames and
 * the energy readout after each change. Slots 0 to 4 show each clan's ActiveSkill and slots 5 to 9
 * its PassiveSkill, both picking the clan by slot modulo 5. Selected slots add their costs into
 * mayUseKokoroEnergy, which is checked against the energy passed to Setup. EachSelectedSkill then
 * runs a caller's action for each selected slot in order and marks it AlreadyUsed.
 */
using belririx;
using Shand;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkillSelectDialog : MonoBehaviour
{
    /// <summary>
    /// Per-slot state. AlreadyUsed is set only by EachSelectedSkill and is cleared only by a Setup
    /// call with doinit true.
    /// </summary>
    enum SkillSelectType
    {
        NotSelected,
        Selected,
        AlreadyUsed,
    }

    public Text TitleText;
    public Button FullBokkoButton;
    public Button UseSkillButton;
    public Image SkillActivateEffect;

    [NonSerialized]
    public ColorBarGauge EnergyGauge;
    public Transform EnergyLessText;

    /// <summary>
    /// Sum of the costs of the slots currently Selected. Setup rebuilds it, and each click adds or
    /// subtracts one cost.
    /// </summary>
    int mayUseKokoroEnergy = 0;
    public bool InSkillRunning;
    private bool isAutoBattle;

    /// <summary>
    /// Filled by Initialize. Setup and the refresh index these frames, so Initialize must run
    /// before either of them.
    /// </summary>
    Transform[] SkillIconFrame = new Transform[10];

    /// <summary>
    /// A slot with a value above zero shows its bind image and is skipped by the refresh, so it
    /// keeps its last animation.
    /// </summary>
    [NonSerialized]
    public int[] skillDisabled = new int[10];
    /// <summary>
    /// Whether each slot was enabled at the last refresh. This lets the refresh play the Enable
    /// animation only on a slot that has just become usable.
    /// </summary>
    bool[] skillReady = new bool[10];
    SkillSelectType[] skillSelected = new SkillSelectType[10];
    /// <summary>
    /// Energy given to the last Setup call. It is shown while nothing is selected.
    /// </summary>
    int NowEnergy;

    /// <summary>
    /// Both callbacks default to empty lambdas, so the handlers can invoke them without a null
    /// check.
    /// </summary>
    public UnityAction OnClickUseSkillButton = () => { };
    public UnityAction OnClickFullbokkoButton = () => { };

    public void Initialize(GameObject skillIconFrameObj)
    {
        // Each frame is parented under the child named SkillList at unit scale and starts as not
        // ready.
        for (int n = 0; n < 10; ++n)
        {
            SkillIconFrame[n] = Instantiate(skillIconFrameObj).transform;
            SkillIconFrame[n].SetParent(gameObject.transform.FindChild("SkillList"));
            SkillIconFrame[n].localScale = Vector3.one;
            skillReady[n] = false;
        }
    }

    void Start()
    {
        // Replaces the array with ten zeros, so anything written into skillDisabled before Start
        // runs is discarded. The dialog and the activation effect then start hidden.
        skillDisabled = Enumerable.Repeat(0, 10).ToArray();
        gameObject.SetActive(false);
        SkillActivateEffect.transform.gameObject.SetActive(false);
    }

    void Update()
    {
    }

    /// <summary>
    /// Hiding keeps the object active: it only clears InSkillRunning and moves the dialog to x
    /// 9999. Showing activates it and puts it back at x 0, y 47.
    /// </summary>
    public void Show(bool en = true)
    {
        if (en)
        {
            gameObject.SetActive(true);
        }
        else
        {
            InSkillRunning = false;
        }
        transform.localPosition = new Vector3(en ? 0 : 9999, 47, 0);
    }

    /// <summary>
    /// Removes the old listeners before adding new ones, on both action buttons and on every slot,
    /// so repeated Setup calls never stack handlers.
    /// </summary>
    public void Setup(bool doinit, ClanData[] clanList, int kokoroEnergy)
    {
        NowEnergy = kokoroEnergy;

        UseSkillButton.onClick.RemoveAllListeners();
        UseSkillButton.onClick.AddListener(() =>
        {
            if (isAutoBattle) return;

            // The sound plays only on a press made while no skill run is in progress. The callback
            // still fires on every press outside auto battle.
            if (!this.InSkillRunning)
            {
                playSeTag("btn_skill_execBf");
            }
            this.InSkillRunning = true;
            OnClickUseSkillButton();
        });

        FullBokkoButton.onClick.RemoveAllListeners();
        FullBokkoButton.onClick.AddListener(() =>
        {
            if (isAutoBattle) return;

            playSeTag("btn_skill_execBf");

            OnClickFullbokkoButton();
        });

        this.mayUseKokoroEnergy = 0;
        for (int index = 0; index < 2 * 5; ++index)
        {
            // Slots for clans past the end of the list keep their previous state. With three
            // clans, slots 0 to 2 and 5 to 7 are set up, and slots 3, 4, 8 and 9 are left alone.
            if (index % 5 >= clanList.Count())
            {
                continue;
            }
            var clanData = clanList[index % 5];
            int shirikodama_local_index = index / 5;
            var btnframe = SkillIconFrame[index];
            var btnfrmimg = btnframe.GetComponent<Image>();
            var btn = btnframe.FindChild("IconButton");
            var num = btnframe.FindChild("NumBase/Text");
            Image btnimg = btn.GetComponent<Image>();
            btnimg.sprite = Belririx.KuranIcon.LoadSkillIcon(clanData.Clan.Clan, shirikodama_local_index == 0);
            btnfrmimg.color = Color.black;
            UnityEngine.UI.Button.ButtonClickedEvent onclickfunc = btn.GetComponent<Button>().onClick;
            onclickfunc.RemoveAllListeners();
            // Copied so that each listener captures its own slot number rather than the shared
            // loop variable.
            int sindex = index;
            // When doinit is false, earlier selections and AlreadyUsed marks survive a re-setup.
            // The energy total is rebuilt from the slots that stay Selected.
            if (doinit)
            {
                skillSelected[index] = SkillSelectType.NotSelected;
            }
            var skill = shirikodama_local_index != 0 ? clanData.Clan.Clan.PassiveSkill : clanData.Clan.Clan.ActiveSkill;
            if (skillSelected[index] == SkillSelectType.Selected)
            {
                this.mayUseKokoroEnergy += skill.Cost;
            }
            btnframe.FindChild("BindImage").gameObject.SetActive(skillDisabled[index] > 0);
            // Slots whose skill has a non-zero Passiveskill get no button, frame image, animation
            // or cost label, and no click handler.
            if (skill.Passiveskill != 0)
            {
                btn.gameObject.SetActive(false);
                btnfrmimg.enabled = false;
                btnframe.GetComponent<Animator>().enabled = false;
                btnframe.FindChild("NumBase").gameObject.SetActive(false);
            }
            else
            {
                btnframe.GetComponent<Animator>().enabled = true;
                btn.gameObject.SetActive(true);
                btnfrmimg.enabled = true;
                num.GetComponent<Text>().text = skill.Cost.ToString();
                btnframe.FindChild("NumBase").gameObject.SetActive(true);
                onclickfunc.AddListener(() =>
                {
                    if (isAutoBattle) return;

                    // A second click on a Selected slot deselects it and returns its cost.
                    // AlreadyUsed slots match neither branch and only trigger the refresh.
                    if (skillSelected[sindex] == SkillSelectType.Selected)
                    {
                        btnfrmimg.color = Color.black;
                        skillSelected[sindex] = SkillSelectType.NotSelected;
                        TitleText.text = string.Empty;
                        mayUseKokoroEnergy -= skill.Cost;

                        playSeTag("btn_skill_ng");
                    }
                    else if (skillSelected[sindex] == SkillSelectType.NotSelected)
                    {
                        TitleText.text = skill.Description;
                        // Checks against the energy captured when Setup ran. Example: with 10
                        // energy and a 4-cost skill already selected, a 7-cost skill fails because
                        // 7 > 10 - 4 = 6. That slot only shows its description and plays the ng
                        // sound.
                        if (skill.Cost <= kokoroEnergy - mayUseKokoroEnergy)
                        {
                            btnfrmimg.color = Color.white;
                            skillSelected[sindex] = SkillSelectType.Selected;
                            mayUseKokoroEnergy += skill.Cost;

                            btnframe.GetComponent<Animator>().Play("ClanSkillICAnimasion_Invocation");

                            playSeTag("btn_skill_ok");
                        }
                        else
                        {
                            playSeTag("btn_skill_ng");
                        }
                    }
                    updateClanSkillButton(mayUseKokoroEnergy, clanList, kokoroEnergy, false);
                    // The use button is enabled only while at least one slot is Selected.
                    UseSkillButton.interactable = skillSelected.Any(nn => nn == SkillSelectType.Selected);
                });
            }
        }
        // Passing readyeffect true lets slots that were not ready before play the Enable animation
        // on this first refresh.
        updateClanSkillButton(this.mayUseKokoroEnergy, clanList, kokoroEnergy, true);
    }

    void playSeTag(string tagname)
    {
        BaseScene.GetBaseScene().PlaySeTag(tagname);
    }

    public void updateClanSkillButton(int mayUseKokoroEnergy, ClanData[] clanList, int kokoroEnergy, bool readyeffect)
    {
        int mayusemax = belririx.BattleLogic3.Instance.Setting.KokoroEnergyLimit;
        // The remaining energy is computed from the field, not from the parameter of the same
        // name. Both are expected to agree when called from a click. Setup passes the field
        // itself.
        int remainingEnergy = kokoroEnergy - this.mayUseKokoroEnergy;
        if (mayUseKokoroEnergy == 0)
        {
            this.EnergyGauge.CancelPredict();
            EnergyLessText.GetComponent<Text>().text = NowEnergy.ToString();
            EnergyLessText.GetComponent<Text>().color = Color.white;
        }
        else
        {
            // The gauge prediction is the remaining energy over the battle's energy limit. For
            // example, 6 remaining with a limit of 12 predicts 0.5.
            float value = ((float)remainingEnergy) / mayusemax;
            this.EnergyGauge.SetPredictValue(value);
            EnergyLessText.GetComponent<Text>().text = remainingEnergy.ToString();
            EnergyLessText.GetComponent<Text>().color = Color.red;
        }

        for (int index = 0; index < 2 * 5; ++index)
        {
            if (index % 5 >= clanList.Count())
            {
                continue;
            }
            var btnframe = SkillIconFrame[index];
            var btn = btnframe.FindChild("IconButton");
            var numbase = btnframe.FindChild("NumBase");
            Image numbaseimg = numbase.GetComponent<Image>();
            // Selected, disabled and passive slots are skipped and keep whatever animation and
            // number color they already have.
            if (skillSelected[index] == SkillSelectType.Selected)
            {
                continue;
            }
            if (skillDisabled[index] > 0)
            {
                continue;
            }
            int shirikodama_local_index = index / 5;
            var clanData = clanList[index % 5];
            var skill = shirikodama_local_index != 0 ? clanData.Clan.Clan.PassiveSkill : clanData.Clan.Clan.ActiveSkill;
            if (skill.Passiveskill != 0)
            {
                continue;
            }
            // A slot is enabled if it is not AlreadyUsed and its cost fits the remaining energy.
            // Disabled slots get a grey number base and enabled slots a red one.
            bool enable = skillSelected[index] != SkillSelectType.AlreadyUsed;
            if (remainingEnergy < skill.Cost)
            {
                enable = false;
            }
            if (!enable)
            {
                btnframe.GetComponent<Animator>().Play("ClanSkillICAnimasion_NotReady");
                numbaseimg.color = new Color(0.25f / 1.0f, 0.25f / 1.0f, 0.25f / 1.0f, 1);
            }
            else
            {
                if (readyeffect && !skillReady[index])
                {
                    btnframe.GetComponent<Animator>().Play("ClanSkillICAnimasion_Enable");
                }
                else
                {
                    btnframe.GetComponent<Animator>().Play("ClanSkillICAnimasion_Ready");
                }
                numbaseimg.color = new Color32(208 - 0, 0, 0, 255);
            }
            // Remembered so that the next refresh with readyeffect plays Enable only on slots that
            // were not ready before.
            skillReady[index] = enable;
        }
    }

    /// <summary>
    /// Plays the activation effect for each Selected slot, one after another in slot order, without
    /// changing any selection state.
    /// </summary>
    public IEnumerator ActivateSkillEffect()
    {
        for (int n = 0; n < 10;++n)
        {
            if (skillSelected[n] == SkillSelectType.Selected)
            {
                yield return activateSkillEffect(n);
            }
        }
    }

    /// <summary>
    /// First resets the energy readout to NowEnergy. Each Selected slot is then passed to act in
    /// slot order and marked AlreadyUsed once act finishes. When isEnd returns true the loop stops,
    /// and later slots stay Selected. InSkillRunning is true for the whole run.
    /// </summary>
    public IEnumerator EachSelectedSkill(Func<int, IEnumerator> act, Func<bool> isEnd)
    {
        this.EnergyGauge.CancelPredict();
        EnergyLessText.GetComponent<Text>().text = NowEnergy.ToString();
        EnergyLessText.GetComponent<Text>().color = Color.white;

        InSkillRunning = true;
        for (int n = 0; n < 10; ++n)
        {
            if (skillSelected[n] == SkillSelectType.Selected)
            {
                yield return act(n);

                skillSelected[n] = SkillSelectType.AlreadyUsed;

                if (isEnd())
                {
                    break;
                }
            }
        }
        InSkillRunning = false;
    }

    /// <summary>
    /// Places the shared effect image over the slot's icon using that icon's sprite. It then scales
    /// the image by 1 + 0.9 times the eased value and lowers its alpha by that value: at 0.5 the
    /// scale is 1.45 and the alpha 0.5. After one more frame the image is hidden.
    /// </summary>
    IEnumerator activateSkillEffect(int n)
    {
        var obj = SkillIconFrame[n];
        var btn = obj.FindChild("IconButton");

        SkillActivateEffect.transform.position = btn.transform.position;
        SkillActivateEffect.transform.localScale = Vector3.one;

        SkillActivateEffect.transform.gameObject.SetActive(true);
        SkillActivateEffect.sprite = btn.GetComponent<Image>().sprite;

        Easing easing = new Easing();
        easing.Start(EasingPattern.Linear, 0.5f, 0, 1);

        while (!easing.Ended)
        {
            var value = easing.UpdateValue(Time.deltaTime);
            var nz = 1 + value * 0.9f;
            SkillActivateEffect.transform.localScale = new Vector3(nz, nz, 1);
            SkillActivateEffect.color = new Color(1, 1, 1, 1 - value);
            yield return null;
        }

        yield return null;

        SkillActivateEffect.transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// While this flag is set, every click handler in this dialog returns immediately.
    /// </summary>
    public void SetAutoBattle(bool isAutoBattle)
    {
        this.isAutoBattle = isAutoBattle;
    }
}
