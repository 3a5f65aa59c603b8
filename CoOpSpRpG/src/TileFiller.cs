namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into SCREEN_MANAGER.TextureTiles used by the designer's filler drawing.
    /// </summary>
    public enum TileFiller
    {
        scFloor = 2,
        scDebugBlock = 3,
        scDebugNoBlock = 6,
    }
}
