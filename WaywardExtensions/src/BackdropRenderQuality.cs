using Microsoft.Xna.Framework;

namespace WaywardExtensions
{
    /// <summary>
    /// Rendering quality levels of backdrops.
    /// </summary>
    public enum BackdropRenderQuality : int
    {
        /// <summary>
        /// Levels run from lowest to highest, so ordered comparisons depend on this order. Potato
        /// is also the default value.
        /// </summary>
        potato = 0,
        low = 1,
        medium = 2,
        high = 3,
        ultra = 4,
    }

    /// <summary>
    /// Grouping struct of light settings.
    /// </summary>
    public struct LightSettings
    {
        public Color lightColor;
        public Color ambLightColor;
        public Color fogColor;
        public float lightIntensity;
        public BloomSettings bloomSettings;
    }
}
