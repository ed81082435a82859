/*
 * Runs a window's first-time tutorial pop-ups as a coroutine: it looks for a "Tutorial" child
 * under the given panel and shows its children one at a time, waiting for each to be closed before
 * opening the next. Each pop-up is filtered three ways: by a chapter or trinary tag in its name,
 * by whether it was already recorded in MyApplication.Instance.TutorialShown, and by an optional
 * TutorialHook. Two more optional callbacks take part: isReadyToTutorial can delay a pop-up or
 * block its back-button close, and OnFinishedTutorial is told after each one closes. At the end
 * the keys of what was seen are recorded so the set is not repeated. InTutorial is the shared flag
 * that windows poll to know a tutorial is running.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Shand;
using System.Linq;
using System;

namespace Belririx
{
    public class CutinTutorial
    {
        /// <summary>
        /// True while pop-ups are being shown; it drops to false while isReadyToTutorial holds a
        /// pop-up back, so anyone polling it can resume during that gap.
        /// </summary>
        public bool InTutorial = false;
        /// <summary>
        /// Consulted with each child's name once the chapter and trinary filters pass; a null hook
        /// or an unlisted result lets the pop-up show.
        /// </summary>
        public Func<string, TutorialHookResult> TutorialHook;
        public Action<string> OnFinishedTutorial;
        /// <summary>
        /// Return value per child name: 0 waits a frame and asks again, 1 shows the pop-up with
        /// back-button closing, and any other value shows it without back-button closing.
        /// </summary>
        public Func<string, int> isReadyToTutorial;
        /// <summary>
        /// Shared by every pop-up: the Escape key invokes it, and each pop-up adds its AutoClose
        /// listener only while it is open.
        /// </summary>
        UnityEvent tutorialBackButtonEvent = new UnityEvent();

        /// <summary>
        /// Looks up the scene object by name on every call instead of caching it.
        /// </summary>
        public T GetSceneBehaviour<T>()
        {
            return GameObject.Find("SceneBehaviour").GetComponent<T>();
        }
        public void PlaySeTag(string tagname)
        {
            GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
        }
    
        /// <summary>
        /// onTutorialFinished is called on every path, including when nothing is shown. The
        /// prefabname argument becomes the prefix of every record key.
        /// </summary>
        public IEnumerator TutorialStart(Action onTutorialFinished, Transform Panel, string prefabname, string subdir = null)
        {
            bool plane = true;
            string tutorialpath = "Tutorial";
            // A sub-directory gets its own tutorial node and its own record key. For example,
            // prefab "UI/Shop" with subdir "A" reads "A/Tutorial" and records under "UI/Shop/A".
            if (subdir != null)
            {
                tutorialpath = subdir + "/Tutorial";
                prefabname = prefabname + "/" + subdir;
            }
            bool skip = false;
            Transform tutorial = Panel.FindChild(tutorialpath);
            // The whole set is skipped once the bare prefab key is recorded. That key is written
            // only at the end, after every tagged pop-up has been seen.
            if (tutorial != null && !MyApplication.Instance.TutorialShown.Exists(s => s == prefabname)) 
            {
                // The *tutorial lists collect every tagged child. The *shown lists collect only
                // the tags that are shown in this run and are recorded at the end.
                List<int> chaptertutorial = new List<int>();
                List<int> trinarytutorial = new List<int>();
                List<int> chaptershown = new List<int>();
                List<int> trinaryshown = new List<int>();

                InTutorial = true;
                tutorial.gameObject.SetActive(true);
                for (int i = 0; i < tutorial.childCount; i++)
                {
                    Transform children = tutorial.GetChild(i);
                    if (children == null)
                    {
                        break;
                    }
                    // "_CH" is tested before "_C" because a "_CH" name also begins with "_C".
                    if (children.name.Substring(0, 3) == "_CH")
                    {
                        // Trinary tags are one-based in the name and zero-based in the index:
                        // "_CH02" gives n = 1. It shows only when n equals the current trinary
                        // index and "<prefab>_CH1" is not yet recorded.
                        var n = int.Parse(children.name.Substring(3, 2)) - 1;
                        trinarytutorial.Add(n);
                        if (MyApplication.Instance.GetCurrentTrinaryIndex() != n || MyApplication.Instance.TutorialShown.Exists(s => s == (prefabname + "_CH" + n.ToString()))) continue;
                        if (!trinaryshown.Contains(n))
                            trinaryshown.Add(n);
                    }
                    else if (children.name.Substring(0, 2) == "_C")
                    {
                        // Chapter tags show from that chapter onward. "_C03" gives n = 3 and shows
                        // when the current chapter is 3 or more and "<prefab>_C3" is not recorded.
                        var n = int.Parse(children.name.Substring(2, 2));
                        chaptertutorial.Add(n);
                        if (MyApplication.Instance.GetCurrentChapter() < n || MyApplication.Instance.TutorialShown.Exists(s => s == (prefabname + "_C" + n.ToString()))) continue;
                        if (!chaptershown.Contains(n))
                            chaptershown.Add(n);
                    }

                    if (TutorialHook != null)
                    {
                        var ret = TutorialHook(children.name);
                        switch (ret)
                        {
                            // Records a one-off key for this child at once, before it is shown, so
                            // that it appears only once even if the set as a whole is never
                            // finished.
                            case TutorialHookResult.ShowIfFirst:
                                if (MyApplication.Instance.TutorialShown.Exists(s => s == (prefabname + children.name))) continue;
                                MyApplication.Instance.AddTutirialShown(prefabname + children.name);
                                break;
                            case TutorialHookResult.SkipThis:
                                continue;
                            // Marks the run so that, for an untagged set, the bare prefab key is
                            // not recorded and the set will run again next time.
                            case TutorialHookResult.SkipAndDoNotFinish:
                                skip = true;
                                continue;
                        }
                    }
                    // The first pop-up that actually shows is preceded by a half-second overlay
                    // from Resources "UI/PlanePanel", which is then destroyed. Skipped children
                    // never trigger it.
                    if (plane)
                    {
                        plane = false;
                        var planePanel = UnityEngine.Object.Instantiate(
                            Resources.Load<GameObject>("UI/PlanePanel")) as GameObject;
                        planePanel.SetActive(true);
                        yield return new WaitForSeconds(0.5f);
                        planePanel.SetActive(false);
                        UnityEngine.Object.Destroy(planePanel);
                    }
                    var canClose = true;
                    if (isReadyToTutorial != null)
                    {
                        while (isReadyToTutorial(children.name) == 0)
                        {
                            InTutorial = false;
                            yield return null;
                        }
                        InTutorial = true;
                        canClose = isReadyToTutorial(children.name) == 1;
                    }
                    bool end = false;
                    PlaySeTag("TutorialDialogOpen");
                    children.gameObject.SetActive(true);
                    // A centre button, when present, becomes the close control. Its old listeners
                    // are cleared because the same button object is reused each run.
                    var centerbuttonObj = children.FindChild("Panel/PicArea/CenterButton");
                    if (centerbuttonObj != null)
                    {
                        var centerbutton = centerbuttonObj.GetComponent<UnityEngine.UI.Button>().onClick;
                        centerbutton.RemoveAllListeners();
                        centerbutton.AddListener(() =>
                        {
                            children.gameObject.SetActive(false);
                            PlaySeTag("Ok");
                            end = true;
                        });
                    }
                    UnityAction AutoClose = () =>
                    {
                        children.gameObject.SetActive(false);
                        PlaySeTag("Ok");
                        end = true;
                    };
                    // Only closable pop-ups mark the common dialog as active. The flag is cleared
                    // after the pause below.
                    if (canClose)
                    {
                        tutorialBackButtonEvent.AddListener(AutoClose);
                        CommonWindow.Dialog.isDialogWindowActive = true;
                    }
                    while (!end)
                    {
                        // With no centre button, any tap closes the pop-up once the touch is
                        // released. That path hides the child before leaving the loop.
                        if (centerbuttonObj == null && Input.GetMouseButtonDown(0))
                        {
                            while (!Input.GetMouseButtonUp(0)) yield return null;
                            children.gameObject.SetActive(false);
                            break;
                        }
                        if (canClose && Input.GetKeyDown(KeyCode.Escape))
                        {
                            tutorialBackButtonEvent.Invoke();
                        }
                        yield return null;
                    }
                    // Removing the listener keeps a later Escape press from re-closing this
                    // pop-up. The 0.2 s pause keeps one tap from reaching the next pop-up.
                    tutorialBackButtonEvent.RemoveListener(AutoClose);
                    yield return new WaitForSeconds(0.2f);
                    if (canClose)
                    {
                        CommonWindow.Dialog.isDialogWindowActive = false;
                    }
                    if (OnFinishedTutorial != null)
                    {
                        OnFinishedTutorial(children.name);
                    }
                }
                Debug.Log("#tutorial_end:" + prefabname + "|" + skip);
                // An untagged set is finished as soon as the loop ends, unless SkipAndDoNotFinish
                // was returned for any child.
                if (chaptertutorial.Count == 0 && trinarytutorial.Count == 0)
                {
                    if (!skip)
                        MyApplication.Instance.AddTutirialShown(prefabname);
                }
                else
                {
                    // f and g become true when there are no tags of that kind, or when every tag
                    // of that kind has its key recorded. The bare prefab key is written only when
                    // both hold, e.g. _C01 and _C03 with only chapter 1 reached leave the set
                    // open.
                    var f = chaptertutorial.Count == 0;
                    foreach (var chap in chaptershown)
                    {
                        MyApplication.Instance.AddTutirialShown(prefabname + "_C" + chap.ToString());
                    }
                    if (chaptertutorial.All(chap => MyApplication.Instance.TutorialShown.Exists(s => s == (prefabname + "_C" + chap.ToString()))))
                    {
                        f = true;
                    }
                    var g = trinarytutorial.Count == 0;
                    foreach (var chap in trinaryshown)
                    {
                        MyApplication.Instance.AddTutirialShown(prefabname + "_CH" + chap.ToString());
                    }
                    if (trinarytutorial.All(chap => MyApplication.Instance.TutorialShown.Exists(s => s == (prefabname + "_CH" + chap.ToString()))))
                    {
                        g = true;
                    }

                    if (f && g)
                    {
                        MyApplication.Instance.AddTutirialShown(prefabname);
                    }
                }
                InTutorial = false;
            }
            else
            {
                InTutorial = false;
            }

            onTutorialFinished();
            yield return null;
        }
    }
}
