/*
 * Checks that a SpatialHash with 32-unit cells puts points just either side of x = 0 into
 * different cells, and that a query in an empty cell returns nothing.
 */
using Microsoft.Xna.Framework;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class SpatialHashTests
    {
        [Fact]
        public void NegativeCoordinatesFallIntoTheirOwnCell()
        {
            var hash = new SpatialHash(32);
            hash.Insert(new Vector2(-1, 5), "west");
            hash.Insert(new Vector2(1, 5), "east");
            Assert.Equal(2, hash.Count);
            // (-31, 0) shares the cell of (-1, 5), the one spanning x -32 to -1. (31, 31) shares
            // the cell of (1, 5).
            Assert.Equal(new object[] { "west" }, hash.Query(new Vector2(-31, 0)).ToArray());
            Assert.Equal(new object[] { "east" }, hash.Query(new Vector2(31, 31)).ToArray());
            Assert.Empty(hash.Query(new Vector2(100, 100)));
        }
    }
}
