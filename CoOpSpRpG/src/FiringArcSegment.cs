/*
 * Describes a firing arc by center, facing and width, keeping both edge angles wrapped into minus
 * pi to pi.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct FiringArcSegment
    {
        public float StartAngle;
        public float EndAngle;
        public float Direction;
        public float ArcSize;
        public Vector2 Center;
        public FiringArcSegment(Vector2 center, float direction, float arcSize)
        {
            this.Center = center;
            this.Direction = MathHelper.WrapAngle(direction);
            this.ArcSize = MathHelper.Clamp(arcSize, 0.0f, MathHelper.TwoPi);
            // With direction pi and size pi/2, EndAngle wraps to -3pi/4, below StartAngle at
            // 3pi/4.
            StartAngle = MathHelper.WrapAngle(direction - arcSize / 2.0f);
            EndAngle = MathHelper.WrapAngle(direction + arcSize / 2.0f);
        }
    }
}
