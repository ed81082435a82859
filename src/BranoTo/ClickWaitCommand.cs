/*
 * Waits for a set time or a tap, then fires the end callback. Act starts a linear easing whose
 * finish calls Click. Update does not advance the easing in Tap play mode, so there only an
 * explicit Click ends the wait. Cancel fires the cancel callback instead. Both clear all state
 * first, so the callback can start a new wait.
 */
using System;
using UnityEngine;
using Shand;



namespace BranoTo
{
    public class ClickWaitCommand
    {
        Easing waitAnimation;
        Func<TextPlayMode> getTextPlayMode = null;

        /// <summary>
        /// The callback is copied before Reset so it survives the clear and may call Act again.
        /// </summary>
        public void Click()
        {
            if (onEnd != null)
            {
                var tmp = onEnd;
                Reset();
                if (tmp != null)
                {
                    tmp();
                }
            }
        }
        
        public void Cancel()
        {
            if (onCancel != null)
            {
                var tmp = onCancel;
                Reset();
                tmp();
            }
        }

        private Action onEnd = null;
        private Action onCancel = null;

        /// <summary>
        /// getTextPlayMode is only read when an easing exists, which Act always sets together with
        /// it.
        /// </summary>
        public void Update()
        {
            if (waitAnimation != null)
            {
                if (getTextPlayMode() == TextPlayMode.Tap)
                {
                    return;
                }
                waitAnimation.Update(Time.deltaTime);
            }
        }

        public void Act(float durationSec, Action onEnd, Action onCancel, ScenarioExecutor executor, Func<TextPlayMode> getTextPlayMode)
        {
            this.getTextPlayMode = getTextPlayMode;
            this.onEnd = onEnd;
            this.onCancel = onCancel;
            waitAnimation = new Easing();
            waitAnimation.Start(EasingPattern.Linear, durationSec, 0, 1);
            waitAnimation.SetOnUpdate(x =>
            {
            });
            waitAnimation.SetFinishEvent(() =>
            {
                Click();
            });
        }

        /// <summary>
        /// Clearing waitAnimation makes IsWaiting false and stops Update from advancing anything.
        /// </summary>
        public void Reset()
        {
            onEnd = null;
            onCancel = null;
            waitAnimation = null;
        }

        public bool IsWaiting()
        {
            return !(waitAnimation == null);
        }
    }
}
