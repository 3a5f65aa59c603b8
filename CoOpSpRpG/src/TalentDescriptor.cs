/*
 * Represents one node of a talent tree screen. It holds the node's id, category and state flags,
 * loads its icon on demand, tests cursor overlap and draws itself. load must succeed before the
 * icon and hit box exist, and until then draw shows a placeholder sprite. Positions are local to
 * the tree, and hover and draw take the same offset to map them to the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace CoOpSpRpG
{
    public class TalentDescriptor
    {
        public uint id;
        public string category;
        public int depth;
        public ToolTip tip;
        public uint preReq;
        public uint excludedBy;
        /// <summary>
        /// active adds a frame overlay in draw; available chooses full colour over the grey tint.
        /// </summary>
        public bool active;
        public bool available;
        Vector2 position;
        Vector2 origin;
        Vector2 pos;
        /// <summary>
        /// Fixed origins for the MenuArt overlay sprites, used in place of the icon's own centre.
        /// </summary>
        static Vector2 noneOrigin = new Vector2(20,20);
        static Vector2 smallOrigin = new Vector2(18, 18);
        static Vector2 largeOrigin = new Vector2(24, 24);
        Texture2D art;
        Rectangle collide;

        static Color dark = new Color(128, 128, 128); 
        string artFile;
        /// <summary>
        /// Set before the load attempt, so repeated calls do nothing; unload clears it, so the next
        /// load tries again.
        /// </summary>
        bool loaded = false;
        public TalentDescriptor(uint value, string cat, string asset, Vector2 spot)
        {
            category = cat;
            id = value;
            artFile = asset;
            position = spot;
        }
        public void load(ContentManager content)
        {
            if (!loaded)
            {
                loaded = true;
                try
                {
                    Texture2D tex = content.Load<Texture2D>(artFile);
                    setArt(tex);
                }
                catch
                {
                    // A missing or bad asset leaves art null, so draw falls back to the
                    // placeholder and a later load retries.
                    unload();
                }
            }

        }
        public void unload()
        {
            art = null;
            loaded = false;
        }
        void setArt(Texture2D a)
        {
            art = a;
            // Integer division gives a 35x35 icon an origin of (17,17). collide is centred on
            // position, so a 48x48 icon at (100,100) covers (76,76) to (124,124); until art loads,
            // collide keeps its default value.
            origin = new Vector2(art.Width / 2, art.Height / 2);
            collide = new Rectangle((int)(position.X - origin.X), (int)(position.Y - origin.Y), art.Width, art.Height);
        }
        public bool hover(Rectangle c, Vector2 offset)
        {
            // Moves the cursor rectangle back by the scroll offset into tree space instead of
            // moving collide.
            c.X -= (int)offset.X;
            c.Y -= (int)offset.Y;
            return c.Intersects(collide);
        }
        public void draw(SpriteBatch batch, Vector2 offset)
        {
            if (art != null)
            {
                pos = position + offset;
                if (available)
                {
                    batch.Draw(art, pos, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    batch.Draw(art, pos, null, dark, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
                }
                if (active)
                {
                    // Icons up to 36 pixels wide get the small frame; wider ones get the large
                    // frame.
                    if (art.Width <= 36)
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[235], pos, null, Color.White, 0.0f, smallOrigin, 1.0f, SpriteEffects.None, 0.0f);
                    }
                    else
                    {
                        batch.Draw(SCREEN_MANAGER.MenuArt[236], pos, null, Color.White, 0.0f, largeOrigin, 1.0f, SpriteEffects.None, 0.0f);
                    }
                }
                return;
            }
            //where no art has been loaded yet:
            pos = position + offset;
            // Without art, an active node still gets the small frame; any other node shows
            // placeholder MenuArt[234].
            if (active)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[235], pos, null, Color.White, 0.0f, smallOrigin, 1.0f, SpriteEffects.None, 0.0f);
            }
            else
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[234], pos, null, Color.White, 0.0f, noneOrigin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }
    }
}
