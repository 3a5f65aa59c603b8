/*
 * Adds no fields or overrides, so all of its behaviour comes from ScrollingBackdrop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class EmptyBackdrop : ScrollingBackdrop
    {
        public EmptyBackdrop()
            : base()
        {
        }
    }
}
