/*
 * Checks whether getting a given clan unlocks a story and, if it does, shows a one-button notice
 * dialog for it. Show runs IsOpenStory first, which sets at most one of storyObject, mainStory or
 * eventQuest. It then starts OpenStory, which fetches the opened stories from the server and
 * merges them into GameServer's list. CreateDialog reads whichever field was set to name the
 * story. The coroutine waits for the dialog to load, fills in its image and caption, then waits
 * for it to go away, while the caller's onClose runs through OnClose.
 */
using CommonWindow;
using Belririx;
using Belririx.Api.Models.Story;
using Belririx.Masterdata.Story;
using Belririx.Masterdata.Clan;
using Belririx.Api.Net.Story;
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

/// <summary>
/// 新しいストーリー解禁の通知
/// </summary>
public class NewStoryNotice : MonoBehaviour
{
    /// <summary>
    /// Created by CreateDialog. It stays null when the request fails, which is how OpenStory knows
    /// to end early.
    /// </summary>
    Dialog   dialog;
    Clan    clan;
    /// <summary>
    /// Set by IsOpenStory when an existing opened-story entry still has its flag false. OpenStory
    /// sets IsOpened to true on it once the dialog is gone.
    /// </summary>
    StoryObject storyObject;
    /// <summary>
    /// Set by IsOpenStory when a main story has no opened-story entry yet. CreateDialog takes its
    /// RootTag to look up the story name.
    /// </summary>
    MainStory mainStory;
    /// <summary>
    /// Set by IsOpenStory when an event quest has no opened-story entry yet. CreateDialog prefers
    /// its RootTag over mainStory's.
    /// </summary>
    EventQuest eventQuest;
    Action onClose;

    //-------------------------
    // ストーリー解禁の通知を表示
    public void Show(Clan clan, Action onClose)
    {
        this.onClose = onClose;
        this.clan = clan;
        if (!IsOpenStory(clan.Id.Get()))
        {
            Debuglogger.Log($"----- ストーリー開放なし クラン名 -----{clan.Name}");
            OnClose();
            return;
        }
        StartCoroutine(OpenStory());
    }

    //=====================================================
    // 開放済みストーリーを取得して反映し、
    // ダイアログを表示して閉じられるのを待つ
    private IEnumerator OpenStory()
    {
        // Iterating the future below yields until the response arrives. The callback does the
        // merge and creates the dialog before the loop ends.
        var future = GetOpenedStories.Post(new GetOpenedStories.Request("all", 15));
        future.SetCallback((f) =>
        {
            if (f.HasException || f.Result.IsError)
            {
                Debuglogger.LogError("OpenStoryに失敗" + (f.HasException ? f.Exception.Message : f.Result.ErrorCode));
            }
            else
            {
                var response = f.Result;
                var stories = GameServer.Instance.OpendStories.ToList();
                // Merges by Id plus StoryType: matching entries are replaced in place and the rest
                // are appended. With local A, B and server B', C, the list becomes A, B', C.
                foreach (var story in response.Stories)
                {
                    var match = stories.FirstOrDefault((ol) => {
                        return ol.Id() == story.Id() && ol.StoryType == story.StoryType;
                    });
                    if (match != null)
                    {
                        stories[stories.IndexOf(match)] = story;
                    }
                    else
                    {
                        stories.Add(story);
                    }
                }
                // UpdateStory receives the whole merged list, not just what the server returned.
                response.Stories = stories.ToArray();
                GameServer.Instance.UpdateStory(response, null);

                //-----------------
                // ダイアログ作成
                CreateDialog();
            }
        });
        foreach (var wait in future)
        {
            yield return wait;
        }
        // If the request failed, CreateDialog never ran and dialog is still null, so the caller's
        // callback runs at once and the wait is skipped.
        if (dialog == null)
        {
            OnClose();
            yield break;
        }
        // Leaves the loop as soon as either flag is true.
        while (!dialog.isWindowResourceLoaded && !dialog.isReady)
        {
            yield return null;
        }

        dialog.SetImage(KuranIcon.LoadClanIcon(clan));
        dialog.SetCaption(string.Format("{0}の\n新しいエピソードが解禁されました！", clan.Name));
        // Unity's overloaded equality treats a destroyed component as null, so this waits until
        // the dialog component has been destroyed.
        while (dialog != null)
        {
            yield return null;
        }
        // Reached only after the dialog is destroyed, so the existing entry is marked opened no
        // earlier than that.
        if (storyObject != null)
        {
            storyObject.IsOpened = true;
        }
        yield return null;
    }

