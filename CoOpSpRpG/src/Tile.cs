namespace WaywardArtemis
{
    /// <summary>
    /// Interior tile measures: a cosm's tiles are v_dim pixels square, so a tile coordinate times
    /// v_dim is the interior position of that tile.
    /// </summary>
    public static class Tile
    {
        public const float v_dim = 16f;
    }
}
