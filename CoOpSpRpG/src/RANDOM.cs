/*
 * Random helpers shared by the game. Each thread gets its own Random from a ThreadLocal, and every
 * draw goes through it, so threads never share an instance. On top of that sit range helpers,
 * shuffles, weighted picks, random points in squares, circles, rectangles and a half sphere, and
 * deterministic hashes of a position or an integer coordinate pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Every method draws from the calling thread's Random, and no method holds any other state.
    /// </summary>
    public static class RANDOM
    {

        // Global random seed
        private static int seed = Environment.TickCount;

        // ThreadLocal makes this static class extra-thread-safe
        // (re)initialize the thread-local static Random instance for every new thread
        public static readonly ThreadLocal<Random> random = new ThreadLocal<Random>(() => new Random(Interlocked.Increment(ref seed)));

        /// <summary>
        /// Returns a non-negative random integer that is within a specified range.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static int Next(int minValue, int maxValue)
        {
            // maxValue is exclusive, and a negative minValue can give negative results.
            return random.Value.Next(minValue, maxValue);
        }
        public static int Next(int maxValue)
        {
            return random.Value.Next(maxValue);
        }

        public static string RandomString(int length)
        {
            // Each of the length characters is picked independently from this 40-character set; a
            // length of 0 gives an empty string.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-*/#";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Value.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Returns a non-negative random integer.
        /// </summary>
        /// <returns> A 32-bit signed integer that is greater than or equal to 0 and less than System.Int32.MaxValue.</returns>
        public static int Next()
      {
        return random.Value.Next();
      }

      /// <summary>
      /// Returns a random floating-point number that is greater than or equal to 0.0, and less than 1.0.
      ///  </summary>
      /// <returns></returns>
      public static double NextDouble()
      {
        return random.Value.NextDouble();
      }
      public static float randomRotation()
      {
          return (float)(random.Value.NextDouble() * MathHelper.TwoPi);
      }
      public static bool chance(double chance)
      {
        return random.Value.NextDouble() < chance;
      }

      public static float pseudoRandom(Vector2 st)
      {
          // Deterministic: the same vector always gives the same value. Truncation keeps the sign
          // of the product, so results lie in (-1, 1).
          float randomValue = (float)(Math.Sin(Vector2.Dot(st, new Vector2(12.9898f, 78.233f)))) * 43758.5453f;
          return randomValue - (float)Math.Truncate(randomValue);
      }
        private static long seed2(long _s)
        {
            // One linear congruential step, taken modulo 2^32 on the absolute value of the input
            // mixed with a fixed constant.
            long seed = 192837463 ^ Math.Abs(_s);
            int a = 1664525;
            int c = 1013904223;
            long m = 4294967296; // 2^32  
            return (a * seed + c) % m;
        }
        /// <summary>
        /// Scales each coordinate, hashes the two results, XORs them and hashes again, so the same
        /// (x, y) always gives the same seed.
        /// </summary>
        public static long GetSeedXY(int x, int y)
        {
            long p1 = seed2(x * 1947);
            long p2 = seed2(y * 2904);
            return seed2(p1 ^ p2);
        }
      public static double pseudoRandomPrecise(Vector2 st)
      {
          // Same hash as pseudoRandom, computed in double precision before the fractional part is
          // taken.
          double randomValue = (Math.Sin(Vector2.Dot(st, new Vector2(12.9898f, 78.233f)))) * 43758.5453125f;
          return randomValue - Math.Truncate(randomValue);
      }

      public static int getSeed(int x, int y)
      {
          return 0;
      }
      /// <summary>
      /// Each element is swapped with a position from its own onward, so every ordering is equally
      /// likely, and an empty list is left unchanged.
      /// </summary>
      public static void shuffle<T>(ref List<T> list)
      {
        for (int index = 0; index < list.Count; ++index)
        {
          T held = list[index];
          int swapIndex = random.Value.Next(index, list.Count);
          list[index] = list[swapIndex];
          list[swapIndex] = held;
        }
      }

      /// <summary>
      /// Same swap pass as the list overload, applied to an array.
      /// </summary>
      public static void shuffle<T>(ref T[] list)
      {
          for (int index = 0; index < list.Length; ++index)
          {
              T held = list[index];
              int swapIndex = random.Value.Next(index, list.Length);
              list[index] = list[swapIndex];
              list[swapIndex] = held;
          }
      }

      /// <summary>
      /// Each axis is uniform over [-squareRadius, squareRadius).
      /// </summary>
      public static Vector2 squareVector(float squareRadius)
      {
        float side = squareRadius * 2f;
        float x = (float) (random.Value.NextDouble() * (double) side) - squareRadius;
        float y = (float) (random.Value.NextDouble() * (double) side) - squareRadius;
        return new Vector2(x, y);
      }
      public static Vector2 squareVector(float squareRadius, float minRadius)
      {
          float side = squareRadius * 2f;
          float x = (float)(random.Value.NextDouble() * (double)side) - squareRadius;
          float y = (float)(random.Value.NextDouble() * (double)side) - squareRadius;
          Vector2 z = new Vector2(x, y);
          if (z.Length() < minRadius)
          {
              // A point inside minRadius keeps its direction and is pushed out to a length between
              // minRadius and squareRadius.
              z = Vector2.Normalize(z) * (minRadius + (float)(random.Value.NextDouble() * (double)(squareRadius - minRadius)));
          }
          return z;
      }

      public static Vector3 getHalfSphereSurfacePoint(float r)
      {

        // Since phi stays within [-pi/2, pi/2), cos(phi) is never negative, so z is always at
        // least 0.
        double phi =  getRandomNumber(-Math.PI /2, Math.PI  / 2);   //-pi/2 to pi/2
            double theta= getRandomNumber(0, Math.PI * 2);   //0 to 2pi (2*pi)
            float x = (float)(r * Math.Sin(phi) * Math.Cos(theta));
        float y = (float) (r * Math.Sin(phi) * Math.Sin(theta));
        float z = (float) (r * Math.Cos(phi));

        return new Vector3(x, y, z);
      }
      public static Vector3 getCirclePoint3(float r)
      {
        // theta 0 gives (0, -r) and theta pi/2 gives (r, 0).
        double theta = MathHelper.TwoPi * random.Value.NextDouble();
        float x = (float) (r * Math.Sin(theta));
        float y = (float) (r * -Math.Cos(theta));
        return new Vector3(x, y, 0.0f);
      }
      public static Vector2 getCirclePoint2(float r)
      {
          double theta = MathHelper.TwoPi * random.Value.NextDouble();
          float x = (float)(r * Math.Sin(theta));
          float y = (float)(r * -Math.Cos(theta));
          return new Vector2(x, y);
      }
      public static Vector2 getCircleSlicePoint(float startAngle, float maxSpread, float radius)
      {
          // getRandomNumber spreads the offset evenly between -maxSpread and +maxSpread.
          double theta = startAngle + getRandomNumber(-(double)maxSpread, (double)maxSpread);
          float x = (float)(radius * Math.Sin(theta));
          float y = (float)(radius * -Math.Cos(theta));
          return new Vector2(x, y);
      }

      public static Vector2 getCircleSurfacePoint2(float r)
      {
        double phi = MathHelper.TwoPi * random.Value.NextDouble();
        // Taking the square root of the uniform value spreads points evenly over the disk's area
        // instead of clustering them at the centre.
        double theta = Math.Sqrt(random.Value.NextDouble()) * r;
        float x = (float) (theta * Math.Sin(phi));
        float y = (float) (theta * -Math.Cos(phi));
        return new Vector2(x, y);
      }
      public static Vector2 getRectanglePoint(Rectangle rectangle, float margin)
      {
        // Each axis is uniform over the rectangle widened by margin on both sides. For example,
        // X=10, Width=20 and margin 5 give x in [5, 35).
        return new Vector2((float) getRandomNumber((double) ((float) rectangle.X - margin), (double) ((float) rectangle.X + (float) rectangle.Width + margin)), (float) getRandomNumber((double) ((float) rectangle.Y - margin), (double) ((float) rectangle.Y + (float) rectangle.Height + margin)));
      }

      public static double getRandomNumber(double minimum, double maximum)
      {
        return random.Value.NextDouble() * (maximum - minimum) + minimum;
      }

      public static double getRandomNumberUniform(double minimum, double maximum)
      {
      // The square root skews results toward maximum; for example, only a quarter of draws fall
      // below the midpoint, since sqrt(0.25) = 0.5.
      return Math.Sqrt(random.Value.NextDouble()) * (maximum - minimum) + minimum;
      }
      public static int getRandomNumber(int max)
      {
        return random.Value.Next(0, max);
      }

      /// <summary>
      /// Draws a point in [0, total) and walks the entries, subtracting each weight until the point
      /// falls inside one. For weights {a:1, b:3} and a draw of 2.5, a is skipped (2.5 - 1 = 1.5)
      /// and b is picked. An empty dictionary returns null.
      /// </summary>
      public static object GetWeightedRandom<T>(Dictionary<T, float> set)
      {

            float total = 0;
            foreach (var t in set)
            {
                total += t.Value;
            }
            float random = (float)getRandomNumber(0, total);
            object ret = null;
            foreach (var t in set)
            {
                float m = t.Value;
                if (random < m)
                {

                    ret = t.Key;//picked
                    break;
                }
                else
                {
                    random -= m;
                }
            }

            return ret;
      }

      /// <summary>
      /// Each weight is shifted by bonus and clamped at 0, so for bonus 2 the weights {-3, 1}
      /// become {0, 3} and the first entry is never picked.
      /// </summary>
      public static object GetWeightedRandom<T>(Dictionary<T, float> set, float bonus)
      {

            float total = 0;
            foreach (var t in set)
            {
                total += Math.Max(0,t.Value + bonus);
            }
            float random = (float)getRandomNumber(0, total);
            object ret = null;
            foreach (var t in set)
            {
                float m = Math.Max(0,t.Value + bonus);
                if (random < m)
                {

                    ret = t.Key;//picked
                    break;
                }
                else
                {
                    random -= m;
                }
            }

            return ret;
        }
        internal static T GetRandomFromList<T>(List<T> list)
        {
            // An empty list gives index 0, and the lookup then throws.
            int index = random.Value.Next(list.Count);
            return list[index];
        }
    }
}
