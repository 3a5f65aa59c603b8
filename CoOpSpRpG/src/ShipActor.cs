/*
 * Holds only a public world position for a ship actor, with no behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ShipActor
    {
        public Vector2 position;
    }
}
