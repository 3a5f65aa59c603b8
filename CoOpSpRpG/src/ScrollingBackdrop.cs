/*
 * Provides the backdrop interface with do-nothing defaults. Subclasses override only the update,
 * resize and draw hooks they use, so callers can invoke any hook on any backdrop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class ScrollingBackdrop : Animation
    {
        public virtual void Update(Vector2 scrollTracker, Vector2 cameraPos, float scale, float elapsed, bool lookMode)
        {
        }

        public virtual void resize(int width, int height)
        {
        }

        public virtual void drawUnder(SpriteBatch batch, Rectangle view)
        {
        }

        /// <summary>
        /// The blur overload returns null here; callers must handle a null texture from backdrops
        /// that do not override it.
        /// </summary>
        public virtual Texture2D drawUnder(SpriteBatch batch, Rectangle view, bool blur)
        {
            return null;
        }

        public virtual void drawOver(SpriteBatch batch, Rectangle view, float scale)
        {

        }

        public virtual void draw(SpriteBatch batch, Vector2 cameraPos, float scale, Rectangle view)
        {
        }

        public virtual void draw(SpriteBatch batch, Vector2 cameraPos, Vector2 screenCenter, float scale, Rectangle view)
        {
        }
    }
}
