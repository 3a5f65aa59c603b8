namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into CONFIG.keyBindings of the commands named in on-screen tips.
    /// </summary>
    public enum ControlCommand
    {
        TargetToggle = 15,
        MapToggle = 20,
    }
}
