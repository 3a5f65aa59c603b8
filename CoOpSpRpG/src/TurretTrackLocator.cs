using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// This class is used to describe the bounding points of a turret on a ship render target (everything is very zoomed in).
    /// </summary>
    public class TurretTrackLocator
    {
        /// <summary>
        /// The horizontal position on the render target.
        /// </summary>
        public int X;
        /// <summary>
        /// The vertical position on the render target.
        /// </summary>
        public int Y;

        /// <summary>
        /// The turret's sequence number. This is the number it was retrieved from the database in.
        /// </summary>
        public int Sequence;

        /// <summary>
        /// Texture coordinates that go with X and Y.
        /// </summary>
        public float U;
        public float V;
    }
}
