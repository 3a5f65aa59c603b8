/*
 * Bundles seven bloom parameters into an object whose fields are all readonly, so a settings value
 * is fixed once constructed and any change means building a new instance.
 */
namespace WaywardExtensions
{
    public class BloomSettings
    {
        public readonly float BloomThreshold;

        public readonly float BlurAmount;

        public readonly float BloomIntensity;

        public readonly float BaseIntensity;

        public readonly float BloomSaturation;

        public readonly float BaseSaturation;

        public readonly float Bias;
        
        
        // Constructs a new bloom settings descriptor.
        public BloomSettings(float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation,
                             float bias)
        {
            // Each float maps to the same-named field in parameter order; since all seven
            // parameters are floats, swapped arguments at a call site still compile without
            // complaint.
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
            Bias = bias;
        }
    }
}
