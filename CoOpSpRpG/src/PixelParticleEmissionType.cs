/*
 * Lists particle emission kinds as uint values 0 and 1.
 */
namespace CoOpSpRpG
{
    public enum PixelParticleEmissionType : uint
    {
        everett_distort,
        torment_glow_flakes,
    }
}
