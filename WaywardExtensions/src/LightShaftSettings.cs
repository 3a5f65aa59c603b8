/*
 * Carries five light-shaft parameters in a mutable struct; being a value type, it is copied whole
 * on assignment or when passed, so editing a copy leaves the original unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WaywardExtensions
{
    public struct LightShaftSettings
    {
        public float Exposure;
        public float Density;
        public float Weight;
        public float Decay;
        public float Max;

        public LightShaftSettings(float exposure, float density, float weight, float decay, float max)
        {
            Exposure = exposure;
            Density = density;
            Weight = weight;
            Decay = decay;
            Max = max;
        }
    }
}
