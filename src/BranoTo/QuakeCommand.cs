/*
 * Shakes the characters, the dialogue balloon and the background for a given number of frames by
 * applying a per-frame offset. Act saves the characters' world positions and builds a closure that
 * applies one offset to each enabled target. It then starts an Easing whose update callback turns
 * elapsed time into a sawtooth offset. Update must be called every frame to advance the easing.
 * When the easing finishes, the offset goes back to zero and the animation field is cleared; Reset
 * forces a running animation to end.
 */
namespace BranoTo
{
    using UnityEngine;
    using System.Collections.Generic;
    using Shand;

    public class QuakeCommand
    {
        private const float ONE_QUAKE_DURATION = 0.04f;

        private Shand.Easing quakeAnimation;

        public QuakeCommand( )
        {

        }

        public void Reset( )
        {
            if ( quakeAnimation != null )
            {
                quakeAnimation.ForceEnd( );
            }
        }

        public void Update( )
        {
            if ( quakeAnimation != null )
            {
                quakeAnimation.Update( Time.deltaTime );
            }
        }

        public void Act( ScenarioExecutor executor, int durationFrame, int quakePixel, bool quakeCharacter, bool quakeBalloon, bool quakeBackground, Dictionary<string, CharModelInfo> castDic, Camera castCamera, CommonWindow.SerifBalloon serifBalloon, UnityEngine.UI.Image background )
        {
            // 初期座標を保存.
            Dictionary<string, Vector3> initialCharacterPointDic = null;
            if ( quakeCharacter )
            {
                initialCharacterPointDic = new Dictionary<string, Vector3>( );
                foreach ( var chr in castDic )
                {
                    // Positions are saved before the shake starts, so each step is offset from the
                    // starting point and offsets do not build up from frame to frame.
                    initialCharacterPointDic.Add( chr.Key, chr.Value.go.transform.parent.parent.position );
                }
            }

            // 振動に関わる要素を振動させる.
            System.Action<Vector2> quakeFunc = ( offset ) =>
            {
                // キャラクター.
                if ( quakeCharacter )
                {
                    foreach ( var chr in castDic )
                    {
                        var chrBase = chr.Value;
                        var charaModelParent = chrBase.go.transform.parent.parent;
                        var initialPosViewport = castCamera.WorldToViewportPoint( initialCharacterPointDic[ chr.Key ] );
                        // The pixel offset is divided by 768 horizontally and 1280 vertically to
                        // become a viewport fraction. It is then mapped back to world space
                        // through the cast camera at the saved depth.
                        Vector3 viewportOffset = new Vector3( offset.x / 768.0f, offset.y / 1280.0f, 0.0f );
                        Vector3 viewportPos = initialPosViewport + viewportOffset;
                        Vector3 newPos = castCamera.ViewportToWorldPoint( viewportPos );
                        charaModelParent.transform.position = newPos;
                    }
                }

                // セリフ吹き出し.
                if ( quakeBalloon )
                {
                    serifBalloon.QuakeOffset = offset;
                }

                // ステージ.
                if ( quakeBackground )
                {
                    Transform backParentRectTran = background.transform.parent.transform;
                    // The background is moved through its parent, whose local position is set
                    // outright, so any earlier offset on that parent is replaced.
                    backParentRectTran.localPosition = new Vector3( offset.x, offset.y, 0.0f );
                }
            };

            // 区間時間(秒).
            float duration = Util.TimeUtility.ConvertFrameToSec( durationFrame );

            // 振動アニメーション.
            this.quakeAnimation = new Easing( );
            // Each 0.02 s half-cycle ramps the offset linearly from -quakePixel/2 to about
            // +quakePixel/2; quakePixel / 2 is integer division, so an odd value such as 5
            // subtracts 2. Example: quakePixel 10 at time 0.035 gives count 1, fraction 0.75 and
            // scale 7.5 - 5 = 2.5, which is then negated.
            this.quakeAnimation.SetOnUpdate( ( time ) =>
                {
                    // 1回の振動の所要時間.
                    float quake_duration = 0.02f;

                    // 現在の振動回数を算出.
                    int currentQuakeCount = (int)(time / quake_duration);

                    // 負の値になるかどうか.
                    bool isMinus = (currentQuakeCount % 2 == 0) ? false : true;

                    // 区間時間からどのくらい経過したか計算.
                    float diff = time - (currentQuakeCount * quake_duration);

                    // 前半区間(XXミリ秒)が終わった後で、どのくらい経過したか.
                    float nowTime = (diff / quake_duration);

                    // (偏移値とか計算するのに使う値)
                    float scale = ((float)(quakePixel) * nowTime) - (quakePixel / 2);

                    // Odd half-cycles mirror the ramp. The same scale goes to both X and Y, so the
                    // shake runs along a diagonal.
                    if ( isMinus )
                    {
                        // 振動が負.
                        scale *= -1.0f;
                    }

                    // X座標とY座標.
                    Vector2 offset = new Vector2( scale, scale );

                    // 必要な部分を揺らす.
                    quakeFunc.Invoke( offset );

                } );

            // Clearing the field stops Update from advancing the easing. Invoking with zero puts
            // the balloon and background offsets back and returns the characters to their saved
            // positions.
            this.quakeAnimation.SetFinishEvent( ( ) =>
                {
                    this.quakeAnimation = null;

                    // 揺らす必要がないものをもとに戻しておく.
                    quakeFunc.Invoke( Vector2.zero );
                } );

            this.quakeAnimation.Start( EasingPattern.Linear, duration, 0.0f, duration );
        }
    }
}
