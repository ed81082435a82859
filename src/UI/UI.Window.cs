/*
 * Base MonoBehaviour for UI windows that loads its prefab, slides its "Panel" child on screen, and
 * then runs the cutin tutorial. Start launches Start2, which waits for a prefab name, loads it
 * from Resources or an asset bundle, waits for the instance, sets the panel's starting position
 * and runs the hooks OnStartHook, OnStart, OnStartCorutine and OnStartedHook before setting
 * isReady. Update then drives the slide. The slide's finish event starts the tutorial and, when
 * that ends, calls OnStartAnimationFinished. The rest are helpers: sound routed to the scene's
 * BaseScene, lookups of panel children, sprite helpers, and a fade sequence built on a frame timer
 * and a wait-for-object poll, both ticked in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Belririx;
using UI;
using Util;
using Shand;
using Easing = Util.Easing;

namespace UI
{
    public abstract class Window : MonoBehaviour
    {
        public enum ButtonKind {
            ClanGacha1,
            ClanGacha10,
            PointGacha1,
            PointGacha10,
            GokigenPoint,
            LimitedPoint,
        }

        // チュートリアル
        protected Belririx.CutinTutorial cutinTutorial = new Belririx.CutinTutorial();
        /// <summary>
        /// Mirrors CutinTutorial.InTutorial, which is also false while a pop-up is held back by the
        /// readiness callback.
        /// </summary>
        protected bool inTutorial { get { return cutinTutorial.InTutorial; } }
        /// <summary>
        /// Must be set before the open slide finishes, because that is when the tutorial starts
        /// reading it.
        /// </summary>
        protected Func<string,TutorialHookResult> tutorialHook
        {
            get
            {
                return cutinTutorial.TutorialHook;
            }
            set
            {
                cutinTutorial.TutorialHook = value;
            }
        }
        protected void SetTutorialFinishCallback(Action<string> act)
        {
            cutinTutorial.OnFinishedTutorial = act;
        }
        protected void SetIsReadyToTutorial(Func<string, int> act)
        {
            cutinTutorial.isReadyToTutorial = act;
        }
        protected void WaitForTutorialEnd(Action onEnd)
        {
            StartCoroutine(WaitForTutorialEndCoroutine(onEnd));
        }
        /// <summary>
        /// When no tutorial is running, onEnd runs during the StartCoroutine call itself, since the
        /// loop never yields.
        /// </summary>
        protected System.Collections.IEnumerator WaitForTutorialEndCoroutine(Action onEnd)
        {
            while (inTutorial) yield return null;
            onEnd();
        }
        /// <summary>
        /// Bundle names drop their prefix, so "BundleResources/UI/Foo" downloads "UI/Foo". That
        /// download runs as its own coroutine and this method returns without waiting for it, which
        /// is why Start2 waits on windowInstance afterwards. Resources loads are awaited here, and
        /// the method throws if the asset is not a GameObject.
        /// </summary>
        System.Collections.IEnumerator loadWindowResource(string prefabname)
        {
            if (prefabname == null) yield break;
            if (prefabname.StartsWith("BundleResources/"))
            {
                prefabname = prefabname.Substring("BundleResources/".Length);
                StartCoroutine(AssetLoader.DownloadOperation<GameObject>(prefabname, (obj) =>
                {
                    if (obj == null)
                    {
                        throw new System.Exception(prefabname + " window instance is null");
                    }
                    windowInstance = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
                }));
            }
            else
            {
                ResourceRequest resReq = Resources.LoadAsync(prefabname);
                while (!resReq.isDone)
                {
                    yield return null;
                }
                GameObject prefab = resReq.asset as GameObject;
                if (prefab == null)
                {
                    throw new System.Exception(prefabname + " window instance is null");
                }
                windowInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            }
        }
        
        /// <summary>
        /// Ticked in Update and drives StartWait.
        /// </summary>
        Util.Waiter waiter = new Util.Waiter();
        public abstract string GetWindowName();
        CommonWindow.GetItemCatalogWindow getItemWindow;
        CommonWindow.Get10ItemCatalogWindow get10ItemWindow;

        /// <summary>
        /// "UI/" plus GetWindowName, e.g. "Shop" gives "UI/Shop". Overrides may return null to
        /// delay loading. The value is also the tutorial record prefix.
        /// </summary>
        protected virtual string GetWindowPrefabName()
        {
            return "UI/" + GetWindowName();
        }

        /// <summary>
        /// Set only after OnStartCorutine and OnStartedHook finish. Update's slide waits for it.
        /// </summary>
        public bool isReady;
        public System.Action OnStartHook;
        public System.Action OnStartedHook;
        public System.Action OnCloseWindow;
        protected virtual void OnStart()
        {

        }
        protected virtual System.Collections.IEnumerator OnStartCorutine()
        {
            yield break;
        }

        void Start()
        {
            StartCoroutine(Start2());
        }

        System.Collections.IEnumerator Start2()
        {
            var prefabname = GetWindowPrefabName();
            // Polls each frame until a name is available.
            while (prefabname == null)
            {
                yield return null;
                prefabname = GetWindowPrefabName();
            }

            yield return loadWindowResource(prefabname);

            while (windowInstance == null)
            {
                yield return null;
            }

            // For the horizontal slides and for None, this places the panel at its starting X
            // before any hook can show it.
            var x = StartOpenAnimation();
            SetXPosition(x);

            if (OnStartHook != null)
            {
                OnStartHook();
            }
            OnStart();

            yield return OnStartCorutine();
            if (OnStartedHook != null)
            {
                OnStartedHook();
            }

            isReady = true;
        }

        /// <summary>
        /// Lets other coroutines yield until Start2 has finished.
        /// </summary>
        public System.Collections.IEnumerator WaitUntilReady()
        {
            while (!isReady) yield return null;
        }

        protected virtual void OnUpdate() { }

        /// <summary>
        /// Runs the subclass hook first, then the wait poll, the frame timer and the open slide,
        /// all from this one Update.
        /// </summary>
        void Update()
        {
            OnUpdate();

            waiter.Update();

            // timer is null when idle. Its own finish event sets it back to null.
            if (timer != null)
            {
                timer.UpdateValue(Time.deltaTime);
            }

            // The slide runs only after isReady, so it waits for OnStartCorutine. While the slide
            // runs, its direction is read from GetOpenAnimationType, the same as StartOpenAnimation.
            if (isReady &&
                openAnimation != null &&
                GetOpenAnimationType() != OpenAnimationType.None && !openAnimation.Ended) {
                // LeftToRight and RightToLeft drive X here; TopToBottom drives Y.
                var animType = GetOpenAnimationType();
                if (animType == OpenAnimationType.LeftToRight || animType == OpenAnimationType.RightToLeft)
                {
                    SetXPosition(openAnimation.UpdateValue(Time.deltaTime));
                }
                else
                {
                    SetYPosition(openAnimation.UpdateValue(Time.deltaTime));
                }
            }
        }


        public enum OpenAnimationType
        {
            LeftToRight,
            RightToLeft,
            TopToBottom,
            None,
        }

        /// <summary>
        /// Read again on every frame of the slide, so an override should return a constant while
        /// the window opens.
        /// </summary>
        public virtual OpenAnimationType GetOpenAnimationType()
        {
            return MyApplication.Instance.GetIsChapterWindow();
        }


        /// <summary>
        /// Created up front and set to null by its finish event, which ends Update's driving of it.
        /// With None it is never started and the type check in Update skips it.
        /// </summary>
        Easing openAnimation = new Easing();
        Easing timer = null;

        /// <summary>
        /// Filled by loadWindowResource and cleared by Close.
        /// </summary>
        GameObject windowInstance;

        /// <summary>
        /// The pop-ups are looked for under "Panel/Tutorial", and the prefab name is the key for
        /// what has been shown.
        /// </summary>
        public IEnumerator TutorialStart(System.Action onTutorialFinished, string subdir = null)
        {
            return cutinTutorial.TutorialStart(onTutorialFinished, GetPanel("Panel"), GetWindowPrefabName(), subdir);
        }

        /// <summary>
        /// Called from StartOpenAnimation only for the three sliding types, once the tutorial
        /// coroutine ends. With None, neither the tutorial nor this method is started there.
        /// </summary>
        protected virtual void OnStartAnimationFinished()
        {
            if (OnStartAnimationFinishedHook != null)
            {
                OnStartAnimationFinishedHook();
            }
        }

        public System.Action OnStartAnimationFinishedHook;

        /// <summary>
        /// Throws before the prefab is instantiated and after Close, so every panel helper below
        /// fails in those states.
        /// </summary>
        GameObject window
        {
            get
            {
                if (windowInstance == null)
                {
                    throw new System.Exception("Window instance is null");
                }
                return windowInstance;
            }
        }

        /// <summary>
        /// Set when the slide finishes, before the tutorial runs, or at once for None.
        /// </summary>
        public bool isWindowResourceLoaded = false;

        public GameObject GetWindow() { return window; }
        /// <summary>
        /// panelname is a path below the window root. The result is null when it is absent.
        /// </summary>
        public Transform GetPanel(string panelname = "Panel") { return window.transform.FindChild(panelname); }

        public T GetWindowComponent<T>()
        {
            return window.transform.GetComponent<T>();
        }

        public T GetSceneBehaviour<T>()
        {
            return GameObject.Find("SceneBehaviour").GetComponent<T>();
        }

        public void PlayBgm(string filename) {
            GetSceneBehaviour<BaseScene>().PlayBgm(filename, true);
        }
        public void PlaySe(string filename) {
            GetSceneBehaviour<BaseScene>().PlaySe(filename, true);
        }
        public void PlaySe(AudioClip filename) {
            GetSceneBehaviour<BaseScene>().PlaySe(filename);
        }
        public void PlaySeTag(string tagname) {
            GetSceneBehaviour<BaseScene>().PlaySeTag(tagname);
        }
        public void PlayVoice(string filename, int count = 1) {
            GetSceneBehaviour<BaseScene>().PlayVoice(filename, count);
        }
        public void PlayVoiceRandomChr(string filename, int count = 1, bool chiharu = false, bool loadRes = false)
        {
            GetSceneBehaviour<BaseScene>().PlayVoiceSysRndomChr(filename, count, chiharu, loadRes);
        }
        public void PlayVoiceChr(string filename, string cid, int count = 1)
        {
            GetSceneBehaviour<BaseScene>().PlayVoiceSysChr(filename, cid, count);
        }
        
        public void StopSe(float foTime)
        {
            GetSceneBehaviour<BaseScene>().StopSe(foTime);
        }
        public void StopVoice(float foTime)
        {
            GetSceneBehaviour<BaseScene>().StopVoice(foTime);
        }
        public bool isSoundPlaying() {
            return GetSceneBehaviour<BaseScene>().isSoundPlaying();
        }
        public bool isVoicePlaying()
        {
            return GetSceneBehaviour<BaseScene>().isVoicePlaying();
        }
        public void SetBgmVol(float vol)
        {
            GetSceneBehaviour<BaseScene>().SetBgmVol(vol);
        }
        /// <summary>
        /// id is a path under "Panel". A missing path throws rather than returning null.
        /// </summary>
        public UnityEngine.UI.Button GetButton(string id) {
            return GetPanel().FindChild(id).GetComponent<UnityEngine.UI.Button>();
        }

        public void SetButtonEvent(string id, System.Action onButton, bool autoDisable=false) {
            ButtonControl.SetButtonEvent(GetButton(id), onButton, autoDisable);
        }

        public virtual void SetButtonVisible(string btnName, bool visible) {

        }

        public UnityEngine.UI.Text GetButtonText(string id) {
            return GetButton(id).transform.FindChild("Text").GetComponent<UnityEngine.UI.Text>();
        }
        /// <summary>
        /// Unlike GetButton, a missing child returns null.
        /// </summary>
        public UnityEngine.UI.Text GetText(string id) {
            if (GetPanel("Panel").FindChild(id) != null)
            {
                return GetPanel("Panel").FindChild(id).GetComponent<UnityEngine.UI.Text>();
            }
            return null;
        }

        /// <summary>
        /// Uses the whole texture with a bottom-left pivot and sets overrideSprite, so the button's
        /// own sprite is kept underneath.
        /// </summary>
        public void SetButtonImage(UnityEngine.UI.Button button, Texture2D tex) {
            button.image.overrideSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }

        /// <summary>
        /// Builds a new sprite over the same texture region with a centred pivot. A null sprite
        /// leaves the image unchanged.
        /// </summary>
        public void SetSprite(UnityEngine.UI.Image image, UnityEngine.Sprite sprite) {
            if (sprite != null) {
                image.sprite = Sprite.Create(sprite.texture, sprite.rect, new Vector2(0.5f, 0.5f));
            }
        }

        public void SetImage(UnityEngine.UI.Image image, Texture2D tex) {
            if (tex != null) {
                image.overrideSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),new Vector2(0, 0));
            }
        }
        
        /// <summary>
        /// The close callback fires at most once because it is cleared after use. Objects are
        /// destroyed only when the prefab was loaded, so a Close before loading runs the callback
        /// and leaves the component alive.
        /// </summary>
        public void Close()
        {
            if (OnCloseWindow != null)
            {
                OnCloseWindow();
                OnCloseWindow = null;
            }
            if (windowInstance != null) { 
                Destroy(window);
                Destroy(this);
                windowInstance = null;
            }
        }

        /// <summary>
        /// Returns the component on the loaded prefab asset itself, not on an instance.
        /// </summary>
        public T GetWindowSetting<T>(string name)
        {
            var gameObj = Resources.Load(name) as GameObject;
            return gameObj.GetComponent<T>();
        }


        /// <summary>
        /// Order: a 0.5 s black fade-out, then start(), then a wait until a GameObject named
        /// windowName exists, then fadeOut(), then a 30-frame pause, then a 1 s fade-in, then
        /// fadeIn(). The wait and the pause tick in Update, so this component must stay active.
        /// </summary>
        public void FadeAnimation(string windowName, System.Action start, System.Action fadeOut, System.Action fadeIn) {
            ScreenFadeManager.Instance.FadeOut(0.5f, Color.black, () => {
                start();
                StartWait(windowName, () => {
                    fadeOut();
                    StartTimer(() => {
                        ScreenFadeManager.Instance.FadeIn(1.0f, Color.black, () => {
                            fadeIn();
                        });
                    }, 30);
                });
            });
        }

        /// <summary>
        /// タイマー　経過フレーム数をアニメーション用に0～1に変換しています
        /// </summary>
        /// <param name="timeUpFunc">タイマー終了時のSystem.Actionを入れてください</param>
        public void StartTimer(System.Action timeUpFunc, int durationFrame) {

            // A Linear 0 to 1 easing over the converted seconds, advanced by Time.deltaTime in
            // Update. Calling it again replaces the running timer, whose callback then never
            // fires.
            var sec = Util.TimeUtility.ConvertFrameToSec(durationFrame);
            timer = new Easing();
            timer.SetFinishEvent(() =>
            {
                // The field is cleared before the callback so that a timer started inside
                // timeUpFunc is not wiped out.
                this.timer = null;
                timeUpFunc();
            });
            timer.Start(EasingPattern.Linear, sec, 0, 1);
        }
        /// <summary>
        /// GameObject.Find is run by name on each check and sees only active objects.
        /// </summary>
        public void StartWait(string objectName, System.Action endFunc) {
            System.Func<bool> func = () => {
                if (GameObject.Find(objectName) != null) {
                    return true;
                }
                return false;
            };
            waiter.StartWait(func, endFunc);
        }

        /// <summary>
        /// Horizontal slides ease out exponentially over 0.4 s from one screen width off-screen to
        /// the panel's current X. With a width of 1080 and a panel X of 0, LeftToRight starts at
        /// -1080. TopToBottom eases from 1280 to the current Y over 1.0 s.
        /// </summary>
        float StartOpenAnimation()
        {
            switch (GetOpenAnimationType())
            {
                case OpenAnimationType.LeftToRight:
                    openAnimation.Start(EasingPattern.ExponentialOut, 0.4f, -Screen.width, GetXPosition());
                    openAnimation.SetFinishEvent(() =>
                    {
                        openAnimation = null;
                        StartCoroutine(TutorialStart(() =>
                        {
                            OnStartAnimationFinished();
                        }));
                        isWindowResourceLoaded = true;
                    });
                    break;
                case OpenAnimationType.RightToLeft:
                    openAnimation.Start(EasingPattern.ExponentialOut, 0.4f, Screen.width, GetXPosition());
                    openAnimation.SetFinishEvent(() =>
                    {
                        openAnimation = null;
                        StartCoroutine(TutorialStart(() =>
                        {
                            OnStartAnimationFinished();
                        }));
                        isWindowResourceLoaded = true;
                    });
                    break;
                case OpenAnimationType.TopToBottom:
                    openAnimation.Start(EasingPattern.ExponentialOut, 1.0f, 1280, GetYPosition());
                    openAnimation.SetFinishEvent(() => 
                    {
                        openAnimation = null;
                        StartCoroutine(TutorialStart(() =>
                        {
                            OnStartAnimationFinished();
                        }));
                        isWindowResourceLoaded = true;
                    });
                    break;

                case OpenAnimationType.None:
                    isWindowResourceLoaded = true;
                    return GetXPosition();
            }
            // Returns the eased value at zero elapsed time, used as the initial position.
            return openAnimation.UpdateValue(0.0f);
        }

        public float GetXPosition()
        {
            return GetPanel().GetComponent<RectTransform>().anchoredPosition.x;
        }

        /// <summary>
        /// A missing panel is logged and ignored. Y is kept.
        /// </summary>
        public void SetXPosition(float x)
        {
            var p = GetPanel();
            if (p == null)
            {
                Debug.Log("Panel not found");
                return;
            }

            var rect = p.GetComponent<RectTransform>();
            if (rect != null)
                rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
        }
        public float GetYPosition()
        {
            return GetPanel().GetComponent<RectTransform>().anchoredPosition.y;
        }
        public void SetYPosition(float y)
        {
            var p = GetPanel();
            if (p == null)
            {
                Debug.Log("Panel not found");
                return;
            }

            var rect = p.GetComponent<RectTransform>();
            if (rect != null)
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, y);
        }
        /// <summary>
        /// resname is a path under "Panel". Failures are logged by the static overload.
        /// </summary>
        public void SetText(string resname, string text)
        {
            SetText(GetPanel().FindChild(resname), text);
        }
        public static void SetText(Transform trans, string text)
        {
            if (trans != null)
            {
                var check = trans.GetComponent<UnityEngine.UI.Text>();
                if (check != null)
                {
                    check.text = text;
                }
                else
                {
                    Debug.LogError("SetText: no Text component. text=" + text);
                }
            }
            else
            {
                Debug.LogError("SetText: trans is null. text=" + text);
            }
        }
    }

}
