namespace CoOpSpRpG
{
    /// <summary>
    /// Player actions by their index in CONFIG.keyBindings.
    /// </summary>
    public enum InputAction
    {
        toggleCargoScoop = BIND_WORDS.TOGGLE_SCOOP,
        autoTarget = BIND_WORDS.TARGET_SHIP,
    }
}
