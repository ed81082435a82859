/*
 * Turns a button's pressed or released state, checked once per frame, into either a short-click or
 * a long-click callback using a 0.5-second threshold. Both classes share the logic: time
 * accumulates while pressed, the long callback fires on every frame once the hold passes the
 * threshold, and releasing before it fires the short callback once. The first class gets the
 * pressed state from its caller; the second gets it from EventTrigger down and up events and
 * records the last press time in a static field shared by all instances.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Entity
{
    [Obsolete("ButtonLongClickDetectorは非推奨です。ButtonLongClickDetector2を使用してください。")]
    public class ButtonLongClickDetector
    {

        const float LongClickTime = 0.50f;
        System.Action onLongClick;
        System.Action onShortClick;
        float clickTimer = 0;

        public void UpdateCheck(bool isPressing)
        {

            try
            {

                if (isPressing)
                {
                    clickTimer += Time.deltaTime;
                    // Fires again on each frame while held beyond 0.5 seconds, not just once.
                    if (clickTimer > LongClickTime)
                    {
                        onLongClick();
                    }
                }
                else if (clickTimer > 0 && clickTimer < LongClickTime)
                {
                    onShortClick();
                }
            }
            finally
            {
                // The timer resets on any released frame, so the short click fires only on the
                // first frame after release.
                if (!isPressing)
                {
                    clickTimer = 0;
                }
            }

        }

        public ButtonLongClickDetector(System.Action onShortClick, System.Action onLongClick)
        {

            this.onShortClick = onShortClick;
            this.onLongClick = onLongClick;
        }
        
    }

    public class ButtonLongClickDetector2
    {

        const float LongClickTime = 0.50f;
        System.Action onLongClick;
        System.Action onShortClick;
        float clickTimer = 0;
        bool isPressing = false;
        /// <summary>
        /// Static, so it holds the latest press on any button that uses this class.
        /// </summary>
        public static float LastPressTime = Time.fixedTime;

        public static float LastPressDeltaTime()
        {
            return Time.fixedTime - LastPressTime;
        }

        public ButtonLongClickDetector2(UnityEngine.EventSystems.EventTrigger button, System.Action onShortClick, System.Action onLongClick)
        {

            this.onShortClick = onShortClick;
            this.onLongClick = onLongClick;

            EventTrigger.SetButtonDownEvent(button, () =>
            {
                isPressing = true;
                LastPressTime = Time.fixedTime;
            });
            EventTrigger.SetButtonUpEvent(button, () =>
            {
                isPressing = false;
            });

        }
        
        /// <summary>
        /// Must be called each frame by the owner, since nothing here runs it automatically.
        /// </summary>
        public void Update()
        {
            try {

                if (isPressing)
                {
                    clickTimer += Time.deltaTime;
                    if (clickTimer > LongClickTime)
                    {
                        onLongClick();
                    }
                }
                else if (clickTimer > 0 && clickTimer < LongClickTime)
                {
                    onShortClick();
                }

            }
            finally
            {
                if (!isPressing)
                {
                    clickTimer = 0;
                }
            }

        }
        
    }

}
