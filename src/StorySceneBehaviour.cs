/*
 * Sets up the story selection scene. OnStart opens a StorySelectWindow as a modal with the scene
 * argument. IsReady, which the screen saver's scene change polls before fading in, stays false
 * until an optional home request answers.
 */
using UnityEngine;

using Belririx;

using KNet = Belririx.Api.Net;

using Masterdata = Belririx.Masterdata;

using Util;
using Belririx.Api.Models;
using Belririx.Masterdata;
using Belririx.Masterdata.Scenario;
using dgw = DebugWindow;

public class StorySceneBehaviour : BaseScene
{
    public GrandMenu  GrandMenu;

    bool ready;
    public static bool NeedRequestHome { get; set; }

    StorySelectWindow storyWindow;
    string arg;
    public override string GetBgmName()
    {
        return "M13";
    }
    protected override void OnStart()
    {
        arg = MyApplication.Instance.GetAndResetSceneArgment();

        // Menu selection is refused during the time slot animation or while a modal window is
        // open.
        GrandMenu.OnSelectMenuHook = (scene) =>
        {
            if (MyApplication.Instance.GetisTimeSlotAnimation()) return false;
            if (HasModalWindow()) return false;
            return true;
        };
        GrandMenu.SetCurrentScene(SceneType.HomeStory);
        this.GrandMenu.Show(false);
        storyWindow = AddModalWindow<StorySelectWindow>();
        storyWindow.Argment = arg;
        SetModalWindow(false);
        storyWindow.OnCloseWindow = () =>
        {
            ClosedModalWindow();
        };
        // NeedRequestHome is cleared after one request, so only the next entry after it is set
        // waits for RequestHome; the callback sets ready whatever the response holds.
        if (NeedRequestHome)
        {
            GameServer.Instance.RequestHome(res => { ready = true; });
            NeedRequestHome = false;
        }else
        {
            ready = true;
        }
    }

    public override bool IsReady()
    {
        return ready;
    }

    protected override void OnUpdate()
    {
        if (Input.GetMouseButtonDown(0))
        {
            DrawMouseDownAnimation(Input.mousePosition);
        }
    }
}
