using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A rectangle with float position and size, for boxes that move by fractions of a pixel. It
    /// turns into a Rectangle wherever one is asked for, spanning every pixel it touches.
    /// </summary>
    public struct fRectangle
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public fRectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public fRectangle(Vector2 position, float width, float height)
            : this(position.X, position.Y, width, height)
        {
        }

        public static implicit operator Rectangle(fRectangle r)
        {
            int left = (int)Math.Floor(r.X);
            int top = (int)Math.Floor(r.Y);
            return new Rectangle(left, top, (int)Math.Ceiling(r.X + r.Width) - left, (int)Math.Ceiling(r.Y + r.Height) - top);
        }
    }
}
