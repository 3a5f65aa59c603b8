namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of PARTICLE.systems for the muzzle flashes of pellet weapons: the flak burst and the
    /// orange cluster burst.
    /// </summary>
    public enum ParticleEffects
    {
        BALLISTIC_FLASH = 3,
        BALLISTIC_FLASH_ORANGE = 12,
    }
}
