/*
 * Base type for animated effects. Every step, draw and reset hook here is an empty virtual method,
 * so a subclass overrides only the phases it takes part in, and a caller may invoke any hook on
 * any animation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class Animation
    {
        public Point grid;
        public bool visible;
        /// <summary>
        /// session defaults to null, so callers outside a battle can step an animation without one.
        /// </summary>
        public virtual void step(float elapsed, BattleSession session = null) { }
        public virtual void stepInterior(float elapsed, MicroCosm cosm) { }
        public virtual void bid() { }
        public virtual void draw(SpriteBatch batch, Vector2 where) { }
        public virtual void drawUnder(SpriteBatch batch) { }
        public virtual void draw(SpriteBatch batch) { }
        public virtual void drawAdd(SpriteBatch batch) { }
        public virtual void drawLine(LineBatch line) { }
        public virtual void drawBeam(LineBatch line) { }
        public virtual void resetPhase() { }
    }
}
