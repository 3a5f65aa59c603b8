namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into ModTile.neighbors for the four edge neighbours (see MicroCosm.populateNodes).
    /// </summary>
    public enum TILE_NUMBERS
    {
        UP = 1,
        LEFT = 3,
        RIGHT = 4,
        DOWN = 6,
    }
}
