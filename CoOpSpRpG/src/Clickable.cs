/*
 * Holds a clickable screen region with an action code and glow, grey and visible flags. Hover is
 * true whenever a test rectangle overlaps the region; update and draw do nothing unless a subclass
 * overrides them.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Clickable
    {
        public Rectangle region;
        public int action;
        public bool glow = false;
        public bool grey = false;
        public bool visible = true;

        public virtual Boolean hover(Rectangle test)
        {
            return test.Intersects(region);
        }

        public virtual void update(float elapsed)
        {
            return;
        }

        public virtual void Draw(SpriteBatch batch)
        {
            return;
        }
    }
}
