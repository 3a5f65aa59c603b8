namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.GameArt named by their art.
    /// </summary>
    public enum GameArts
    {
        letter_default = 207,
    }
}
