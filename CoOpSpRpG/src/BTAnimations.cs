namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.AnimSheets for built tile animations.
    /// </summary>
    public enum BTAnimations
    {
        Maglev1 = 59,
        Maglev1AddDrawOver = 60,
    }
}
