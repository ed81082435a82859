/*
 * Builds the list of players offered for a battle slot. Setup runs on Start: it fetches non-friend
 * candidates and the friend list from the server, drops anyone holding a tutorial clan, trims
 * friends to at most six, fills the remaining places up to ten with candidates, and hands the
 * result to makeFriendList. Each shown row calls OnChoiceFriend with its player when clicked.
 * Initialized becomes true once rows are built, and NoFriendCandiate turns false when at least one
 * row is shown.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Linq;
using Entity;
using System.Collections.Generic;
using UnityEngine.UI;
using Belririx;
using Belririx.Api.Models.Friend;
using Belririx.Masterdata.Clan;
using Util;
using Belririx.Masterdata.Friend;

public class FriendChoice : MonoBehaviour {
    public Transform FrinedListRoot;
    public Color[] TrinaryBackColor;


    public Action<FriendPlayerObject> OnChoiceFriend;
    public Action OnBackButton;

    //NOTE 初期化
    [NonSerialized]
    public bool Initialized = false;

    //NOTE 表示フレンド候補無し
    [NonSerialized]
    public bool NoFriendCandiate = true;
    // Use this for initialization
    void Start () {
        StartCoroutine(Setup());
    }

    IEnumerator Setup() {
        //NOTE フレンド候補を取得
        var resultF = Belririx.Api.Net.Friend.Candidates.Post(new Belririx.Api.Net.Friend.Candidates.Request());
        // Yields each step of the request so the coroutine waits for the response before reading
        // HasException or Result.
        foreach (var v in resultF) {
            yield return v;
        }
        // On failure an error dialog is shown and the list is never built, so Initialized stays
        // false.
        if (resultF.HasException) {
            BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(FriendGet failed.)</size>", 304);
            yield break;
        }

        Debug.Log("#### RESULT : " + resultF.Result.Candidates.Count());
        foreach (var re in resultF.Result.Candidates) {
            Debug.Log("CLANS : " + re.Clans.Count() + "/" + re.PlayerId);
            foreach (var s in re.Clans) {
                if(s != null)
                {
                    Debug.Log("CLANS===:" + ClanDecks.IsTutorialClan(s.Clan.Id) + "/"+s.Clan.Id);
                }else
                {
                    Debug.Log("CLANS===:false");
                }
            }
        }

        // Keeps candidates with at least four clan entries and no tutorial clan; null entries are
        // skipped in that test.
        var canlist = resultF.Result.Candidates.Where(f => f.Clans.Count() >= 4 && f.Clans.Any(c=>c != null && ClanDecks.IsTutorialClan(c.Clan.Id))==false );


        //NOTE 最終ログイン時間でソート
        var friendCandidateslist = canlist.OrderByDescending(f => f.LastSignedInAt).ToList();

        #region FriendInCandiate Build

        //NOTE フレンドリスト取得
        var resultF2 = Belririx.Api.Net.Friend.List.Post(new Belririx.Api.Net.Friend.List.Request());
        foreach (var v in resultF2) {
            yield return v;
        }
        if (resultF2.HasException) {
            BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(FriendGet failed.)</size>", 305);
            yield break;
        }
        // Only players whose status is Friend are kept here, minus any holding a tutorial clan.
        var friendlist1 = resultF2.Result.Friends.Where(f => f.Status == Status.Friend && f.Clans.Any(c => ClanDecks.IsTutorialClan(c.Clan.Id))==false).ToList();
        // With more than six friends, picks three who signed in within 24 hours and three who did
        // not, each group shuffled by random Guid order; a short group is topped up from the
        // other, so 1 recent and 8 older gives 1 and 5.
        if (friendlist1.Count() > 6) {
            var u24 = friendlist1.Where(f => pastHours(f.LastSignedInAt) <= 24 ).OrderBy(f=>Guid.NewGuid()).ToList();
            var o24 = friendlist1.Where(f => pastHours(f.LastSignedInAt) > 24 ).OrderBy(f=>Guid.NewGuid()).ToList();
            int u24count = 3, o24count = 3;
            if (u24.Count < 3) {
                o24count = 6 - u24.Count;
                u24count = u24.Count;
            }
            else if(o24.Count < 3) {
                u24count = 6 - o24.Count;
                o24count = o24.Count;
            }
            friendlist1 = u24.GetRange(0, u24count);
            friendlist1.AddRange(o24.GetRange(0, o24count));
        }
        #endregion

        #region Candidate Build
        //NOTE 降順
        var friendlistOrderd = friendlist1.OrderByDescending(f => f.LastSignedInAt).ToList();
        int myLevel = MyApplication.Instance.GetPlayerObject().Level;

        //NOTE フレンド候補の作成
        //NOTE 候補数
        var candidateCount = Math.Min(10 - friendlistOrderd.Count(), friendCandidateslist.Count());

            Debug.Log("######## A : " + friendlistOrderd.Count() + ":" + friendCandidateslist.Count());
            //NOTE 時間と条件を考慮
            var candidate = friendCandidateslist.Where(f => pastHours(f.LastSignedInAt) <= 12 && Mathf.Abs(f.Level - myLevel) <= 10).ToList();

            Debug.Log("######## B : " + candidate.Count() + "<" + candidateCount);
            //NOTE 候補が必要数よりすくない場合はOver12から補充
            if (candidate.Count() < candidateCount) {
                var candidateLeft = candidateCount - candidate.Count();
                var over12 = friendCandidateslist.Where(f => pastHours(f.LastSignedInAt) > 12 && Mathf.Abs(f.Level - myLevel) <= 10).ToList();
                //NOTE 補充できる
                if (candidateLeft > 0 && over12.Count() >= candidateLeft) {
                    candidate.AddRange(over12.GetRange(0, candidateLeft));
                }
                else {
                    candidate.AddRange(over12);
                    //NOTE まだ足りない場合１０以上も補填する
                    var other = friendCandidateslist.Where(f=>Mathf.Abs(f.Level - myLevel) > 10).ToList();
                   candidate.AddRange(other);
                }
            }
            // Trims the pool to the free places, or to what exists when the pool is smaller.
            candidateCount = Math.Min(candidateCount, candidate.Count());
            if (candidateCount > 0) {
                friendlistOrderd.AddRange(candidate.GetRange(0, candidateCount));
            }
        #endregion
        //友人枠表示
        makeFriendList(friendlistOrderd);
    }

    /// <summary>
    /// Truncates to whole hours against local time, so 24 hours 59 minutes counts as 24 and falls
    /// in the within-24 group.
    /// </summary>
    int pastHours(DateTime target) {
        return (int)(DateTime.Now - target).TotalHours;
    }

    void makeFriendList(List<FriendPlayerObject> frieldlist) {
        // The child Panel_FriendBase serves as the template cloned for each row.
        var edm = FrinedListRoot.FindChild("Panel_FriendBase");

        foreach (var f in frieldlist) {
            //NOTE チュートリアルクランを持ってるやつとはあそばせない
            var show = true;
            // Shows the support clan, or the first clan when none is set.
            var clan = f.SupportClan;
            if (clan == null) {
                clan = f.Clans[0];
            }
            if (ClanDecks.IsTutorialClan(clan.Clan.Id)) {
                show = false;
            }
            if (show) {
                var instance = Instantiate(edm) as Transform;
                var fb = instance.GetComponent<Panel_FriendBase>();
                instance.SetParent(FrinedListRoot);
                instance.gameObject.SetActive(true);
                instance.localScale = Vector3.one;

                var isFriend = f.Status == Status.Friend;
                // The favourite character id is reduced by one before being passed to the row.
                fb.Setup(f.FavoriteCharacter.Id.Get() - 1, clan, f.Name, f.Level, isFriend, f.LastSignedInAt);

                // The clone is made when the row is built and is what the click callback passes
                // on.
                var fChoice = f.Clone();
                fb.OnClick = (fn) => {
                    if (OnChoiceFriend != null) {
                        OnChoiceFriend(fChoice);
                    }
                };
                
                NoFriendCandiate = false;

                // Row stats come from the shown clan alone.
                var status = new BattleTrinaryStatus();
                status.Add(clan,-1);
                setClansStatus(instance, status);
            }

        }
        Initialized = true;
    }

    // Update is called once per frame
    void Update () {
	}

    public void OnClickBackButton() {
        if (OnBackButton != null) {
            OnBackButton();

        }
    }


    void setClansStatus(Transform parent, BattleTrinaryStatus status) {
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_HP"), status.Hp.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_ATK"), status.Atk.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_DEF"), status.Def.ToString());
        BaseScene.SetText(parent.FindChild("Panel_EXP/Text_NextExpNum_HEAL"), status.Heal.ToString());
    }

}
