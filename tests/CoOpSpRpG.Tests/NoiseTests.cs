/*
 * Samples NOISE.GetNoise at 200 points along a line. At each point the value must lie in 0..1,
 * repeat for the same inputs and change by under 0.01 for an x step of 0.001. Seeds 7 and 8 must
 * differ by a total above 10, and the multifractal sum must stay in 0..1.
 */
using Microsoft.Xna.Framework;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class NoiseTests
    {
        [Fact]
        public void NoiseIsRepeatableSeededSmoothAndInRange()
        {
            double differences = 0;
            for (int i = 0; i < 200; i++)
            {
                double x = i * 0.37, y = i * 0.11;
                float a = NOISE.GetNoise(x, y, 7);
                Assert.InRange(a, 0f, 1f);
                Assert.Equal(a, NOISE.GetNoise(x, y, 7));
                Assert.True(System.Math.Abs(a - NOISE.GetNoise(x + 0.001, y, 7)) < 0.01);
                differences += System.Math.Abs(a - NOISE.GetNoise(x, y, 8));
                Assert.InRange(NOISE.NoiseMultiFractal(x, y, 0, 8, 1f, 2f, 0.5f), 0, 1);
            }
            Assert.True(differences > 10);
        }
    }
}
