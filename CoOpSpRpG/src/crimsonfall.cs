/*
 * Fills the screen with a single image, cropped about its centre to the viewport's aspect ratio so
 * it scales evenly. The constructor and resize both derive rect from the current viewport rather
 * than from their arguments, and compute source from it. drawUnder then draws source into rect
 * with no other layers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class CrimsonFall : ScrollingBackdrop
    {
        Texture2D backdrop;
        Rectangle rect;
        Rectangle source;
        float sourceRatio;
        float ratio;

        public CrimsonFall(int width, int height)
            : base()
        {
            backdrop = SCREEN_MANAGER.GameArt[85];

            sourceRatio = (float)backdrop.Width / (float)backdrop.Height;

            rect.Width = SCREEN_MANAGER.Device.Viewport.Width;
            rect.Height = SCREEN_MANAGER.Device.Viewport.Height;
            ratio = (float)rect.Width / (float)rect.Height;

            // A viewport that is wider in proportion than the image keeps the image width and
            // shortens the height; otherwise the height is kept and the width is cut. Example: a
            // 2000x1000 image (ratio 2) on a 1600x1200 viewport (ratio about 1.333) keeps a height
            // of 1000 and takes a width of 1333.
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

            // Centring gives X = (2000 - 1333) / 2 = 333 and Y = 0 in that case.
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
            // The cropped region is stretched over the whole viewport, anchored at the origin.
            batch.Draw(backdrop, rect, source, Color.White);
            batch.End();
        }
    }
}
