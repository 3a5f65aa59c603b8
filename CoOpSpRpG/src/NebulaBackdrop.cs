/*
 * Draws a scrolling space backdrop from repeating texture tiles at several depths. Update turns
 * the scroll tracker and camera position into one tile offset per layer, using a different divisor
 * for each layer so that layers move at different speeds. drawUnder then paints a fixed base image
 * and five tiled layers behind the scene. The draw overloads paint the nearest cloud layer, sized
 * by zoom. Update must run before drawing, because the draw methods only read the offsets it
 * stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class NebulaBackdrop : ScrollingBackdrop
    {
        /// <summary>
        /// Tile-grid origins for each layer: Update writes them and the draw methods add whole tile
        /// spacings to them.
        /// </summary>
        Vector2 smallDot, gasCloud, medDot, closeCloud, stars1, stars2;
        /// <summary>
        /// Scratch values shared by all the draw methods and overwritten on every call; they carry
        /// no state from one frame to the next.
        /// </summary>
        Vector2 drawLocation;
        int screenHeight, screenWidth;
        int w, h;

        /// <summary>
        /// Takes height before width, unlike resize. All offsets start at zero, so until the first
        /// Update every layer is drawn aligned to the screen origin.
        /// </summary>
        public NebulaBackdrop(int height, int width)
        {

            screenHeight = height;
            screenWidth = width;

            smallDot = Vector2.Zero;
            gasCloud = Vector2.Zero;
            medDot = Vector2.Zero;
            closeCloud = Vector2.Zero;
            stars1 = Vector2.Zero;
            stars2 = Vector2.Zero;
        }

        /// <summary>
        /// Only stores the size; each draw call recomputes its tile counts from these fields.
        /// </summary>
        public override void resize(int width, int height)
        {
            screenHeight = height;
            screenWidth = width;
        }

        /// <summary>
        /// Larger divisors make a layer move more slowly than the scroll (400 slowest, 160
        /// fastest), which gives parallax depth. C# % keeps the sign of the dividend, so negative
        /// input gets an extra -spacing to keep the origin at or left of the edge.
        /// </summary>
        public override void Update(Vector2 scrollTracker, Vector2 cameraPos, float scale, float elapsed, bool lookMode)
        {
            // Example with a spacing of 64: scrollTracker.X 40000 gives 100 % 64 = 36, so the
            // offset is -36; -40000 gives -(-36) - 64 = -28. Either way the first tile starts
            // within one spacing left of the screen edge.
            if (scrollTracker.X > 0)
                smallDot.X = -(scrollTracker.X / 400 % (CONFIG.dotScale1));
            else
                smallDot.X = -(scrollTracker.X / 400 % (CONFIG.dotScale1)) - CONFIG.dotScale1;

            if (scrollTracker.Y > 0)
                smallDot.Y = -(scrollTracker.Y / 400 % (CONFIG.dotScale1));
            else
                smallDot.Y = -(scrollTracker.Y / 400 % (CONFIG.dotScale1)) - CONFIG.dotScale1;
            // The sign test here reads the player ship's position, while the offset itself still
            // comes from scrollTracker divided by 350.
            if (PLAYER.currentShip.position.X > 0)
                stars1.X = -(scrollTracker.X / 350 % (CONFIG.dotScale3));
            else
                stars1.X = -(scrollTracker.X / 350 % (CONFIG.dotScale3)) - CONFIG.dotScale3;

            if (PLAYER.currentShip.position.Y > 0)
                stars1.Y = -(scrollTracker.Y / 350 % (CONFIG.dotScale3));
            else
                stars1.Y = -(scrollTracker.Y / 350 % (CONFIG.dotScale3)) - CONFIG.dotScale3;

            if (scrollTracker.X > 0)
                gasCloud.X = -(scrollTracker.X / 280 % (CONFIG.dotScale2));
            else
                gasCloud.X = -(scrollTracker.X / 280 % (CONFIG.dotScale2)) - CONFIG.dotScale2;

            if (scrollTracker.Y > 0)
                gasCloud.Y = -(scrollTracker.Y / 280 % (CONFIG.dotScale2));
            else
                gasCloud.Y = -(scrollTracker.Y / 280 % (CONFIG.dotScale2)) - CONFIG.dotScale2;
            if (PLAYER.currentShip.position.X > 0)
                stars2.X = -(scrollTracker.X / 250 % (CONFIG.dotScale3));
            else
                stars2.X = -(scrollTracker.X / 250 % (CONFIG.dotScale3)) - CONFIG.dotScale3;

            if (PLAYER.currentShip.position.Y > 0)
                stars2.Y = -(scrollTracker.Y / 250 % (CONFIG.dotScale3));
            else
                stars2.Y = -(scrollTracker.Y / 250 % (CONFIG.dotScale3)) - CONFIG.dotScale3;

            if (scrollTracker.X > 0)
                medDot.X = -(scrollTracker.X / 160 % (CONFIG.dotScale3));
            else
                medDot.X = -(scrollTracker.X / 160 % (CONFIG.dotScale3)) - CONFIG.dotScale3;

            if (scrollTracker.Y > 0)
                medDot.Y = -(scrollTracker.Y / 160 % (CONFIG.dotScale3));
            else
                medDot.Y = -(scrollTracker.Y / 160 % (CONFIG.dotScale3)) - CONFIG.dotScale3;
            // This layer uses cameraPos with no divisor, so it follows the camera one-to-one; the
            // draw overloads then scale it by zoom.
            if (scrollTracker.X > 0)
                closeCloud.X = -(cameraPos.X % (CONFIG.dotScale4));
            else
                closeCloud.X = -(cameraPos.X % (CONFIG.dotScale4)) - CONFIG.dotScale4;

            if (scrollTracker.Y > 0)
                closeCloud.Y = -(cameraPos.Y % (CONFIG.dotScale4));
            else
                closeCloud.Y = -(cameraPos.Y % (CONFIG.dotScale4)) - CONFIG.dotScale4;
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            // Immediate sorting draws in call order, so each later layer covers the ones before
            // it.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                // Four unscrolled copies of art 3 at (0,0), (W,0), (W,H) and (0,H) cover an area
                // twice the texture's size in each direction.
                drawLocation = Vector2.Zero;
                
                batch.Draw(SCREEN_MANAGER.GameArt[3], drawLocation, Color.White);
                drawLocation.X = (float)SCREEN_MANAGER.GameArt[3].Width;
                batch.Draw(SCREEN_MANAGER.GameArt[3], drawLocation, Color.White);
                drawLocation.Y = (float)SCREEN_MANAGER.GameArt[3].Height;
                batch.Draw(SCREEN_MANAGER.GameArt[3], drawLocation, Color.White);
                drawLocation.X = 0.0f;
                batch.Draw(SCREEN_MANAGER.GameArt[3], drawLocation, Color.White);
                // Reset so the tile loops start from a clean position.
                drawLocation = Vector2.Zero;

                // Two extra columns and rows cover the remainder that integer division drops and
                // the up-to-one-spacing shift left from the offset. Example: width 1920 and
                // spacing 256 gives 7 + 2 = 9 columns.
                w = screenWidth / CONFIG.dotScale1 + 2;
                h = screenHeight / CONFIG.dotScale1 + 2;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = smallDot.X + (x * CONFIG.dotScale1);
                        drawLocation.Y = smallDot.Y + (y * CONFIG.dotScale1);

                        batch.Draw(SCREEN_MANAGER.GameArt[19], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, 0, 0);
                    }
                }

                // Both star layers and the medium-dot layer share dotScale3 spacing and differ
                // only in offset and texture.
                w = screenWidth / CONFIG.dotScale3 + 2;
                h = screenHeight / CONFIG.dotScale3 + 2;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = stars1.X + (x * CONFIG.dotScale3);
                        drawLocation.Y = stars1.Y + (y * CONFIG.dotScale3);

                        batch.Draw(SCREEN_MANAGER.GameArt[41], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, 0, 0);
                    }
                }

                w = screenWidth / CONFIG.dotScale2 + 2;
                h = screenHeight / CONFIG.dotScale2 + 2;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = gasCloud.X + (x * CONFIG.dotScale2);
                        drawLocation.Y = gasCloud.Y + (y * CONFIG.dotScale2);

                        batch.Draw(SCREEN_MANAGER.GameArt[20], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, 0, 0);
                    }
                }

                w = screenWidth / CONFIG.dotScale3 + 2;
                h = screenHeight / CONFIG.dotScale3 + 2;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = stars2.X + (x * CONFIG.dotScale3);
                        drawLocation.Y = stars2.Y + (y * CONFIG.dotScale3);

                        batch.Draw(SCREEN_MANAGER.GameArt[42], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, 0, 0);
                    }
                }
                w = screenWidth / CONFIG.dotScale3 + 2;
                h = screenHeight / CONFIG.dotScale3 + 2;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = medDot.X + (x * CONFIG.dotScale3);
                        drawLocation.Y = medDot.Y + (y * CONFIG.dotScale3);
        
                        batch.Draw(SCREEN_MANAGER.GameArt[21], drawLocation, null, Color.White, 0, Vector2.Zero, CONFIG.dotScaleMult, 0, 0);
                    }
                }
            batch.End();
        }

        /// <summary>
        /// Draws the near cloud layer only when scale is above zero. Both tile positions and sprite
        /// size are multiplied by scale.
        /// </summary>
        public override void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
            if (scale > 0)
            {
                Color c = Color.White;
                if (scale < 4f)
                {
                    // The layer fades in linearly below zoom 4. For example, scale 2 gives 255 *
                    // 0.5 = 127.5, which is truncated to alpha 127. NonPremultiplied blending lets
                    // the alpha alone set the transparency.
                    c.A = (byte)(255 * (scale / 4f));
                }
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // Fewer tiles are needed as scale grows. Starting at x - 1 adds a column before
                // the offset, and + 3 covers it plus the trailing edge.
                w = (int)((screenWidth / (CONFIG.dotScale4 * scale))) + 3;
                h = (int)((screenHeight / (CONFIG.dotScale4 * scale))) + 3;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = closeCloud.X + (x - 1) * CONFIG.dotScale4;
                        drawLocation.Y = closeCloud.Y + (y - 1) * CONFIG.dotScale4;

                        batch.Draw(SCREEN_MANAGER.GameArt[22], drawLocation * scale, null, c, 0, Vector2.Zero, scale, 0, 0);
                    }
                }
                batch.End();
            }
        }

        /// <summary>
        /// Same as the other overload, but scaled positions are shifted by screenCenter, so zoom
        /// spreads out from that point.
        /// </summary>
        public override void draw(SpriteBatch batch, Vector2 cameraPos, Vector2 screenCenter, float scale, Rectangle view)
        {
            if (scale > 0)
            {
                Color c = Color.White;
                if (scale < 4f)
                {
                    c.A = (byte)(255 * (scale / 4f));
                }
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // Three leading and two trailing tiles per axis (x - 3 with + 5) leave margin on
                // every side of the shifted centre.
                w = (int)((screenWidth / (CONFIG.dotScale4 * scale))) + 5;
                h = (int)((screenHeight / (CONFIG.dotScale4 * scale))) + 5;
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        drawLocation.X = closeCloud.X + (x - 3) * CONFIG.dotScale4;
                        drawLocation.Y = closeCloud.Y + (y - 3) * CONFIG.dotScale4;

                        batch.Draw(SCREEN_MANAGER.GameArt[22], drawLocation * scale + screenCenter, null, c, 0, Vector2.Zero, scale, 0, 0);
                    }
                }
                batch.End();
            }
        }
    }
}
