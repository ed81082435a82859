/*
 * Keeps the player's clan formations (decks) in memory, loads them from the game server, fills in
 * default decks, adjusts them for tutorial or normal battles, and saves them back. Initialize is
 * the entry coroutine: it requests home data if needed, reads character master data, runs
 * LoadClanList, then deckSort and SetupDecks, which sets Initialized and calls the callback. The
 * clans array, decks list, charas array and CurrentDeckNumber are shared by every query, and
 * GetDeck, IsFreeClan, DoubleCheck and CalculateAllClanStatus read CurrentDeckNumber to pick a
 * deck. SaveDecks posts the decks and replaces clans with the server's reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using belririx;
using Belririx;

using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Character;

namespace Belririx
{
    /// <summary>
    /// クランデッキ管理クラス.
    /// 
    /// 3系統のクランデッキを4デッキ分保有する
    /// （使うデッキは複数でOK）
    /// </summary>
    public class ClanDecks
    {

        /// <summary>
        /// Owned clans as last returned by the server; LoadClanList, SaveDecks and UpdateClanList
        /// each replace the whole array.
        /// </summary>
        ClanObject[] clans;
        /// <summary>
        /// Every deck slot across all characters and deck numbers, each naming a character, deck
        /// number, slot order and the UniqueId of the clan placed there; null until LoadClanList
        /// succeeds.
        /// </summary>
        List<DeckObject> decks;
        /// <summary>
        /// Character master data; GetDeck turns a trinary index into a character by indexing this
        /// array.
        /// </summary>
        Masterdata.Character.Character[] charas;
        public bool Initialized = false;
        /// <summary>
        /// Deck number used when none is given; CostCheck switches it temporarily.
        /// </summary>
        public int CurrentDeckNumber = 0;
        public ClanDecks()
        {
        }

        public IEnumerator Initialize(Action onEnd = null)
        {
            MyApplication.Instance.Initialize();

            // Home data is requested only when it has not completed yet, so repeated Initialize
            // calls do not fetch it again.
            if (!MyApplication.Instance.HomeRequestCompleted)
            {
                var homeF = GameServer.Instance.RequestHomeCoroutine();
                yield return homeF;
            }

            this.charas = Masterdata.Character.Character.All();

            yield return LoadClanList();

            // When LoadClanList failed on the first load, decks stays null, so sorting and setup
            // are skipped, Initialized stays false and onEnd is never called.
            if (
                this.decks != null
            )
            {
                // Sorting runs before SetupDecks so decks are ordered by character, deck number
                // and slot.
                this.deckSort();
                yield return SetupDecks(onEnd);
            }
        }

        public IEnumerator LoadClanList() {

            // デッキを取得
            var clanListF = Api.Net.Clan.List.Post(new Api.Net.Clan.List.Request());
            // Yields each step of the request so the calling coroutine waits for the response.
            foreach (var v in clanListF) yield return v;
            // On failure an error dialog is shown and clans, decks and CurrentDeckNumber keep
            // their previous values.
            if (clanListF.HasException)
            {
                Debug.LogError("Api.Net.Clan.Listに失敗");
                BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに問題があります。\n<size=20>(Code:008)</size>", 200, null, null, false);
            }
            else
            {
                this.clans = clanListF.Result.Clans;
                this.decks = clanListF.Result.Formations.ToList();
                this.CurrentDeckNumber = clanListF.Result.CurrentDeckNumber;
            }
        }

        /// <summary>
        /// Builds default decks when the server returned none, then reassigns the slots of the
        /// "tsubame" character depending on whether a tutorial battle is running, and finally sets
        /// Initialized and calls onEnd. Expects decks to be non-null.
        /// </summary>
        public IEnumerator SetupDecks(Action onEnd = null)
        {

            // デッキがない場合は初期化する
            if (this.decks.Count() < 1)
            {
                this.decks = new List<DeckObject>();
                
                // Defaults draw from the non-tutorial clan list in order, so each clan is placed
                // at most once.
                var c_List = this.GetClanList();
                for (int t = 0;  t < 4; t++) {
                for (int d = 0; d < 1; d++)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        // With d fixed at 0 the index is t*4+n: with 10 clans, character 0 gets
                        // clans 0–3, character 1 gets 4–7, character 2 gets 8 and 9 in slots 0 and
                        // 1, and character 3 gets none.
                        int index = (t * 4 * 1) + ( d * 4 ) + n;
                        if (index >= c_List.Count())
                            break;
                        // Every default deck gets deck number 0, and charas must hold at least
                        // four characters for this indexing.
                        var deck = new DeckObject(this.charas[t], deck_number: d, in_deck_order: n, player_clan_unique_id: c_List[index].UniqueId);
                        this.decks.Add(deck);
                    }
                        
                    }
                }
                // The new defaults are posted to the server before the adjustments below.
                var eSaveDacks = this.SaveDecksF();
                foreach (var e in eSaveDacks) yield return e;
            }
            
            // チュートリアルバトルかどうかで編成を差し替える
            if (!BattleLogic3.Instance.IsTutorialBattle)
            {
                // Outside the tutorial, a tutorial clan (ids 216–219) still placed on tsubame is
                // swapped for the first clan not used in the current deck, or the slot is dropped
                // when none is free; only such a change sets needSave.
                bool needSave = false;
                // Iterating a copied list lets the lambda remove entries from decks without
                // breaking the enumeration.
                var tsubamedeck = this.decks.Where(d => d.Character.Cid == "tsubame").ToList();
                tsubamedeck.ForEach(d =>
                {
                    var tc = GetClan(d.PlayerClanUniqueId);
                    if (tc != null && IsTutorialClan(tc.Clan.Id))
                    {
                        var freeclan = GetClanList().FirstOrDefault(c => IsFreeClan(c));
                        if (freeclan != null)
                        {
                            d.PlayerClanUniqueId = freeclan.UniqueId;
                        }
                        else
                        {
                            this.decks.Remove(d);
                        }
                        needSave = true;
                    }
                });
                // 辻斬りのカグラを削除
                var kaguradeck = this.decks.Where(d => d.Character.Cid == "kagura").ToList();
                // This removal does not set needSave, so it reaches the server only when a tsubame
                // change also triggers a save.
                kaguradeck.ForEach(d =>
                {
                    this.decks.Remove(d);
                });
                if (needSave)
                {
                    var eSaveDacks = this.SaveDecksF();
                    foreach (var e in eSaveDacks) yield return e;
                }
            }
            else
            {
                var tsubamedeck = this.decks.Where(d => d.Character.Cid == "tsubame").ToList();
                tsubamedeck.ForEach(d =>
                {
                    // In a tutorial battle each tsubame slot gets the owned clan whose master id
                    // is slot order plus 216, so slot 0 maps to 216 and slot 3 to 219, the range
                    // IsTutorialClan accepts.
                    var freeclan = clans.FirstOrDefault(c => c.Clan.Id.Get() == d.InDeckOrder + 216);
                    if (freeclan == null)
                    {
                        Debug.LogError(string.Format("チュートリアル用のクラン{0}がみつかりません", d.InDeckOrder + 216));
                        // A missing tutorial clan is logged and that slot keeps its current clan.
                        return;
                    }
                    d.PlayerClanUniqueId = freeclan.UniqueId;
                });
            }
            this.Initialized = true;
            if (onEnd!=null) onEnd();
        }

        /// <summary>
        /// True for clan master ids 216 through 219 inclusive; GetClanList and SetupDecks use it to
        /// keep tutorial clans out of normal play.
        /// </summary>
        public static bool IsTutorialClan(Util.TaggedInt32<Masterdata.Clan.ClanTag> id)
        {
            var id2 = id.Get();
            return (id2 >= 216 && id2 <= 219);
        }
        /// <summary>
        /// Wraps SaveDecks in a Util.Future so SetupDecks can step through it with foreach.
        /// </summary>
        Util.Future<int> SaveDecksF()
        {
            return new Util.Future<int>(promise => SaveDecks());
        }

        /// <summary>
        /// サーバーにClanDecksをセーブ.
        /// </summary>
        /// <param name="act">完了時のアクション.</param>
        public IEnumerator SaveDecks(Action act = null)
        {
            // プレイヤーデッキ情報保存
            var deckarray = decks.Where(d => d.PlayerClanUniqueId != null).ToArray();
            // Only slots that hold a clan are sent, together with CurrentDeckNumber.
            var deckListF = Api.Net.Clan.Form.Post(new Api.Net.Clan.Form.Request(deckarray,CurrentDeckNumber));
            foreach (var v in deckListF) yield return v;
            if (deckListF.HasException)
            {
                Debug.LogError("Belririx.Api.Net.Clan.Form.Postに失敗しました:" + deckListF.Exception.Message);
            }
            else
            {
                // The reply replaces the clan list while decks is left as is; on failure the error
                // is logged and clans keep their old value.
                this.clans = deckListF.Result.Clans;
            }
            // The callback runs whether or not the save succeeded.
            if (act != null) act();
        }

        /// <summary>
        /// 指定したトリナリーの所有する採用クランを取得します.
        /// </summary>
        /// <returns>The deck.</returns>
        /// <param name="trinum">トリナリー番号.</param>
        public List<DeckObject> GetDeck(int trinum, int? decknum =null)
        {
            // A character's deck is selected by matching Cid with charas[trinum]; decknum falls
            // back to CurrentDeckNumber when null.
            return this.decks.Where(d => (d.Character.Cid == this.charas[trinum].Cid) && (d.DeckNumber == (decknum ?? this.CurrentDeckNumber))).ToList();
        }

        /// <summary>
        /// クランリストを取得.
        /// </summary>
        /// <returns>クランリスト.</returns>
        /// <remarks>
        ///  チュートリアルクラン（216～219）はフィルター済みのリストを返す
        /// </remarks>
        public List<ClanObject> GetClanList()
        {
            return this.clans.Where(c => !IsTutorialClan(c.Clan.Id)).ToList();
        }

        /// <summary>
        /// Replaces the clan list only; deck entries are not checked against the new array.
        /// </summary>
        public void UpdateClanList(ClanObject[] clans)
        {
            this.clans = clans;
        }

        /// <summary>
        /// 全デッキを取得します.
        /// </summary>
        /// <returns>The decks.</returns>
        public List<DeckObject> GetDecks()
        {
            // Returns the live list rather than a copy, so changes by callers affect this object.
            return this.decks;
        }

        public Masterdata.Character.Character[] GetCharas()
        {
            return this.charas;
        }

        /// <summary>
        /// クランを取得
        /// </summary>
        /// <returns>クラン情報.</returns>
        /// <param name="uniqid">クランのUniqueId.</param>
        public ClanObject GetClan(string uniqid)
        {
            // Linear search by UniqueId; a miss is logged and returns null, which IsFreeClan
            // checks for.
            var c = this.clans.FirstOrDefault(ca => ca.UniqueId == uniqid);
            if (c!=null) {
                return c;
            } else {
                Debug.LogError(string.Format("UniqueId:{0} のクランが見つかりません",uniqid));
                return null;
            }
        }

        /// <summary>
        /// トリナリー単体のステータスを取得.
        /// </summary>
        /// <returns>The clan status.</returns>
        public static BattleTrinaryStatus GetTrinaryStatus(int trinaryIndex) // trinaryIndex:0～2
        {
            BattleTrinaryStatus status = new BattleTrinaryStatus();
            CharacterObject cobj = MyApplication.Instance.GetCharacterObjects()[trinaryIndex];
            // Each stat is the base value plus its buff, Dex comes from Agi, and Cost is 0 so the
            // cost total comes only from clans.
            status.Hp = cobj.Hp + cobj.BuffHp;
            status.Atk = cobj.Atk + cobj.BuffAtk;
            status.Def = cobj.Defense + cobj.BuffDefense;
            status.Heal = cobj.Heal + cobj.BuffHeal;
            status.Dex = cobj.Agi + cobj.BuffAgi;
            status.Cost = 0;
            return status;
        }

        public BattleTrinaryStatus CalculateAllClanStatus(int trinaryIndex)
        {
            var status = new BattleTrinaryStatus();

            //　入る編成か確認
            List<DeckObject> decklist = GetDeck(trinaryIndex, this.CurrentDeckNumber);
            // Adds the clan of each filled slot into one total for the character's current deck.
            foreach (DeckObject d in decklist)
            {
                if (d.PlayerClanUniqueId != null)
                {
                    ClanObject c = GetClan(d.PlayerClanUniqueId);

                    status.Add(c, trinaryIndex);
                }
            }
            return status;
        }

        /// <summary>
        /// トリナリーのステータスを取得.
        /// </summary>
        /// <returns>The clan status.</returns>
        public BattleTrinaryStatus CalculateTrinaryAndAllClanStatus(int trinaryIndex)
        {
            BattleTrinaryStatus bs = GetTrinaryStatus(trinaryIndex);

            BattleTrinaryStatus bs2 = CalculateAllClanStatus(trinaryIndex);

            // bs と bs2 を足し算する
            // bsに入れて返す
            bs.ForEach(delegate(TrinaryStatusType t, int v) {
                // Each stat type gets the clan total of the same type added: a base Hp of 100 with
                // a buff of 20 and clans adding 30 gives 150.
                bs.Set(t, v + bs2.Get(t));
            });

            return bs;
        }


        /// <summary>
        /// デッキにクランが足りているか.
        /// </summary>
        public bool IsDeckCorrect()
        {
            // Each trinary up to GetMaxTrinaryCount must have at least four slots in the current
            // deck.
            for (var i = 0; i < MyApplication.Instance.GetMaxTrinaryCount(); i++)
            {
                if (GetDeck(i).Count() < 4)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A clan is free only when ClanObject.InDeck reports it absent from every slot of the
        /// current deck, whatever the character.
        /// </summary>
        public bool IsFreeClan(ClanObject clan)
        {
            var decks = this.GetDecks().Where(d => {
                return d.DeckNumber == this.CurrentDeckNumber;
            });
            // 現在のデッキに、指定したクランが採用されているかどうか
            if (clan.InDeck(decks.ToArray()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定したクランが、指定したデッキ内にて空いているかどうか
        /// </summary>
        /// <returns><c>true</c>, if the clan is free, <c>false</c> otherwise.</returns>
        /// <param name="clan">指定クラン</param>
        /// <param name="trinaryIndex">指定クランが使われているキャラ</param>
        /// <param name="clanIndex">デッキ内の順番</param>
        public bool IsFreeClan(ClanObject clan, int trinaryIndex, int clanIndex = -1)
        {
            // 今のデッキ　指定キャラ
            var decks = this.GetDecks().Where(d => {
                return d.DeckNumber == this.CurrentDeckNumber;
            });
            // 現在のデッキに、選択したキャラ以外に指定したクランが採用されているかどうか
            if (clan.InDeck(decks.Where(d => d.Character.Id.Get()!=trinaryIndex + 1).ToArray()))
            {
                return false;
            }
            // With the default clanIndex of -1 only the check against other characters applies.
            if (clanIndex == -1)
                return true;

            var decks2 = decks.Where(d => d.Character.Id.Get() == trinaryIndex + 1);
            // Otherwise the clan is also refused when another slot of the same character holds a
            // clan with the same master Clan.Id, so one character cannot carry two of one clan
            // type; the slot being edited is skipped.
            return (decks2.Any(d => { var dc = this.GetClan(d.PlayerClanUniqueId); return dc != null && dc.Clan.Id == clan.Clan.Id && d.InDeckOrder != clanIndex; }) == false);
        }

        /// <summary>
        /// Builds a grid of over-cost flags: one row per trinary up to GetTrinaryCount, one column
        /// for each deck number 0 to 3.
        /// </summary>
        public List<List<bool>> AllCostCheck()
        {
            List <List<bool>> retValue = new List<List<bool>>();
            for (int i = 0; i < MyApplication.Instance.GetTrinaryCount(); i++)
            {
                retValue.Add(new List<bool>());
                for (int j = 0; j < 4; j++)
                {
                    retValue[i].Add(CostCheck(i, j));
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns true when the character's total COST for the given deck exceeds GetClanCost for
        /// that character, so true means over budget; -1 checks the current deck.
        /// </summary>
        public bool CostCheck(int TrinaryNo, int deckNo)
        {
            bool retVal = false;

            int n = this.CurrentDeckNumber;
            // The deck is chosen by swapping CurrentDeckNumber, because GetDeck and the status
            // calculation read it; the previous value is restored before returning.
            this.CurrentDeckNumber = (deckNo != -1) ? deckNo : this.CurrentDeckNumber;
            CalculateTrinaryAndAllClanStatus(TrinaryNo).ForEach(delegate(TrinaryStatusType t, int v) {
                if (t == TrinaryStatusType.COST && v > MyApplication.Instance.GetClanCost(TrinaryNo))
                {
                    retVal = true;
                }
            });
            this.CurrentDeckNumber = n;
            return retVal;
        }

        /// <summary>
        /// デッキのやつを並び替える.
        /// </summary>
        public void deckSort()
        {
            var tmpdeck = new List<DeckObject>();
            for (int i = 0; i < MyApplication.Instance.trinaryCount; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int n = 0; n < 4; n++)
                    {
                        foreach (DeckObject deck in decks)
                        {
                            // Builds the new order by character (Id minus 1), deck number 0–3 and
                            // slot 0–3, taking the first match for each position; entries outside
                            // those ranges, or a second entry for a filled position, are dropped.
                            if ((deck.Character.Id.Get() - 1) == i && deck.DeckNumber == j && deck.InDeckOrder == n)
                            {
                                tmpdeck.Add(deck);
                                break;
                            }
                        }
                    }
                }
            }
            // The old list is cleared before being replaced, so a reference obtained earlier from
            // GetDecks becomes empty.
            decks.Clear();
            decks = tmpdeck;
        }

        /// <summary>
        /// 被り判定.
        /// </summary>
        /// <returns>The check.</returns>
        public bool DoubleCheck()
        {
            var checkList = new List<string>();
            foreach (DeckObject deck in decks)
            {
                // Only the current character's slots in the current deck are compared.
                if (deck.Character.Cid == MyApplication.Instance.GetCurrentTrinaryName() && deck.DeckNumber == this.CurrentDeckNumber)
                {
                    // A repeated UniqueId, including two empty (null) slots, counts as a
                    // duplicate.
                    if (checkList.IndexOf(deck.PlayerClanUniqueId) >= 0)
                        return true;
                    else
                        checkList.Add(deck.PlayerClanUniqueId);
                }
            }
            return false;
        }

        public string GetSupportClanUniqueId()
        {
            var player = MyApplication.Instance.GetPlayerObject();
            var character = player.FavoriteCharacter.Cid;

            foreach (DeckObject deck in decks)
            {
                // The support clan is the one in slot 0 of the favorite character's current deck;
                // null when there is none.
                if (deck.Character.Cid == character && deck.DeckNumber == this.CurrentDeckNumber && deck.InDeckOrder == 0) {
                    return deck.PlayerClanUniqueId;
                }
            }
            return null;
        }
    }
}
