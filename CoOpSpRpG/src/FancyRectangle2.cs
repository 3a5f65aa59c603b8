/*
 * A clickable panel whose frame lies outside its region. A ninth art piece is stretched over the
 * region, and eight border pieces surround it. The drawn panel therefore extends beyond region on
 * every side by the border art's size. makeEdges is public, so the frame can be recomputed after
 * region changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class FancyRectangle2 : Clickable
    {

        public FancyRectangle2(int x, int y, int width, int height)
        {
            art = new Texture2D[9];
            art[0] = SCREEN_MANAGER.MenuArt[120];
            art[1] = SCREEN_MANAGER.MenuArt[121];
            art[2] = SCREEN_MANAGER.MenuArt[122];
            art[3] = SCREEN_MANAGER.MenuArt[123];
            art[4] = SCREEN_MANAGER.MenuArt[124];
            art[5] = SCREEN_MANAGER.MenuArt[125];
            art[6] = SCREEN_MANAGER.MenuArt[126];
            art[7] = SCREEN_MANAGER.MenuArt[127];
            art[8] = SCREEN_MANAGER.MenuArt[128];

            region = new Rectangle(x, y, width, height);
            makeEdges();
            
        }

        private Texture2D[] art;

        /// <summary>
        /// Corners sit diagonally outside the region at their natural size. The edges span exactly
        /// the region's width or height. For a 100x50 region at (10,10) with 8-pixel corners, the
        /// top-left corner is (2,2,8,8) and the top edge is (10,2,100,8).
        /// </summary>
        public void makeEdges()
        {
            int x = region.X;
            int y = region.Y;
            int width = region.Width;
            int height = region.Height;

            boxes = new Rectangle[8];
            boxes[0] = new Rectangle(x-art[0].Width, y-art[0].Height, art[0].Width, art[0].Height);
            boxes[1] = new Rectangle( x,y-art[1].Height,width, art[1].Height);
            boxes[2] = new Rectangle(x + width, y - art[2].Height, art[2].Width,art[2].Height);
            boxes[3] = new Rectangle(x-art[3].Width,y,art[3].Width,height);
            boxes[4] = new Rectangle(x + width, y,art[4].Width, height);
            boxes[5] = new Rectangle(x - art[5].Width, y + height, art[5].Width, art[5].Height);
            boxes[6] = new Rectangle(x, y + height, width, art[6].Height);
            boxes[7] = new Rectangle(x + width, y + height, 
                art[7].Width, art[7].Height);

        }

        private Rectangle[] boxes;
        

        /// <summary>
        /// The centre art is stretched over the region first, then the frame is drawn around it.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            if (visible)
            {
                batch.Draw(art[8], region, Color.White);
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
