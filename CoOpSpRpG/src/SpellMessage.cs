/*
 * Carries a spell id, uint message, untyped extension object, and target vector.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct SpellMessage
    {
        public uint spellID;
        public uint message;
        public object messageExt;
        public Vector2 target;
    }
}
