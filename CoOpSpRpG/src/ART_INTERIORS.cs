namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.GameArt for interior templates: space cave ends (N, E, S, W)
    /// and dead ends (D_).
    /// </summary>
    public enum ART_INTERIORS
    {
        SPACE_CAVE_N = 223,
        SPACE_CAVE_E = 224,
        SPACE_CAVE_S = 225,
        SPACE_CAVE_W = 226,
        SPACE_CAVE_D_N = 227,
        SPACE_CAVE_D_E = 228,
        SPACE_CAVE_D_S = 229,
        SPACE_CAVE_D_W = 230,
    }
}
