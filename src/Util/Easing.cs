/*
 * Extends the base easing with a coroutine that advances a tween from 0 to 1 each frame, plus
 * helpers that turn the current Value into colors and scales.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Util
{
    public class Easing : Shand.Easing
    {
        public float Value;
        /// <summary>
        /// Run with StartCoroutine; the callback runs once per frame after Value is refreshed,
        /// until the base reports Ended.
        /// </summary>
        public IEnumerator Start( Shand.EasingPattern pattern,  float duration,  Action act)
        {
            Start (pattern, duration, 0.0f, 1.0f);
            yield return Process (act);
        }
        /// <summary>
        /// Inverting maps 0.3 to 0.7, so a fade-in can be reused as a fade-out.
        /// </summary>
        public float val( bool invert) {
            return invert ? 1.0f-Value : Value;
        }
        public Color Alpha(bool invert = false) {
            return new Color (1.0f, 1.0f, 1.0f, val (invert));
        }
        public Color InvAlpha() {
            return Alpha (true);
        }

        /// <summary>
        /// x = offset + Value*scale; with the defaults and Value 0.25 this gives 1.25, and inverted
        /// it gives 1.75.
        /// </summary>
        public Vector3 ZoomX( float scale = 1.0f, float offset = 1.0f, bool invert = false) {
            return new Vector3 (offset + val(invert) * scale, 1.0f, 1.0f);
        }
        /// <summary>
        /// Takes offset before scale, the reverse of ZoomX's parameter order.
        /// </summary>
        public Vector3 InvZoomX( float offset = 1.0f, float scale = 1.0f) {
            return ZoomX (scale, offset, true);
        }
        public Vector3 ZoomXY( float scale = 1.0f, float offset = 1.0f, bool invert = false) {
            return new Vector3 (
                offset + val(invert) * scale,
                offset + val(invert) * scale,
                1.0f);
        }
        public Vector3 InvZoomXY( float scale = 1.0f, float offset = 1.0f) {
            return ZoomXY (scale, offset, true);
        }
        IEnumerator Process( Action act) {
            while ( ! Ended) {
                Value = UpdateValue (Time.deltaTime);
                act ();
                yield return null;
            }
        }


    }
}
