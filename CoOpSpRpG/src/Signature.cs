/*
 * Groups an integer grid point, a floating-point position and a color into one value.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Being a struct, each assignment copies all three fields.
    /// </summary>
    public struct Signature
    {
        public Point grid;
        public Vector2 spot;
        public Color color;
        public Signature(Point g, Vector2 s, Color c)
        {
            grid = g;
            spot = s;
            color = c;
        }
    }
}
