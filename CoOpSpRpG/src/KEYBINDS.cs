namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into CONFIG.keyBindings for bindings that dialogue text names.
    /// </summary>
    public static class KEYBINDS
    {
        public const int SHOW_RESEARCH = (int)BIND_WORDS.OPEN_RESEARCH;
    }
}
