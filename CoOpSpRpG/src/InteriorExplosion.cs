/*
 * Spawns an explosion as three particle bursts: streaks along five random directions in the plane,
 * a hemisphere of particles, and one extra particle in system 20 whose arguments scale with size.
 * emit and emitQuark follow the same pattern with different target systems and argument values,
 * and both use the random-point helpers at the bottom.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class InteriorExplosion
    {
        public static void emit(Vector3 position, float size)
        {
            ParticleSystem testSystem = PARTICLE.systems[5];
            for (int i = 0; i < 5; i++)
            {
                // Each of the five directions is a point on a circle of radius size, so the streak
                // speeds scale with size too.
                Vector3 point = InteriorExplosion.getCirclePoint(size);
                // The bound equals size squared over 400. For size 200 the steps give 2, 400, 4,
                // 400 and then 100 particles per direction, 500 in all; size 40 gives 4 per
                // direction. A fractional bound runs the loop up to the next whole number, so 2.25
                // gives 3 passes.
                for (int c = 0; c < size / 100 * size / 100 * 100 * 0.25; c++)
                {
                    // A d in [0, 1.4) spreads the particles along the same direction at different
                    // speeds. The fourth argument, 1.5 - d, falls in (0.1, 1.5] and is larger for
                    // slower particles.
                    float d = ((float)RANDOM.NextDouble()) * 1.4f;
                    testSystem.addParticle(position, new Vector3(point.X * 2.2f * d, point.Y * 2.2f * d, 0f), 20500, 1 * (1.5f - d));
                }
            }

            // Spawns about three quarters of size particles, for example 150 for size 200, on a
            // hemisphere of radius size / 2 scaled by 1.9.
            for (int c = 0; c < size * 0.75; c++)
            {
                Vector3 d = InteriorExplosion.getHalfSphereSurfacePoint(size / 2);
                testSystem.addParticle(position, new Vector3(d.X * 1.9f, d.Y * 1.9f, d.Z * 1.9f), 25500, 1);
            }
            {
                // The inner braces only scope this single call.
                PARTICLE.systems[20].addParticle(position, new Vector3(1f, 0.5f, 0f), size * 20, size / 16.5f);
            }

        }

        public static void emitQuark(Vector3 position, float size)
        {
            // Same shape as emit but into system 34, with the fourth argument scaled by 8 for the
            // streaks and fixed at 6 for the hemisphere.
            ParticleSystem testSystem = PARTICLE.systems[34];
            for (int i = 0; i < 5; i++)
            {
                Vector3 point = InteriorExplosion.getCirclePoint(size);
                for (int c = 0; c < size / 100 * size / 100 * 100 * 0.25; c++)
                {
                    float d = ((float)RANDOM.NextDouble()) * 1.4f;
                    testSystem.addParticle(position, new Vector3(point.X * 2.2f * d, point.Y * 2.2f * d, 0f), 1, 1 * (1.5f - d)*8);
                }
            }

            for (int c = 0; c < size * 0.75; c++)
            {
                Vector3 d = InteriorExplosion.getHalfSphereSurfacePoint(size / 2);
                testSystem.addParticle(position, new Vector3(d.X * 1.9f, d.Y * 1.9f, d.Z * 1.9f), 1, 6);
            }
            {
                PARTICLE.systems[20].addParticle(position, new Vector3(1f, 0.1f, 0.1f), size * 20, size / 16.5f);
            }

        }
        /// <summary>
        /// u spans -π/2 to π/2, so cos(u) is never negative: every point lies on the +z half of a
        /// sphere of radius r.
        /// </summary>
        public static Vector3 getHalfSphereSurfacePoint(float r)
        {
            float z, y, x;
            double u = InteriorExplosion.getRandomNumber(-Math.PI / 2, Math.PI / 2);
            double o = InteriorExplosion.getRandomNumber(0, 2 * Math.PI);
            x = (float)(r * Math.Sin(u) * Math.Cos(o));
            y = (float)(r * Math.Sin(u) * Math.Sin(o));
            z = (float)(r * Math.Cos(u));
            return new Vector3(x, y, z);
        }
        /// <summary>
        /// Returns a point of length r in the z = 0 plane; u = 0 gives (0, -r).
        /// </summary>
        public static Vector3 getCirclePoint(float r)
        {
            float z, y, x;
            double u = MathHelper.TwoPi * Convert.ToDouble(RANDOM.NextDouble());
            x = (float)(r * Math.Sin(u));
            y = (float)(r * -Math.Cos(u));
            z = 0;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Returns a uniform value in [minimum, maximum), since NextDouble returns a value in [0,
        /// 1).
        /// </summary>
        public static double getRandomNumber(double minimum, double maximum)
        {
            return RANDOM.NextDouble() * (maximum - minimum) + minimum;
        }
    }
}
