namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.MenuArt used by spell charge bars.
    /// </summary>
    public enum UIImageID
    {
        status_bar = 88,
    }
}
