namespace CoOpSpRpG
{
    /// <summary>
    /// Whisper is 0, so an unset target defaults to Whisper.
    /// </summary>
    public enum MessageTarget : byte
    {
        Whisper,
        Ship,
        Local,
        Global,
        Party,
        Command,
    }
}
