namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.GameArt for built tile art.
    /// </summary>
    public enum BTArt
    {
        CornflowerMaglevMk2Open = 220,
        Maglev1Door = 221,
    }
}
