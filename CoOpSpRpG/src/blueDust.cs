/*
 * Draws one fixed image as a full-screen background, cropped about its centre so it fills the
 * viewport at the screen's aspect ratio without distortion. The constructor and resize run the
 * same calculation from the live viewport size. They store the destination in rect and the cropped
 * region in source, and drawUnder draws that region into rect. The width and height arguments are
 * not read, so resize must run after the viewport itself has changed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class BlueDust : ScrollingBackdrop
    {
        Texture2D backdrop;
        Rectangle rect;
        Rectangle source;
        float sourceRatio;
        float ratio;

        public BlueDust(int width, int height)
            : base()
        {
            backdrop = SCREEN_MANAGER.GameArt[82];

            sourceRatio = (float)backdrop.Width / (float)backdrop.Height;

            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;

            // When the screen is relatively wider than the image, the full image width is kept and
            // the height is trimmed; otherwise the height is kept and the width is trimmed.
            // Example: a 1000x1000 image on a 1920x1080 viewport (ratio about 1.778) gives a
            // source of 1000x562.
            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }

            // Centres the crop; in that example X is 0 and Y is (1000 - 562) / 2 = 219.
            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;
        }

        public override void resize(int width, int height)
        {
            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;

            if (ratio == sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = backdrop.Height;
            }
            else if (ratio > sourceRatio)
            {
                source.Width = backdrop.Width;
                source.Height = (int)(source.Width / ratio);
            }
            else
            {
                source.Height = backdrop.Height;
                source.Width = (int)(source.Height * ratio);
            }

            source.X = (backdrop.Width - source.Width) / 2;
            source.Y = (backdrop.Height - source.Height) / 2;

          
        }

        public override void drawUnder(SpriteBatch batch, Rectangle view)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The image is stretched from source into rect, which starts at the origin because its
            // X and Y are never set.
            batch.Draw(backdrop, rect, source, Color.White);
            batch.End();
        }
    }
}
