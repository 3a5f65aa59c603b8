using System;

namespace CoOpSpRpG
{
    /// <summary>
    /// Carries one typed character to a CharEnteredHandler.
    /// </summary>
    public class CharacterEventArgs : EventArgs
    {
        public readonly char character;

        public CharacterEventArgs(char character)
        {
            this.character = character;
        }
    }
}
