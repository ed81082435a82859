/*
 * Keeps opened stories in step with the game server through one shared, lazily created instance.
 * CheckStoryData is the entry coroutine. Its flags decide whether it fetches story info and opens
 * stories without prerequisites, refreshes the scenario list, and runs scenarioStoryCheck, which
 * opens follow-ups and posts progress for stories whose scenarios are seen. It ends by storing
 * server time in TimeNow. SetNewStory and getLovetalkArrival then count stories, testing schedules
 * against TimeNow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Belririx;
using System.Linq;
using Net = Belririx.Api.Net;
using StoryGroup = Belririx.GameServer.StoryGroup;
using Belririx.Api.Models;
using Belririx.Api.Models.Story;
using Util;

public class StoryProgressCheck
{
    static StoryProgressCheck instance;
    public static StoryProgressCheck Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new StoryProgressCheck();
            }
            return instance;
        }

    }

    /// <summary>
    /// Restores the flags so the next CheckStoryData reloads story info and the scenario list;
    /// needUpdateScenario has no initializer, so it stays false until this runs.
    /// </summary>
    public void Reset()
    {
        this.needLoadStory = true;
        this.needUpdate = false;
        this.needUpdateScenario = true;
        this.isCheckStoryDataRunning = false;
    }

    public bool needLoadStory = true;
    public bool needUpdate = false;
    public bool needUpdateScenario;
    public DateTime TimeNow;
    public bool isCheckStoryDataRunning = false;
    static int NewStory = 0;
    /// <summary>
    /// Built once, on first use by makeStoryList, and shared by all later calls.
    /// </summary>
    static Func<Belririx.Masterdata.Story.StoryType, int, StoryObject> makeObj;

    public IEnumerator CheckStoryData(StoryGroup group, Action onEnd = null, string forceCid = null)
    {
        // A second caller does none of the work: it waits a frame at a time until the running
        // check clears the flag, then only invokes its own onEnd, ignoring its group and forceCid.
        if (this.isCheckStoryDataRunning) {
            while (this.isCheckStoryDataRunning)
            {
                yield return null;
            }
            if (onEnd != null) onEnd();
            yield break;
        }
        this.isCheckStoryDataRunning = true;

        if (this.needLoadStory)
        {
            string cid = MyApplication.Instance.GetCurrentCharacterObject().Character.Cid;
            if (forceCid != null) cid = forceCid;
            yield return GameServer.RetrieveStoryInfoCoroutine(cid, group);
            yield return initialStoryCheck();
            this.needLoadStory = false;
        }
        // Refreshing the scenario list sets needUpdate, so scenarioStoryCheck runs later in this
        // same pass.
        if (this.needUpdateScenario)
        {
            yield return GameServer.RetrieveScenarioListCoroutine((r) => { }, false);
            this.needUpdateScenario = false;
            this.needUpdate = true;
        }
        
        if (this.needUpdate)
        {
            yield return this.UpdateStoryData(group);
        }
        yield return GameServer.GetServerTimeCoroutine(delegate(DateTime now) { 
            this.TimeNow = now;
            
        });
        // Cleared before onEnd so that the callback can start another check without falling into
        // the wait branch.
        this.isCheckStoryDataRunning = false;
        if (onEnd != null) onEnd();

    }
    /// <summary>
    /// Unlike CheckStoryData, neither update method checks or sets isCheckStoryDataRunning.
    /// </summary>
    public IEnumerator UpdateBattleStoryData(StoryGroup group, Action onEnd = null)
    {
        needUpdate = false;
        yield return scenarioStoryCheck(group, true);
        if (onEnd != null) onEnd();
    }

    public IEnumerator UpdateStoryData(StoryGroup group, Action onEnd = null)
    {
        needUpdate = false;
        yield return scenarioStoryCheck(group, false);
        if (onEnd != null) onEnd();
    }

    /// <summary>
    /// Collects the type and id of each MainStory entry that chk accepts, then maps the pairs
    /// lazily. Every enumeration of the result therefore builds fresh StoryObject instances that
    /// carry only type and id, and openStory's Any() and foreach each enumerate it.
    /// </summary>
    IEnumerable<StoryObject> makeStoryList(Func<Belririx.Masterdata.Story.MainStory, Belririx.Masterdata.Story.StoryType, bool> chk)
    {
        List<KeyValuePair<Belririx.Masterdata.Story.StoryType, int>> dic = new List<KeyValuePair<Belririx.Masterdata.Story.StoryType, int>>();
        Belririx.Masterdata.Story.MainStory.EnumAll((t, s) =>
        {
            if (chk(s, t))
            {
                dic.Add(new KeyValuePair<Belririx.Masterdata.Story.StoryType, int>(t, s.Id.Get()));
            }
        });
        if (makeObj == null)
        {
            makeObj = (Belririx.Masterdata.Story.StoryType st, int id) =>
            {
                var so = new StoryObject(st, null, null, null, null, 0, 0, true);
                so.SetId(id);
                return so;
            };
        }
        return dic.Select(s => makeObj(s.Key, s.Value));
    }

    /// <summary>
    /// Opens main stories that are not yet opened and have both ConditionNormal and Condition1 at
    /// 0, then retrieves story info for both groups so OpendStories includes them; nothing is
    /// retrieved when no story qualifies.
    /// </summary>
    IEnumerator initialStoryCheck()
    {
        var opendStories = GameServer.Instance.OpendStories;
        var openlist = makeStoryList((s, t) =>
        {
            if (opendStories.Any(os => os.StoryType == t && os.Id() == s.Id.Get())) return false;
            if (s.ConditionNormal == 0 && s.Condition1 == 0) return true;
            return false;
        });
        if (openlist.Any())
        {
            yield return openStory(openlist);
            yield return GameServer.RetrieveStoryInfoCoroutine(MyApplication.Instance.GetCurrentCharacterObject().Character.Cid,StoryGroup.Both);
        }
    }
    /// <summary>
    /// Posts one OpenStory request per story and finishes each before the next by yielding the
    /// result's steps; a failure is only logged and the loop goes on.
    /// </summary>
    IEnumerator openStory(IEnumerable<StoryObject> openlist)
    {
        if (openlist.Any())
        {
            foreach (var s in openlist)
            {
                Debug.Log("open new story:" + s.Id().ToString());
                var result = Net.Story.OpenStory.Post(new Net.Story.OpenStory.Request(s, true));
                result.SetCallback(f =>
                {
                    if (f.HasException || f.Result.IsError)
                    {
                        Debug.LogError("OpenStoryに失敗" + f.Result.ErrorCode);
                    }
                });
                foreach (var v in result) yield return v;
            }
        }
    }

    IEnumerator scenarioStoryCheck(StoryGroup group, bool isBattle)
    {
        var storyObj = GameServer.Instance.OpendStories.Where(s => group.CompareTo(s.StoryKind().StoryGroup()) == 0);
        Func<int, string> scenarioTagOf = id => Belririx.Masterdata.Scenario.Scenario.Get(TaggedInt32<Belririx.Masterdata.Scenario.ScenarioTag>.Make(id)).ScenarioTag;
        // Only scenarios that are active and no longer new count as seen.
        var senlist = GameServer.Instance.ScenarioItems.Where(s
            => s.IsActive && !s.IsNew
        );
        Func<StoryObject, bool> SenarioAny = (so) =>
        {
            if (isBattle && so.StoryKind() == Belririx.Masterdata.Story.StoryKind.Battle)
            {
                // In battle mode the tag name holds the battle id, parsed as a float and
                // truncated, so a tag of 12.7 gives 12.
                int bid = (int)float.Parse(so.TagName());
                // True when any stage of that battle has a scenario tag that a seen scenario also
                // has.
                if (Belririx.Masterdata.Battle.Stage.All().Where(bs => bs.Battle.Id.Get() == bid && !string.IsNullOrEmpty(bs.ScenarioTag)).Any(bs => senlist.Any(sc => scenarioTagOf(sc.ScenarioId) == bs.ScenarioTag)))
                {
                    return true;
                }
            }
            else if (!isBattle && so.StoryKind() != Belririx.Masterdata.Story.StoryKind.Battle)
            {
                // A non-battle story matches when a seen scenario's tag equals the story's tag
                // name.
                if (senlist.Any(sc => scenarioTagOf(sc.ScenarioId) == so.TagName()))
                {
                    return true;
                }
            }
            return false;
        };
        var opendList = GameServer.Instance.OpendStories;
        var updateobj = storyObj.Where(s => s.Cleared.Value == 0).Where(SenarioAny);
        
        foreach (var so in updateobj)
        {
            var openlist = makeStoryList((s, t) =>
            {
                // A follow-up has the same type, names this story as ConditionNormal, and has no
                // Condition1. The opened check compares type and id.
                if (t == so.StoryType && s.ConditionNormal == so.Id() && s.Condition1 == 0 && !opendList.Any(os => os.StoryType == t && os.Id() == s.Id.Get()))
                {
                    return true;
                }
                return false;
            });
            if (openlist.Any())
            {
                yield return openStory(openlist);
            }

            // Posted after any follow-ups are opened, passing the story with 1f and 1; an error is
            // only logged.
            var result = Net.Story.SetProgress.Post(new Net.Story.SetProgress.Request(so, 1f, 1));
            result.SetCallback(f =>
            {
                if (f.HasException || f.Result.IsError)
                {
                    // 取れなかったのはしかたない
                    Debug.LogError("SetProgress" + f.Result.ErrorCode);
                }
            });
            foreach (var v in result)
            {
                Debug.Log("ret ok");
                yield return v;
            }
        }

    }

    /// <summary>
    /// Returns the count stored by the last finished SetNewStory, or 0 before any.
    /// </summary>
    public int GetNewStory()
    {
        return NewStory;
    }
    public IEnumerator SetNewStory(StoryGroup group, Action onEnd = null)
    {
        // The count is taken inside onEnd, which also runs when this call only waited for another
        // check, so TimeNow has been refreshed either way.
        yield return Instance.CheckStoryData(group, () =>
            {
                // Counts uncleared opened stories of StoryType.StoryType whose tag name lacks
                // "tutorial" and that have a MainStory entry in schedule under an enabled root.
                int cnt = GameServer.Instance.OpendStories.Count(s => s.StoryType == Belririx.Masterdata.Story.StoryType.StoryType && s.Cleared.Value == 0 && !s.TagName().Contains("tutorial") &&
                    Belririx.Masterdata.Story.MainStory.All().Count(s2 => s2.TagName == s.TagName() && inSchedule(s2.StartDate, s2.EndDate) && rootOpen(s2.RootTag)) != 0
                    );

                    
                NewStory = cnt;
                    
                    if (onEnd != null) onEnd();
            });
    }

    /// <summary>
    /// Counts opened episode or special stories for the character id given as trinary that have an
    /// in-schedule Episode or Special entry with the same tag name and for which
    /// ScenarioSelectionExistCheck returns false; an entry in either table satisfies the schedule
    /// test for either type.
    /// </summary>
    public int getLovetalkArrival(string trinary)
    {
        int cnt = GameServer.Instance.OpendStories.
        Count(s => (s.StoryType == Belririx.Masterdata.Story.StoryType.EpisodeType && s.EpisodeStory.Cid == trinary ||
        s.StoryType == Belririx.Masterdata.Story.StoryType.SpecialType && s.SpecialStory.Cid == trinary) && 
        (Belririx.Masterdata.Story.Episode.All().Count(s2 => s2.TagName == s.TagName() && inSchedule(s2.StartDate, s2.EndDate)) != 0 ||
        Belririx.Masterdata.Story.Special.All().Count(s2 => s2.TagName == s.TagName() && inSchedule(s2.StartDate, s2.EndDate)) != 0)
        &&
        !MyApplication.Instance.ScenarioSelectionExistCheck(s.TagName()));

        return cnt;
    }

    /// <summary>
    /// A bound applies only when it is exactly 19 characters, as in yyyy-MM-dd HH:mm:ss; an empty
    /// string or any other length leaves that side open. Both ends are inclusive. Before any server
    /// time is fetched, TimeNow is DateTime.MinValue, so any start bound fails.
    /// </summary>
    bool inSchedule(string stday,string enday)
    {
        var tn = Instance.TimeNow;
        if (!string.IsNullOrEmpty(stday) && stday.Length == 19 && tn < DateTime.Parse(stday)) return false;
        if (!string.IsNullOrEmpty(enday) && enday.Length == 19 && tn > DateTime.Parse(enday)) return false;
        return true;
    }

    /// <summary>
    /// True when at least one enabled StoryRoot has the given tag; duplicates don't matter.
    /// </summary>
    bool rootOpen(string roottag)
    {
        var q3 =
        from s3 in Belririx.Masterdata.Story.StoryRoot.All()
        where (s3.TagName == roottag)
        where (s3.Enable == true)
        select s3;

        if (q3.Count() == 0)
        {
            return false;
        }
        return true;
    }
}
