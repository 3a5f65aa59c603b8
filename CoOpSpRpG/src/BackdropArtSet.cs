namespace CoOpSpRpG
{
    /// <summary>
    /// Keys of the SCREEN_MANAGER.Backdrop* art sets. Sets 0 and 1 hold the station sprites the
    /// factions build from; the asteroid field sprites are the next set.
    /// </summary>
    public static class BackdropArtSet
    {
        public const ushort Asteroids = 2;
    }
}
