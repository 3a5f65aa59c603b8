/*
 * Groups one map marker's grid cell, position, art source rectangle, tooltip and progress stat.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct MapAnnotation
    {
        public Point grid;
        public Vector2 position;
        public Rectangle artSource;
        public ToolTip tip;
        public TipStatDynamic progress;
    }
}
