namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into PARTICLE.systems for the crew-side particle kinds.
    /// </summary>
    public enum ParticleType
    {
        extinguisher = 32,
    }
}
