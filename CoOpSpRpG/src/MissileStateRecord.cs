/*
 * Snapshot of a missile's motion state, kept newest-first by Missile to interpolate against
 * received network updates and derive correction errors.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public struct MissileStateRecord
    {
        /// <summary>
        /// Missile's creation time plus elapsed age, on the same clock as received update
        /// timestamps.
        /// </summary>
        public double timestamp;
        
        public Vector2 position;
        public float rotationAngle;
        
        public Vector2 velocity;
        
        public MissileStateRecord(double recordTimestamp, Missile missile)
        {
            timestamp = recordTimestamp;
            position = missile.position;
            rotationAngle = missile.rotationAngle;
            velocity = missile.velocity;
        }
    }
}
