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
        GameMessage,
        ServerCommand,
        // messages the game itself posts share the GameMessage channel of the chat widget
        System = GameMessage,
        Event = GameMessage,
        Blue_Screen = GameMessage,
        personal = GameMessage,
        subject = GameMessage,
        both = GameMessage,
        local = Local,
        nearby = Local,
    }
}
