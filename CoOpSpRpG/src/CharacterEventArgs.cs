using System;

namespace CoOpSpRpG
{
    /// <summary>
    /// Arguments of a CharEnteredHandler; nothing raises that event, so it carries nothing.
    /// </summary>
    public class CharacterEventArgs : EventArgs
    {
    }
}
