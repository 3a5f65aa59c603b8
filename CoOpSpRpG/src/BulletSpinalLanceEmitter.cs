/*
 * Follows a bullet with three trails from trail systems 8, 9 and 10. After the first tenth of a
 * second it also draws a blue lightning bolt every frame from the bullet to a random point behind
 * it. CheckCollision runs after the trails each frame, and crossing a WarpOrbAnim snaps the bullet
 * to the orb, stops it and shuts the animation down; the visible guard in shutDown keeps that from
 * running twice.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class BulletSpinalLanceEmitter : BulletPointAnim
    {
        TrailSystem trailRef;
        bool fired;
        TrailItem itemRef;
        TrailItem itemRefB;
        TrailItem itemRefC;
        float trailWidth = 10f;
        float currentTime;
        float timer;
        float spawnFreq;
        public BulletSpinalLanceEmitter()
        {
            this.showBullet = true;
            this.fired = false;
            this.spawnFreq = .2f;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                spawnFreq = .005f;
                timer += elapsed;
                // timer is never reset, so once .1 seconds have passed a bolt is made on every
                // visible frame.
                if (timer > .1)
                {
                    // The bolt end is the bullet position plus a random offset sized by a value
                    // from 0 to 20, pulled back by a tenth of the velocity so that it lies behind
                    // the bullet.
                    Vector2 random = RANDOM.getCirclePoint2((float)RANDOM.getRandomNumber(0, 20));
                    PARTICLE.ligSystems[1].CreatePropagatedBolt(
                                 new Vector3(bullet.position, 0),
                                 new Vector3(bullet.position + random-bullet.velocity*.1f, 0)
                               , 22f, new Color(35, 130, 255));
                }
                // The three items are created together on the first visible frame, starting at
                // lastPos, and each stays tied to its system index for later updates.
                if (!this.fired)
                {
                    this.itemRef = PARTICLE.tSystems[8].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.itemRefB = PARTICLE.tSystems[9].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.itemRefC = PARTICLE.tSystems[10].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.fired = true;
                }


                PARTICLE.tSystems[8].updateTrail(this.itemRef, new Vector3(bullet.position, 0));
                PARTICLE.tSystems[9].updateTrail(this.itemRefB, new Vector3(bullet.position, 0));
                PARTICLE.tSystems[10].updateTrail(this.itemRefC, new Vector3(bullet.position, 0));

                CheckCollision(bullet, session);
            }
        }

        public void ResolveSingularityHit(Bullet bullet, WarpOrbAnim orb)
        {
            bullet.position = orb.position;
            bullet.velocity = Vector2.Zero;
            this.shutDown(orb.position, false);

        }


        public void CheckCollision(Bullet bullet, BattleSession session)
        {
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                if (anim is WarpOrbAnim && ((WarpOrbAnim)anim).Intersect(bullet.lastPos, bullet.position, session))
                {
                    ResolveSingularityHit(bullet, (WarpOrbAnim)anim);
                }
            }
        }
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            // Guarded so a singularity hit followed by the normal end of the bullet closes the
            // trails only once.
            if (visible)
            {
                if (this.itemRef != null)
                {
                    PARTICLE.tSystems[8].updateTrail(this.itemRef, new Vector3(lastPos, 0));
                    PARTICLE.tSystems[9].updateTrail(this.itemRefB, new Vector3(lastPos, 0));
                    PARTICLE.tSystems[10].updateTrail(this.itemRefC, new Vector3(lastPos, 0));
                }
                visible = false;
                base.shutDown(lastPos, hit);
            }
        }
    }
}
