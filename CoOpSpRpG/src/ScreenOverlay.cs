/*
 * Base class for overlay screens. update returns true when the overlay should close: when
 * exitInventory is set, or when the static kick flag is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
   public class ScreenOverlay
    {
        protected KeyboardState oldState;
        protected MouseState oldMouse;
        protected Keys[] oldKeys;

        protected Color trashColor = new Color(255,255,255,160);
        protected Color textColor = new Color(230, 245, 255, 255);

        public bool exitInventory;
        /// <summary>
        /// kick is shared by all overlays. The first overlay whose update runs consumes it and
        /// resets it, so it closes exactly one overlay.
        /// </summary>
        public static bool kick = false;

        public virtual void shutdown()
        {
        }
        

        public virtual void resize()
        {

        }

        /// <summary>
        /// kick is checked before exitInventory, and it is cleared in the same call that returns
        /// true.
        /// </summary>
        public virtual bool update(float elapsed)
        {
            if (kick)
            {
                kick = false;
                return true;
            }
            return exitInventory;
        }



        public virtual void draw(SpriteBatch batch)
        {

        }


    }
}
