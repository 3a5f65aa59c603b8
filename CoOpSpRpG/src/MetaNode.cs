/*
 * A base node with a position plus offset and a hit region. update keeps the region in step with
 * them. CompareTo orders nodes by their order field for sorting.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class MetaNode : IComparable
    {
        public int order;
        public Vector2 position;
        public Vector2 offset;
        public Rectangle region;
        public int index;

        public MetaNodeType type;

        /// <summary>
        /// The region follows position + offset, truncated to integers, only when update runs.
        /// </summary>
        public virtual void update(float elapsed)
        {
            region.X = (int)(position.X + offset.X);
            region.Y = (int)(position.Y + offset.Y);
        }


        /// <summary>
        /// A null argument sorts before this node. An argument that is not a MetaNode becomes null
        /// through as, and reading its order throws a NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            MetaNode spCompare = obj as MetaNode;
            return this.order.CompareTo(spCompare.order);

        }

        public virtual void draw(SpriteBatch batch)
        {

        }

        public virtual void draw3d(SpriteBatch batch)
        {

        }
    }
}
