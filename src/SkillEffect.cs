/*
 * Plays the battle skill presentation: a cut-in panel with the active clan's portrait and spoken
 * line, a skill name banner, and particle effects over the enemy or the clan icons. Initialize
 * must run first; it downloads each effect prefab, records its particle duration as the wait time
 * for every skill kind the prefab serves, and creates one hidden copy for the enemy and one per
 * clan button. DoSkillEffect, EnemySkill and PlaySkillEffectSimple then look up those copies by
 * skill kind, enable them for the recorded time and disable them again. A tap on the cut-in panel
 * clears isWait, which ends the clan line animation early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using belririx;
using Belririx;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Clan;
using UnityEngine;
using UnityEngine.UI;

public class SkillEffect : MonoBehaviour
{
    /// <summary>
    /// Each prefab is loaded from this folder plus a key of SkillEffectPrefabInfoDic, e.g.
    /// "Battle/BattleEffect/Prefab/Heal_A".
    /// </summary>
    private const string EffectResourceDir = "Battle/BattleEffect/Prefab/";
    /// <summary>
    /// Resolved through LayerMask.NameToLayer in Initialize and applied to every created effect
    /// object and all of its children.
    /// </summary>
    private const string SkillObjectLayer = "FrontEffects";

    //スキルエフェクト再生時間補正
    private const float CorrectSkillEffectWaitTime = -0.1f;

    //玉論破スキルを使わずにスキップした際の一括表示するクランの発言待つ時間
    private const float CorrectAnimateClanWaitTime = 0.5f;

    /// <summary>
    /// Runs as a field initializer when the component is constructed, so MyApplication.Instance
    /// must already exist; its SeVolume sets the effect sound volume in Initialize.
    /// </summary>
    private Entity.Option option = MyApplication.Instance.GetOptionData();

    private readonly string[] SkillWordObjectNames = {
        "FirstLine",
        "SecondLine",
        "ThirdLine",
        "FourthLine"
    };

    /// <summary>
    /// Maps a prefab name to the skill kinds that share it; one created copy of the prefab is used
    /// for every kind in its array. A kind absent from every array, such as Invincible, gets no
    /// effect object, so playSkillEffect's lookup throws and is logged instead of playing.
    /// </summary>
    private readonly Dictionary<string, SkillKind[]> SkillEffectPrefabInfoDic =
       new Dictionary<string, SkillKind[]> {
           { "BUFF_A", new [] {SkillKind.EffectAtk, SkillKind.EffectDef, SkillKind.EffectAgi, SkillKind.EffextHeal, SkillKind.EffectCritical,SkillKind.EffectEnergy,SkillKind.DamageReduction,SkillKind.DamageUp} },
           { "DEBUFF_A", new [] {SkillKind.EffectAtkDown, SkillKind.EffectDefDown, SkillKind.EffectAgiDown, SkillKind.EffextHealDown} },
           { "Heal_A", new [] {SkillKind.Heal,SkillKind.HealPercent} },
           { "Trample_A", new [] {SkillKind.DirectAttack} },
           { "Gravity_A", new [] {SkillKind.ProportionAttack} }
       };

    public Transform ClanSkill;
    public Transform Clan;
    public Transform ClanAvatar;

    public Transform SkillText;
    /// <summary>
    /// Local Y of the skill name banner for most kinds; the four down-debuff kinds are placed at 0
    /// instead.
    /// </summary>
    public float SkillTextY = -460f;
    private Image clanImage;
    private Image clanAvatarImage;

    private Battle3SceneBehaviour sceneBehaviour;

    /// <summary>
    /// Several kinds map to the same GameObject, because each prefab copy is added once per kind it
    /// serves.
    /// </summary>
    private Dictionary<SkillKind, GameObject> enemySkillEffectObjDic;
    /// <summary>
    /// Outer keys are the clan button transforms given to Initialize; playSkillEffect looks clans
    /// up by ClanButton.transform, so those must be the same transforms.
    /// </summary>
    private Dictionary<Transform, Dictionary<SkillKind, GameObject>> clanSkillEffectObjDic;
    /// <summary>
    /// Seconds an effect stays enabled, per kind; when a kind appears under two prefab names, the
    /// first one loaded sets it.
    /// </summary>
    private Dictionary<SkillKind, float> skillEffectWaitTimeDic;
    private SerifController serifController;

    private Transform enemyTran;
    
    //クランのスキルアニメーション待ち。
    private bool isWait = true;

    private Sprite[] skillNameIcons;

    /// <summary>
    /// Compares and hashes skill kinds by their underlying integer value; all three dictionaries
    /// keyed by SkillKind use it.
    /// </summary>
    private struct SkillKindComparer:IEqualityComparer<SkillKind>
    {
        public bool Equals(SkillKind x, SkillKind y)
        {
            return x == y;
        }

        public int GetHashCode(SkillKind obj)
        {
            return (int)obj;
        }
    }

    void Start()
    {
        //開始時に非表示に
        SetActive(false);
        // showSkillNameImage picks icon and text sprites from this set by sprite name.
        skillNameIcons = Resources.LoadAll<Sprite>("Textures/Kuran/AllCuranSkillEffect");
        SkillText.gameObject.SetActive(false);
    }

    void Update()
    {
    }

    public IEnumerator Initialize(Battle3SceneBehaviour sceneBehaviour, SerifController serifController, Transform[] clanButtons, Transform enemyTran,Action onEnd = null)
    {
        this.sceneBehaviour = sceneBehaviour;
        this.serifController = serifController;
        this.enemyTran = enemyTran;

        clanImage = Clan.FindChild("Image").GetComponent<Image>();
        clanAvatarImage = ClanAvatar.FindChild("Image").GetComponent<Image>();
        enemySkillEffectObjDic = new Dictionary<SkillKind, GameObject>(new SkillKindComparer());

        //プレハブをインスタンス化して取得
        clanSkillEffectObjDic = clanButtons.ToDictionary(n => n, n => new Dictionary<SkillKind, GameObject>(new SkillKindComparer()));

        skillEffectWaitTimeDic = new Dictionary<SkillKind, float>(new SkillKindComparer());
        // Keyed by the loaded prefab asset, so each downloaded prefab is instantiated once per
        // target below.
        var effectPrefabDic = new Dictionary<GameObject, SkillKind[]>(SkillEffectPrefabInfoDic.Count);
        foreach (var key in SkillEffectPrefabInfoDic.Keys)
        {
            // Downloads are yielded one at a time; the instantiation loop further down reads
            // effectPrefabDic, so it relies on these callbacks having run by then.
            yield return AssetLoader.DownloadOperation<GameObject>(
                EffectResourceDir + key,
                asset =>
                {
                    // On a failed load the group is skipped entirely: its kinds get neither a wait
                    // time nor effect objects.
                    if (asset == null)
                    {
                        Debug.LogError(key + "の取得に失敗。");
                        return;
                    }
                    effectPrefabDic.Add(asset, SkillEffectPrefabInfoDic[key]);

                    float waitTime = 0f;

                    var particle = asset.GetComponent<ParticleSystem>();
                    if (particle == null)
                    {
                        Debug.LogError(asset.name + "のパーティクルシステムが取得できませんでした。");
                    }
                    else
                    {
                        // E.g. a particle duration of 1.5 gives 1.4 seconds; without a particle
                        // system the time stays 0 and the effect is hidden again right after being
                        // shown.
                        waitTime = particle.duration + CorrectSkillEffectWaitTime;
                    }

                    var audioSource = asset.transform.GetComponent<AudioSource>();
                    if (audioSource != null)
                    {
                        // Set on the prefab asset before instantiation, so every copy made below
                        // carries it; SeVolume 1 gives 0.25.
                        audioSource.volume = option.SeVolume / 4f;
                    }

                    for (int j = 0; j < SkillEffectPrefabInfoDic[key].Length; j++)
                    {
                        if (!skillEffectWaitTimeDic.ContainsKey(SkillEffectPrefabInfoDic[key][j]))
                        {
                            skillEffectWaitTimeDic.Add(SkillEffectPrefabInfoDic[key][j], waitTime);
                        }
                    }
                },
                false,false
            );
        }

        var clanButtonTranDic = clanButtons.ToDictionary(n => n, n => n.FindChild("Button"));

        GameObject effectObj;
        // Copies are parented keeping local transform values, moved to the effect layer
        // recursively and left inactive until a skill plays them.
        Func<GameObject, Transform, GameObject> instantiateFunc = (prefab, parent) =>
        {
            effectObj = Instantiate(prefab);
            effectObj.transform.SetParent(parent, false);
            setLayer(effectObj, LayerMask.NameToLayer(SkillObjectLayer), true);
            effectObj.SetActive(false);
            return effectObj;
        };

        var enemyParent = this.sceneBehaviour.FrontEffectLayer.FindChild("Enemy");

        var clanIconTran = this.sceneBehaviour.FrontEffectLayer.FindChild("CuranIcon");

        Dictionary<Transform, Transform> clanParentDic = new Dictionary<Transform, Transform>();
        // Each clan gets the child named "Curan" plus a counter in key enumeration order: the
        // first key gets Curan1, the second Curan2.
        int i = 1;
        foreach (var key in clanSkillEffectObjDic.Keys)
        {
            clanParentDic.Add(key, clanIconTran.FindChild("Curan"+ i++));
        }

        // Per prefab, one enemy copy plus one per clan is created; with five prefabs and four
        // clans that is 25 objects. The yields spread the work over frames.
        foreach (var key in effectPrefabDic.Keys)
        {
            //敵クランのエフェクト
            effectObj = instantiateFunc(key, enemyParent);
            for (int i2 = 0; i2 < effectPrefabDic[key].Length; i2++)
            {
                enemySkillEffectObjDic.Add(effectPrefabDic[key][i2], effectObj);
            }

            yield return null;

            //クランのエフェクト
            foreach (var clanButtonKey in clanSkillEffectObjDic.Keys)
            {
                effectObj = instantiateFunc(key, clanParentDic[clanButtonKey]);
                for (int i2 = 0; i2 < effectPrefabDic[key].Length; i2++)
                {
                    clanSkillEffectObjDic[clanButtonKey].Add(effectPrefabDic[key][i2], effectObj);
                }

                yield return null;
            }
        }
        //クランスキルのクリックイベント取得（タップでスキルをスキップ）
        var btn = ClanSkill.gameObject.GetComponent<Button>();
        if (btn == null)
        {
            btn = ClanSkill.gameObject.AddComponent<Button>();
        }
        btn.transition = Selectable.Transition.None;
        btn.navigation = new Navigation { mode = Navigation.Mode.None };
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnClickClanSkill);

        //紫の部分のみ最初は非表示に
        SetActive(false);
        // Ends with the purple panel hidden but the centre clan images shown.
        ShowClan(true);

        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void SetActive(bool active)
    {
        ClanSkill.gameObject.SetActive(active);
    }

    /// <summary>
    /// 画面中央のクラン部分の非表示
    /// </summary>
    /// <param name="show"></param>
    public void ShowClan(bool show)
    {
        Clan.gameObject.SetActive(show);
        ClanAvatar.gameObject.SetActive(show);
    }

    /// <summary>
    /// Sequence for the active clan: play the cut-in sound, show its line on the panel and wait,
    /// clear the portrait, then play the effect from its own button transform.
    /// </summary>
    public IEnumerator DoSkillEffect()
    {
        sceneBehaviour.PlaySe("15_SE_cutin", true);

        //クランのアイコンを画面中央部に表示 & 非表示に
        clanImage.sprite = clanAvatarImage.sprite = sceneBehaviour.activeClan.ClanButton.ClanImageSprite;
        // Both images start fully transparent.
        clanImage.color = clanAvatarImage.color = new Color(1, 1, 1, 0);

        var texts = FlavorText.Get(sceneBehaviour.activeClan.Clan.Clan.Id);

        // Uses the first skilluse1 entry when the activated skill is the clan's ActiveSkill,
        // otherwise the first skilluse2 entry.
        var clanWord = sceneBehaviour.activeClan.Clan.Clan.ActiveSkill == sceneBehaviour.activeClan.ActivatedSkill ? texts.skilluse1[0] : texts.skilluse2[0];

        //クランテキストがセットされていない場合を想定して スキルの表示に切り替える
        if (string.IsNullOrEmpty(clanWord))
        {
            clanWord = sceneBehaviour.activeClan.ActivatedSkill.Name;
        }

        yield return playClanAnimation(sceneBehaviour.activeClan, clanWord);

        clanImage.sprite = clanAvatarImage.sprite = null;

        //エフェクト再生
        yield return playSkillEffect(sceneBehaviour.activeClan.ClanButton.transform, sceneBehaviour.activeClan.ActivatedSkill);
    }

    /// <summary>
    /// Myself is rejected because this path has no activating transform; other targets pass null
    /// and need none.
    /// </summary>
    public IEnumerator PlaySkillEffectSimple(SkillKind skillKind, SkillTarget skillTarget)
    {
        if (skillTarget == SkillTarget.Myself)
        {
            Debug.LogError("Skill Target Myself is not support.");
            yield break;
        }
        yield return playSkillEffect(null, skillKind, skillTarget);
    }

    private IEnumerator playSkillEffect(Transform activatedTran,Skill skill)
    {
        // The name banner runs as its own coroutine; the effect below does not wait for it, and
        // the banner may outlast it.
        StartCoroutine(showSkillNameImage(skill)); //コルーチンなので並列動作します
        yield return playSkillEffect(activatedTran, skill.Kind, skill.Target);
    }
    /// <summary>
    /// Resolves effect objects from the target: Myself uses the enemy copy when activatedTran is
    /// enemyTran, otherwise that clan's copy; All gathers one copy from every clan; Enemy uses the
    /// single enemy copy. The Limited targets leave the array null, which is logged and ends the
    /// coroutine. A missing kind or transform throws KeyNotFoundException, which the catch logs
    /// before ending.
    /// </summary>
    private IEnumerator playSkillEffect(Transform activatedTran,SkillKind skillKind,SkillTarget skillTarget)
    {
        GameObject[] effectObjects = null;
        try
        {
            switch (skillTarget)
            {
                case SkillTarget.Myself:
                    if (activatedTran == enemyTran)
                    {
                        effectObjects = new[] { enemySkillEffectObjDic[skillKind] };
                    }
                    else
                    {
                        effectObjects = new[] { clanSkillEffectObjDic[activatedTran][skillKind] };
                    }

                    break;
                case SkillTarget.All:
                    // One slot per clan button, filled in key enumeration order.
                    effectObjects = new GameObject[clanSkillEffectObjDic.Keys.Count];
                    int i = 0;
                    foreach (var k in clanSkillEffectObjDic.Keys)
                    {
                        effectObjects[i++] = clanSkillEffectObjDic[k][skillKind];
                    }

                    break;
                case SkillTarget.Enemy:
                    effectObjects = new[] { enemySkillEffectObjDic[skillKind] };
                    break;
                case SkillTarget.LimitedKi:
                    break;
                case SkillTarget.LimitedDo:
                    break;
                case SkillTarget.LimitedAi:
                    break;
                case SkillTarget.LimitedRaku:
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("スキルエフェクト再生エラー:" + e.Message + "\n" + skillKind + ", " + skillTarget);
            yield break;
        }

        if (effectObjects == null)
        {
            Debug.LogError("スキルエフェクトが再生されませんでした。");
            yield break;
        }

        for (int i = 0; i < effectObjects.Length; i++)
        {
            effectObjects[i].SetActive(true);
        }

        float waitTime = 0;
        // A kind with no recorded time leaves waitTime at 0, so the objects are shown and hidden
        // within one resume.
        skillEffectWaitTimeDic.TryGetValue(skillKind, out waitTime);
        yield return new WaitForSeconds(waitTime);

        for (int i = 0; i < effectObjects.Length; i++)
        {
            effectObjects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Starts the line animation as a separate coroutine, shows the panel, and checks each frame
    /// until either a tap clears isWait or the serif controller reports the animation has finished.
    /// </summary>
    private IEnumerator playClanAnimation(ClanData clanData,string skillWord)
    {
        isWait = true;
        //表示
        Coroutine coroutine = StartCoroutine(serifController.ShowClanSkillSerif(skillWord, clanData.Emotion));

        SetActive(true);

        while (isWait && serifController.IsAnimation)
        {
            yield return null;
        }

        //タップすると表示が画面から消える。
        serifController.StopAnimation();

        //早送りした時のみ少し待つ
        if (isWait)
        {
            yield return new WaitForSeconds(CorrectAnimateClanWaitTime);
        }

        //紫部分を非表示に
        SetActive(false);
    }

    /// <summary>
    /// クランのスキルボタンをクリックした時。
    /// </summary>
    private void OnClickClanSkill()
    {
        isWait = false;
    }

    /// <summary>
    /// With isSetChild true the layer is applied to every descendant recursively, not just direct
    /// children.
    /// </summary>
    private void setLayer(GameObject obj, int layerId, bool isSetChild = false)
    {
        obj.layer = layerId;
        if (isSetChild)
        {
            foreach (Transform t in obj.transform)
            {
                setLayer(t.gameObject, layerId, isSetChild);
            }
        }
    }

    /// <summary>
    /// Waits for the enemy's skill line to finish, then plays the effect with enemyTran so a Myself
    /// target resolves to the enemy copy; the name banner is also started.
    /// </summary>
    public IEnumerator EnemySkill(Skill skill)
    {
        yield return serifController.ShowEnemySkillSerif(skill.Name);
        yield return playSkillEffect(enemyTran, skill);
    }

    /// <summary>
    /// Shows the skill name banner: fade in over 0.3 s, hold 1 s, fade out over 0.5 s, then hide,
    /// about 1.8 s in all.
    /// </summary>
    private IEnumerator showSkillNameImage(Skill skill)
    {
        var kind = skill.Kind;
        var dic = new Dictionary<SkillKind, string>
        {
            {SkillKind.EffectAtk, "AllCuranSkillEffect_0/AllCuranSkillText_0"},
            {SkillKind.EffectDef, "AllCuranSkillEffect_1/AllCuranSkillText_1"},
            {SkillKind.EffectAgi, "AllCuranSkillEffect_2/AllCuranSkillText_2"},
            {SkillKind.EffextHeal, "AllCuranSkillEffect_3/AllCuranSkillText_3"},
            {SkillKind.EffectEnergy, "AllCuranSkillEffect_4/AllCuranSkillText_4"},
            {SkillKind.EffectCritical, "AllCuranSkillEffect_5/AllCuranSkillText_5"},
            {SkillKind.EffectAtkDown, "AllCuranSkillEffect_6/AllCuranSkillText_6"},
            {SkillKind.EffectDefDown, "AllCuranSkillEffect_7/AllCuranSkillText_7"},
            {SkillKind.EffectAgiDown, "AllCuranSkillEffect_8/AllCuranSkillText_8"},
            {SkillKind.EffextHealDown, "AllCuranSkillEffect_9/AllCuranSkillText_9"},
            {SkillKind.Invincible, "AllCuranSkillEffect_12/AllCuranSkillText_12"},
            {SkillKind.PreventSealCuran, "AllCuranSkillEffect_13/AllCuranSkillText_13"},
            {SkillKind.SealCuran, "AllCuranSkillEffect_14/AllCuranSkillText_14"},
            {SkillKind.BindSkill, "AllCuranSkillEffect_15/AllCuranSkillText_15"},
            {SkillKind.InvalidChain, "AllCuranSkillEffect_16/AllCuranSkillText_16"},
        };

        var middlePos = new SkillKind[] { SkillKind.EffectAtkDown, SkillKind.EffectDefDown, SkillKind.EffectAgiDown, SkillKind.EffextHealDown };

        // E.g. EffectDefDown gives y = 0, while EffectAtk gives SkillTextY, -460 by default.
        var y = !middlePos.Contains(kind) ? SkillTextY : 0;

        // The position is set before the kind check, so an unlisted kind still moves the banner
        // but shows nothing.
        SkillText.localPosition = new Vector3(0f,y,0f);

        if (!dic.ContainsKey(kind))
        {
            yield break;
        }

        // Splits an entry into icon and text sprite names, e.g. EffectAtk gives
        // "AllCuranSkillEffect_0" and "AllCuranSkillText_0"; a name with no matching sprite leaves
        // that image's sprite null.
        var nm = dic[kind].Split('/');

        var icon = SkillText.FindChild("Icon").GetComponent<Image>();
        var text = SkillText.FindChild("TextImage").GetComponent<Image>();

        icon.sprite = skillNameIcons.FirstOrDefault(s => s.name == nm[0]);
        text.sprite = skillNameIcons.FirstOrDefault(s => s.name == nm[1]);

        SkillText.gameObject.SetActive(true);

        var easing = new Util.Easing();

        // The callback runs while easing advances over 0.3 s, setting both colours and the scale
        // from easing's Alpha and InvZoomX.
        yield return easing.Start(Shand.EasingPattern.CircularIn, 0.3f,
          () =>
          {
              icon.color = text.color = easing.Alpha();
              SkillText.localScale = easing.InvZoomX(1.0f, 1.0f);
          }
        );

        yield return new WaitForSeconds(1.0f);

        yield return easing.Start(Shand.EasingPattern.CircularIn, 0.5f,
          () =>
          {
              icon.color = text.color = easing.InvAlpha();
              SkillText.localScale = easing.ZoomXY(1.0f, 1.0f);
          }
        );


        SkillText.gameObject.SetActive(false);
    }

}
