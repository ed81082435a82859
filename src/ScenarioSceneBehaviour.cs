/*
 * Drives the scenario scene. On construction it registers itself with ScenarioSelector as the
 * source scene "Scenario" and installs the callback that changes scenes. On start it runs the
 * ADVCtrl found on the "SceneCtrl" object. GetStartScript turns ScenarioSelector's current mode
 * into a single start command and pops queued scenario tags where the mode needs one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BranoTo;

public class ScenarioSceneBehaviour : BaseScene
{
    /// <summary>
    /// Runs when the object is constructed and overwrites any earlier registration.
    /// ScenarioSelector.ChangeScene clears the callback after one use, so this registration serves
    /// at most one scene change.
    /// </summary>
    public ScenarioSceneBehaviour()
    {
        ScenarioSelector.SetFromScene("Scenario");
        ScenarioSelector.SetChangeSceneFunction((sceneType, onCompleteFadeout) =>
        {
            ChangeSceneWithAction(sceneType, null, 1.0f, onCompleteFadeout);
        });
    }

    public override string GetBgmName()
    {
        return null;
    }

    protected override void OnStart()
    {
        GetScenarioEngine().Run();
    }

    /// <summary>
    /// Searches by object name on each call. If no "SceneCtrl" object exists, Find returns null and
    /// the GetComponent call throws NullReferenceException.
    /// </summary>
    public ADVCtrl GetScenarioEngine()
    {
        return GameObject.Find("SceneCtrl").GetComponent<ADVCtrl>();
    }

    public override Boomlagoon.JSON.JSONObject GetStartScript(out bool noExitScenario)
    {
        // Every mode leaves this false.
        noExitScenario = false;
        var mode = ScenarioSelector.GetMode();
        string scenarioTag;
        Belririx.Masterdata.Scenario.Scenario scenario;
        switch (mode)
        {
            case ScenarioMode.Story:
                // Consumes the front tag. With an empty queue this is "", a warning is logged, and
                // the empty tag is still looked up.
                scenarioTag = ScenarioSelector.PopNextScearioTag();
                scenario = Belririx.Masterdata.Scenario.Scenario.GetByTag(scenarioTag);
                // The chapter is cast to double to fit a JSON number. isDramatics is true only
                // when the subtype is Drama; a null subtype gives false.
                return ScriptCommand.Create("startStory", new Dictionary<string, Boomlagoon.JSON.JSONValue>
                {
                    {"scenarioTag", scenarioTag},
                    {"chapter", (double)MyApplication.Instance.GetCurrentChapter()},
                    {
                        "isDramatics",
                        scenario.ScenarioSubType == Belririx.Masterdata.Scenario.ScenarioSubType.Drama &&
                        scenario.ScenarioSubType.HasValue
                    }
                });
            case ScenarioMode.Scenario:
                // Always starts script number 1 and leaves the tag queue untouched.
                return ScriptCommand.Create("startScript", new Dictionary<string, Boomlagoon.JSON.JSONValue>
                {
                    {"scriptNo", 1d},
                });
            // The two test modes take no parameters and consume no tag.
            case ScenarioMode.ModelTest:
                return ScriptCommand.Create("startModelTest");
            case ScenarioMode.ScenarioConvertTest:
                return ScriptCommand.Create("startConverterTest");
            // Tutorial, SwitchStory and Information each pop one tag and pass it through
            // unchanged.
            case ScenarioMode.Tutorial:
                return ScriptCommand.Create("startTutorial", new Dictionary<string, Boomlagoon.JSON.JSONValue>
                {
                    {"scenarioTag", ScenarioSelector.PopNextScearioTag()}
                });
            case ScenarioMode.SwitchStory:
                return ScriptCommand.Create("switchStory", new Dictionary<string, Boomlagoon.JSON.JSONValue>
                {
                    {"scenarioTag", ScenarioSelector.PopNextScearioTag()}
                });
            case ScenarioMode.Information:
                return ScriptCommand.Create("startInformation", new Dictionary<string, Boomlagoon.JSON.JSONValue>
                {
                    {"scenarioTag", ScenarioSelector.PopNextScearioTag()}
                });
        }
        // Reached only by a mode that none of the cases handles.
        throw new InvalidOperationException("Sorry, not implemented");
    }
}
