/*
 * Holds cross-scene scenario state in one lazily created instance: the mode, a queue of scenario
 * tags, the scene to return to, and one-shot callbacks. Callers set a mode and tags before the
 * scenario scene starts. That scene reads the mode and pops tags. ChangeScene invokes the
 * registered scene-change callback once and then clears it. lastMode and lastScenarioTag let
 * SetLastMode replay the most recent tag.
 */
using Belririx.Masterdata.Scenario;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;



public class ScenarioSelector
{
    private static ScenarioSelector _instance;

    /// <summary>
    /// Stays null until a tag-taking SetMode runs. Index 0 is the next tag to pop.
    /// </summary>
    private List<string> scenarioTagSequence;
    private ScenarioMode mode = ScenarioMode.Scenario;

    private string fromScene = string.Empty;
    private Action<SceneType, Action> changeSceneFunction;
    private Action onScenarioEnd;
    private Action onScenarioStarted;

    /// <summary>
    /// Reset to Home after every call to the ChangeScene overload that takes only a callback.
    /// </summary>
    public static SceneType AfterScenarioScene
    {
        get
        {
            return Instance.afterScenarioScene;
        }
        set
        {
            Instance.afterScenarioScene = value;
        }
    }

    private SceneType afterScenarioScene = SceneType.Home;
    /// <summary>
    /// Updated only by the SetMode overloads that take tags.
    /// </summary>
    private ScenarioMode lastMode;
    /// <summary>
    /// Set by PopNextScearioTag, so it holds the last tag popped, not the last tag queued.
    /// </summary>
    private string lastScenarioTag = string.Empty;

    private ScenarioSelector() { }

    public static ScenarioSelector Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ScenarioSelector();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Swaps only the mode and returns the previous one so the caller can restore it. The queue and
    /// lastMode are untouched.
    /// </summary>
    public static ScenarioMode SetMode(ScenarioMode mode)
    {
        var original = Instance.mode;
        Instance.mode = mode;
        return original;
    }

    public static void SetMode(ScenarioMode mode, string scenarioTag)
    {
        Instance.mode = mode;
        Instance.lastMode = Instance.mode;
        Instance.scenarioTagSequence = new List<string> {scenarioTag};
    }

    public static void SetMode(ScenarioMode mode, IEnumerable<string> scenarioTagSequence)
    {
        Instance.mode = mode;
        Instance.lastMode = Instance.mode;
        // ToList copies the sequence, so later changes to the caller's collection do not reach the
        // queue.
        Instance.scenarioTagSequence = scenarioTagSequence.ToList();
    }

    /// <summary>
    /// Example: SetMode(Story, ["a","b"]) followed by a pop of "a" leaves ["a"] here, and "b" is
    /// dropped. If nothing was popped yet, the queue becomes [""], and the next pop returns ""
    /// without a warning.
    /// </summary>
    public static void SetLastMode()
    {
        Instance.mode = Instance.lastMode;
        Instance.scenarioTagSequence = new List<string> {Instance.lastScenarioTag};
    }

    public static void SetChangeSceneFunction(Action<SceneType, Action> f)
    {
        Instance.changeSceneFunction = f;
    }

    public static void SetFromScene(string sceneName)
    {
        Instance.fromScene = sceneName;
    }

    public static string GetFromScene()
    {
        return Instance.fromScene;
    }

    public static void ClearFromScene()
    {
        Instance.fromScene = String.Empty;
    }

    public static void ChangeScene(SceneType sceneName, Action onCompleteFadeout)
    {
        // The callback is cleared before it is invoked, so a callback that registers a new
        // function keeps that new function. A second call without a new registration only logs an
        // error.
        var tempFunction = Instance.changeSceneFunction;
        if (tempFunction != null)
        {
            Instance.changeSceneFunction = null;
            tempFunction(sceneName, onCompleteFadeout);
        }
        else
        {
            Debug.LogError("ChangeScene: Instance.changeSceneFunction is null.");
        }
    }

    public static void ChangeScene(Action onCompleteFadeout)
    {
        // The target is read before the reset below. The reset to Home happens even when no
        // callback was registered.
        ChangeScene(Instance.afterScenarioScene, onCompleteFadeout);
        Instance.afterScenarioScene = Belririx.Masterdata.Scenario.SceneType.Home;
    }

    public static void SetScenarioEndEvent(Action f)
    {
        Instance.onScenarioEnd = f;
    }

    public static void SetScenarioStartEvent(Action f)
    {
        Instance.onScenarioStarted = f;
    }

    /// <summary>
    /// The started callback is cleared whether or not one was set.
    /// </summary>
    public static void CallScenarioStartedEvent()
    {
        if (Instance.onScenarioStarted != null)
        {
            Instance.onScenarioStarted();
        }

        Instance.onScenarioStarted = null;
    }

    /// <summary>
    /// The end callback is cleared only after it runs.
    /// </summary>
    public static void CallScenarioEndEvent()
    {
        if (Instance.onScenarioEnd != null)
        {
            Instance.onScenarioEnd();
            Instance.onScenarioEnd = null;
        }
    }

    public static ScenarioMode GetMode()
    {
        return Instance.mode;
    }

    public static void DuplicateScenarioScquence()
    {
    }

    /// <summary>
    /// An empty or null queue returns "" and leaves lastScenarioTag unchanged.
    /// </summary>
    public static string PopNextScearioTag()
    {
        if (Instance.scenarioTagSequence == null || Instance.scenarioTagSequence.Count == 0)
        {
            Debug.LogWarning("ScenarioSelector:PopNextScearioTag: scenarioTagSequence is empty");
            return string.Empty;
        }

        var tag = Instance.scenarioTagSequence[0];
        Instance.scenarioTagSequence.RemoveAt(0);
        Instance.lastScenarioTag = tag;
        return tag;
    }

    /// <summary>
    /// True for both a null queue and an empty one.
    /// </summary>
    public static bool IsEmptyScenarioSequence()
    {
        return Instance.scenarioTagSequence == null || Instance.scenarioTagSequence.Count == 0;
    }
}
