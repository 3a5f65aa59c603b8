using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// A tiled nebula image with two layers of dots that scroll at 1/16 and 1/8 of the scroll
    /// speed, giving parallax.
    /// </summary>
    public class SkyNebulaBackdrop : ScrollingBackdrop
    {

        //vars to be used in Update in order to move the background at the end
        //small dots float off the screen so we use this to reset them
        Vector2 smallDot;
        Vector2 medDot;
        Vector2 drawLocation;
        int screenHeight;
        int screenWidth;
        int w;
        int h;

        /// <summary>
        /// Takes height before width, unlike resize.
        /// </summary>
        public SkyNebulaBackdrop(int height, int width)
        {
            screenHeight = height;
            screenWidth = width;
            smallDot = Vector2.Zero;
            medDot = Vector2.Zero;
        }

        public override void resize(int width, int height)
        { screenHeight = height; screenWidth = width; }

        //update to be called before draw to put background in the right place
        public override void Update(Vector2 scrollTracker, Vector2 cameraPos, float scale, float elapsed, bool lookMode)
        {
            //update for placing the small nebula dots
            if (scrollTracker.X > 0) {
                smallDot.X = -((scrollTracker.X / 16) % CONFIG.dotScale3);
            }
            else {
                smallDot.X = (-((scrollTracker.X / 16) % CONFIG.dotScale3)) - CONFIG.dotScale3;
            }
            if (scrollTracker.Y > 0) {
                smallDot.Y = -((scrollTracker.Y / 16) % CONFIG.dotScale3);
            }
            else {
                smallDot.Y = (-((scrollTracker.Y / 16) % CONFIG.dotScale3)) - CONFIG.dotScale3;
            }
            //medium dots
            if (scrollTracker.X > 0) {
                medDot.X = -((scrollTracker.X / 8) % CONFIG.dotScale2);
            }

            else {
                medDot.X = (-((scrollTracker.X / 8) % CONFIG.dotScale2)) - CONFIG.dotScale2;
            }
            if (scrollTracker.Y > 0) {
                medDot.Y = -((scrollTracker.Y / 8) % CONFIG.dotScale2);
            }
            else {
                medDot.Y = (-((scrollTracker.Y / 8) % CONFIG.dotScale2)) - CONFIG.dotScale2;
            }

        }

        //done procedurally rather than drawing a big tex2d because tex2d's don't loop textures, so a small one would lose quality when upscaled
        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            drawLocation = Vector2.Zero;
            //this is ugly but cleanest since its a tile we are tiling
            batch.Draw(SCREEN_MANAGER.GameArt[48], drawLocation, Color.White);
            drawLocation.X = SCREEN_MANAGER.GameArt[48].Width;
            batch.Draw(SCREEN_MANAGER.GameArt[48], drawLocation, Color.White);
            drawLocation.Y = SCREEN_MANAGER.GameArt[48].Height;
            batch.Draw(SCREEN_MANAGER.GameArt[48], drawLocation, Color.White);
            drawLocation.X = 0;
            batch.Draw(SCREEN_MANAGER.GameArt[48], drawLocation, Color.White);

            //small dots
            drawLocation = Vector2.Zero;
            // The two extra rows and columns cover the negative start offset and the partial cell
            // at the far edge.
            w = screenWidth / CONFIG.dotScale3 + 2;
            h = screenHeight / CONFIG.dotScale3 + 2;
            for (int i = 0; i < w; i++) {
                for (int j = 0; j < h; j++) {
                    drawLocation.X = smallDot.X + i * CONFIG.dotScale3;
                    drawLocation.Y = smallDot.Y + j * CONFIG.dotScale3;
                    batch.Draw(SCREEN_MANAGER.GameArt[49], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, SpriteEffects.None, 0);
                }
            }
            //medium dots
            w = screenWidth / CONFIG.dotScale2 + 2;
            h = screenHeight / CONFIG.dotScale2 + 2;
            for (int i = 0; i < w; i++) {
                for (int j = 0; j < h; j++) {
                    drawLocation.X = medDot.X + i * CONFIG.dotScale2;
                    drawLocation.Y = medDot.Y + j * CONFIG.dotScale2;
                    batch.Draw(SCREEN_MANAGER.GameArt[50], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, SpriteEffects.None, 0);
                }
            }

            batch.End();
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
        }

        public override void draw(SpriteBatch batch, Vector2 cameraPos, Vector2 screenCenter, float scale, Rectangle view)
        {
            
        }
    }
}
