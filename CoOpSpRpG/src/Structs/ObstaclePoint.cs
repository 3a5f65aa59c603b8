/*
 * A circular obstacle held as a value type: a centre position plus a radius.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG.Structs
{
    public struct ObstaclePoint
    {
        public Vector2 Position;
        public float Radius;

        public ObstaclePoint(Vector2 pos, float radius)
        {
            this.Position = pos;
            this.Radius = radius;
        }
    }
}
