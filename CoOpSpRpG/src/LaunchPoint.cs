using System.Collections.Concurrent;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Where a launcher module fires from outside the ship. It shares the launcher's tube, so a
    /// missile taken here leaves the launcher, which then reloads from its magazines.
    /// </summary>
    public class LaunchPoint
    {
        public Ship ship;
        public Vector2 offset;
        public float localRotation;
        public ConcurrentQueue<Missile> tube;
        public uint modIndex;
        public bool healthy;
        public Vector2 position;
        public float rotationAngle;

        public bool ready
        {
            get { return healthy && tube != null && tube.Count > 0; }
        }

        /// <summary>
        /// World position and facing, the same way Turret.findTranslation places a turret.
        /// </summary>
        public void findTranslation()
        {
            rotationAngle = MathHelper.WrapAngle(ship.rotationAngle + localRotation);
            position = Vector2.Transform(offset + ship.artCenter - ship.artOrigin, Matrix.CreateRotationZ(ship.rotationAngle)) + ship.position;
        }
    }
}
