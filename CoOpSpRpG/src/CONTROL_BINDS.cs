namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into CONFIG.keyBindings used by the bar screen: the activate key leaves the bar the
    /// way it entered, and the research key opens research.
    /// </summary>
    public static class CONTROL_BINDS
    {
        public const int UI_BAR = (int)BIND_WORDS.ACTION;
        public const int UI_RESEARCH = (int)BIND_WORDS.OPEN_RESEARCH;
    }
}
