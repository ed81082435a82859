/*
 * Scrolls the background image by moving the main texture offset of its material. Act turns pixel
 * speeds into a UV velocity. Update, called every frame, adds that velocity scaled by frame time
 * and writes the running offset to the material. SetImage must supply the image before Act; Reset
 * clears the velocity and the offset but does not write to the material.
 */
namespace BranoTo
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ScrollStageCommand
    {
        private Vector2 stageUv = new Vector2( 0.0f, 0.0f );
        /// <summary>
        /// Null means no scroll is active, so Update leaves the material alone.
        /// </summary>
        private Vector2? stageUvSpeed = null;

        private Image background;

        public ScrollStageCommand( )
        {
        }

        public void Reset()
        {
            this.stageUv = Vector2.zero;
            this.stageUvSpeed = null;
        }

        public void SetImage( Image image )
        {
            this.background = image;
        }

        public void Update( )
        {
            if ( this.stageUvSpeed != null && this.background != null )
            {
                // Multiplying deltaTime by 60 measures time in 60 fps frames; at 30 fps each call
                // adds twice the stored speed.
                this.stageUv += this.stageUvSpeed.Value * (Time.deltaTime * 60.0f);
                this.background.material.SetTextureOffset( "_MainTex", this.stageUv );
            }
        }

        public void Act( int xPixelSpeed, int yPixelSpeed )
        {
            var imageTex = this.background.material.mainTexture;
            var width = imageTex.width;
            var height = imageTex.height;

            // ※ "横: 720px, 縦: 1280px" を基準とする。
            var decideWidth = 720.0f;
            var decideHeight = 1280.0f;
            // These factors scale for the screen size against a 720 by 1280 reference; for
            // example, a 1440-pixel-wide screen gives a factor of 2.
            var imageScaleX = (float)Screen.width / decideWidth;
            var imageScaleY = (float)Screen.height / decideHeight;

            // この時点で、px単位となっているので、これをUV単位にする
            var scrollX = (float) xPixelSpeed / width * imageScaleX;
            var scrollY = (float) yPixelSpeed / height * imageScaleY;

            // 秒間の移動量 を 毎フレームの移動量に変換
            var x = Util.TimeUtility.ConvertFrameToSec( scrollX );
            var y = Util.TimeUtility.ConvertFrameToSec( scrollY );

            // 毎フレーム、Uvを移動させ続ける
            var scroll = new Vector2( -x, y );
            this.stageUvSpeed = scroll;
        }
    }
}
