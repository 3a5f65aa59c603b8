/*
 * Checks world generation by its outputs: GridRegion's star and gate positions repeat for one seed
 * and differ for another, and WorldArena.AddCoulds fills its private cloud position and name
 * arrays to the same length, which the test reads back by reflection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class WorldSeedTests
    {
        static List<Point> layout(float seed)
        {
            // The stars and gates a world's sector map is painted from, over a stretch of grids.
            var found = new List<Point>();
            // Each axis takes 11 values, -300 to 300 in steps of 60, so 121 grids are sampled;
            // every grid adds its gate, after its star where hasStar holds.
            for (int x = -300; x <= 300; x += 60)
                for (int y = -300; y <= 300; y += 60)
                {
                    var grid = new Point(x, y);
                    if (GridRegion.hasStar(grid, seed))
                        found.Add(GridRegion.starPosition(grid, seed));
                    found.Add(GridRegion.gatePosition(grid, seed));
                }
            return found;
        }

        [Fact]
        public void TheSameSeedGivesTheSameStarsAndGatesAndAnotherSeedOthers()
        {
            List<Point> first = layout(123.5f);
            Assert.Equal(first, layout(123.5f));
            Assert.NotEqual(first, layout(-640.25f));
        }

        [Fact]
        public void ArenaCloudsAreKeptAsPointsAndSizedNames()
        {
            var arena = new WorldArena();
            arena.AddCoulds();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var spots = (Vector2[])typeof(WorldArena).GetField("cloudsPos", flags).GetValue(arena);
            var names = (string[])typeof(WorldArena).GetField("cloudsType", flags).GetValue(arena);
            Assert.NotEmpty(spots);
            Assert.Equal(spots.Length, names.Length);
            // Each name must be cloud_e_ followed by a number from 400 to 600 inclusive; a shorter
            // name makes Substring throw, and a non-number makes int.Parse throw.
            Assert.All(names, n => Assert.InRange(int.Parse(n.Substring("cloud_e_".Length)), 400, 600));
        }
    }
}
