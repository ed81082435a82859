/*
 * Loading panel whose Setup finishes immediately. It can play BGM through the scene's BaseScene,
 * passing false as PlayBgm's second argument.
 */
using System;
using UnityEngine;
using Belririx.Api;
using UnityEngine.SceneManagement;
using Belririx.Masterdata.Scenario;
using Belririx.Masterdata.Character;

public class Loading_Daydra : LoadingBase {

    public Transform TypeF; 

    public T GetSceneBehaviour<T>()
    {
        return GameObject.Find("SceneBehaviour").GetComponent<T>();
    }

    public void PlayBgm(string tagname)
    {
        GetSceneBehaviour<BaseScene>().PlayBgm(tagname, false);
    }

    protected override void Setup(Action onEnd)
    {
		onEnd();
    }
}
