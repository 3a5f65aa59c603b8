/*
 * Draws a continuous trail behind a bullet. On the first visible frame it creates a trail item at
 * the bullet's previous position, each later frame extends it to the current position, and
 * shutDown pins its final point where the bullet stopped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace CoOpSpRpG
{
    /// <summary>
    /// Creates a trail system hat follows a bullet
    /// </summary>
    public class BulletTrailEmitter : BulletPointAnim
    {
        private TrailSystem trailRef;
        /// <summary>
        /// Ensures the trail item is created only once per emitter.
        /// </summary>
        private bool fired = false;
        private TrailItem itemRef;
        private float trailWidth;

        public BulletTrailEmitter(TrailSystem system, float transparency)
        {
            this.trailRef = system;
            showBullet = true;
            fired = false;
            // The transparency argument is passed to the trail system as its width value.
            trailWidth = transparency;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
                return;
            if (visible)
            {
                if (!fired)
                {
                    itemRef = trailRef.newTrail(new Vector3(bullet.lastPos, 0f), bullet.rotationAngle, trailWidth);
                    fired = true;
                }
                trailRef.updateTrail(itemRef, new Vector3(bullet.position, 0));
            }
        }

        /// <summary>
        /// Only extends an existing trail; if fiddleWith never created one, nothing is drawn.
        /// </summary>
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            if (trailRef != null && itemRef != null)
            {
                trailRef.updateTrail(itemRef, new Vector3(lastPos, 0));
            }
            visible = false;
            base.shutDown(lastPos, hit);
        }
    }
}
