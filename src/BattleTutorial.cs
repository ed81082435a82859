/*
 * Shows one tutorial panel, a child of TutorialCanvas, at a time: it fades the panel in, waits for
 * a dismiss, then fades it out. ShowTutorial starts the Show coroutine, and Show waits behind the
 * inTutorial flag, so overlapping requests play one after another. A dismiss comes from the
 * panel's center button or the Escape key. For panels without that button, a mouse-button release
 * seen by Update also dismisses. While a panel is up, CommonWindow.Dialog.isDialogWindowActive is
 * held true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Shand;
using belririx;

public class BattleTutorial : MonoBehaviour
{

    private UnityEvent tutorialBackButtonEvent = new UnityEvent();

    public bool EnableTutorial = true;
    
    void Start()
    {
        buttonUp = false;
        inTutorial = false;
    }

    public bool inTutorial = false;

    public Transform TutorialCanvas;
    private bool buttonUp = false;

    // Update is called once per frame
    void Update()
    {
        // Overwritten every frame, so it is true for one frame only. Unity runs Update before
        // resuming coroutines that yielded null, so Show reads this frame's value.
        buttonUp = Input.GetMouseButtonUp(0);
    }

    /// <summary>
    /// Clearing the flag lets a Show waiting at the gate start even while another panel is still
    /// open.
    /// </summary>
    public void Reset() { inTutorial = false; }

    public T GetSceneBehaviour<T>() { return GameObject.Find("SceneBehaviour").GetComponent<T>(); }

    public void PlaySeTag(string tagname) {
        GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
    }

    public void ShowTutorial(string name = "", float duration = 9999 ) {
        StartCoroutine(Show(name, duration));
    }
    

    public IEnumerator Show(string name = "", float duration = 9999) {
        if (name == string.Empty) {
            // The name is resolved before the EnableTutorial check; for example, progress 3 looks
            // for the child named "3".
            name = BattleLogic3.Instance.TutorialProgress.ToString();
        }

        if (!EnableTutorial) {
            yield break;
        }
        while (inTutorial) { yield return null; }
        inTutorial = true;

        PlaySeTag("TutorialDialogOpen");

        var obj = TutorialCanvas.FindChild(name);

        if (obj == null) {
            // A missing panel falls back to the Error child, whose Text then shows the name that
            // was not found.
            obj = TutorialCanvas.FindChild("Error");
            if (obj != null) {
                var text = obj.FindChild("Text");
                if (text != null) {
                    text.GetComponent<Text>().text = name;
                }
            }
        }

        bool click = false;

        CommonWindow.Dialog.isDialogWindowActive = true;

        UnityAction setHardButton = () => { PlaySeTag("Ok"); click = true; };
        tutorialBackButtonEvent.AddListener(setHardButton);

        var btn = obj.FindChild("Panel/PicArea/CenterButton");

        if (btn != null) {
            var hard = btn.GetComponent<Button>().onClick;
            // Earlier listeners are dropped, so a click sets only this run's flag.
            hard.RemoveAllListeners();
            hard.AddListener(() => { PlaySeTag("Ok"); click = true; });
        }
        
        var image = obj.GetComponent<RawImage>();
        if (image != null)
        {
            image.color = new Color(1, 1, 1, 0);
        }

        obj.gameObject.SetActive(true);

        Easing easing = new Easing();
        easing.Start(EasingPattern.SineIn, 0.3f,0,1);

        // The panel stays fully transparent for 0.3 s before the 0.3 s fade-in begins.
        yield return new WaitForSeconds(0.3f);

        while (!easing.Ended)
        {
            float alpha = easing.UpdateValue(Time.deltaTime);
            if (image != null) { 
                image.color = new Color(1, 1, 1, alpha);
            }
            yield return null;
        }

        // The timeout counts from the end of the fade-in; with the default 9999 s the panel in
        // effect waits for a dismiss.
        var limit = Time.time + duration;

        while (Time.time < limit && !click)
        {
            if (btn == null)
            {
                //ボタンでない場合は、処理しずらいのでマウスのボタンアップで代用
                if (buttonUp)
                {
                    buttonUp = false;
                    click = true;
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                tutorialBackButtonEvent.Invoke();
            }
            yield return null;
        }

        tutorialBackButtonEvent.RemoveListener(setHardButton);

        easing.Start(EasingPattern.SineIn, 0.3f, 1, 0);
        while (!easing.Ended)
        {
            float alpha = easing.UpdateValue(Time.deltaTime);
            if (image != null)
            {
                image.color = new Color(1, 1, 1, alpha);
            }
            yield return null;
        }

        if (btn != null) {
            btn.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        obj.gameObject.SetActive(false);

        inTutorial = false;

        CommonWindow.Dialog.isDialogWindowActive = false;

    }
}
