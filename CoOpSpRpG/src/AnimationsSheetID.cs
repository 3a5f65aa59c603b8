namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.AnimSheets for the view screen's cursor art.
    /// </summary>
    public enum AnimationsSheetID
    {
        BlueRing = 56,
        BracketPixel9 = 57,
        MissileIcon = 58,
    }
}
