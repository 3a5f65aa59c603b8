using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// One projectile in flight. lastPos and position together give the step it moved during the
    /// last update.
    /// </summary>
    public class ShipShot
    {
        public Texture2D art;
        public Color color;
        public Vector2 position;
        public Vector2 lastPos;
        public Vector2 velocity;
        public Vector2 artOrigin;
        public float damageRadius; //The radius around position that the shot damage is applied to.
        public float duration; //The amount of time that the shot lasts
        public float rotationAngle;
        public int hitSound;
        public int damage;
        /// <summary>
        /// The crew member who fired the shot, so hits and damage can be credited to them.
        /// </summary>
        public Crew source;

        public ShipShot()
        {
        }
    }
}
