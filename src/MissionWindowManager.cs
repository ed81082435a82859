/*
 * Opens the mission window prefab at UI/Mission/MissionWindow through the UI.Window base. Show
 * gets its MissionWindow and passes a close callback that plays the cancel sound, unlocks the back
 * button and closes the window.
 */
using Belririx;
using UnityEngine;
using Api = Belririx.Api.Net;

public class MissionWindowManager : UI.Window
{
    private MissionWindow missionWindow;

    public override string GetWindowName()
    {
        return "MissionWindow";
    }

    protected override string GetWindowPrefabName()
    {
        return "UI/Mission/MissionWindow";
    }

    public void OnCloseDescriotionWindow()
    {
        PlaySeTag("Cancel");
        BaseScene.BackbuttonLock = false;
    }

    public void Show()
    {
        this.missionWindow = this.GetWindow().GetComponent<MissionWindow>();
        this.missionWindow.Show(OnCloseMissionWindow);
    }

    private void OnCloseMissionWindow()
    {
        PlaySeTag("Cancel");
        BaseScene.BackbuttonLock = false;
        this.Close();
    }
}
