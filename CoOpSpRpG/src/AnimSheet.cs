namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.AnimSheets.
    /// </summary>
    public enum AnimSheet
    {
        /// <summary>
        /// The shockwave ring sheet that explosions draw.
        /// </summary>
        Shockwave_256 = 8,
    }
}
