/*
 * Draws a pulsing, spinning loading indicator in the middle of the screen. Update moves both
 * destination rectangles to the viewport centre, advances a rotation angle and computes a pulsing
 * alpha. Draw then uses that state to render a background image and four frames of one sprite
 * strip straight to the back buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class LoadingAnimation 
    {
        float timer = 0;
        float rotation = 0;
        Rectangle sourceRectangle1 = new Rectangle(0, 0, 416, 416);
        Rectangle sourceRectangle2 = new Rectangle(416, 0, 416, 416);
        Rectangle sourceRectangle3 = new Rectangle(832, 0, 416, 416);
        Rectangle sourceRectangle4 = new Rectangle(1248, 0, 416, 416);

        Rectangle sourceRectangle5 = new Rectangle(0, 0, 874, 873);

        Rectangle destRectangle1 = new Rectangle(0, 0, 416, 416);
        Rectangle destRectangle2 = new Rectangle(0, 0, 874, 873);

        /// <summary>
        /// Each origin is half its source size, so drawing at the viewport centre centres the
        /// sprite and rotation turns it about its middle.
        /// </summary>
        Vector2 origin1 = new Vector2(416f / 2f, 416f / 2f);
        Vector2 origin2 = new Vector2(874f / 2f, 873f / 2f);

        string test = "Loading";
        float alpha = 1;
        Color white = Color.White;

        public void Init()
        {
            // Only the pulse timer restarts; the rotation keeps its angle between runs.
            timer = 0;
        }
        public void Update(float elapsed)
        {
            destRectangle1.X = SCREEN_MANAGER.Device.Viewport.Width /2;
            destRectangle1.Y = SCREEN_MANAGER.Device.Viewport.Height / 2;

            destRectangle2.X = destRectangle1.X;
            destRectangle2.Y = destRectangle1.Y;

            timer += elapsed;
            rotation += (elapsed*1.8f);

            // Sin gives -1..1, and adding 1 then halving maps it to 0..1, completing a cycle about
            // every 2.5 seconds (2π / 2.5).
            alpha = (float)Math.Sin(timer * 2.5f);
            alpha++;
            alpha /= 2;

            // Shifts 0..1 to 0.2..1 before scaling, so alpha runs from 51 to 255; for example,
            // alpha 0 gives 0.25 / 1.25 * 255 = 51.
            white.A = (byte)MathHelper.Clamp(((alpha + 0.25f) / 1.25f) * 255f, 0, 255);
        }

        public void Draw(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTarget(null);
            batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            batch.Draw(SCREEN_MANAGER.MenuArt[273], destRectangle2, sourceRectangle5, Color.White, 0f, origin2, SpriteEffects.None, 1f);
            // The first two strip frames spin at 1.8 rad/s and the last two stay still; the second
            // and fourth frames take the pulsing tint.
            batch.Draw(SCREEN_MANAGER.MenuArt[272], destRectangle1, sourceRectangle1, Color.White, rotation, origin1, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[272], destRectangle1, sourceRectangle2, white, rotation, origin1, SpriteEffects.None, 1f);

            batch.Draw(SCREEN_MANAGER.MenuArt[272], destRectangle1, sourceRectangle3, Color.White, 0f, origin1, SpriteEffects.None, 1f);
            batch.Draw(SCREEN_MANAGER.MenuArt[272], destRectangle1, sourceRectangle4, white, 0f, origin1, SpriteEffects.None, 1f);
            batch.End();
        }
    }
}
