/*
 * Drives the pre-battle confirmation panel: Setup fills the labels, the current trinary's deck
 * icons, an optional friend clan and the combined stats, then reports whether the deck may start.
 * It also starts one showEnemy coroutine that lazily loads a sprite per stage enemy through
 * setupEnemy and cycles through them with fades. newsprite and enemyList are parallel lists read
 * with the shared currentEnemyIndex. initialize stops the cycle and clears the sprites so the next
 * showEnemy reloads them. The start button fires OnStartBattle at most once per Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Shand;
using System.Collections.Generic;
using Belririx;
using Belririx.Masterdata.Battle;
using System.Linq;
using Util;
using System;
using Easing = Shand.Easing;

public class BattleStartCheck : MonoBehaviour
{
    public Transform[] MyClanList = new Transform[5];
    public GameObject KuranIcon;
    public Transform FriendClans;

    public Text LevelText;
    public Text ActCost;
    public Text BattleName;

    public Image FriendTrinary;
    public Text FriendTrinaryName;

    public Image EnemySprite;
    public Text EnemyName;

    public Transform[] EnemyAttribute;
    public Transform[] EnemyType;

    public Sprite[] TrinaryIcon = new Sprite[5];
    public Color[] TrinaryColor = new Color[5];

    /// <summary>
    /// Static, so every instance sees the same flag; it is true while setupEnemy is loading images
    /// and is reset by initialize when it stops the coroutine.
    /// </summary>
    public static bool isEnemyPicLoading = false;
    public Transform[] PartyName;
    public Transform PanelFriend;

    public System.Action OnStartBattle;
    public System.Action OnBack;

    private Coroutine showEnemyCo;
    /// <summary>
    /// Holds one sprite per entry of enemyList, in the same order, so the display loop can index
    /// both with currentEnemyIndex.
    /// </summary>
    private List<Sprite> newsprite = new List<Sprite>();

    private List<TaggedInt32<EnemyTag>> enemyList;
    private int currentEnemyIndex;

    /// <summary>
    /// Set by the start button and cleared only by Setup, blocking repeated start presses.
    /// </summary>
    bool isPush;

    void Start() {
        EnemySprite.color = Color.black;
        showEnemyCo = null;
    }

    void Update() {
    }

    /// <summary>
    /// Stops the enemy cycle so it does not keep running after the panel is destroyed.
    /// </summary>
    void OnDestroy() {
        if (showEnemyCo != null) {
            StopCoroutine(showEnemyCo);
            showEnemyCo = null;
        }
    }

    IEnumerator setupEnemy() {
        if (enemyList.Count == 0) {
            yield break;
        }

        isEnemyPicLoading = true;
        newsprite.Clear();
        for (int i = 0; i < enemyList.Count; i++) {
            TaggedInt32<EnemyTag> e = enemyList[i];
            Enemy enemy = Enemy.Get(e);
            var clan = Belririx.Masterdata.Clan.Clan.Get(TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(enemy.IconId));
            // Loads one image at a time; when no sprite arrives a transparent placeholder is added
            // instead, keeping sprite positions aligned with enemyList.
            yield return Belririx.KuranIcon.LoadClanImage(clan, (Sprite sprite) => {
                if (sprite != null) {
                    newsprite.Add(sprite);
                }
                else {
                    newsprite.Add(Resources.Load<Sprite>("Textures/Common/GlobalParts/alpha_null"));
                }
            });
        }
        isEnemyPicLoading = false;
    }

    IEnumerator showEnemy() {
        if (enemyList.Count == 0) {
            yield break;
        }
        // Loads sprites only on the first run after a clear, reusing the cached ones otherwise.
        if (newsprite.Count == 0) {
            yield return setupEnemy();
        }

        var easing = new Easing();
        EnemySprite.color = Color.black;
        bool firstFlag = true;

        while (true) {
            TaggedInt32<EnemyTag> e = enemyList[currentEnemyIndex];
            Enemy enemy = Enemy.Get(e);

            // Skips the fade-out for the first enemy since nothing is shown yet.
            if (!firstFlag) {
                // Fades from 1 to 0 over 0.1 seconds, applying the value to all four colour
                // channels so the image darkens and turns transparent together.
                easing.Start(EasingPattern.Linear, 0.1f, 1f, 0f);
                while (!easing.Ended) {
                    var newColor = easing.UpdateValue(Time.deltaTime);
                    EnemySprite.color = new Color(newColor, newColor, newColor, newColor);
                    yield return null;
                }
            }
            firstFlag = false;

            EnemySprite.color = Color.black;

            while (newsprite == null) {
                yield return null;
            }
            EnemySprite.sprite = newsprite[currentEnemyIndex];

            EnemyName.text = enemy.Name;
            // The last enemy listed for the battle is treated as the boss and shows the second
            // type marker.
            var isboss = currentEnemyIndex == enemyList.Count - 1;
            EnemyType[0].gameObject.SetActive(isboss == false);
            EnemyType[1].gameObject.SetActive(isboss);
            // Shows only the attribute marker at EmotionType minus 1, so EmotionType 2 lights
            // EnemyAttribute[1] and EmotionType 0 lights none.
            for(int attr=0;attr<4;++attr) {
                EnemyAttribute[attr].gameObject.SetActive(attr == (int)enemy.EmotionType - 1);
            }

            easing.Start(EasingPattern.Linear, 0.1f, 0f, 1f);
            while (!easing.Ended) {
                var newColor = easing.UpdateValue(Time.deltaTime);
                EnemySprite.color = new Color(newColor, newColor, newColor, newColor);
                yield return null;
            }
            EnemySprite.color = Color.white;

            yield return new WaitForSeconds(3f);

            // Wraps around: with three enemies, index 2 returns to 0, so the loop runs until the
            // coroutine is stopped.
            currentEnemyIndex = (currentEnemyIndex + 1) % enemyList.Count;
        }
    }

    /// <summary>
    /// Call before reusing the panel for another battle; clearing newsprite makes the next
    /// showEnemy load images afresh.
    /// </summary>
    public void initialize() {
        EnemySprite.color = Color.black;
        if (showEnemyCo != null) {
            StopCoroutine(showEnemyCo);
            showEnemyCo = null;
            isEnemyPicLoading = false;
        }
        newsprite.Clear();
    }

    /// <summary>
    /// Returns true only if the deck has at least four entries, passes the cost and duplicate
    /// checks, and the total clan count does not exceed the player's limit.
    /// </summary>
    public bool Setup(ClanDecks decks, Battle battle, Belririx.Api.Models.Friend.FriendPlayerObject friend, string battleName) {

        isPush = false;

        LevelText.text = string.Format("Lv.{0}", battle.Chapter);
        ActCost.text = string.Format("{0}", battle.Act);
        // Replaces ASCII spaces with full-width spaces in the battle name.
        BattleName.text = battleName.Replace(" ", "　");

        EnemySprite.color = Color.black;
        // Collects the enemy of each stage belonging to this battle, in stage order.
        enemyList = Stage.All().Where(s => s.Battle.Id == battle.Id).Select(s => s.Enemy.Id).ToList();

        currentEnemyIndex = 0;
        // Starts the cycle only when none is running.
        if (showEnemyCo == null) {
            showEnemyCo = StartCoroutine(showEnemy());
        }

        for (int i = 0; i < PartyName.Count(); i++) {
            (PartyName[i]).gameObject.SetActive(i == decks.CurrentDeckNumber);
        }

        // Hides all five slots; afterwards only the current trinary's slot is filled and shown.
        for (int i = 0; i < 5; i++) {
            MyClanList[i].gameObject.SetActive(false);
        }

        var spflag = false;
        var loopcount = 0;
        var trinaryIndex = (int)MyApplication.Instance.GetCurrentTrinaryIndex();

        // The trinary index picks the slot, its colour and its icon, so MyClanList, TrinaryColor
        // and TrinaryIcon must line up by index.
        var image = MyClanList[trinaryIndex].FindChild("Image_Face_Base").GetComponent<Image>();
        image.color = TrinaryColor[trinaryIndex];
        var image2 = MyClanList[trinaryIndex].FindChild("Image_Face_Base/Image").GetComponent<Image>();
        image2.sprite = TrinaryIcon[trinaryIndex];
        BaseScene.SetText(MyClanList[trinaryIndex].FindChild("Text_Name"), Entity.NameUtil.GetAlphabetFullName(trinaryIndex));

        MyClanList[trinaryIndex].gameObject.SetActive(true);

        var cic = MyClanList[trinaryIndex].FindChild("ClanList");
        // Clears icons left from an earlier Setup before adding new ones.
        BaseScene.DestroyAllChildlen(cic);
        var deckobjects = decks.GetDeck(trinaryIndex);
        for (int i = 0; i < 4; ++i) {
            // A deck with fewer than four entries sets spflag, which later makes Setup return
            // false.
            if (deckobjects.Count() <= i) {
                spflag = true;
                break;
            }
            var clan = decks.GetClan(deckobjects[i].PlayerClanUniqueId);
            if (clan != null) setClanIcon(cic, clan.Clan, trinaryIndex);
        }

        //NOTE 表示用 友人枠 追加
        if (friend != null) {
            // The friend's support clan is shown, or the friend's first clan when none is set; it
            // is appended after the deck icons.
            if (friend.SupportClan == null)
            {
                setClanIcon(cic, friend.Clans[0].Clan, trinaryIndex);
            }
            else
            {
                setClanIcon(cic, friend.SupportClan.Clan, trinaryIndex);
            }
        }

        // Stats are computed from the deck only; the friend clan added above is not passed in.
        var status = decks.CalculateTrinaryAndAllClanStatus(trinaryIndex);
        setClansStatus(MyClanList[trinaryIndex], status);
        loopcount++;
        
        // Each failed check returns early, after the panel has already been filled.
        if (decks.CostCheck(trinaryIndex, -1)) {
            return false;
        }
        if (decks.DoubleCheck()) {
            return false;
        }
        if (decks.GetClanList().Count() > MyApplication.Instance.ClanMaxCount) {
            return false;
        }
        return spflag == false;
    }

    void setClansStatus(Transform parent, BattleTrinaryStatus status) {
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_HP"), status.Hp.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_ATK"), status.Atk.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_DEF"), status.Def.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_HEAL"), status.Heal.ToString());
    }

    /// <summary>
    /// Creates a half-scale icon under parent, hides its name and passes the clan's affinity for
    /// this trinary as an int.
    /// </summary>
    void setClanIcon(Transform parent, Belririx.Masterdata.Clan.Clan clan, int trinaryIndex) {
        GameObject kuranicon = Instantiate(KuranIcon);
        kuranicon.transform.SetParent(parent);
        kuranicon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        kuranicon.transform.localPosition = Vector3.zero;
        Belririx.KuranIcon k = kuranicon.GetComponent<Belririx.KuranIcon>();
        k.ShowClanName = false;
        k.UpdateClan(clan, true, false, (int)clan.Affinity(trinaryIndex));
    }

    /// <summary>
    /// Ignores further presses until Setup runs again.
    /// </summary>
    public void OnStartBattleButton() {
        if (isPush == true)
        {
            return;
        }
        isPush = true;

        if (OnStartBattle != null) {
            OnStartBattle();
        }
    }

    public void OnBackButton() {
        if (OnBack != null) {
            OnBack();
        }
    }
}
