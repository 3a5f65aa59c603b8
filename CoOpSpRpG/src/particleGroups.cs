namespace CoOpSpRpG
{
    /// <summary>
    /// Names for slots of PARTICLE.systems.
    /// </summary>
    public enum particleGroups
    {
        /// <summary>
        /// The photon glow that the warp animations leave.
        /// </summary>
        warpGlow = 25,
    }
}
