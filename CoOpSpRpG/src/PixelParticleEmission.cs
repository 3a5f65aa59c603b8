/*
 * Pairs an emission type and offset with a hull-mask flag and pixel index.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct PixelParticleEmission
    {
        public PixelParticleEmissionType type;
        public Vector2 offset;
        public bool hullMasked;
        public int hullMaskPixelIndex;
    }
}
