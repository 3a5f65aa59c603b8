using System;
using Microsoft.Xna.Framework;

namespace WaywardExtensions
{
    /// <summary>
    /// Seeded, smooth 2D value noise for world and map generation. The same coordinates and seed
    /// always give the same value.
    /// </summary>
    public static class NOISE
    {
        /// <summary>
        /// Smooth noise in [0, 1]: lattice points get hashed values, blended between them with a
        /// smoothstep curve.
        /// </summary>
        public static float GetNoise(double x, double y, double seed)
        {
            double fx = Math.Floor(x);
            double fy = Math.Floor(y);
            int ix = (int)fx;
            int iy = (int)fy;
            double tx = smooth(x - fx);
            double ty = smooth(y - fy);
            double a = lattice(ix, iy, seed);
            double b = lattice(ix + 1, iy, seed);
            double c = lattice(ix, iy + 1, seed);
            double d = lattice(ix + 1, iy + 1, seed);
            double top = a + (b - a) * tx;
            double bottom = c + (d - c) * tx;
            return (float)(top + (bottom - top) * ty);
        }

        /// <summary>
        /// Sum of octaves of GetNoise, each at lacunarity times the previous frequency and
        /// persistence times the previous amplitude, scaled back into [0, 1]; z selects the
        /// layer.
        /// </summary>
        public static double NoiseMultiFractal(double x, double y, double z, int octaves, float amplitude, float lacunarity, float persistence)
        {
            double sum = 0;
            double total = 0;
            double frequency = 1;
            double currentAmplitude = amplitude;
            for (int i = 0; i < octaves; i++)
            {
                sum += currentAmplitude * GetNoise(x * frequency, y * frequency, z + i * 31);
                total += currentAmplitude;
                frequency *= lacunarity;
                currentAmplitude *= persistence;
            }
            return total == 0 ? 0 : sum / total;
        }

        /// <summary>
        /// A large pseudo-random number per grid cell; its fractional part is evenly spread.
        /// </summary>
        public static float GetHashSudoRand(Point p)
        {
            return (float)(Math.Sin(p.X * 12.9898 + p.Y * 78.233) * 43758.5453);
        }

        static double smooth(double t)
        {
            return t * t * (3 - 2 * t);
        }

        /// <summary>
        /// Hash of a lattice point and seed to [0, 1].
        /// </summary>
        static double lattice(int x, int y, double seed)
        {
            unchecked
            {
                long s = BitConverter.DoubleToInt64Bits(seed);
                uint h = (uint)x * 374761393u + (uint)y * 668265263u + (uint)(s ^ (s >> 32)) * 2246822519u;
                h = (h ^ (h >> 13)) * 1274126177u;
                h ^= h >> 16;
                return (h & 0xFFFFFF) / (double)0xFFFFFF;
            }
        }
    }
}