    //=====================================================
    // ダイアログ作成
    private void CreateDialog()
    {
        dialog = gameObject.AddComponent<Dialog>();
        string storyName = string.Empty;
        string rootTag = string.Empty;
        // IsOpenStory sets only one of the three fields. A storyObject leaves rootTag empty, so
        // the name comes out empty and the title shows as 【】.
        if(storyObject != null)
        {
            rootTag = string.Empty;
        }
        if (mainStory != null)
        {
            rootTag = mainStory.RootTag;
        }
        if (eventQuest != null)
        {
            rootTag = eventQuest.RootTag;
        }
        storyName = GetStoryName(rootTag);
        Debuglogger.Log($"--------- {storyName} 開放 クラン名 {clan.Name} -----------");
        dialog.Make(Dialog.Kind.Ok, "Dialog_new_story", null, string.Format("【{0}】", storyName), "DialogOpen", null);
        dialog.SetAlignment(Dialog.Alignment.Center);
        dialog.SetEnableHardButton(true);
        // In the normal path, the OK button is what runs the caller's onClose.
        dialog.SetOkEvent(() => OnClose());
    }

    //-------------------------------------
    // RootTagから名前を取得
    private string GetStoryName(string rootTag)
    {
        var stories = StoryRoot.All();
        // An empty tag returns empty without scanning. Otherwise the first StoryRoot with a
        // matching TagName wins, and no match also gives empty.
        if (rootTag == string.Empty)
        {
            return string.Empty;
        }

        foreach (var story in stories)
        {
            if (story.TagName == rootTag)
            {
                return story.StoryName;
            }
        }
        return string.Empty;
    }

    //---------------------------
    // ストーリーが開放されているかのチェック
    private bool IsOpenStory(int clanId)
    {
        // Clan id 0 returns before the fields are reset. Show then only calls OnClose, so the
        // leftover values are never read.
        if(clanId == 0)
        {
            return false;
        }
        // Cleared so that a reused component does not carry a previous clan's result into
        // CreateDialog.
        storyObject = null;
        mainStory = null;
        eventQuest = null;
        // Keeps GetClan conditions whose CompareTarget, parsed as float and truncated, equals the
        // clan id, so "12.0" matches clan 12. The query is lazy and rescans Condition.All on every
        // pass of the inner loops.
        var conds = Condition.All().Where(c => c.ConditionType == ConditionType.GetClan && (int)float.Parse(c.CompareTarget) == clanId);
        // Event quests are searched before main stories, and the first hit returns true.
        foreach (var quest in EventQuest.All())
        {
            foreach (var condition in conds)
            {
                if (quest.Condition1 == condition.Id.Get())
                {
                    var storys = GameServer.Instance.OpendStories.Where((s) => { return s.StoryType == StoryType.QuestType && s.Id() == quest.Id.Get(); });
                    Debuglogger.Log($"{storys.Count()}");
                    if (storys != null && storys.Count() > 0)
                    {
                        foreach(var story in storys)
                        {
                            // IsOpened is a nullable bool, so this holds only when it has the
                            // value false. Entries that are null or true are skipped and the
                            // search goes on.
                            if(!story.IsOpened == true && story.IsOpened.HasValue)
                            {
                                Debuglogger.Log($"イベントクエスト：{story.TagName()}のOpenフラグを立てました");
                                storyObject = story;
                                return true;
                            }
                        }
                    }else
                    {
                        // No opened-story entry for this quest means it has just been unlocked.
                        Debuglogger.Log($"イベントクエスト：{quest.TagName}を開放しました。");
                        eventQuest = quest;
                        return true;
                    }
                    
                }
            }
        }

        foreach (var story in MainStory.All())
        {
            foreach (var condition in conds)
            {
                if (story.Condition1 == condition.Id.Get())
                {
                    var storys = GameServer.Instance.OpendStories.Where((s) => { return s.StoryType == StoryType.StoryType && s.Id() == story.Id.Get(); });
                    if (storys != null && storys.Count() > 0)
                    {
                        foreach (var ol in storys)
                        {
                            if (!ol.IsOpened == true && ol.IsOpened.HasValue)
                            {
                                Debuglogger.Log($"メインクエスト：{ol.TagName()}のOpenフラグを立てました");
                                storyObject = ol;
                                return true;
                            }
                        }
                    }else
                    {
                        Debuglogger.Log($"メインクエスト：{story.TagName}を開放しました。");
                        mainStory = story;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    //-------------------------------
    // OK
    public void OnClose()
    {
        if (onClose != null)
        {
            onClose();
        }
    }
}
