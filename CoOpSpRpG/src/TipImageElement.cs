/*
 * Shows a texture in a tooltip, fitted into a 272 pixel square and centered horizontally. The
 * constructor picks the art's destination size and the element's height once. draw only moves the
 * background and art rectangles to the given position. It stretches a one pixel background strip
 * over the art's scaled height.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TipImageElement : TipElement
    {

        public Texture2D texture; 
        Vector2 midOffset;
        Vector2 botOffset;
        Rectangle midSource;
        Rectangle artDest;
        int artDestXStart;
        Rectangle sourceCenter;

        public TipImageElement(Texture2D art)
        {
            sourceCenter = new Rectangle(0, 64, 272, 1);

            source = new Rectangle(0, 64, 272, 1); //source and dest source for center 
            order = 0;
            texture = art;

            int width = 272;
            int height = 272;


            // Art smaller than 272 on both sides keeps its size, and is doubled when its longer
            // side is under 68. For example, 40x30 becomes 80x60 and starts at x 96.
            if(art.Width < width && art.Height < height)
            {
                if (Math.Max(art.Width, art.Height) < (width / 4f))
                {
                    artDest = new Rectangle(0, 0, art.Width * 2, art.Height * 2);
                    artDestXStart = width / 2 - artDest.Width / 2;
                }
                else
                {
                    artDest = new Rectangle(0, 0, art.Width, art.Height);
                    artDestXStart = width / 2 - artDest.Width / 2;
                }
               
                midSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[45].Width, artDest.Height);
            }
            else if (art.Width >= art.Height)
            {
                // Wide or square art fills the width: 544x272 gives a ratio of 2 and a size of
                // 272x136. artDestXStart stays 0 because the art already spans the strip.
                float wPerH = (float)art.Width / (float)art.Height;
                artDest = new Rectangle(0, 0, width, (int)((float)width / wPerH));
                midSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[45].Width, SCREEN_MANAGER.MenuArt[45].Width);
            }
            else if (art.Width < art.Height)
            {
                // Tall art fills the height: 136x544 gives 0.25, so the art is 68x272 and starts
                // at x 102.
                float hPerW = (float)art.Width / (float)art.Height;
                artDest = new Rectangle(0, 0, (int)((float)height * hPerW), height);
                midSource = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[45].Width, SCREEN_MANAGER.MenuArt[45].Width);
                artDestXStart = width / 2 - artDest.Width / 2;
            }
            artDest.Width = (int)(artDest.Width * CONFIG.uiScale);
            artDest.Height = (int)(artDest.Height * CONFIG.uiScale);

            // The background strip is stretched to the scaled art height.
            source.Height = artDest.Height;

            this.midOffset = new Vector2(0, SCREEN_MANAGER.MenuArt[44].Height);
            this.botOffset = new Vector2(0, midOffset.Y + midSource.Height);
            // The height adds the MenuArt[44] height, the midSource height and the MenuArt[46]
            // height, with no uiScale applied.
            this.height = (int)botOffset.Y + SCREEN_MANAGER.MenuArt[46].Height;
        }



        public override void draw(Vector2 position, SpriteBatch batch)
        {
            // draw overwrites the position of source and artDest on each call, so they hold only
            // the latest position.
            source.X = (int)position.X;
            source.Y = (int)position.Y;
            batch.Draw(SCREEN_MANAGER.MenuArt[294], source, sourceCenter, Color.White);
            artDest.X = (int)(position.X + (midOffset.X * CONFIG.uiScale)) + (int)(artDestXStart * CONFIG.uiScale);
            artDest.Y = (int)(position.Y + (midOffset.Y * CONFIG.uiScale));
            batch.Draw(texture, artDest, Color.White);
        }
    }
}
