/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PiratesWelcomeQuest
    {
        public PiratesWelcomeQuest()
        {
        }
    }
}
