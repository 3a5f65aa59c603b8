/*
 * Shows one still image that fills the whole viewport without distortion. The constructor and
 * resize pick the largest centred region of the texture that has the viewport's aspect ratio, and
 * drawUnder stretches that region over the viewport. The width and height arguments are not read;
 * the size comes from the graphics device's viewport.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class NormalBackdrop : ScrollingBackdrop
    {
        Rectangle rect;
        Rectangle source;
        float sourceRatio;
        float ratio;
        /// <summary>
        /// Looked up once from the shared art list by the index passed to the constructor.
        /// </summary>
        Texture2D texArt;

        public NormalBackdrop(int width, int height, int art)
        {
            texArt = SCREEN_MANAGER.GameArt[art];
            sourceRatio = (float)texArt.Width / (float)texArt.Height;
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;
            // Example: a 2048x1024 texture (ratio 2) on a 1920x1080 viewport (about 1.778) takes
            // the last branch. Height stays 1024 and width becomes (int)(1024 * 1.778) = 1820.
            if (ratio == sourceRatio)
            {
                source.Width = texArt.Width;
                source.Height = texArt.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = texArt.Width;
                source.Height = (int)((float)source.Width / ratio);
            }
            else
            {
                source.Height = texArt.Height;
                source.Width = (int)((float)source.Height * ratio);
            }
            // Centres the crop; in the example above X = (2048 - 1820) / 2 = 114 and Y = 0.
            source.X = (texArt.Width - source.Width) / 2;
            source.Y = (texArt.Height - source.Height) / 2;
        }

        /// <summary>
        /// Repeats the constructor's crop calculation from the current viewport, so it must run
        /// after the device's viewport has changed size.
        /// </summary>
        public override void resize(int width, int height)
        {
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;
            if (ratio == sourceRatio)
            {
                source.Width = texArt.Width;
                source.Height = texArt.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = texArt.Width;
                source.Height = (int)((float)source.Width / ratio);
            }
            else
            {
                source.Height = texArt.Height;
                source.Width = (int)((float)source.Height * ratio);
            }
            source.X = (texArt.Width - source.Width) / 2;
            source.Y = (texArt.Height - source.Height) / 2;
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            Vector2 drawLocation = Vector2.Zero;
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // rect keeps X and Y at zero, so the crop fills the viewport from its top-left corner.
            batch.Draw(texArt, rect, source, Color.White);
            batch.End();
        }
    }
}
