/*
 * Follows a torpedo with a wide trail and a narrow trail and draws a thruster sprite at its
 * position. fiddleWith arms the torpedo after armingTime seconds by changing its weapon effect and
 * collision map. Arming runs before the session check, so it happens in every session, while the
 * trails are updated only for the local player's session.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TorpedoTrailEmitter : BulletPointAnim
    {
        TrailSystem trailRef;
        TrailSystem trailRef2;
        bool fired;
        TrailItem itemRef;
        TrailItem itemRef2;
        float trailWidth;
        Color color;
        float timer = 0;
        float armingTime = 3;
        Vector2 thrusterOffset;
        float rotation;
        public TorpedoTrailEmitter(TrailSystem system, TrailSystem system2, float width, Color color)
        {
            this.trailRef = system;
            this.trailRef2 = system2;
            // The origin sits at the horizontal centre of art 97 and 22 pixels down, so the sprite
            // rotates around that point.
            this.thrusterOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 22);
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = width;
            this.color = color;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            timer += elapsed;
            // After 3 seconds the effect and collision map are rewritten on every frame.
            if (timer > armingTime)
            {
                bullet.effect = WeaponEffectType.fission_torpedo_x;
                bullet.collisionMap = 87;
            }
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                if (!this.fired)
                {
                    // The first trail is 2.5 times as wide as the second, and both start at
                    // lastPos.
                    this.itemRef = trailRef.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth * 2.5f, this.color);
                    this.itemRef2 = trailRef2.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth, this.color);
                    this.fired = true;
                    // Captured once on the first frame, so the thruster keeps the launch angle.
                    rotation = bullet.rotationAngle;
                }
                trailRef.updateTrail(this.itemRef, new Vector3(bullet.position, 0));
                trailRef2.updateTrail(this.itemRef2, new Vector3(bullet.position, 0));
            }
        }
        public override void drawAdd(SpriteBatch batch)
        {
                if (fired)
                {
                    batch.Draw(
                    SCREEN_MANAGER.GameArt[97],
                    this.position,
                    null,
                    Color.White,
                    rotation,
                    this.thrusterOffset,
                    .45f,
                    SpriteEffects.None,
                    0.0f);
                }
        }
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            // Each trail gets its final update only if both its system and its item exist.
            if (this.trailRef != null && itemRef != null)
            {
                trailRef.updateTrail(this.itemRef, new Vector3(lastPos, 0));
            }
            if (this.trailRef2 != null && itemRef2 != null)
            {
                trailRef2.updateTrail(this.itemRef2, new Vector3(lastPos, 0));
            }
            // Clearing the references and the timer makes the arming count start again from zero.
            itemRef = null;
            itemRef2 = null;
            this.timer = 0;
            this.visible = false;
            base.shutDown(lastPos, hit);
        }
    }
}
