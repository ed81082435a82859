/*
 * Plays the battle cut-in shown when clans chain. Initialize instantiates the production prefab
 * under this object, wires three style objects (Chain, Stance, Pair) to its shared animator,
 * background and description images, and preloads their sprites and animator controllers, so it
 * must finish before ShowCutin runs. ShowCutin converts the bonus bits into attack, energy or heal
 * flags and lets the chosen style set its background, icons and number. It then loads one portrait
 * per clan and plays the animation until the animator's end callback clears isAnimate. Finally it
 * hides the production and starts the skill effects and the attack and energy overlays, which
 * hideEffects turns off three seconds later.
 */
using belririx;
using Belririx.Masterdata.Clan;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class ChainEffect : MonoBehaviour {

    /// <summary>
    /// Overlay turned on after the cut-in when the bonus includes attack, and turned off again by
    /// hideEffects.
    /// </summary>
    public GameObject ChainEffect_Attack;

    /// <summary>
    /// Overlay for energy; it appears one second after the attack overlay when both are present,
    /// otherwise at once.
    /// </summary>
    public GameObject ChainEffect_Energy;

    /// <summary>
    /// Each member is a separate bit, so a bonus may combine several with | and the code tests them
    /// with &amp;; the S and L members of one kind both map to the same ParamType.
    /// </summary>
    public enum ChainBonusType {
        AttackUpS = 1,
        AttackUpL = 4,
        EnergyUpS = 8,
        EnergyUpL = 32,
        HealUpS = 64,
        HealUpL = 256
    }

    /// <summary>
    /// Key of chainObjectDic that selects which style object builds the cut-in.
    /// </summary>
    public enum ChainStyle {
        Chain = 0,
        Pair = 1,
        Stance = 2
    }

    /// <summary>
    /// Bit flags reduced from ChainBonusType by convertParamType; Chain needs exactly one flag,
    /// Pair exactly two, and playChainEffect plays one skill effect per set flag.
    /// </summary>
    public enum ParamType {
        None = 0,
        Attack = 1 << 0,
        Energy = 1 << 1,
        Heal = 1 << 2,
    }

    public GameObject OrderChainEffect;

    /// <summary>
    /// Number of cut-in slots: setup looks up CutinPos1 to CutinPos4 and ShowCutin sizes its
    /// portrait array to it.
    /// </summary>
    private const int MaxChainCount = 4;

    private const string ChainAssetDir = "Battle/BattleProduction/Chain/";
    private const string ChainAnimationDir = "Battle/BattleProduction/Chain/Animation/";
    private const string ChainTextureDir = "Battle/BattleProduction/Chain/Textures/";
    /// <summary>
    /// {0} is the chain count; ChainObject.PreLoad loads only 3 and 4.
    /// </summary>
    private const string ChainNumberSpriteName = "chain_text_number{0}";
    private const string ChainIconSpriteName = "chain_icon_{0}";
    private const string EffectIconSpriteName = "icon_{0}";
    private const string ChainBackgroundSpriteName = "chain_bg_{0}";
    private const string PairBackgroundSpriteName = "pair_bg_{0}";

    private const string CutInObjectName = "CutinPos{0}/Mask";

    /// <summary>
    /// {0} is the clan id padded to four digits, so id 12 gives curan_0012.
    /// </summary>
    private const string CuranCutInPrefabPath = "Battle/BattleProduction/Chain/CuranCutin/curan_{0}";

    /// <summary>
    /// Description text texture per single bonus bit; Initialize loads each into
    /// descriptionSpriteDic and ShowCutin picks every entry whose bit is set in the bonus.
    /// </summary>
    private readonly Dictionary<ChainBonusType, string> DescriptionSpriteNameDic = new Dictionary<ChainBonusType, string>(new ChainBonusTypeComparer()) {
        { ChainBonusType.AttackUpS, "text_s_attack_up" },
        { ChainBonusType.AttackUpL, "text_l_attack_up" },
        { ChainBonusType.EnergyUpS, "text_s_energy_get" },
        { ChainBonusType.EnergyUpL, "text_l_energy_get" },
        { ChainBonusType.HealUpS, "text_s_heal" },
        { ChainBonusType.HealUpL, "text_l_heal" },
    };

    /// <summary>
    /// Replaced by Initialize with the instantiated production prefab; setup finds all child
    /// objects under it.
    /// </summary>
    public GameObject RootObject;
    /// <summary>
    /// Parent for each clan portrait; index 0 is CutinPos1.
    /// </summary>
    private Transform[] cutinTrans;
    private Dictionary<ChainBonusType, Sprite> descriptionSpriteDic;

    private Dictionary<ChainStyle, ChainBaseObject> chainObjectDic;

    private System.Action<string> playSeMethod;
    private SkillEffect skillEffect;

    /// <summary>
    /// Set when a cut-in starts and cleared only by the animator end callback; ShowCutin polls it
    /// each frame.
    /// </summary>
    private bool isAnimate;

    void Awake()
    {
    }

    /// <summary>
    /// Resolves the prefab's children by name. All three styles share one Animator and one
    /// background Image; Chain and Stance draw their description on the top panel only, while Pair
    /// uses the bottom panel first, then the top one. Every style and the root start hidden so
    /// nothing shows until ShowCutin activates them.
    /// </summary>
    private void setup()
    {
        var trans = RootObject.transform;
        var animator = RootObject.GetComponent<Animator>();
        var backgroundImage=trans.FindChild("BG").GetComponent<Image>();
        cutinTrans = new Transform[MaxChainCount];
        for(int i = 0; i < MaxChainCount; i++)
        {
            cutinTrans[i] = trans.FindChild(string.Format(CutInObjectName, i + 1));
        }

        var topImage = trans.FindChild("DescriptionBGTop").FindChild("Description").GetComponent<Image>();
        var bottomImage = trans.FindChild("DescriptionBGBottom").FindChild("Description").GetComponent<Image>();

        chainObjectDic = new Dictionary<ChainStyle, ChainBaseObject>(3, new ChainStyleComparer());
        chainObjectDic.Add(ChainStyle.Chain, new ChainObject(trans.FindChild("Chain"), animator, backgroundImage, new Image[] { topImage }));
        chainObjectDic.Add(ChainStyle.Stance, new StanceObject(trans.FindChild("Stance"), animator, backgroundImage, new Image[] { topImage }));
        chainObjectDic.Add(ChainStyle.Pair, new PairObject(trans.FindChild("Pair"), animator, backgroundImage, new Image[] { bottomImage, topImage }));
        foreach(var key in chainObjectDic.Keys)
        {
            chainObjectDic[key].SetActive(false);
        }

        RootObject.SetActive(false);
    }

    public IEnumerator Initialize(System.Action<string> playSeMethod, SkillEffect skillEffect, System.Action onEnd = null)
    {
        this.playSeMethod = playSeMethod;
        this.skillEffect = skillEffect;

        // Loads the prefab from Resources and parents it with worldPositionStays false so it keeps
        // its local layout under this object.
        RootObject = Object.Instantiate(Resources.Load<GameObject>(ChainAssetDir + "ChainProduction"));
        RootObject.transform.SetParent(this.transform, false);

        // setup reads RootObject, so it has to follow the instantiation.
        setup();

        descriptionSpriteDic = new Dictionary<ChainBonusType, Sprite>(DescriptionSpriteNameDic.Count, new ChainBonusTypeComparer());
        foreach(var key in DescriptionSpriteNameDic.Keys)
        {
            descriptionSpriteDic.Add(key, Resources.Load<Sprite>(ChainTextureDir + DescriptionSpriteNameDic[key]));
        }

        // PreLoads run one after another; onEnd is called only after all three have finished.
        foreach(var key in chainObjectDic.Keys)
        {
            yield return chainObjectDic[key].PreLoad();
        }
        if (onEnd != null)
        {
            onEnd();
        }
    }

    /// <summary>
    /// chainClanDataList gives one portrait per clan, in slot order; for the Chain style its count
    /// also picks the number sprite, so it must be 3 or 4 there. The coroutine returns after the
    /// overlays are started, not after they are hidden.
    /// </summary>
    public IEnumerator ShowCutin(List<ClanData> chainClanDataList, ChainStyle chainStyle, ChainBonusType bonusType)
    {
        isAnimate = true;

        ChainBaseObject chainObject = null;
        // An unknown style logs and ends the coroutine before anything is shown.
        if (!chainObjectDic.TryGetValue(chainStyle, out chainObject))
        {
            Debug.LogError("Unknown Chain Style.");
            yield break;
        }

        // Example: AttackUpL | EnergyUpS (4 | 8 = 12) gives Attack | Energy, which selects the
        // atk_egy background in the Pair style.
        var paramType = this.convertParamType(bonusType);
        chainObject.Setup(paramType);

        if(chainStyle == ChainStyle.Chain)
        {
            (chainObject as ChainObject).SetNumber(chainClanDataList.Count);
        }

        // Collects one description sprite per bonus bit present; bonus 12 yields the AttackUpL and
        // EnergyUpS texts. SetDescriptionSprites ignores sprites beyond the style's image count,
        // so Chain and Stance show only the first one enumerated.
        var descriptionSpriteList = new List<Sprite>();
        foreach(var key in descriptionSpriteDic.Keys)
        {
            if((key & bonusType) != 0)
            {
                descriptionSpriteList.Add(descriptionSpriteDic[key]);
            }
        }

        chainObject.SetDescriptionSprites(descriptionSpriteList.ToArray());

        var cutinObjects = new GameObject[MaxChainCount];
        var idx = 0;
        for(int i=0;i < chainClanDataList.Count; i++)
        {
            // A failed load logs and leaves the slot null, and the null check below then skips
            // setting its sprite.
            var curanId = chainClanDataList[i].Clan.Clan.Id.ToString().PadLeft(4, '0');
            yield return AssetLoader.DownloadOperation<GameObject>(string.Format(CuranCutInPrefabPath, curanId), (asset) =>
            {
                if(asset == null)
                {
                    UnityEngine.Debug.LogErrorFormat("Asset Load Failed. name={0}", string.Format(CuranCutInPrefabPath, curanId));
                }
                else
                {
                    // Instantiated under the i-th cut-in slot, keeping its local layout.
                    cutinObjects[idx] = GameObject.Instantiate(asset, cutinTrans[i], false) as GameObject;
                }

            });
            if (cutinObjects[idx] != null)
            {
                // The portrait's first child Image takes the clan's button sprite.
                cutinObjects[idx].GetComponentInChildren<Image>().sprite = chainClanDataList[i].ClanButton.ClanImageSprite;
            }

            idx++;
        }

        chainObject.SetActive(true);
        RootObject.SetActive(true);
        // The end callback only clears isAnimate; the loop below turns that into the end of the
        // wait.
        chainObject.SetAnimatorEndAction(() => { isAnimate = false; });
        playSeMethod.Invoke("stance_cutin");

        while (isAnimate)
        {
            yield return null;
        }

        // After a 0.1 s pause the production is hidden, and the skill effects start in parallel
        // while this coroutine waits 0.5 s before destroying the portraits.
        yield return new WaitForSeconds(0.1f);
        RootObject.SetActive(false);
        chainObject.SetActive(false);

        this.StartCoroutine(playChainEffect(paramType));
        yield return new WaitForSeconds(0.5f);

        // Runs over all four slots, not only the filled ones.
        for(idx = 0; idx < cutinObjects.Length; idx++)
        {
            Destroy(cutinObjects[idx]);
        }

        if ((paramType & ChainEffect.ParamType.Attack) != 0)
        {
            ChainEffect_Attack.SetActive(true);
        }

        // With both attack and energy, the energy overlay appears one second after the attack one.
        if ((paramType & ChainEffect.ParamType.Energy) != 0)
        {
            if ((paramType & ChainEffect.ParamType.Attack) != 0)
            {
                yield return new WaitForSeconds(1.0f);
            }
            ChainEffect_Energy.SetActive(true);
        }

        // Started without waiting, so ShowCutin returns while the overlays are still on screen.
        this.StartCoroutine(hideEffects(paramType));

    }

    /// <summary>
    /// Hides whichever overlays paramType turned on, three seconds after being started; heal has no
    /// overlay, so it is not checked here.
    /// </summary>
    private IEnumerator hideEffects(ParamType paramType)
    {
        yield return new WaitForSeconds(3f);
        if((paramType & ChainEffect.ParamType.Energy) != 0)
        {
            ChainEffect_Energy.SetActive(false);
        }
        if ((paramType & ChainEffect.ParamType.Attack) != 0)
        {
            ChainEffect_Attack.SetActive(false);
        }
        yield break;
    }

    /// <summary>
    /// Plays the skill effect for each set flag on all targets, one after another, in the order
    /// attack, energy, heal.
    /// </summary>
    private IEnumerator playChainEffect(ParamType paramType)
    {
        if ((paramType & ChainEffect.ParamType.Attack) != 0)
        {
            yield return skillEffect.PlaySkillEffectSimple(SkillKind.EffectAtk, SkillTarget.All);
        }
        if ((paramType & ChainEffect.ParamType.Energy) != 0)
        {
            yield return skillEffect.PlaySkillEffectSimple(SkillKind.EffectEnergy, SkillTarget.All);
        }
        if ((paramType & ChainEffect.ParamType.Heal) != 0)
        {
            yield return skillEffect.PlaySkillEffectSimple(SkillKind.Heal, SkillTarget.All);
        }
    }

    /// <summary>
    /// ORs in one ParamType flag for each kind whose S or L bit is set, so both sizes of a kind
    /// give the same flag; a bonus with none of the six bits gives None.
    /// </summary>
    public ParamType convertParamType(ChainBonusType bonusType)
    {
        ParamType paramType = ChainEffect.ParamType.None;
        if((bonusType & ChainEffect.ChainBonusType.AttackUpL) != 0
            || (bonusType & ChainEffect.ChainBonusType.AttackUpS) != 0)
        {
            paramType |= ChainEffect.ParamType.Attack;
        }
        if ((bonusType & ChainEffect.ChainBonusType.EnergyUpL) != 0
            || (bonusType & ChainEffect.ChainBonusType.EnergyUpS) != 0)
        {
            paramType |= ChainEffect.ParamType.Energy;
        }
        if ((bonusType & ChainEffect.ChainBonusType.HealUpL) != 0
            || (bonusType & ChainEffect.ChainBonusType.HealUpS) != 0)
        {
            paramType |= ChainEffect.ParamType.Heal;
        }

        return paramType;
    }

    /// <summary>
    /// Compares styles by value and hashes them to their underlying int; chainObjectDic uses it.
    /// </summary>
    private struct ChainStyleComparer : IEqualityComparer<ChainStyle>
    {
        public bool Equals(ChainStyle x, ChainStyle y)
        {
            return x == y;
        }

        public int GetHashCode(ChainStyle obj)
        {
            return (int)obj;
        }
    }

    /// <summary>
    /// Same value comparison for bonus types, used by both description dictionaries.
    /// </summary>
    private struct ChainBonusTypeComparer : IEqualityComparer<ChainBonusType>
    {
        public bool Equals(ChainBonusType x, ChainBonusType y)
        {
            return x == y;
        }

        public int GetHashCode(ChainBonusType obj)
        {
            return (int)obj;
        }
    }

    /// <summary>
    /// Same value comparison for ParamType keys, including combined values such as Attack|Energy.
    /// </summary>
    private struct ParamTypeComparer : IEqualityComparer<ParamType>
    {
        public bool Equals(ParamType x, ParamType y)
        {
            return x == y;
        }

        public int GetHashCode(ParamType obj)
        {
            return (int)obj;
        }
    }

    /// <summary>
    /// Base of the three styles. Every instance holds the same Animator, background Image and
    /// description panels from setup, so the Setup of the style in use decides what they show.
    /// </summary>
    private abstract class ChainBaseObject
    {
        private GameObject root;
        private Image backgroundImage;

        private Animator animator;
        /// <summary>
        /// Filled by each subclass's PreLoad and put on the shared Animator by Setup, so PreLoad
        /// must run before Setup.
        /// </summary>
        protected RuntimeAnimatorController animatorController;

        private Image[] descriptionImages;

        public ChainBaseObject(GameObject root, Animator animator, Image backgroundImage, params Image[] descriptionImages)
        {
            this.root = root;
            this.animator = animator;
            this.backgroundImage = backgroundImage;
            this.descriptionImages = descriptionImages;
        }

        public abstract IEnumerator PreLoad();

        /// <summary>
        /// Toggles this style's root and the parent panel of each description image, so hiding
        /// Chain also hides the top panel that Pair uses.
        /// </summary>
        public void SetActive(bool isActive)
        {
            this.root.SetActive(isActive);
            for(int i = 0; i < descriptionImages.Length; i++)
            {
                descriptionImages[i].transform.parent.gameObject.SetActive(isActive);
            }
        }

        protected void setBackground(Sprite sprite)
        {
            backgroundImage.sprite = sprite;
        }

        /// <summary>
        /// Swaps the shared Animator to this style's controller; subclasses call it first and then
        /// set their sprites.
        /// </summary>
        public virtual void Setup(ChainEffect.ParamType paramType)
        {
            animator.runtimeAnimatorController = animatorController;
        }

        /// <summary>
        /// GetBehaviour reads the controller currently on the Animator, so Setup must come first
        /// for the callback to attach to this style's animation.
        /// </summary>
        public void SetAnimatorEndAction(System.Action action)
        {
            animator.GetBehaviour<AnimationEndSender>().OnEnd += action;
        }

        /// <summary>
        /// Fills images in order, up to the shorter of the two arrays; with Pair's two images and a
        /// single sprite, only the bottom image changes and the top one keeps its previous sprite.
        /// </summary>
        public void SetDescriptionSprites(params Sprite[] sprites)
        {
            for (int i = 0; i < descriptionImages.Length; i++)
            {
                if (i >= sprites.Length)
                {
                    break;
                }
                descriptionImages[i].sprite = sprites[i];
                descriptionImages[i].SetNativeSize();
            }
        }
    }

    private partial class ChainObject : ChainBaseObject
    {
        /// <summary>
        /// Name part per single flag for the chain background and icon textures.
        /// </summary>
        private readonly Dictionary<ParamType, string> SpriteNameDic = new Dictionary<ParamType, string>(3, new ParamTypeComparer())
        {
            { ParamType.Attack, "attack" },
            { ParamType.Energy, "energy" },
            { ParamType.Heal, "heal" },
        };

        private Image numberImage;

        private Image chainIconImage;
        private Dictionary<ParamType, Sprite> backgroundSpriteDic;
        private Dictionary<ParamType, Sprite> chainIconSpriteDic;
        /// <summary>
        /// Keyed by chain count; only 3 and 4 are loaded.
        /// </summary>
        private Dictionary<int, Sprite> numberSpriteDic;

        public ChainObject(Transform root, Animator animator, Image backgroundImage, params Image[] descriptionImages) :
            base(root.gameObject, animator, backgroundImage, descriptionImages)
        {
            numberImage = root.FindChild("Number").GetComponent<Image>();
            chainIconImage = root.FindChild("ChainIcon").GetComponent<Image>();
        }

        /// <summary>
        /// Loads the controller and one background and one icon sprite per flag, yields a frame,
        /// then loads the number sprites for counts 3 and 4.
        /// </summary>
        public override IEnumerator PreLoad()
        {
            Sprite assetS = new Sprite();
            RuntimeAnimatorController assetR = new RuntimeAnimatorController();

            animatorController = Resources.Load<RuntimeAnimatorController>(ChainAnimationDir + "Chain/Chain");

            backgroundSpriteDic = new Dictionary<ParamType, Sprite>(SpriteNameDic.Count, new ParamTypeComparer());
            chainIconSpriteDic = new Dictionary<ParamType, Sprite>(SpriteNameDic.Count, new ParamTypeComparer());
            foreach (var key in SpriteNameDic.Keys)
            {
                backgroundSpriteDic.Add(key, Resources.Load<Sprite>(ChainTextureDir + string.Format(ChainBackgroundSpriteName, SpriteNameDic[key])));
                chainIconSpriteDic.Add(key, Resources.Load<Sprite>(ChainTextureDir + string.Format(ChainIconSpriteName, SpriteNameDic[key])));
            }

            yield return null;

            numberSpriteDic = new Dictionary<int, Sprite>(2);
            foreach(var num in new int[] { 3, 4 })
            {
                numberSpriteDic.Add(num, Resources.Load<Sprite>(ChainTextureDir + string.Format(ChainNumberSpriteName, num)));
            }

            yield return null;
        }

        /// <summary>
        /// Both dictionaries are keyed by single flags, so paramType must be exactly Attack, Energy
        /// or Heal; any other value has no entry, and the indexer throws KeyNotFoundException.
        /// </summary>
        public override void Setup(ParamType paramType)
        {
            base.Setup(paramType);
            this.setBackground(backgroundSpriteDic[paramType]);
            chainIconImage.sprite = chainIconSpriteDic[paramType];
        }

        /// <summary>
        /// num is the number of chained clans; keys other than 3 and 4 are absent.
        /// </summary>
        public void SetNumber(int num)
        {
            numberImage.sprite = numberSpriteDic[num];
        }
    }

    private class StanceObject : ChainBaseObject
    {
        private Sprite backgroundSprite;

        public StanceObject(Transform root, Animator animator, Image backgroundImage, params Image[] descriptionImages) :
            base(root.gameObject, animator, backgroundImage, descriptionImages)
        {

        }

        /// <summary>
        /// Stance uses one fixed background whatever the bonus.
        /// </summary>
        public override IEnumerator PreLoad()
        {
            animatorController = Resources.Load<RuntimeAnimatorController>(ChainAnimationDir + "Stance/Stance");
            backgroundSprite = Resources.Load<Sprite>(ChainTextureDir + "stance_bg");
            yield return null;
        }

        /// <summary>
        /// paramType reaches only the base call, so every bonus shows the same background.
        /// </summary>
        public override void Setup(ParamType paramType)
        {
            base.Setup(paramType);

            setBackground(backgroundSprite);
        }
    }

    private partial class PairObject : ChainBaseObject
    {
        /// <summary>
        /// Single-flag names for the effect icons that PreLoad combines into pairs.
        /// </summary>
        private readonly Dictionary<ParamType, string> EffectIconSpriteNameDic = new Dictionary<ParamType, string>(2, new ParamTypeComparer())
        {
            { ParamType.Attack, "attack" },
            { ParamType.Energy, "energy" },
            { ParamType.Heal, "heal" },
        };

        /// <summary>
        /// Pair backgrounds are keyed by two-flag combinations; for example, Attack|Energy (value
        /// 3) maps to pair_bg_atk_egy.
        /// </summary>
        private readonly Dictionary<ParamType, string> BackgroundSpriteNameDic = new Dictionary<ParamType, string>(3, new ParamTypeComparer())
        {
            { (ParamType.Attack|ParamType.Energy), "atk_egy" },
            { (ParamType.Attack|ParamType.Heal), "atk_heal" },
            { (ParamType.Energy|ParamType.Heal), "egy_heal" },
        };

        private Image iconLeftImage;
        private Image iconRightImage;

        private Dictionary<ParamType, Sprite> backgroundSpriteDic;
        private Dictionary<ParamType, Sprite[]> effectIconSpriteDic;

        public PairObject(Transform root, Animator animator, Image backgroundImage, params Image[] descriptionImages) :
            base(root.gameObject, animator, backgroundImage, descriptionImages)
        {
            iconLeftImage = root.FindChild("IconLeft").GetComponent<Image>();
            iconRightImage = root.FindChild("IconRight").GetComponent<Image>();
        }

        /// <summary>
        /// Loads the backgrounds for the three pairs, then builds each pair's icon array from the
        /// single-flag icons, with the lower flag on the left.
        /// </summary>
        public override IEnumerator PreLoad()
        {
            animatorController = Resources.Load<RuntimeAnimatorController>(ChainAnimationDir + "Pair/Pair");

            backgroundSpriteDic = new Dictionary<ParamType, Sprite>(BackgroundSpriteNameDic.Count, new ParamTypeComparer());
            foreach(var key in BackgroundSpriteNameDic.Keys)
            {
                backgroundSpriteDic.Add(key, Resources.Load<Sprite>(ChainTextureDir + string.Format(PairBackgroundSpriteName, BackgroundSpriteNameDic[key])));
            }

            yield return null;

            var effectIconDic = new Dictionary<ParamType, Sprite>(EffectIconSpriteNameDic.Count, new ParamTypeComparer());
            foreach(var key in EffectIconSpriteNameDic.Keys)
            {
                effectIconDic.Add(key, Resources.Load<Sprite>(ChainTextureDir + string.Format(EffectIconSpriteName, EffectIconSpriteNameDic[key])));
            }

            effectIconSpriteDic = new Dictionary<ParamType, Sprite[]>(new ParamTypeComparer())
            {
                { (ParamType.Attack|ParamType.Energy), new Sprite[] { effectIconDic[ParamType.Attack], effectIconDic[ParamType.Energy] } },
                { (ParamType.Attack|ParamType.Heal), new Sprite[] { effectIconDic[ParamType.Attack], effectIconDic[ParamType.Heal] } },
                { (ParamType.Energy|ParamType.Heal), new Sprite[] { effectIconDic[ParamType.Energy], effectIconDic[ParamType.Heal] } },
            };
        }

        /// <summary>
        /// The background indexer needs paramType to be one of the three two-flag keys; the icon
        /// lookup uses TryGetValue and leaves the icons unchanged when nothing matches.
        /// </summary>
        public override void Setup(ParamType paramType)
        {
            base.Setup(paramType);
            setBackground(backgroundSpriteDic[paramType]);

            Sprite[] sprite = null;
            if (effectIconSpriteDic.TryGetValue(paramType, out sprite))
            {
                iconLeftImage.sprite = sprite[0];
                iconRightImage.sprite = sprite[1];
            }
        }
    }
}
