using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Quadtree over items that each cover a rectangle (given by positionDelegate). An item sits
    /// in the deepest node that wholly contains it; items outside the tree's dimensions stay in
    /// the root. Queries return exactly the items whose rectangles intersect the query.
    /// </summary>
    public class RectangleTree<T>
    {
        const int NodeCapacity = 8;
        const int MaxDepth = 8;

        public RectangleTreeNode Root;
        readonly Func<T, Rectangle> positionDelegate;
        readonly Dictionary<T, RectangleTreeNode> nodeOf = new Dictionary<T, RectangleTreeNode>();

        public RectangleTree(Func<T, Rectangle> positionDelegate, Rectangle dimensions)
        {
            this.positionDelegate = positionDelegate;
            Root = new RectangleTreeNode(dimensions, 0);
        }

        public void Add(T item)
        {
            Rectangle area = positionDelegate(item);
            RectangleTreeNode node = Root;
            while (true)
            {
                if (node.Children == null)
                {
                    if (node.Items.Count < NodeCapacity || node.Depth >= MaxDepth || node.Position.Width < 2 || node.Position.Height < 2)
                    {
                        break;
                    }
                    split(node);
                }
                RectangleTreeNode child = childContaining(node, area);
                if (child == null)
                {
                    break;
                }
                node = child;
            }
            node.Items.Add(item);
            nodeOf[item] = node;
        }

        public void Remove(T item)
        {
            RectangleTreeNode node;
            if (nodeOf.TryGetValue(item, out node))
            {
                node.Items.Remove(item);
                nodeOf.Remove(item);
            }
        }

        public void Clear()
        {
            Root = new RectangleTreeNode(Root.Position, 0);
            nodeOf.Clear();
        }

        /// <summary>
        /// Replaces the contents of results with the items whose rectangles intersect area.
        /// </summary>
        public void GetItems(Rectangle area, ref List<T> results)
        {
            results.Clear();
            collect(Root, area, results);
        }

        public T[] GetItems(Rectangle area)
        {
            List<T> results = new List<T>();
            collect(Root, area, results);
            return results.ToArray();
        }

        /// <summary>
        /// The items whose rectangles cover the point.
        /// </summary>
        public T[] GetItems(Point point)
        {
            return GetItems(new Rectangle(point.X, point.Y, 1, 1));
        }

        /// <summary>
        /// Whether any item's rectangle contains the point.
        /// </summary>
        public bool highLevelCollideTest(Vector2 position)
        {
            return highLevelCollideTest(new Rectangle((int)Math.Floor(position.X), (int)Math.Floor(position.Y), 1, 1));
        }

        /// <summary>
        /// Whether any item's rectangle intersects area.
        /// </summary>
        public bool highLevelCollideTest(Rectangle area)
        {
            return GetItems(area).Length > 0;
        }

        void collect(RectangleTreeNode node, Rectangle area, List<T> results)
        {
            foreach (T item in node.Items)
            {
                if (positionDelegate(item).Intersects(area))
                {
                    results.Add(item);
                }
            }
            if (node.Children != null)
            {
                foreach (RectangleTreeNode child in node.Children)
                {
                    if (child.Position.Intersects(area))
                    {
                        collect(child, area, results);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the node four quarter children and moves down the items that fit in one.
        /// </summary>
        void split(RectangleTreeNode node)
        {
            Rectangle p = node.Position;
            int halfW = p.Width / 2;
            int halfH = p.Height / 2;
            node.Children = new RectangleTreeNode[]
            {
                new RectangleTreeNode(new Rectangle(p.X, p.Y, halfW, halfH), node.Depth + 1),
                new RectangleTreeNode(new Rectangle(p.X + halfW, p.Y, p.Width - halfW, halfH), node.Depth + 1),
                new RectangleTreeNode(new Rectangle(p.X, p.Y + halfH, halfW, p.Height - halfH), node.Depth + 1),
                new RectangleTreeNode(new Rectangle(p.X + halfW, p.Y + halfH, p.Width - halfW, p.Height - halfH), node.Depth + 1),
            };
            List<object> items = node.Items;
            node.Items = new List<object>();
            foreach (T item in items)
            {
                RectangleTreeNode target = childContaining(node, positionDelegate(item)) ?? node;
                target.Items.Add(item);
                nodeOf[item] = target;
            }
        }

        static RectangleTreeNode childContaining(RectangleTreeNode node, Rectangle area)
        {
            foreach (RectangleTreeNode child in node.Children)
            {
                if (child.Position.Contains(area))
                {
                    return child;
                }
            }
            return null;
        }
    }
}
