/*
 * A tooltip element with order 0 and height 1 whose draw outputs nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TipGraphElement : TipElement
    {
        public TipGraphElement(uint[][] data)
        {
            order = 0;
            height = 1;
        }

        public override void draw(Vector2 position, SpriteBatch batch)
        {
        }

    }
}
