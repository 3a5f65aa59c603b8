/*
 * Sprays 20 blood particles from a point along a given direction into particle system 13, and does
 * nothing when CONFIG.rendering is off.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class BloodSplash
    {
        public static void emit(Vector3 position, Vector2 direction)
        {
            if (CONFIG.rendering)
            {
                ParticleSystem testSystem = PARTICLE.systems[13];
                for (int i = 0; i < 20; i++)
                {
                    // Speed is drawn from [40, 140) and multiplies direction, which is not
                    // normalised here, so a longer direction gives faster particles. The fourth
                    // argument, velocity / 140, falls in [0.29, 1); for example, 70 gives 0.5.
                    float velocity = (float)BloodSplash.getRandomNumber(40, 140);
                    testSystem.addParticle(position, new Vector3(direction*velocity,0), 1, velocity/140);
                }
            }
        }
        public static double getRandomNumber(double minimum, double maximum)
        {
            return RANDOM.NextDouble() * (maximum - minimum) + minimum;
        }
    }
}
