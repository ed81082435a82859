/*
 * Drives a clan deck formation screen. OnStart resolves the current trinary index, takes the
 * shared clanDecks object from the host's delegates, wires the buttons and the hardware back
 * button, and registers tutorial hooks. Auto formation runs in three steps.
 * OnClickAutoFormationButton opens the kind dialog and snapshots the current four clans.
 * OnClickAutoFormationButton(kind) then calls UpdateClanBars, which uses GetClan to rank free
 * clans, removes duplicate ids from the first four and fits them to the trinary's cost limit
 * before ShowDialog asks for confirmation. Deck paging changes CurrentDeckNumber through
 * setCurrentDeckNumber with a slide animation. The hard-button handler is stashed when a layer
 * opens and restored with BaseScene.prevHardButton when it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CommonWindow
{
    public class ClanDeckWindow : UI.Window
    {
        /// <summary>
        /// Chooses the ranking GetClan applies to free clans; the completion message in ShowDialog
        /// looks up its label in autoKindDict.
        /// </summary>
        private enum AutoFormationKind
        {
            Balance,
            Damage,
            AllOutAtack,
            Chain,
            Chemistry
        }
        public enum Trinaries
        {
            Tsubame,
            Ayami,
            Gabriella,
            Miyabi,
            Kagura
        }
        public Action<Action> OnSaveDeck; //オーク時にDB保存を行うためのアクション
        public Action OnOkButton; //最後に呼ばれるアクション
        /// <summary>
        /// Supplies the deck arrows, the deck number text and the auto formation button; it is
        /// fetched in OnStart before setDeckNumberButton, which needs it.
        /// </summary>
        private ClanMenuSetting setting;
        /// <summary>
        /// Index of the trinary being edited. It is read again from GetCurrentTrinary, or from
        /// MyApplication when that delegate is null, before each auto formation and deck scroll, so
        /// it follows changes made by the host.
        /// </summary>
        private int currentTrinary;
        public Belririx.ClanDecks clanDecks; //クランデッキ
        private bool isTutorial; //チュートリアル中かどうか
        public Func<string[]> GetTnames = null;

        public Action<bool> ControlMainMenuVisible = null; //メインメニューの表示制御
        public Action<int> OnTrinaryChanged = null; //トリナリーが変更されたとき
        public Action<int> ChangeDisplayKind = null; //0=メインメニュー 1=デッキ編成メニュー
        public Action<int, Action, int> DrawClanList = null; //第一引数にトリナリー、第二引数にコールバック
        public System.Func<int> GetCurrentTrinary = null;
        public Action ListUpdate = null;
        public Action<Belririx.ClanDecks> SetClanDeck = null;
        public System.Action<List<Belririx.Api.Models.Clan.ClanObject>> UpdateClanBar = null;
        public System.Func<Belririx.ClanDecks> GetClanDeck = null; //クランデッキ
        /// <summary>
        /// Keeps a second auto formation from starting while one is pending.
        /// OnClickAutoFormationButton(kind) clears it, and the notice dialogs, ShowDialog's Yes and
        /// No handlers and OnOk set it back.
        /// </summary>
        bool isControl = true;

        public System.Action deckBackButton = null;

        private AutoFormationKind autoKind;
        /// <summary>
        /// Labels for each kind, put into the completion message after a confirmed formation has
        /// been saved.
        /// </summary>
        private Dictionary<AutoFormationKind, string> autoKindDict = new Dictionary<AutoFormationKind, string>
        {
            {AutoFormationKind.Balance, "ほどよいバランス"},
            {AutoFormationKind.Damage, "ダメ―ジ重視"},
            {AutoFormationKind.AllOutAtack, "フルボッコ狙い"},
            {AutoFormationKind.Chain, "チェインしっかり"},
            {AutoFormationKind.Chemistry, "相性バッチリ"},
        };

        /// <summary>
        /// Reported by tutorialReady. They are set in OnStart, at the end of opening the auto
        /// dialog, and after the tutorial save in UpdateClanBars.
        /// </summary>
        private bool curanDeckButtonReady01;
        private bool curanDeckButtonReady02;
        private bool curanDeckButtonReady03;

        public override string GetWindowName() { return "Curan/CuranFormationMenuCanvas2"; }
        /// <summary>
        /// Found and cached on first use in OnClickAutoFormationButton; the dialog handlers assume
        /// it is already set.
        /// </summary>
        private Transform autoDialog;
        /// <summary>
        /// Indexed by trinary index; each entry's Cid is what ties deck entries to the current
        /// trinary's character.
        /// </summary>
        private Belririx.Masterdata.Character.Character[] chars = Belririx.Masterdata.Character.Character.All();
        private List<Belririx.Api.Models.Clan.ClanObject> clans = new List<Belririx.Api.Models.Clan.ClanObject>();
        /// <summary>
        /// Snapshot of the four clans in the current deck when the auto dialog opens. It is passed
        /// to ShowDialog so that a No answer can put the bars back.
        /// </summary>
        private List<Belririx.Api.Models.Clan.ClanObject> oldClans = new List<Belririx.Api.Models.Clan.ClanObject>();

        private bool isFirstDeck = true;

        /// <summary>
        /// Cleared when a deck arrow is pressed and set again only at the end of ScrollClanPanel,
        /// so arrow presses during the slide are dropped.
        /// </summary>
        private bool isDeckChange = true;

        protected override void OnStart()
        {
            // 現在のトリナリー
            if (GetCurrentTrinary != null)
            {
                currentTrinary = GetCurrentTrinary();
            }
            else
            {
                currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
            }

            // Switches the host to the formation layout (1); OnClose switches it back with 0.
            if (ChangeDisplayKind != null)
            {
                ChangeDisplayKind(1);
            }

            if (OnTrinaryChanged != null)
            {
                OnTrinaryChanged(currentTrinary);
            }

            // setting and clanDecks must both be ready before setDeckNumberButton reads
            // CurrentDeckNumber and the deck buttons. When GetClanDeck is null, the publicly
            // assigned clanDecks is used as it stands.
            setting = GetWindowComponent<ClanMenuSetting>();
            if (GetClanDeck != null)
            {
                clanDecks = GetClanDeck();
            }

            setDeckNumberButton();

            // Saves the host's hard-button handler so that OnClose can restore it with
            // prevHardButton after this window's OnOk handler has been in place.
            BaseScene.StashHardButton();

            SetButtonEvent("TopBar/Panel/BackButton", () => OnOk(), false);
            BaseScene.HardButtonDefaultAction = false; //本来のハードボタンアクションを無効化
            BaseScene.HardButtonAction = () => OnOk();
            SetButtonEvent("AutoFormationButton", () => OnClickAutoFormationButton(), false);

            //自動編成の種類
            SetButtonEvent("AutoFormationDialog/PANEL_Auto1", () => OnClickAutoFormationButton(AutoFormationKind.Balance), false);
            SetButtonEvent("AutoFormationDialog/PANEL_Auto2", () => OnClickAutoFormationButton(AutoFormationKind.Damage), false);
            SetButtonEvent("AutoFormationDialog/PANEL_Auto3", () => OnClickAutoFormationButton(AutoFormationKind.AllOutAtack), false);
            SetButtonEvent("AutoFormationDialog/PANEL_Auto4", () => OnClickAutoFormationButton(AutoFormationKind.Chain), false);
            SetButtonEvent("AutoFormationDialog/PANEL_Auto5", () => OnClickAutoFormationButton(AutoFormationKind.Chemistry), false);

            // Tutorial steps ask tutorialReady whether they may run and call
            // tutorialFinishCallback with their step name.
            SetTutorialFinishCallback(tutorialFinishCallback);
            SetIsReadyToTutorial(tutorialReady);

            curanDeckButtonReady01 = true;

            // CheckSpecialBattleEvent toggles EventSkill from a server-time callback.
            // UpdateTrinaryStatus only writes the bonus text if EventSkill is already active when
            // it runs, and it runs again after every deck switch.
            CheckSpecialBattleEvent();
            StartCoroutine(setupButtons());
            UpdateTrinaryStatus();
        }

        /// <summary>
        /// Polls once per frame until clanDecks reports Initialized, then enables the auto
        /// formation button; until then the button keeps whatever state it had.
        /// </summary>
        IEnumerator setupButtons()
        {
            while (!clanDecks.Initialized) yield return null;

            setting.AutoFormationButton.interactable = true;
        }

        /// <summary>
        /// For the three listed tutorial steps, returns 2 once the matching curanDeckButtonReady
        /// flag is set and 0 before that; any other step name gets 1.
        /// </summary>
        int tutorialReady(string tutorial)
        {
            switch (tutorial)
            {
                case "TutorialCuran12B": return curanDeckButtonReady01 ? 2 : 0;
                case "TutorialCuran12C": return curanDeckButtonReady02 ? 2 : 0;
                case "TutorialCuran12E": return curanDeckButtonReady03 ? 2 : 0;
            }

            return 1;
        }

        void tutorialFinishCallback(string tutorial)
        {
            switch (tutorial)
            {
                // Opens the kind dialog past the tutorial lock and turns on tutorial mode, so
                // UpdateClanBars later saves without asking for confirmation.
                case "TutorialCuran12B":
                    {
                        OnClickAutoFormationButton(isTutorialLock: false);
                        isTutorial = true;
                        break;
                    }
                case "TutorialCuran12C":
                    {
                        // Runs a Balance formation directly, also past the tutorial lock.
                        OnClickAutoFormationButton(AutoFormationKind.Balance, isTutorialLock: false);
                        break;
                    }
                case "TutorialCuran12E":
                    {
                        // Stores tutorial flag 9, closes through OnOk past its lock and leaves
                        // tutorial mode.
                        MyApplication.Instance.SetTutorialFlag(9);
                        OnOk(false);
                        isTutorial = false;
                        break;
                    }
            }
        }

        public void OnClickAutoFormationButton(bool isTutorialLock = true)
        {
            int now = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
            // While the tutorial flag is below 10, calls with the default isTutorialLock are
            // ignored; only the tutorial callback passes false.
            if (now < 10)
            {
                if (isTutorialLock)
                {
                    return;
                }
            }
            PlaySeTag("AutoFormation");
            if (autoDialog == null)
            {
                autoDialog = GetPanel("Panel").FindChild("AutoFormationDialog");
            }
            autoDialog.gameObject.SetActive(true);
            GetPanel("Panel").Find("DTapInfo").gameObject.SetActive(false);

            // Re-reads the trinary so that the snapshot below matches the deck the host currently
            // shows.
            if (GetCurrentTrinary != null)
            {
                currentTrinary = GetCurrentTrinary();
            }
            else
            {
                currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
            }

            //トリナリのバックアップ
            var backupDeck = clanDecks.GetDecks().Where(d => d.DeckNumber == clanDecks.CurrentDeckNumber && d.Character.Cid == chars[currentTrinary].Cid).ToArray();


            // backupDeck holds the current trinary's entries for the current deck number. oldClans
            // is emptied here and then refilled from backupDeck's first four entries. Each entry
            // is resolved to a ClanObject by unique id, or to null when no clan in the list
            // matches.
            int n = oldClans.Count();
            for (int i = 0; i < n; ++i)
            {
                oldClans.Remove(oldClans[0]);
            }

            //4体にするぞ
            for (int j = 0; j < 4; ++j)
            {
                // Entries are taken in the order GetDecks yields them, so oldClans keeps that slot
                // order.
                oldClans.Add(clanDecks.GetClanList().FirstOrDefault(clan => clan.UniqueId == backupDeck[j].PlayerClanUniqueId));
            }

            var dialogClose = GetPanel("Panel").FindChild("AutoFormationDialog/Button_CLOSE").GetComponent<Button>();
            // This method runs on every open, including the reopen after a No in ShowDialog.
            // Clearing the listeners keeps the close button at a single handler.
            dialogClose.onClick.RemoveAllListeners();

            // Stashes the window's OnOk hard-button handler; backButton restores it with
            // prevHardButton when the dialog is dismissed.
            BaseScene.StashHardButton();
            Action backButton = () =>
            {
                PlaySeTag("Cancel");
                BaseScene.prevHardButton();
                autoDialog.gameObject.SetActive(false);
                GetPanel("Panel").Find("DTapInfo").gameObject.SetActive(true);
            };
            dialogClose.onClick.AddListener(() => backButton());
            BaseScene.HardButtonAction = () => backButton();

            curanDeckButtonReady02 = true;
        }

        List<Belririx.Api.Models.Clan.ClanObject> GetClan(AutoFormationKind kind, int clancost)
        {
            var cost = MyApplication.Instance.GetClanCost(currentTrinary);

            // Only clans that IsFreeClan accepts for the current trinary are candidates. With
            // none, no sorting happens, and the empty result sends UpdateClanBars to its notice
            // dialog.
            var freeclans = clanDecks.GetClanList()
                .Where(x => clanDecks.IsFreeClan(x, currentTrinary));

            if (freeclans.Count() > 0)
            {
                switch (kind)
                {
                    case AutoFormationKind.Balance:
                        {
                            // Each key is a plain weighted sum in long arithmetic. For example,
                            // ATK 300, HP 500, EN 4, rarity 5 and id 123 give 800*100000 + 40000 +
                            // 5000 + 123 = 80045123. A lower term only breaks ties while it stays
                            // below the next multiplier's step: EN 10 weighs as much as one point
                            // of ATK+HP.
                            freeclans = freeclans.OrderByDescending(c =>
                            (c.Attack + c.Hp) * 100000L + // ・ATK + HP
                            c.Energy * 10000L +          // ・EN
                            c.Clan.Rarity * 1000L +          // ・レアリティ
                            c.Clan.Id.Get()
                            );
                            break;
                        }
                    case AutoFormationKind.Damage:
                        {
                            // Damage ranks by ATK first, then HP, EN, rarity and id, each scaled
                            // by its own power of ten.
                            freeclans = freeclans.OrderByDescending(c =>
                            c.Attack * 1000000000L + // ・ATK
                            c.Hp * 1000000L +      // ・HP
                            c.Energy * 10000L +    // ・EN
                            c.Clan.Rarity * 1000L +    // ・レアリティ
                            c.Clan.Id.Get()
                            );
                            break;
                        }
                    case AutoFormationKind.AllOutAtack:
                        {
                            // EN leads, then ATK and HP; with EN 3 and ATK 250, the first two
                            // terms give 30000000000 + 2500000000.
                            freeclans = freeclans.OrderByDescending(c =>
                            c.Energy * 10000000000L + // ・EN
                            c.Attack * 10000000L + // ・ATK
                            c.Hp * 10000L +      // ・HP
                            c.Clan.Rarity * 1000L +    // ・レアリティ
                            c.Clan.Id.Get()
                            );
                            break;
                        }
                    case AutoFormationKind.Chain:
                        {
                            // Splits the candidates on whether either skill is StanceChange. Those
                            // clans go first and the rest follow. When no StanceChange clan
                            // exists, the whole list gets the Balance ordering instead.
                            var noChanges = freeclans.Where(y => y.Clan.ActiveSkill.Kind == Belririx.Masterdata.Clan.SkillKind.StanceChange || y.Clan.PassiveSkill.Kind == Belririx.Masterdata.Clan.SkillKind.StanceChange);
                            var nomalChangges = freeclans.Where(y => y.Clan.ActiveSkill.Kind != Belririx.Masterdata.Clan.SkillKind.StanceChange && !(y.Clan.PassiveSkill.Kind == Belririx.Masterdata.Clan.SkillKind.StanceChange));
                            if (noChanges.Count() == 0)
                            {
                                freeclans = freeclans.OrderByDescending(c =>
                                (c.Attack + c.Hp) * 100000L + // ・ATK + HP
                                c.Energy * 10000L +      // ・EN
                                c.Clan.Rarity * 1000L +      // ・レアリティ
                                c.Clan.Id.Get()
                                );
                            }
                            else
                            {
                                noChanges = noChanges.OrderByDescending(
                                    c =>
                                    (c.Attack + c.Hp) * 1000000L + // ・ATK + HP
                                    c.Energy * 10000L +      // ・EN
                                    c.Clan.Rarity * 1000L +      // ・レアリティ
                                    c.Clan.Id.Get()
                                );
                                nomalChangges = nomalChangges.OrderByDescending(
                                    c =>
                                    (c.Attack + c.Hp) * 1000000L + // ・ATK + HP
                                    c.Energy * 10000L +      // ・EN
                                    c.Clan.Rarity * 1000L +      // ・レアリティ
                                    c.Clan.Id.Get()
                                );

                                // MakeConnectionList sorts each group again with the same ATK+HP
                                // key and joins them with the StanceChange group in front.
                                freeclans = MakeConnectionList(noChanges.ToList(), nomalChangges.ToList());

                            }
                            break;
                        }
                    case AutoFormationKind.Chemistry:
                        {
                            // Ranks by the clan's Affinity for the current trinary: positive
                            // first, then zero, then negative, each group ordered by ATK+HP. If no
                            // clan is positive, the list starts with the zero group.
                            var attri = freeclans.Where(x => x.Clan.Affinity(currentTrinary) > 0);
                            var merti = freeclans.Where(x => x.Clan.Affinity(currentTrinary) == 0);
                            var demeri = freeclans.Where(x => x.Clan.Affinity(currentTrinary) < 0);
                            if (attri.Count() == 0)
                            {
                                freeclans = MakeConnectionList(merti.ToList(), demeri.ToList());
                            }
                            else
                            {
                                freeclans = MakeConnectionList(attri.ToList(), merti.ToList(), demeri.ToList());
                            }
                            break;
                        }
                }
            }

            // Makes the first four positions hold distinct clan ids. A duplicate at position cnt
            // is swapped with the first clan from index 4 on whose id differs from positions
            // 0..cnt. Example: ids 7,7,9,3,5 become 7,5,9,3,7.
            List<int> sameClan = new List<int>();
            List<Belririx.Api.Models.Clan.ClanObject> arrayClan = freeclans.ToList();
            for (int cnt = 0; cnt < arrayClan.Count(); ++cnt)
            {
                if (4 == cnt)
                {
                    break;
                }

                if (sameClan.Contains(arrayClan[cnt].Clan.Id.Get()))
                {
                    bool isSwap = false;
                    for (int cnt2 = 4; cnt2 < arrayClan.Count(); ++cnt2)
                    {
                        bool isTrue = true;
                        // Checks the candidate against positions 0 through cnt; position cnt holds
                        // the duplicate itself, so including it changes nothing.
                        for (int cnt3 = 0; cnt3 <= cnt; ++cnt3)
                        {
                            if (arrayClan[cnt2].Clan.Id == arrayClan[cnt3].Clan.Id)
                            {
                                isTrue = false;
                                break;
                            }
                        }

                        if (isTrue)
                        {
                            var tmp = arrayClan[cnt2];
                            arrayClan[cnt2] = arrayClan[cnt];
                            arrayClan[cnt] = tmp;
                            isSwap = true;
                            break;
                        }
                    }
                    if (!isSwap)
                    {
                        // Thrown when no clan from index 4 on can replace the duplicate;
                        // UpdateClanBars catches it and treats the result as an empty list.
                        throw new System.Exception("入れ替えるクランがいないのは異常");

                    }
                }
                sameClan.Add(arrayClan[cnt].Clan.Id.Get());
            }

            // The full ranked list is returned, not only four; UpdateClanBars draws cost
            // replacements from index 4 on.
            return arrayClan;
        }

        /// <summary>
        /// Orders each group by (ATK+HP)*1000000 + EN*10000 + rarity*1000 + id and appends the
        /// groups in argument order, so a later group never outranks an earlier one. addList2 is
        /// skipped when null.
        /// </summary>
        private List<Belririx.Api.Models.Clan.ClanObject> MakeConnectionList(List<Belririx.Api.Models.Clan.ClanObject> frontList, List<Belririx.Api.Models.Clan.ClanObject> addList, List<Belririx.Api.Models.Clan.ClanObject> addList2 = null)
        {
            List<Belririx.Api.Models.Clan.ClanObject> join = frontList
                .OrderByDescending(
                    c =>
                    (c.Attack + c.Hp) * 1000000L + // ・ATK + HP
                    c.Energy * 10000L +      // ・EN
                    c.Clan.Rarity * 1000L +      // ・レアリティ
                    c.Clan.Id.Get()
                )
                .ToList();
            var addArray = addList
                .OrderByDescending(
                    c =>
                    (c.Attack + c.Hp) * 1000000L + // ・ATK + HP
                    c.Energy * 10000L +      // ・EN
                    c.Clan.Rarity * 1000L +      // ・レアリティ
                    c.Clan.Id.Get()
                );
            foreach (var n in addArray)
            {
                join.Add(n);
            }

            if (addList2 != null)
            {
                var addArray2 = addList2
                    .OrderByDescending(
                        c =>
                        (c.Attack + c.Hp) * 1000000L + // ・ATK + HP
                        c.Energy * 10000L +      // ・EN
                        c.Clan.Rarity * 1000L +      // ・レアリティ
                        c.Clan.Id.Get()
                    );
                foreach (var n in addArray2)
                {
                    join.Add(n);
                }
            }
            return join;
        }

        private void UpdateClanBars(AutoFormationKind kind)
        {
            if (GetCurrentTrinary != null)
            {
                currentTrinary = GetCurrentTrinary();
            }
            else
            {
                currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
            }
            Dialog dialog;
            // Cost limit that the four chosen clans' DeckCost must fit within.
            var cost = MyApplication.Instance.GetClanCost(currentTrinary);

            //トリナリのバックアップ
            var backupDeck = clanDecks.GetDecks().Where(d => d.DeckNumber == clanDecks.CurrentDeckNumber && d.Character.Cid == chars[currentTrinary].Cid).ToArray();

            //トリナリを削除
            foreach (var d in clanDecks.GetDecks().Where(d => d.DeckNumber == clanDecks.CurrentDeckNumber && d.Character.Cid == chars[currentTrinary].Cid).ToArray())
            {
                // The current entries are taken out of the deck list before the new formation is
                // chosen, and each failure path adds backupDeck back. ToArray above avoids
                // modifying the list while enumerating it.
                clanDecks.GetDecks().Remove(d);
            }

            int sum = 0;
            {
                List<Belririx.Api.Models.Clan.ClanObject> deck;
                // Any exception from GetClan, including its no-swap case, becomes an empty list
                // and so leads to the notice dialog below.
                try
                {
                    deck = GetClan(kind, sum);
                }
                catch (System.Exception)
                {
                    deck = new List<Belririx.Api.Models.Clan.ClanObject>();
                }
                // Fewer than four candidates cannot fill a deck. The removed entries go back and a
                // notice dialog opens. Its OK handler closes the kind dialog, restores the hard
                // button and re-enables isControl.
                if (deck.Count < 4)
                {
                    //restore backup
                    foreach (var d in backupDeck)
                    {
                        clanDecks.GetDecks().Add(d);
                    }

                    dialog = this.GetSceneBehaviour<BaseScene>().AddModalWindow<Dialog>();
                    dialog.Make(Dialog.Kind.Ok, "Dialog_Notice", string.Empty, "最適な組み合わせが見つかりませんでした。", "DialogOpen");
                    dialog.SetSortOrder(7);
                    dialog.SetOkEvent(() =>
                    {
                        PlaySeTag("Cancel");
                        BaseScene.prevHardButton();
                        autoDialog.gameObject.SetActive(false);
                        GetPanel("Panel").Find("DTapInfo").gameObject.SetActive(true);
                        isControl = true;
                    });
                    return;
                }

                var newdeck = deck;

                // The starting cost is the sum of the first four clans' DeckCost.
                for (int i = 0; i < 4; ++i)
                {
                    sum += deck[i].Clan.DeckCost;
                }

                bool isCost = false;
                // Over the limit, positions are tried from 3 down to 0. Each position's cost
                // leaves the sum. From index 4 on, the first clan with strictly lower Rarity whose
                // id matches none of the other three positions is written into it, until the sum
                // fits. Example: limit 40 and costs 12,11,10,12 make 45. At i=3 the sum drops to
                // 33, a candidate costing 6 gives 39, and that candidate is removed from the tail.
                if (sum > cost)
                {
                    isCost = true;
                    for (int i = 3; i >= 0; --i)
                    {
                        sum -= deck[i].Clan.DeckCost;
                        int exList = -1;
                        while (isCost)
                        {
                            // Read on each pass, so after a replacement that still does not fit,
                            // the next pass needs a rarity lower than the replacement's.
                            int rareihoZenkai = deck[i].Clan.Rarity;
                            int risarchArray = -1;
                            for (int j = 4; j < deck.Count; ++j)
                            {
                                if (rareihoZenkai <= deck[j].Clan.Rarity)
                                {
                                    continue;
                                }
                                bool isSame = false;
                                for (int z = 0; z < 4; ++z)
                                {
                                    if (z == i) continue;
                                    if (deck[j].Clan.Id == deck[z].Clan.Id)
                                    {
                                        isSame = true;
                                        break;
                                    }
                                }
                                if (isSame)
                                {
                                    continue;
                                }
                                risarchArray = j;
                                exList = j;
                                break;
                            }

                            // The candidate's own entry stays in the tail until the deck fits.
                            // Later passes skip it through the strict rarity test, not by removal.
                            if (risarchArray != -1)
                            {
                                deck[i] = deck[risarchArray];
                                if (sum + deck[i].Clan.DeckCost <= cost)
                                {
                                    isCost = false;
                                    deck.RemoveAt(risarchArray);
                                    break;
                                }
                            }
                            else
                            {
                                // With no lower-rarity candidate left, the current occupant's cost
                                // goes back into the sum and the outer loop moves to the next
                                // lower position. If this position was already replaced, the
                                // candidate used is removed from the tail.
                                sum += deck[i].Clan.DeckCost;
                                if (exList != -1)
                                {
                                    //トリナリを削除
                                    foreach (var d in backupDeck)
                                    {
                                        clanDecks.GetDecks().Remove(d);
                                    }
                                    deck.RemoveAt(exList);
                                }
                                break;
                            }
                        }
                        if (!isCost) break;
                    }
                    // Still over the limit after every position: the entries are restored and the
                    // same notice dialog as above is shown.
                    if (isCost)
                    {
                        deck = newdeck;
                        //restore backup
                        foreach (var d in backupDeck)
                        {
                            clanDecks.GetDecks().Add(d);
                        }
                        dialog = this.GetSceneBehaviour<BaseScene>().AddModalWindow<Dialog>();
                        dialog.Make(Dialog.Kind.Ok, "Dialog_Notice", string.Empty, "最適な組み合わせが見つかりませんでした。", "DialogOpen");
                        dialog.SetSortOrder(7);
                        dialog.SetOkEvent(() =>
                        {
                            PlaySeTag("Cancel");
                            BaseScene.prevHardButton();
                            autoDialog.gameObject.SetActive(false);
                            GetPanel("Panel").Find("DTapInfo").gameObject.SetActive(true);
                            isControl = true;
                        });
                        return;
                    }
                }
                // The host receives the whole ranked list with the chosen four first; ListUpdate
                // then refreshes the view.
                if (UpdateClanBar != null) UpdateClanBar(deck);
                if (ListUpdate != null) ListUpdate();
                autoDialog.gameObject.SetActive(false);
                GetPanel("Panel").Find("DTapInfo").gameObject.SetActive(true);
                // Restores the OnOk hard-button handler that was stashed when the kind dialog
                // opened.
                BaseScene.prevHardButton();

                // Outside the tutorial, the result waits for confirmation. In the tutorial it is
                // saved at once, with the back button locked and the Processing panel shown until
                // SaveDecks calls back.
                if (!isTutorial)
                {
                    //最終確認メッセージの設計
                    ShowDialog(oldClans);
                }
                else
                {
                    PlaySeTag("UrtlaOk");
                    BaseScene.BackbuttonLock = true;
                    GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
                    StartCoroutine(clanDecks.SaveDecks(() =>
                    {
                        GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                        BaseScene.BackbuttonLock = false;
                    }));
                    curanDeckButtonReady03 = true;
                }
                isFirstDeck = false;
            }
        }

        private void ShowDialog(List<Belririx.Api.Models.Clan.ClanObject> clanList)
        {
            var msg = "この編成でよろしいですか？";
            var infoDialog = this.GetSceneBehaviour<BaseScene>().AddModalWindow<Dialog>();
            // The start hook restyles the information dialog found by its clone name: the
            // background alpha is set to 0, the message backing is hidden and the panel is moved
            // to y -398.
            infoDialog.OnStartHook = () =>
            {
                var dialogobj = GameObject.Find("Dialog_Information(Clone)").transform;
                infoDialog.GetPanel("Panel").gameObject.SetActive(false);
                var backobj = dialogobj.FindChild("BackGround").GetComponent<Image>().color;
                backobj.a = 0;
                dialogobj.FindChild("BackGround").GetComponent<Image>().color = backobj;
                dialogobj.FindChild("Panel/Message/BackFace").gameObject.SetActive(false);
                dialogobj.FindChild("Panel").localPosition = new Vector3(0, -398, 0);
            };
            infoDialog.Make(Dialog.Kind.YesNo, "Dialog_Information", string.Empty, msg, "DialogOpen");
            infoDialog.SetSortOrder(7);
            // Yes saves the current deck state with the back button locked. After the save, a
            // second OK-only dialog with the same styling names the chosen kind.
            infoDialog.SetOkEvent(() =>
            {
                UnityEngine.Object.Destroy(infoDialog);
                isControl = true;
                PlaySeTag("UrtlaOk");
                BaseScene.BackbuttonLock = true;
                GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
                StartCoroutine(clanDecks.SaveDecks(() =>
                {
                    GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                    BaseScene.BackbuttonLock = false;
                    // autoKind is the kind last passed to OnClickAutoFormationButton(kind).
                    msg = string.Format("{0}で編成しました。", autoKindDict[autoKind]);
                    var infoDialog2 = this.GetSceneBehaviour<BaseScene>().AddModalWindow<Dialog>();
                    infoDialog2.OnStartHook = () =>
                    {
                        var dialogobj = GameObject.Find("Dialog_Information(Clone)").transform;
                        infoDialog2.GetPanel("Panel").gameObject.SetActive(false);
                        var backobj = dialogobj.FindChild("BackGround").GetComponent<Image>().color;
                        backobj.a = 0;
                        dialogobj.FindChild("BackGround").GetComponent<Image>().color = backobj;
                        dialogobj.FindChild("Panel/Message/BackFace").gameObject.SetActive(false);
                        dialogobj.FindChild("Panel").localPosition = new Vector3(0, -398, 0);
                    };
                    infoDialog2.Make(Dialog.Kind.Ok, "Dialog_Information", string.Empty, msg, "DialogOpen");
                    infoDialog2.SetSortOrder(7);
                }));
            });
            // No puts the snapshot taken when the kind dialog opened back on the bars, pushes
            // clanDecks to the host and refreshes the list. It then reopens the kind dialog, which
            // takes a fresh snapshot.
            infoDialog.SetNoEvent(() =>
            {
                isControl = true;
                PlaySeTag("Cancel");
                if (UpdateClanBar != null) UpdateClanBar(clanList);
                if (SetClanDeck != null) SetClanDeck(clanDecks);
                if (ListUpdate != null) ListUpdate();
                OnClickAutoFormationButton();
            });
        }

        private void OnClickAutoFormationButton(AutoFormationKind kind, bool isTutorialLock = true)
        {
            int now = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
            if (now < 10)
            {
                if (isTutorialLock)
                {
                    return;
                }
            }
            // Once isControl is cleared, only one formation runs until a dialog handler sets it
            // again. Nothing is computed when UpdateClanBar is null.
            autoKind = kind;
            if (!isControl) return;
            isControl = false;
            PlaySeTag("AutoFormationCommit");
            if (UpdateClanBar != null) { UpdateClanBars(kind); }
        }

        IEnumerator ReloadAndClose()
        {
            // Waits for clanDecks.LoadClanList to finish before closing the window.
            yield return clanDecks.LoadClanList();
            OnClose();
        }

        private void OnClose()
        {
            PlaySeTag("SuperOk");
            // Restores the hard-button handler stashed in OnStart.
            BaseScene.prevHardButton();
            // The main menu is restored only when the host supplied ControlMainMenuVisible. Layout
            // 0, the trinary notice and the deck buttons are refreshed before the menu is shown.
            if (ControlMainMenuVisible != null)
            {
                if (ChangeDisplayKind != null) ChangeDisplayKind(0);
                if (OnTrinaryChanged != null) OnTrinaryChanged(currentTrinary);
                setDeckNumberButton();
                ControlMainMenuVisible(true);
            }
            Close();

            // The close notification is raised after Close has run.
            if (OnCloseWindow != null) OnCloseWindow();
        }

        private void OnOk(bool isTutorialLock = true)
        {
            int now = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);
            if (now < 10)
            {
                if (isTutorialLock)
                {
                    return;
                }
            }
            isControl = true;

            // With OnOkButton set, the host decides what follows and OnClose is not called here.
            System.Action act = () =>
            {
                if (OnOkButton != null) OnOkButton();
                else OnClose();
            };

            // OnSaveDeck must invoke the continuation it receives; until it does, the back button
            // stays locked and Processing stays visible.
            if (OnSaveDeck != null)
            {
                BaseScene.BackbuttonLock = true;
                GetPanel("Panel").Find("Processing").gameObject.SetActive(true);
                OnSaveDeck(() =>
                {
                    GetPanel("Panel").Find("Processing").gameObject.SetActive(false);
                    BaseScene.BackbuttonLock = false;
                    act();
                });
            }
            else
            {
                act();
            }
        }

        #region 限界特性の不具合対応
        private void CheckSpecialBattleEvent()
        {
            Belririx.GameServer.Instance.GetServerTime((time) =>
            {
                var eventReward = Belririx.Masterdata.Battle.BattleEventReward.All();
                // An event counts as running when a SpecialBattle has both dates set, the server
                // time is strictly after StartDate and strictly before EndDate, and at least one
                // BattleEventReward references its Id.
                bool isEvent = Belririx.Masterdata.Battle.SpecialBattle.All().Any(sb =>
                    sb.StartDate != null && (DateTime)sb.StartDate < time &&
                    sb.EndDate != null && (DateTime)sb.EndDate > time &&
                    eventReward.Any(er => er.SpecialBattle.Id == sb.Id)
                );
                this.GetPanel("Panel").FindChild("EventSkill").gameObject.SetActive(isEvent);
            });
        }
        private void UpdateTrinaryStatus()
        {
            var tmpObj = GetPanel("Panel").FindChild("EventSkill");
            if (!tmpObj.gameObject.activeSelf)
            {
                // PanelのEventSkillという項目が非アクティブ
                return;
            }

            var tmpTG = tmpObj.FindChild("EventPointBonus");
            tmpTG.gameObject.SetActive(true);

            int pointBoost = 0; // ポイントブースト

            // Adds up PassiveSkill.Param over every EffectEventPoint passive in the current
            // trinary's deck, skipping empty slots and unknown unique ids. Two such clans with 5
            // and 10 show 15.
            foreach (var deck in clanDecks.GetDeck(currentTrinary))
            {
                if (string.IsNullOrEmpty(deck.PlayerClanUniqueId)) continue;
                var clanData = clanDecks.GetClan(deck.PlayerClanUniqueId);
                if (clanData == null) continue;
                switch (clanData.Clan.PassiveSkill.Kind)
                {
                    case Belririx.Masterdata.Clan.SkillKind.EffectEventPoint:
                        pointBoost += clanData.Clan.PassiveSkill.Param;
                        break;
                }
            }

            SetText(tmpTG, string.Format("イベントポイント {0}％アップ", pointBoost));
        }
        #endregion

        #region new clandeck UI
        private void setDeckNumberButton()
        {
            var decknum = clanDecks.CurrentDeckNumber;

            // Deck numbers run from 0 to 3: the previous arrow is hidden at 0 and the next arrow
            // at 3.
            setting.PrevDeckButton.gameObject.SetActive(decknum > 0);
            setting.NextDeckButton.gameObject.SetActive(decknum < 3);

            // Labels are 1-based: at deck number 1 the center shows 2 and the arrows show DECK1
            // and DECK3.
            SetText(setting.PrevDeckButton.transform.FindChild("Text"), "DECK" + decknum.ToString());
            SetText(setting.NextDeckButton.transform.FindChild("Text"), "DECK" + (decknum + 2).ToString());

            setting.DeckNumText.text = (decknum + 1).ToString();

            // This method runs again after each deck change, so old listeners are removed to keep
            // one handler per button.
            setting.PrevDeckButton.onClick.RemoveAllListeners();
            setting.NextDeckButton.onClick.RemoveAllListeners();

            // Read once here, so the arrows stay locked until the buttons are rebuilt after the
            // tutorial flag reaches 10.
            int nowTutorialNo = Entity.MenuControlFlags.Get(Entity.MenuControlFlags.Type.tutorial_flag);

            setting.PrevDeckButton.onClick.AddListener(() =>
            {
                if (nowTutorialNo < 10)
                {
                    return;
                }
                if (!isDeckChange)
                {
                    return;
                }
                // decknum was captured when the buttons were set up; clearing isDeckChange blocks
                // further presses until ScrollClanPanel finishes.
                isDeckChange = false;
                setCurrentDeckNumber(decknum - 1);
            });

            setting.NextDeckButton.onClick.AddListener(() =>
            {
                if (nowTutorialNo < 10)
                {
                    return;
                }
                if (!isDeckChange)
                {
                    return;
                }
                isDeckChange = false;
                setCurrentDeckNumber(decknum + 1);
            });
        }

        private void setCurrentDeckNumber(int num)
        {
            Dialog dialog;
            Action act = () =>
            {
                clanDecks.CurrentDeckNumber = num;
                setDeckNumberButton();

                var decks = clanDecks.GetDeck(currentTrinary);

                // When the new deck number has no entries for the current trinary, it is seeded
                // for every trinary with copies of deck 0's four slots, then the
                // Dialog_SetDummyFormation notice is shown and the decks are saved. Deck 0 must
                // hold four entries for each trinary, because slots 0 to 3 are indexed directly.
                if (decks.Count() == 0)
                {
                    for (int tri = 0; tri < MyApplication.Instance.GetTrinaryCount(); tri++)
                    {
                        var currentTrinaryDeck0 = clanDecks.GetDecks().Where(x => x.DeckNumber == 0 && x.Character.Cid == chars[tri].Cid).ToList();

                        var character = chars[tri];
                        for (int i = 0; i < 4; ++i)
                        {
                            clanDecks.GetDecks().Add(new Belririx.Api.Models.Clan.DeckObject(character, clanDecks.CurrentDeckNumber, i, currentTrinaryDeck0[i].PlayerClanUniqueId));
                        }
                    }

                    dialog = this.GetSceneBehaviour<BaseScene>().AddModalWindow<Dialog>();
                    dialog.Make(Dialog.Kind.Ok, "Dialog_SetDummyFormation", string.Empty, string.Empty, "DialogOpen");
                    dialog.SetSortOrder(7);

                    StartCoroutine(clanDecks.SaveDecks());
                }

                if(ListUpdate != null) ListUpdate();

                // The event bonus text is recomputed for the new deck.
                UpdateTrinaryStatus();
            };

            // A different number animates and runs act mid-slide; the same number applies act
            // immediately.
            if (clanDecks.CurrentDeckNumber != num)
            {
                PlaySeTag("Pulldown");
                StartCoroutine(ScrollClanPanel(act, clanDecks.CurrentDeckNumber < num));
            }
            else
            {
                act();
            }
        }

        IEnumerator ScrollClanPanel(Action act, bool left)
        {
            if (GetCurrentTrinary != null)
            {
                currentTrinary = GetCurrentTrinary();
            }
            else
            {
                currentTrinary = MyApplication.Instance.GetCurrentTrinaryIndex();
            }

            // The arrows are hidden during the slide; setDeckNumberButton inside act shows them
            // again.
            setting.PrevDeckButton.gameObject.SetActive(false);
            setting.NextDeckButton.gameObject.SetActive(false);

            // GetTnames must be set: its entry for currentTrinary names the child, under another
            // canvas, whose Panel_Bottom is slid.
            var tnames = GetTnames();

            var panel = GameObject.Find("CuranMenuCanvas(Clone)").transform.FindChild("Panel/Curan_menu/TopBar/Panel");
            var content = panel.FindChild(tnames[currentTrinary] + "/Panel_Curans/Panel_Bottom");

            var orig = content.localPosition;
            // Moving to a higher number (left is true) slides the content out to the left and back
            // in from the right; a lower number mirrors this.
            float dir = left ? 1f : -1f;
            var easing = new Shand.Easing();
            easing.Start(Shand.EasingPattern.Linear, duration: 0.1f);
            while (!easing.Ended)
            {
                float val = easing.UpdateValue(Time.deltaTime);
                // Slide out: x moves from orig.x toward orig.x - dir*800 over 0.1 s.
                content.localPosition = new Vector3(orig.x - dir * 800 * val, orig.y, orig.z);
                yield return null;
            }

            // The deck content is swapped while it is off screen.
            act();

            yield return new WaitForSeconds(0.1f);
            // Slide in: val runs from 1 down to 0, so the content starts 800 units on the opposite
            // side and returns to orig.
            easing.Start(Shand.EasingPattern.Linear, duration: 0.1f, begin: 1, end: 0);
            while (!easing.Ended)
            {
                float val = easing.UpdateValue(Time.deltaTime);
                content.localPosition = new Vector3(orig.x + dir * 800 * val, orig.y, orig.z);
                yield return null;
            }

            // Snaps to the exact start position after the last eased frame.
            content.localPosition = orig;

            // Arrow presses are accepted again only after the whole animation has finished.
            isDeckChange = true;
        }

        #endregion
    }
}
