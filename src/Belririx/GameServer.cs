/*
 * Wraps the game server's HTTP endpoints in one persistent Unity object that runs each request as
 * a coroutine and keeps a cached response per endpoint in an ApiStatus holder. Most requests first
 * call busyWait, which either claims the endpoint by setting InRetrieving or waits for the request
 * already in flight and hands its cached result to the caller. Some requests may then answer from
 * a cached response younger than five minutes through CacheCheck. Otherwise the request is posted,
 * and when Check passes the handler writes the response into MyApplication, and Complete stores
 * it, clears the flag and calls the callback. Server time is estimated from local elapsed time
 * between fetches, and forceClear resets every holder listed in allApi together with that
 * estimate.
 */
using Api.Net.Time;
using Entity;
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Mission;
using Belririx.Api.Models.Scenario;
using Belririx.Api.Models.Story;
using Belririx.Masterdata;
using Belririx.Masterdata.Gacha;
using Belririx.Masterdata.Shop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Util;
using Util.Extension;
namespace Belririx
{

public class GameServer : MonoBehaviour
{
    /// <summary>
    /// Backing field for the singleton, filled lazily by Instance.
    /// </summary>
    private static GameServer _instance;
    public static GameServer Instance
    {
        // Searches the scene first and only instantiates the prefab from Resources when no
        // GameServer exists, then searches again so _instance refers to the component on the new
        // object; DontDestroyOnLoad runs only on this lazy path and keeps the object alive across
        // scene loads.
        get
        {
            // インスタンスが未登録の場合、シーン内から検索する
            if( _instance == null ) {
                _instance = FindObjectOfType(typeof( GameServer )) as GameServer;

                // それでも無かったら、プレハブから起動する。
                if( _instance == null ) {
                    GameObject obj = Instantiate( Resources.Load("Network/GameServer") as GameObject );
                    obj.name = "GameServer";
                    _instance = FindObjectOfType( typeof( GameServer ) ) as GameServer;
                }

                DontDestroyOnLoad( _instance.gameObject ); // ロードしても自動的に消えないように。
            }

            return _instance;
        }
    }

    public string ApiVersion_iOS = "010400";
    public string ApiVersion_Android = "010400";

    private void Awake()
    {

    }

	// Use this for initialization
	private GameServer() 
    {
        // Field initializers run before this constructor body, so every holder listed here already
        // exists; allApi is read only by forceClear, so a holder left out of this array keeps its
        // flag and timestamp across a force clear.
        allApi = new ApiStatusBase[]{
            homeApi,
            gachaApi,
            gachaTicketApi,
            playerApi,
            mailApi,
            storyApi,
            setPlayerApi,
            shopListApi,
            scenarioListApi,
            timeoryApi,
            backupApi,
            storyInitApi,
            missionListApi,
        };
	}

    private ApiStatusBase[] allApi;

    /// <summary>
    /// Non-generic part of an endpoint holder, so that forceClear can reset holders of different
    /// response types through one array; InRetrieving marks a request in flight, and LastCallTime
    /// starts at the earliest file time, so every cache-age test fails until a response has been
    /// stored.
    /// </summary>
    private class ApiStatusBase
    {
        public bool InRetrieving;
        public DateTime LastCallTime = DateTime.FromFileTimeUtc(0);

        public ApiStatusBase()
        {
        }

        /// <summary>
        /// Returns the flag and timestamp to their initial state but leaves the subclass's
        /// CacheData in place, so properties reading the cache still see it while CacheCheck treats
        /// it as expired.
        /// </summary>
        public void Reset()
        {
            InRetrieving = false;
            LastCallTime = DateTime.FromFileTimeUtc(0);
        }
        
    }

    private class ApiStatus<T> : ApiStatusBase where T : Belririx.Api.Net.BaseResponse
    {
        public T CacheData = null;
        public ApiStatus()
        {
        }

