/*
 * Base class for list entries: hover reports a hit only when the item is visible and the test
 * rectangle intersects its region.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class MenuListItem
    {
        public bool glow;
        public bool visible;
        public Rectangle region;

        /// <summary>
        /// Invisible items never report a hover, so hidden entries cannot take the cursor.
        /// </summary>
        public virtual bool hover(Rectangle clickpos)
        {
            if (!visible)
            {
                return false;
            }
            
            return clickpos.Intersects(region);
        }
    }
}
