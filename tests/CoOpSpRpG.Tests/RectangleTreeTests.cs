/*
 * Tests RectangleTree<T> on a 20 x 20 grid of rectangles. Area queries must return exactly the
 * intersecting items, Remove and Clear must take items out, and the point test must see items
 * outside the tree's bounds. An fRectangle must convert to the integer rectangle covering it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class RectangleTreeTests
    {
        /// <summary>
        /// Builds a tree over (0, 0, 1000, 1000) keyed by the rectangles themselves, holding 400 of
        /// them on a 50-unit pitch. Widths cycle 30, 50, 70 with x, so a rectangle at x % 3 == 2
        /// runs from x*50+5 to x*50+75 and reaches into the next cell.
        /// </summary>
        static RectangleTree<Rectangle> grid(out List<Rectangle> all)
        {
            var tree = new RectangleTree<Rectangle>(r => r, new Rectangle(0, 0, 1000, 1000));
            all = new List<Rectangle>();
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 20; y++)
                {
                    var r = new Rectangle(x * 50 + 5, y * 50 + 5, 30 + (x % 3) * 20, 30);
                    all.Add(r);
                    tree.Add(r);
                }
            return tree;
        }

        [Fact]
        public void QueriesReturnExactlyTheIntersectingItems()
        {
            var tree = grid(out var all);
            // The list starts with a stray rectangle, so the comparison also shows GetItems leaves
            // none of its earlier contents.
            var found = new List<Rectangle> { new Rectangle(-1, -1, 1, 1) };
            foreach (var query in new[] { new Rectangle(120, 80, 260, 140), new Rectangle(499, 499, 2, 2), new Rectangle(-500, -500, 400, 400) })
            {
                tree.GetItems(query, ref found);
                // Both sides are sorted, so the order the tree returns items in does not matter.
                var expected = all.Where(r => r.Intersects(query)).OrderBy(r => r.X).ThenBy(r => r.Y);
                Assert.Equal(expected, found.OrderBy(r => r.X).ThenBy(r => r.Y));
                Assert.Equal(found.Count, tree.GetItems(query).Length);
            }
        }

        [Fact]
        public void RemovedAndClearedItemsAreNoLongerFound()
        {
            var tree = grid(out var all);
            var outside = new Rectangle(2000, 2000, 10, 10);
            tree.Add(outside);
            // The item lies outside the tree's bounds yet is found. (2005, 2005) is inside its 10
            // x 10 area, and (2015, 2005) is past its right edge at 2010.
            Assert.True(tree.highLevelCollideTest(new Vector2(2005, 2005)));
            Assert.False(tree.highLevelCollideTest(new Vector2(2015, 2005)));

            tree.Remove(all[0]);
            tree.Remove(outside);
            Assert.Empty(tree.GetItems(all[0]).Where(r => r == all[0]));
            Assert.False(tree.highLevelCollideTest(new Vector2(2005, 2005)));

            tree.Clear();
            Assert.Empty(tree.GetItems(new Rectangle(0, 0, 1000, 1000)));
        }

        [Fact]
        public void FloatRectangleCoversEveryPixelItTouches()
        {
            // The float rectangle spans x 1.5 to 3.5 and y -0.5 to 0.5. The covering integer
            // rectangle runs from 1 to 4 (width 3) and from -1 to 1 (height 2).
            Rectangle r = new fRectangle(new Vector2(1.5f, -0.5f), 2f, 1f);
            Assert.Equal(new Rectangle(1, -1, 3, 2), r);
        }
    }
}
