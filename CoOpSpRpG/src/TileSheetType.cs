namespace CoOpSpRpG
{
    /// <summary>
    /// tileSheet values of filler tiles. A negative tileSheet picks TextureTiles[-tileSheet - 1],
    /// so tile (-2) is the plain hull filler drawn from TextureTiles[1].
    /// </summary>
    public static class TileSheetType
    {
        public const int tile = -2;
    }
}
