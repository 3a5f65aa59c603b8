using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// One node of a RectangleTree: its area, the items held at this level, and four children once
    /// it has split (null for a leaf).
    /// </summary>
    public class RectangleTreeNode
    {
        public Rectangle Position;
        public RectangleTreeNode[] Children;
        public List<object> Items = new List<object>();
        public int Depth;

        public RectangleTreeNode(Rectangle position, int depth)
        {
            Position = position;
            Depth = depth;
        }
    }
}
