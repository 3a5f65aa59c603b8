namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into CONFIG.keyBindings used by the station screens.
    /// </summary>
    public static class KeyConfig
    {
        public const int enterDoor = (int)BIND_WORDS.ACTION;
        public const int showUI = (int)BIND_WORDS.TOGGLE_HUD;
    }
}
