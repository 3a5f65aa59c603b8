namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into PARTICLE.systems by what the system shows.
    /// </summary>
    public enum ParticleSystemType
    {
        bloom = 1,
        shock_ring = 10,
        muzzle_flash = 16,
    }
}
