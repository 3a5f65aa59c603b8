namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.GameArt for monster art.
    /// </summary>
    public enum ArtID
    {
        shot1 = 222,
    }
}
