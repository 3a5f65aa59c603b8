/*
 * A clickable panel drawn as a translucent dark fill of its region, framed by eight border pieces
 * from the menu art: four corners and four edges, all inside the region. The constructor stores
 * the art and region, then computes the piece rectangles once in makeEdges. The frame therefore
 * stays where it was built if region is changed afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class FancyRectangle : Clickable
    {

        public FancyRectangle(int x, int y, int width, int height)
        {
            color = new Color(9,14,14,146);
            
            art = new Texture2D[8];
            art[0] = SCREEN_MANAGER.MenuArt[7];
            art[1] = SCREEN_MANAGER.MenuArt[8];
            art[2] = SCREEN_MANAGER.MenuArt[9];
            art[3] = SCREEN_MANAGER.MenuArt[10];
            art[4] = SCREEN_MANAGER.MenuArt[11];
            art[5] = SCREEN_MANAGER.MenuArt[12];
            art[6] = SCREEN_MANAGER.MenuArt[13];
            art[7] = SCREEN_MANAGER.MenuArt[14];
            
            region = new Rectangle(x, y, width, height);
            makeEdges();
            
        }

        /// <summary>
        /// Corners keep their natural size. The top and bottom edges stretch across the width minus
        /// the two corner widths: width 200 with 16-wide corners gives a 168-wide edge starting at
        /// x + 16. The side pieces start below the top corners and use the corner Width as their
        /// vertical offset. A region narrower than the two corners gives the edges negative widths.
        /// </summary>
        private void makeEdges()
        {
            int x = region.X;
            int y = region.Y;
            int width = region.Width;
            int height = region.Height;

            boxes = new Rectangle[8];
            boxes[0] = new Rectangle(x, y, art[0].Width, art[0].Height);
            boxes[1] = new Rectangle(x + art[0].Width, y,
                width - (art[0].Width + art[2].Width), art[1].Height);
            boxes[2] = new Rectangle(x + width - art[2].Width, y, art[2].Width, art[2].Height);
            boxes[3] = new Rectangle(x, y + art[0].Width, art[3].Width, height - art[0].Width);
            boxes[4] = new Rectangle(x + width - art[4].Width, y + art[2].Width,
                art[4].Width, height - art[2].Width);
            boxes[5] = new Rectangle(x, y + height - art[5].Width, art[5].Width, art[5].Height);
            boxes[6] = new Rectangle(x + art[5].Width, y + height - art[6].Height,
                width - (art[5].Width + art[7].Width), art[6].Height);
            boxes[7] = new Rectangle(x + width - art[7].Width, y + height - art[7].Width,
                art[7].Width, art[7].Height);
            
        }

        private Rectangle[] boxes;
        private Texture2D[] art;

        private Color color;

        /// <summary>
        /// The fill is drawn first, so the border pieces are drawn over it. Nothing is drawn while
        /// invisible.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            if (visible)
            {
                batch.Draw(SCREEN_MANAGER.white, region, color);
                batch.Draw(art[0], boxes[0], Color.White);
                batch.Draw(art[1], boxes[1], Color.White);
                batch.Draw(art[2], boxes[2], Color.White);
                batch.Draw(art[3], boxes[3], Color.White);
                batch.Draw(art[4], boxes[4], Color.White);
                batch.Draw(art[5], boxes[5], Color.White);
                batch.Draw(art[6], boxes[6], Color.White);
                batch.Draw(art[7], boxes[7], Color.White);
            }
        }
    }
}
