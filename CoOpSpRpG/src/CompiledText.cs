/*
 * Holds one colored text run and its offset from the wrapped page origin.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CompiledText
    {
        public Color color;
        public string text;
        public Vector2 offset;
    }
}
