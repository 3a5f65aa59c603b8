/*
 * Spawns a fixed burst of 100 particles into particle system 6, each with a velocity taken from a
 * random point on a radius-80 hemisphere; the helper methods match those in InteriorExplosion.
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
    public class ScalableExplosion
    {
        public static void emit(Vector3 position)
        {
            ParticleSystem testSystem = PARTICLE.systems[6];
            for (int i = 0; i < 100; i++)
            {
                Vector3 point = ScalableExplosion.getHalfSphereSurfacePoint(80);
                // Stretching z by 1.8 makes the burst longer along z than across: z runs from 0 to
                // 144, while x and y stay within ±80.
                testSystem.addParticle(position, new Vector3(point.X, point.Y, point.Z * 1.8f), 14000, 1.2f);
            }
        }
        /// <summary>
        /// z = r·cos(u) with u in [-π/2, π/2) is never negative, so every point lies on the +z half
        /// of the sphere.
        /// </summary>
        public static Vector3 getHalfSphereSurfacePoint(float r)
        {
            float z, y, x;
            double u = ScalableExplosion.getRandomNumber(-Math.PI / 2, Math.PI / 2);
            double o = ScalableExplosion.getRandomNumber(0, 2 * Math.PI);
            x = (float)(r * Math.Sin(u) * Math.Cos(o));
            y = (float)(r * Math.Sin(u) * Math.Sin(o));
            z = (float)(r * Math.Cos(u));
            return new Vector3(x, y, z);
        }
        /// <summary>
        /// Returns a point of length r in the z = 0 plane; u = 0 maps to (0, -r).
        /// </summary>
        public static Vector3 getCirclePoint(float r)
        {
            float z, y, x;
            double u = MathHelper.TwoPi * RANDOM.NextDouble();
            x = (float)(r * Math.Sin(u));
            y = (float)(r * -Math.Cos(u));
            z = 0;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Returns a uniform value in [minimum, maximum), scaled from NextDouble's [0, 1) range.
        /// </summary>
        public static double getRandomNumber(double minimum, double maximum)
        {
            return RANDOM.NextDouble() * (maximum - minimum) + minimum;
        }
    }
}
