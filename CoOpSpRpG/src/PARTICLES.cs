namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of PARTICLE.systems that hit effects emit into: the beam wave burst, the shockwave
    /// ring and the photon glow.
    /// </summary>
    public enum PARTICLES
    {
        SPARK = 10,
        SECONDARY = 25,
        SPLODE2 = 26,
    }
}
