/*
 * Runs a screen-saver scene at a very low frame rate and leaves for the Home scene on the first
 * mouse press. changeScene chains a fade-out, a scene load, a poll until the Home scene object
 * reports ready, and a fade-in, with each step started from the previous step's callback.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Util;
using Belririx.Api.Models;
using dgw = DebugWindow;
using Masterdata = Belririx.Masterdata;
using Belririx.Masterdata;
using Belririx.Masterdata.Scenario;
using Net = Belririx.Api.Net;
using UnityEngine.UI;
public class ScreenSaverSceneBehaviour : BaseScene {
    SceneType previousScene;
    public Transform[] TrinaryPic;
    /// <summary>
    /// Set on the first press so that later frames, where GetMouseButton stays true while the
    /// button is held, don't start a second transition.
    /// </summary>
    bool isLeaving;
    
    public override string GetBgmName() {
        return "";
    }
    protected override void OnStart()
    {
        base.OnStart();
        this.previousScene = MyApplication.Instance.PreviousSceneType;
        
        // Unity ignores targetFrameRate while vSyncCount is above zero, so vSync is turned off
        // first for the limit of 3 to take effect.
        QualitySettings.vSyncCount = 0;
        
        Application.targetFrameRate = 3;
        
        Debug.Log("---------------------------- FPS 3 --------------------------------");
    }
    
    
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (!isLeaving && Input.GetMouseButton(0))
        {
            isLeaving = true;
            dgw.setFps();
            changeScene("Home");
        }
    }
    
    void changeScene(string sceneName)
    {
        // Recorded before loading so the loaded scene sees ScreenSaver as the previous scene type.
        MyApplication.Instance.SetPreviousSceneType(SceneType.ScreenSaver);
        if (!ScreenFadeManager.Instance.SearchLoadingScreen(SceneType.ScreenSaver, SceneType.Home, 1))ScreenFadeManager.Instance.SetLoadingPanel("Loading_TypeStart");
        
        ScreenFadeManager.Instance.FadeOut(0.05f, Color.black, delegate()
        {
            
           Debug.Log("LoadScene: start");
            SceneManager.LoadScene(sceneName);
            Debug.Log("LoadScene: end");

            // LoadScene completes on a later frame, so the scene object can be missing at first;
            // the check treats null as not ready.
            Func<bool> isReady = () =>
            {
                var scene = MyApplication.Instance.GetSceneObject(sceneName);
                return (scene != null && scene.IsReady());
            };

            Debug.Log("Wait for isReady");
            var dt = DateTime.Now;
            ScreenFadeManager.Instance.StartWait(
                isReady, delegate ()
                {
                    Debug.Log("Wait for isReady end " + (DateTime.Now - dt).TotalMilliseconds);
                    ScreenFadeManager.Instance.FadeIn(0.05f, Color.black, delegate ()
                    {
                        var scene = MyApplication.Instance.GetSceneObject(sceneName);
                        if (scene != null) scene.OnFadeIn(SceneType.ScreenSaver);
                    });
                }
                );
        });
    }
    
}