        /// <summary>
        /// Answers from the cache when a response exists and is younger than minutes; for example,
        /// with minutes 5 and a Complete 3.2 minutes ago, inv is 3.2, so the callback gets
        /// CacheData at once. It clears InRetrieving because the caller has already claimed the
        /// endpoint through busyWait; on false the claim stays, and the caller must send the
        /// request.
        /// </summary>
        public bool CacheCheck( float minutes, Action<T> onComplete ) {
            var inv = (DateTime.Now - LastCallTime).TotalMinutes;
            if (inv < minutes && CacheData != null)
            {
                InRetrieving = false;
                if (onComplete != null) onComplete(CacheData);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Clears InRetrieving first, so that a failed request also releases callers polling in
        /// busyWait. A transport exception shows dialog Code 001, and a response flagged IsError
        /// shows Code 002 unless ignoreDataError is set; either failure returns false, so the
        /// caller skips Complete and its callback never runs.
        /// </summary>
        public bool Check(Future<T> result, bool ignoreDataError = false)
        {
            InRetrieving = false;
            if (result.HasException)
            {
                BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Code:001)</size>", 200);
                
                return false;
            }

            var r = result.Result;
            if (r.IsError && !ignoreDataError)
            {
                BaseScene.GetBaseScene().ShowErrorDialog("ゲームサーバーに接続できません。\n<size=20>(Code:002)</size>", 201);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Works as a claim-or-wait gate. When nothing is in flight it only sets InRetrieving,
        /// which the caller reads afterwards as owning the request. Otherwise it polls each frame
        /// for up to 60 seconds of deltaTime; when the other request ends, onEnd gets CacheData
        /// (after a failed request, the older cache or null) and the flag is false, so the caller
        /// stops. On timeout the flag stays set, and the caller goes on to post its own request.
        /// </summary>
        public IEnumerator busyWait(Action<T> onEnd = null)
        {
            if (InRetrieving)
            {
                var timelimit = 60f;
                while (InRetrieving && timelimit > 0)
                {
                    timelimit -= Time.deltaTime;
                    yield return null;
                }

                if (InRetrieving)
                {
                    Debug.LogError("GameServer.busyWait: タイムアウトしました");
                    yield break;
                }

                if (onEnd != null) onEnd(CacheData);
            }
            else
            {
                InRetrieving = true;
            }
        }

        /// <summary>
        /// Stores the response, releases the endpoint and stamps local time so that CacheCheck
        /// measures age from now; the callback runs last.
        /// </summary>
        public void Complete(T data, Action<T> onEnd = null)
        {
            CacheData = data;
            InRetrieving = false;
            LastCallTime = DateTime.Now;
            if (onEnd != null) onEnd(data);
        }
    }

    private ApiStatus<Belririx.Api.Net.Home.Home.Response> homeApi = new ApiStatus<Belririx.Api.Net.Home.Home.Response>();

    /// <summary>
    /// Public and not assigned anywhere in this class; it is read only by the gacha list request.
    /// </summary>
    public bool onetime = true;


    #region Gacha

    private ApiStatus<Belririx.Api.Net.Gacha.List.Response> gachaApi = new ApiStatus<Belririx.Api.Net.Gacha.List.Response>();

    public void RetrieveGachaList(Action<Belririx.Api.Net.Gacha.List.Response> onComplete = null, bool useCache = false)
    {
        StartCoroutine( RetrieveGachaListCoroutine( onComplete, useCache));
    }
    public IEnumerator RetrieveGachaListCoroutine(Action<Belririx.Api.Net.Gacha.List.Response> onComplete = null, bool useCache = false)
    {
        var api = Instance.gachaApi;

        yield return api.busyWait(onComplete);
        // False here means busyWait waited on another request for this endpoint and has already
        // passed its result to onComplete.
        if (!api.InRetrieving) yield break;

        // While onetime is true the cache is never used, so the list is always fetched even when a
        // fresh copy exists. CacheCheck is only evaluated when onetime is false, so no cached
        // response is delivered while the request is still sent.
        if (useCache && !onetime && api.CacheCheck(5, onComplete)) yield break;

        var gacha = new Belririx.Api.Net.Gacha.List.Request();

        var resp = Belririx.Api.Net.Gacha.List.Post(gacha);
        resp.SetCallback((Future<Belririx.Api.Net.Gacha.List.Response> future) =>
        {
            // On success the currencies and player fields are pushed into MyApplication before
            // Complete, so onComplete sees the updated application state.
            if ( api.Check(future) ) {
                MyApplication.Instance.SetFreeJwel( future.Result.FreeCoin );
                MyApplication.Instance.SetPaidJewel( future.Result.PaidCoin );
                MyApplication.Instance.SetupPlayer(future.Result.Player);
                MyApplication.Instance.SetClanPoint( future.Result.Player.ClanPoint );
                MyApplication.Instance.SetGokigenPoint( future.Result.Player.GokigenPoint);
                MyApplication.Instance.SetClanMaxCount(future.Result.Player.ClanCountMax);
                MyApplication.Instance.SetClanLimitCount(future.Result.Player.ClanCountMaxLimit);
                MyApplication.Instance.SetClanJewel( future.Result.Player.Clanjewel );
                MyApplication.Instance.SetFriendMax( future.Result.Player.FriendsMax );

                // キャッシュ書き換え
                if (Instance.playerApi.CacheData != null)
                {
                    // Keeps the player-info cache's Player in step with this newer copy; the
                    // player request patches the gacha cache the same way.
                    Instance.playerApi.CacheData.Player = future.Result.Player;
                }

                api.Complete(future.Result, onComplete);
            }
        });

        // Yielding each step of the future keeps this coroutine running for as long as the future
        // enumerates, so a caller that yields on the coroutine waits for the request.
        foreach(var v in resp)
        {
            yield return v;
        }
    }

    private ApiStatus<Belririx.Api.Net.Gacha.Ticket.Response> gachaTicketApi = new ApiStatus<Belririx.Api.Net.Gacha.Ticket.Response>();
    public void RetrieveGachaTicket(Action<Belririx.Api.Net.Gacha.Ticket.Response> onComplete = null)
    {
        StartCoroutine(RetrieveGachaTicketCoroutine(onComplete));
    }
    public IEnumerator RetrieveGachaTicketCoroutine(Action<Belririx.Api.Net.Gacha.Ticket.Response> onComplete = null)
    {
        var api = Instance.gachaTicketApi;

        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        var result = Belririx.Api.Net.Gacha.Ticket.Post(new Belririx.Api.Net.Gacha.Ticket.Request());
        result.SetCallback(delegate(Future<Belririx.Api.Net.Gacha.Ticket.Response> f) {
            if (api.Check(f))
            {
                api.Complete(f.Result, onComplete);
            }
        });

        foreach (var v in result) yield return v;
    }

    #endregion


    #region Player


    private ApiStatus<Belririx.Api.Net.Player.PlayerInfo.Response> playerApi = new ApiStatus<Belririx.Api.Net.Player.PlayerInfo.Response>();
    public void RetrievePlayerInfo(Action<Belririx.Api.Net.Player.PlayerInfo.Response> onComplete = null)
    {
        StartCoroutine(RetrievePlayerInfoCoroutine(onComplete));
    }
    public IEnumerator RetrievePlayerInfoCoroutine(Action<Belririx.Api.Net.Player.PlayerInfo.Response> onComplete = null)
    {
        var api = Instance.playerApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        var gacha = new Belririx.Api.Net.Player.PlayerInfo.Request();

        var resp = Belririx.Api.Net.Player.PlayerInfo.Post(gacha);
        resp.SetCallback((Future<Belririx.Api.Net.Player.PlayerInfo.Response> future) =>
        {
            if (api.Check(future))
            {
                var r = future.Result;

                MyApplication.Instance.SetFreeJwel(r.FreeCoin);
                MyApplication.Instance.SetPaidJewel(r.PaidCoin);
                MyApplication.Instance.SetupPlayer( r.Player );
                MyApplication.Instance.SetSupportClanId( r.SupportPlayerClanUniqueId );

                // キャッシュ書き換え
                if (Instance.gachaApi.CacheData != null)
                {
                    // Mirror of the gacha handler: the gacha cache receives the newer Player from
                    // this response.
                    Instance.gachaApi.CacheData.Player = r.Player;
                }

                api.Complete(r, onComplete);
            }
        });

        foreach (var v in resp) yield return v;
    }


    #endregion


    #region Mail

    private ApiStatus<Belririx.Api.Net.Mail.List.Response> mailApi = new ApiStatus<Belririx.Api.Net.Mail.List.Response>();

    public void RetrieveMailbox(Action<Belririx.Api.Net.Mail.List.Response> onComplete = null, bool useCache = false)
    {
        StartCoroutine(RetrieveMailboxCoroutine(onComplete, useCache));
    }
    /// <summary>
    /// Static, so callers can start it without a reference; it reaches the singleton's holder
    /// through Instance.
    /// </summary>
    public static IEnumerator RetrieveMailboxCoroutine(Action<Belririx.Api.Net.Mail.List.Response> onComplete = null, bool useCache = false)
    {
        var api = Instance.mailApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        // With useCache, a mailbox fetched less than five minutes ago is handed back without a
        // request.
        if (useCache && api.CacheCheck(5, onComplete)) yield break;

        var result = Belririx.Api.Net.Mail.List.Post(new Belririx.Api.Net.Mail.List.Request(0, 100));
        result.SetCallback(delegate(Future<Belririx.Api.Net.Mail.List.Response> r) {
            if (api.Check(r))
            {
                // The unread and received lists each replace MyApplication's copies as new lists.
                MyApplication.Instance.NewMails = result.Result.Mails.ToList();
                MyApplication.Instance.OldMails = result.Result.MailsReceived.ToList();

                api.Complete(result.Result, onComplete);
            }
        });

        foreach (var v in result) yield return v;
    }

    #endregion

    #region Mission

    private ApiStatus<Belririx.Api.Net.Mission.List.Response> missionListApi = new ApiStatus<Belririx.Api.Net.Mission.List.Response>();
    
    /// <summary>
    /// Fetches the whole mission list; the badge count is stored in MyApplication while the
    /// response is handled, and onComplete receives the full response.
    /// </summary>
    public void GetMissionClearBadgeCount(Action<Belririx.Api.Net.Mission.List.Response> onComplete = null)
    {
        StartCoroutine(GetmissionListCroutine(onComplete));
    }

    public static IEnumerator GetmissionListCroutine(Action<Belririx.Api.Net.Mission.List.Response> onComplete)
    {
        var api = Instance.missionListApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;


        var request = Belririx.Api.Net.Mission.List.Post(new Belririx.Api.Net.Mission.List.Request());

        request.SetCallback(delegate(Future<Belririx.Api.Net.Mission.List.Response> response) {
            if (api.Check(response))
            {
                // The badge count is the number of cleared missions in the response.
                MyApplication.Instance.missionBadgeCount = response.Result.MissionsCleared.Count();
                api.Complete(response.Result, onComplete);
            }
        });

        foreach (var v in request) yield return v;
    }

    #endregion

    #region Story

    #region Init

    private ApiStatus<Belririx.Api.Net.Story.Init.Response> storyInitApi = new ApiStatus<Belririx.Api.Net.Story.Init.Response>();

    public void StoryInit(Action<Belririx.Api.Net.Story.Init.Response> onComplete = null)
    {
        StartCoroutine(StoryInitCoroutine(onComplete));
    }
    public IEnumerator StoryInitCoroutine(Action<Belririx.Api.Net.Story.Init.Response> onComplete = null)
    {
        var api = Instance.storyInitApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        var resF = Belririx.Api.Net.Story.Init.Post(new Belririx.Api.Net.Story.Init.Request( ));
        resF.SetCallback(resp =>
        {
            if (api.Check(resp))
            {
                api.Complete(resp.Result, onComplete);
            }
        });

        foreach (var v in resF) yield return v;
    }

    #endregion

    public void RequestHome(Action<Belririx.Api.Net.Home.Home.Response> onComplete = null)
    {
        StartCoroutine(RequestHomeCoroutine(onComplete));
    }
    /// <summary>
    /// Home needs the scenario list, so when none is cached the list is fetched first without
    /// useCache; the home request is sent after that coroutine finishes, whatever its outcome.
    /// </summary>
    public IEnumerator RequestHomeCoroutine(Action<Belririx.Api.Net.Home.Home.Response> onComplete = null)
    {
        if (ScenarioItems == null)
        {
            yield return RetrieveScenarioListCoroutine();
        }

        var api = Instance.homeApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;
        
        var homeF = Belririx.Api.Net.Home.Home.Post(new Belririx.Api.Net.Home.Home.Request(string.Empty));
        homeF.SetCallback((Future<Belririx.Api.Net.Home.Home.Response> resp) =>
        {
            if (api.Check(resp))
            {
                var r = resp.Result;
                // One call hands the items, candies, costumes, characters, chapters and variables
                // of the home response to MyApplication.
                MyApplication.Instance.SetHomeResponse(r.Items, r.Candies, r.CurrentCostumes, r.Characters, r.CharacterChapters, r.PlayerVariables, r.PlayerCharacterVariables, r.Player, r.PlayerCostumes);
                MyApplication.Instance.GokigenCount = r.UnexchangedShopItemCount;

                api.Complete(resp.Result, onComplete);
            }
        });

        foreach (var v in homeF) yield return v;
    }


    private ApiStatus<Belririx.Api.Net.Story.GetOpenedStories.Response> storyApi = new ApiStatus<Belririx.Api.Net.Story.GetOpenedStories.Response>();

    /// <summary>
    /// Returns an empty array while no stories response is cached, otherwise the merged list held
    /// in the cache.
    /// </summary>
    public Belririx.Api.Models.Story.StoryObject[] OpendStories
    {
        get {
            if (storyApi.CacheData == null) return new StoryObject[] {};
            return storyApi.CacheData.Stories;
        }
    }

    /// <summary>
    /// The values combine as bits: Both is the union of the other two, 3 | 12 = 15, and the integer
    /// is sent unchanged in the stories request.
    /// </summary>
    public enum StoryGroup
    {
        StoryAndEvent = 3,
        EpsodeAndSpecial = 12,
        Both = 15
    }


    /// <summary>
    /// Installs a caller-supplied response as the stories cache without the merge below, so the
    /// given list replaces the held one; Complete also restamps LastCallTime and clears
    /// InRetrieving.
    /// </summary>
    public void UpdateStory(Belririx.Api.Net.Story.GetOpenedStories.Response allStories, System.Action<Belririx.Api.Net.Story.GetOpenedStories.Response> onComplete)
    {
        Instance.storyApi.Complete(allStories, onComplete);
    }
    public void RetrieveStoryInfo(string cid, StoryGroup group, Action<Belririx.Api.Net.Story.GetOpenedStories.Response> onComplete = null)
    {
        StartCoroutine( RetrieveStoryInfoCoroutine(cid, group, onComplete));
    }
    public static IEnumerator RetrieveStoryInfoCoroutine(string cid, StoryGroup group, Action<Belririx.Api.Net.Story.GetOpenedStories.Response> onComplete = null)
    {
        var api = Instance.storyApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;


        var result = Belririx.Api.Net.Story.GetOpenedStories.Post(new Belririx.Api.Net.Story.GetOpenedStories.Request(cid, (int)group));

        result.SetCallback(delegate(Future<Belririx.Api.Net.Story.GetOpenedStories.Response> f) {
            if (api.Check(f))
            {
                var r = f.Result;
                // A missing list becomes empty, so the merge loop and OpendStories can enumerate
                // it.
                if (r.Stories == null) r.Stories = new StoryObject[] { };

                // キャッシュを更新
                if (Instance.storyApi.CacheData != null)
                {
                    // itemから
                    var newList = Instance.storyApi.CacheData.Stories.ToList();
                    // Merges the returned stories into the cached list, keyed by Id() together
                    // with StoryType: a match is replaced in place, keeping its position, and
                    // anything new is appended. For example, cached [A1, B1] and returned [B2, C1]
                    // give [A1, B2, C1].
                    foreach (var item in r.Stories)
                    {
                        var s = item;
                        var old = newList.FirstOrDefault(ol => ol.Id() == s.Id() && ol.StoryType == s.StoryType);
                        if (old != null)
                        {
                            newList[newList.IndexOf(old)] = s;
                        }
                        else
                        {
                            newList.Add(s);
                        }
                    }

                    // The response itself is rewritten, so onComplete and the cache both receive
                    // the full merged list rather than only what the server returned.
                    r.Stories = newList.ToArray();
                }

                api.Complete(r, onComplete);
            }
        });

        foreach (var v in result) yield return v;
    }


    #endregion

    #region History

    private ApiStatus<Belririx.Api.Net.Player.SetProperties.Response> setPlayerApi = new ApiStatus<Belririx.Api.Net.Player.SetProperties.Response>();
    public void SendPlayerInfo(Action onEnd = null)
    {
        StartCoroutine(SendPlayerInfoCoroutine(onEnd));
    }
    public static IEnumerator SendPlayerInfoCoroutine(Action onEnd = null)
    {
        var api = Instance.setPlayerApi;
        // Waiters and the owner both see only onEnd, so the SetProperties response is adapted to a
        // parameterless callback in both places.
        yield return api.busyWait( 
            delegate(Belririx.Api.Net.Player.SetProperties.Response r) {
                if (onEnd != null) onEnd();
            }
        );
        if (!api.InRetrieving) yield break;

        Belririx.Masterdata.Story.MainStory dummy = null;
        int dummyNum = 0;
        string dummyFlg = "0";
        // Sends the favourite character, the comment and the birthday held in MyApplication; the
        // remaining arguments are fixed: 0, null, 0 and "0".
        var result = Belririx.Api.Net.Player.SetProperties.Post(new Belririx.Api.Net.Player.SetProperties.Request(MyApplication.Instance.GetPlayerObject().FavoriteCharacter, MyApplication.Instance.GetPlayerObject().Comment, 0, MyApplication.Instance.Birthday, dummy, dummyNum, dummyFlg ));
        result.SetCallback(delegate(Future<Belririx.Api.Net.Player.SetProperties.Response> f) {
            if (api.Check(f))
            {
                api.Complete(f.Result, delegate(Belririx.Api.Net.Player.SetProperties.Response r) {
                    if (onEnd != null) onEnd();
                });                
            }
        });

        foreach (var v in result) yield return v;
    }

    #endregion

    #region ショップ

    private ApiStatus<Belririx.Api.Net.Shop.List.Response> shopListApi = new ApiStatus<Belririx.Api.Net.Shop.List.Response>();
    /// <summary>
    /// Records which shop type the cached list belongs to; it is set only after a successful fetch,
    /// so a failed request for another type leaves it matching the older cache.
    /// </summary>
    private ShopType shopListCacheType;

    public void RetrieveShopList(ShopType shoptype, Action<Belririx.Api.Net.Shop.List.Response> onComplete = null, bool useCache = false)
    {
        StartCoroutine(RetrieveShopListCoroutine(shoptype, onComplete, useCache));
    }
    public static IEnumerator RetrieveShopListCoroutine( ShopType shoptype, Action<Belririx.Api.Net.Shop.List.Response> onComplete = null, bool useCache = false)
    {
        var api = Instance.shopListApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        // The cached list serves only a request for the shop type it was fetched for.
        if (useCache && Instance.shopListCacheType == shoptype && api.CacheCheck(5, onComplete)) yield break;


        var result = Belririx.Api.Net.Shop.List.Post(new Belririx.Api.Net.Shop.List.Request(shoptype));

        result.SetCallback(delegate(Future<Belririx.Api.Net.Shop.List.Response> f) {
            if (api.Check(f))
            {
                Instance.shopListCacheType = shoptype;
                api.Complete(f.Result, onComplete);
            }
        });

        foreach(var v in result)
        {
            yield return v;
        }
    }


    #endregion


    #region ServerTime

    private ApiStatus<global::Api.Net.Time.GetServerTime.Response> timeoryApi = new ApiStatus<global::Api.Net.Time.GetServerTime.Response>();

    public void GetServerTime(Action<System.DateTime> now)
    {
        StartCoroutine( GetServerTimeCoroutine(now) );
    }

    /// <summary>
    /// Local clock reading at the last successful server-time fetch; forceClear resets it to force
    /// a new fetch.
    /// </summary>
    private static DateTime lastGetServerLocalTime = DateTime.FromFileTimeUtc(0);

    /// <summary>
    /// Estimates server time without a request for 60 minutes after a fetch, by adding the local
    /// time elapsed since then to the stored server time. For example, a fetch returning server
    /// time S, asked 25 minutes later, yields S plus 25 minutes; at 60 minutes or more it posts
    /// again. It skips busyWait, so overlapping calls may each post a request.
    /// </summary>
    public static IEnumerator GetServerTimeCoroutine(Action<System.DateTime> now)
    {
        var api = Instance.timeoryApi;
        var pasttime = DateTime.Now - lastGetServerLocalTime;
        if (pasttime.TotalMinutes < 60)
        {
            if (now != null) now(api.LastCallTime + pasttime);
        }
        else
        {
            var resultF = global::Api.Net.Time.GetServerTime.Post(new global::Api.Net.Time.GetServerTime.Request());

            resultF.SetCallback(delegate(Future<global::Api.Net.Time.GetServerTime.Response> f) {
                if (api.Check(f))
                {
                    lastGetServerLocalTime = DateTime.Now;
                    // For this holder LastCallTime holds the server's clock rather than a local
                    // call time, and the estimate above adds elapsed time to it.
                    api.LastCallTime = f.Result.ServerNow;
                    api.InRetrieving = false;
                    now(f.Result.ServerNow);
                }
            });

            foreach (var v in resultF) yield return v;
        }
    }

    public void ForceGetServerTime(Action<System.DateTime> now)
    {
        StartCoroutine(ForceGetServerTimeCoroutine(now));
    }
    /// <summary>
    /// Posts whatever the age of the last fetch and refreshes the same estimate base that
    /// GetServerTimeCoroutine uses.
    /// </summary>
    public static IEnumerator ForceGetServerTimeCoroutine(Action<System.DateTime> now)
    {
        var api = Instance.timeoryApi;
        var resultF = global::Api.Net.Time.GetServerTime.Post(new global::Api.Net.Time.GetServerTime.Request());

        resultF.SetCallback(delegate(Future<global::Api.Net.Time.GetServerTime.Response> f)
        {
            if (api.Check(f))
            {
                lastGetServerLocalTime = DateTime.Now;
                api.LastCallTime = f.Result.ServerNow;
                api.InRetrieving = false;
                now(f.Result.ServerNow);
            }
        });

        foreach (var v in resultF) yield return v;
       
    }

    #endregion

    #region Backup

    private ApiStatus<Belririx.Api.Net.BaseResponse> backupApi = new ApiStatus<Belririx.Api.Net.BaseResponse>();

    public void BackupUserData(Action onEnd = null)
    {
        StartCoroutine(BackupUserDataCoroutine(onEnd));
    }
    /// <summary>
    /// Uploads the device credentials, option settings and local user data as one serialised
    /// backup. A caller that finds a backup in flight returns after it without calling onEnd,
    /// because busyWait gets no callback. Otherwise onEnd runs on each outcome: an exception,
    /// success or a missing device id.
    /// </summary>
    public static IEnumerator BackupUserDataCoroutine(Action onEnd = null)
    {
        var api = Instance.backupApi;
        yield return api.busyWait(null);
        if (!api.InRetrieving) yield break;

        // The device id identifies the backup; without it, the claim is released and onEnd still
        // runs.
        if (global::Api.Net.Requests.AuthOperate().auth.DeviceId != null)
        {
            BackupData bk = new BackupData();
            bk.PlayerUniqId = global::Api.Net.Requests.AuthOperate().auth.DeviceId;
            bk.SecretKey = global::Api.Net.Requests.AuthOperate().auth.SecretKey;
            bk.Option = MyApplication.Instance.OptionOperate.SaveToString();
            bk.LoadlUser = MyApplication.Instance.SaveUserDataToString();
            bk.DeviceIdentifier = MyApplication.DeviceIdentifier;

            string postdata = bk.SaveToString();

            Debug.Log("SaveData: " + postdata.Length + " chars");

            string posturl = global::Api.Net.Requests.BASE_URL + "/api/backup/?cmd=store&id=0&site=0";

            var send =
                global::Api.Net.Requests.Send(posturl, BestHTTP.HTTPMethods.Post, System.Text.Encoding.UTF8.GetBytes(postdata), true, true)
                .Then<string>(buf =>
                {
                    // The reply is decoded as UTF-8 text, but only success or an exception is
                    // acted on.
                    return System.Text.Encoding.UTF8.GetString(buf);
                });

            send.SetCallback(delegate(Future<string> f) {
                if (send.HasException)
                {
                    Debug.LogError("backup store has exception:" + send.Exception.Message);
                    api.InRetrieving = false;
                    if (onEnd != null) onEnd();
                    return;
                }
                
                Debug.Log("バックアップが完了しました");
                // Complete with null clears the flag and stamps LastCallTime; there is no response
                // to cache.
                api.Complete(null);
                if (onEnd != null) onEnd();
            });

            foreach (var v in send) yield return v;
        }
        else
        {
            Debug.LogError("BackupUserDataCoroutine: device id is null");
            api.InRetrieving = false;
            if (onEnd != null) onEnd();

        }
    }
    #endregion

    #region ScenarioItems
    private ApiStatus<Belririx.Api.Net.Scenario.List.Response> scenarioListApi = new ApiStatus<Belririx.Api.Net.Scenario.List.Response>();

    /// <summary>
    /// Null rather than empty while no scenario list is cached; RequestHomeCoroutine relies on this
    /// to decide whether to fetch the list first.
    /// </summary>
    public ListItemObject[] ScenarioItems
    {
        get {
            if (scenarioListApi.CacheData == null) return null;
            return scenarioListApi.CacheData.Items;
        }        
    }

    /// <summary>
    /// Upserts items into the cached list by ScenarioId: the old entry is removed and the new one
    /// appended, so updated items move to the end. For example, [s1, s2, s3] updated with [s2']
    /// becomes [s1, s3, s2']. It does nothing when either list is null or the update is empty, so
    /// items cannot be added before a list is cached.
    /// </summary>
    public void UpdateScenarioItems(ListItemObject[] updateitems)
    {
        if (updateitems == null || scenarioListApi.CacheData == null || scenarioListApi.CacheData.Items == null || updateitems.Count() == 0) return;
        var newitems = scenarioListApi.CacheData.Items.ToList();
        foreach (var item in updateitems)
        {
            var olditem = newitems.FindFirstOptional(s => s.ScenarioId == item.ScenarioId);
            if (olditem != null) newitems.Remove(olditem);
            newitems.Add(item);
        }
       scenarioListApi.CacheData.Items = newitems.ToArray();
    }

    public static IEnumerator RetrieveScenarioListCoroutine(Action<Belririx.Api.Net.Scenario.List.Response> onComplete = null, bool useCache = false)
    {
        var api = Instance.scenarioListApi;
        yield return api.busyWait(onComplete);
        if (!api.InRetrieving) yield break;

        if (useCache && api.CacheCheck(5, onComplete)) yield break;

        var result = Belririx.Api.Net.Scenario.List.Post(new Belririx.Api.Net.Scenario.List.Request());
        result.SetCallback(delegate(Future<Belririx.Api.Net.Scenario.List.Response> f) {
            if (api.Check(f))
            {
                api.Complete(f.Result, onComplete);
            }
        });

        foreach (var v in result) yield return v;
    }

    #endregion

    /// <summary>
    /// Lets code without a MonoBehaviour start a coroutine on the singleton; this overload passes
    /// onEnd to the factory so the coroutine can report completion.
    /// </summary>
    public static void Coroutine(Func<Action, IEnumerator> act, Action onEnd)
    {
        GameServer.Instance.StartCoroutine(act( onEnd ));

    }
    public static void Coroutine(Func<IEnumerator> act)
    {
        GameServer.Instance.StartCoroutine(act());
    }

    #region Waiter
    private Waiter waiter = null;

    /// <summary>
    /// Drives the single active Waiter once per frame.
    /// </summary>
    void Update()
    {
        if (waiter != null)
        {
            waiter.Update();
        }
    }

    /// <summary>
    /// Only one wait runs at a time: a second request logs an error and calls onEnd at once,
    /// without waiting. The wrapper clears waiter before calling onEnd, so onEnd itself can start a
    /// new wait.
    /// </summary>
    public void StartWait(Func<bool> waitF, Action onEnd)
    {
        if (waiter != null)
        {
            Debug.LogError("GameServer::waiter busy");
            onEnd();
            return;
        }
        waiter = new Waiter();
        waiter.StartWait(waitF, () => {
            waiter = null;
            onEnd();
        });
    }
    #endregion
    #region busy
    public bool busy()
    {
        // True while the request layer's busy counter is above zero.
        return global::Api.Net.Requests.busyCount > 0;
    }
    #endregion

    #region force clear

    /// <summary>
    /// Releases every listed holder and expires the server-time estimate; cached responses stay in
    /// place but count as stale for CacheCheck.
    /// </summary>
    public void forceClear()
    {
        foreach(var api in allApi)
        {
            api.Reset();
        }

        lastGetServerLocalTime = DateTime.FromFileTimeUtc(0);
    }
    #endregion
}
}
