/*
 * Bundles an Activateable module, a Crew, and a Vector2 target position.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct ModuleActivationUpdate
    {
        public Activateable module;
        public Crew crew;
        public Vector2 target;
    }
}
