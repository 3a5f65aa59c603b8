namespace CoOpSpRpG
{
    /// <summary>
    /// Click actions of the buttons of the ship design screen (ShipDesignRev3).
    /// </summary>
    public enum eventCodes
    {
        BUTTON_SAVE,
        BUTTON_EXIT,
        BUTTON_CLEAR,
        BUTTON_UTIL,
        BUTTON_DEFENSE,
        BUTTON_CONDUITS,
        BUTTON_STRUX,
        BUTTON_WEAPONS,
        BUTTON_ENGINES,
        BUTTON_POWER,
        BUTTON_ROOMS,
        BUTTON_PLUS,
        BUTTON_MINUS,
        BUTTON_SYMMETRY,
        BUTTON_OVERLAY,
        BUTTON_PREVIOUSPAGE,
        BUTTON_NEXTPAGE,
    }
}
