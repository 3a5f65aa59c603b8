/*
 * Five BulletPointAnim subclasses that each follow a single bullet. fiddleWith receives the bullet
 * and the frame time and updates trails, particles or the bullet itself, and shutDown closes any
 * trail at the bullet's last position. Most trail emitters use a fired flag, so a TrailItem is
 * created once from lastPos on the first visible frame and stretched to the current position on
 * every later frame. Visual work is skipped unless the session is PLAYER.currentSession.
 * ShockFlakDetonation is the exception: it damages nearby enemy missiles in any session and
 * returns itself to a static queue once its bullet is about to expire.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Spawns spark particles that fan out sideways from the bullet's path, spaced along the
    /// distance covered each frame, and can also draw one trail behind it.
    /// </summary>
    public class BulletHellboreEmitter : BulletPointAnim
    {
        ParticleSystem system;
        TrailSystem trailSystem;
        float timer;
        /// <summary>
        /// Seconds between particles, 1 / particlesPerSecond, so 100 per second gives .01.
        /// </summary>
        float spawnFreq;
        /// <summary>
        /// Frequency randomness stored as an absolute time, spawnFreq times freqRandomness, so .01
        /// × .5 gives .005.
        /// </summary>
        float timerChaos;
        float posChaos;
        float velChaos;
        bool ignoreVel;
        Vector2 prevPosition;
        float currentTime;
        float trailWidth;
        Vector2 bulletNormal;
        /// <summary>
        /// Set once the trail exists, so newTrail runs only on the first visible frame.
        /// </summary>
        bool fired;
        TrailItem itemRef;
        public BulletHellboreEmitter(ParticleSystem particleSystem, TrailSystem trailSystem, float trailWidth, float particlesPerSecond, float freqRandomness, float posRandomness, float velRandomness, bool ignoreBulletVel)
        {
            this.spawnFreq = 1.0f / (particlesPerSecond);
            this.system = particleSystem;
            this.timerChaos = this.spawnFreq * freqRandomness;
            this.posChaos = posRandomness;
            this.velChaos = velRandomness;
            this.ignoreVel = ignoreBulletVel;
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = trailWidth;
            this.trailSystem = trailSystem;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                this.timer += elapsed;
                // The velocity rotated a quarter turn gives the sideways direction the sparks are
                // pushed along.
                this.bulletNormal = new Vector2(-bullet.velocity.Y, bullet.velocity.X);
                if (trailSystem != null)
                {
                    if (!this.fired)
                    {
                        // The trail starts at lastPos so that it also covers this frame's first
                        // segment.
                        this.itemRef = trailSystem.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                        this.fired = true;
                    }
                    trailSystem.updateTrail(this.itemRef, new Vector3(bullet.position, 0));
                }
                // Counts the whole spawn intervals in the accumulated time and splits the frame's
                // segment from lastPos to position into that many equal steps, so sparks are
                // spaced evenly instead of bunched at one spot; timer .035 with spawnFreq .01
                // gives 3 steps of a third of the segment each.
                int trailItemCount = (int)(this.timer / this.spawnFreq);
                Vector2 positionDelta = (bullet.position - bullet.lastPos) / (float)trailItemCount;
                Vector2 totalDelta = Vector2.Zero;
                // Uses up whole intervals and keeps the remainder in timer for the next frame, so
                // the spawn rate holds across uneven frame times; starting from .035 the loop runs
                // three times and leaves .005.
                while (this.timer > this.spawnFreq)
                {
                    this.timer -= this.spawnFreq;
                    currentTime += spawnFreq;
                    Vector2 trailPos = pointAlongNormal(bulletNormal, 5f, 15f);
                    Vector3 sparkOffset = new Vector3(trailPos.X, trailPos.Y, 0);
                    Vector3 sparkOrigin = new Vector3(bullet.lastPos + totalDelta, 0);
                    // Each spark starts a quarter of its sideways offset away from the path and
                    // moves along that offset at .35 scale, so sparks on either side fly outward.
                    system.addParticle(sparkOrigin + sparkOffset * 0.25f, sparkOffset * 0.35f);
                    totalDelta += positionDelta;
                }

            }
        }
        /// <summary>
        /// Returns a vector along normal with a signed random length: r is mapped to [-1, 1) and
        /// multiplied by max − min, so 5 and 15 give a length between −10 and 10 on either side.
        /// </summary>
        Vector2 pointAlongNormal(Vector2 normal, float min, float max)
        {
            float r = (float)RANDOM.NextDouble();
            r = (r - 0.5f)*2;
            float amt = (r * max) - (r * min);
            return Vector2.Normalize(normal) * amt;
        }
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            if (trailSystem != null)
            {
                // Stretches the trail to the final position before the base shutDown runs.
                trailSystem.updateTrail(itemRef, new Vector3(lastPos, 0));
            }
            visible = false;
            base.shutDown(lastPos, hit);
        }
    }
    /// <summary>
    /// Draws one coloured trail that follows the bullet, with no particles.
    /// </summary>
    public class BeamShardEmitter : BulletPointAnim
    {
        TrailSystem trailRef;
        bool fired;
        TrailItem itemRef;
        float trailWidth;
        Color color;
        public BeamShardEmitter(TrailSystem system, float width, Color color)
        {
            this.trailRef = system;
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = width;
            this.color = color;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                if (!this.fired)
                {
                    this.itemRef = trailRef.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth, this.color);
                    this.fired = true;
                }
                trailRef.updateTrail(this.itemRef, new Vector3(bullet.position, 0));

            }
        }
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            // itemRef stays null if the bullet never had a visible frame, and the final update is
            // skipped in that case.
            if (this.trailRef != null && itemRef!=null)
            {
                trailRef.updateTrail(this.itemRef, new Vector3(lastPos, 0));
            }
            this.visible = false;
            base.shutDown(lastPos, hit);
        }
    }
    /// <summary>
    /// Lays three trails from trail systems 16, 17 and 10 behind the bullet and stops the bullet
    /// when its path crosses a WarpOrbAnim.
    /// </summary>
    public class QuarkArtilleryEmitter : BulletPointAnim
    {
        TrailSystem trailRef;
        bool fired;
        TrailItem itemRef;
        TrailItem itemRefB;
        TrailItem itemRefC;
        float trailWidth = 8f;
        float currentTime;
        float timer;
        float spawnFreq;
        int spawnDir = -1;
        public QuarkArtilleryEmitter()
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
                float trailSpacing = 4;
                Vector2 trailDistance = bullet.position - bullet.lastPos;
                // Number of 4-unit steps in this frame's movement, so moving 10 units gives 2;
                // each step lowers timer by spawnFreq, advances currentTime and flips spawnDir.
                int trailItemCount2 = (int)(trailDistance.Length() / (trailSpacing));
                Vector2 bulletNormal = Vector2.Normalize(bullet.velocity);
                Vector2 totalDelta = Vector2.Zero;
                timer += elapsed;

                for (int i = 0; i < trailItemCount2; i++)
                {
                    this.timer -= this.spawnFreq;
                    currentTime += trailSpacing*.1f;
                    spawnDir *= -1;
                    totalDelta += bulletNormal*trailSpacing;
                }
                if (!this.fired)
                {
                    // The three trails are created together and each stays tied to its system
                    // index, which shutDown reuses for the final update.
                    this.itemRef = PARTICLE.tSystems[16].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.itemRefB = PARTICLE.tSystems[17].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.itemRefC = PARTICLE.tSystems[10].newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                    this.fired = true;
                }
                 

                PARTICLE.tSystems[16].updateTrail(this.itemRef, new Vector3(bullet.position, 0));
                PARTICLE.tSystems[17].updateTrail(this.itemRefB, new Vector3(bullet.position, 0));
                PARTICLE.tSystems[10].updateTrail(this.itemRefC, new Vector3(bullet.position, 0));

                // Runs after the trails are updated, so on a hit shutDown can pull the trail ends
                // to the orb's centre.
                CheckCollision(bullet, session);
            }
        }

        /// <summary>
        /// Moves the bullet onto the orb, stops it, and ends this animation at the orb's position
        /// with hit false.
        /// </summary>
        public void ResolveSingularityHit(Bullet bullet, WarpOrbAnim orb)
        {
            bullet.position = orb.position;
            bullet.velocity = Vector2.Zero;
            this.shutDown(orb.position, false);

        }


        public void CheckCollision(Bullet bullet, BattleSession session)
        {
            // Scans the local player's session for any WarpOrbAnim whose Intersect reports a
            // crossing by the segment from lastPos to position; a second hit in the same frame
            // does nothing more, because shutDown acts only while visible.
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
            // The visible guard makes shutDown run once, whether it is reached through a
            // singularity hit or through the bullet ending normally.
            if (visible)
            {
                if (this.itemRef != null)
                {
                    PARTICLE.tSystems[16].updateTrail(this.itemRef, new Vector3(lastPos, 0));
                    PARTICLE.tSystems[17].updateTrail(this.itemRefB, new Vector3(lastPos, 0));
                    PARTICLE.tSystems[10].updateTrail(this.itemRefC, new Vector3(lastPos, 0));
                }
                visible = false;
                base.shutDown(lastPos, hit);
            }
        }
    }
    /// <summary>
    /// Holds a bullet drifting sideways for delayDuration seconds, then launches it at its original
    /// velocity with a trail, while a flash ramps up from flashDelay.
    /// </summary>
    public class DelayedBulletTrailEmitter : BulletPointAnim
    {
        TrailSystem trailRef;
        bool fired;
        TrailItem itemRef;
        float trailWidth;
        /// <summary>
        /// The velocity captured on the first frame, restored when the delay ends.
        /// </summary>
        public Vector2 desiredVelocity;
        Vector2 velocityNormal;
        float rotationAngle;
        float timer = 0;
        public float delayDuration = 1f;
        public float flashDuration = .55f;
        public float flashDelay = .85f;
        bool launched = false;
        float flashIntensity;
        Rectangle sourceFlash = new Rectangle(0, 128, 128, 128);
        Vector2 origin = new Vector2(64, 64);
        public DelayedBulletTrailEmitter(TrailSystem system, float width)
        {
            this.trailRef = system;
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = width;
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
            {
                return;
            }
            if (this.visible)
            {
                
                if (!this.fired)
                {
                    // Saves the original velocity and replaces it with its perpendicular scaled to
                    // length 8, flipped to the other side half the time, so the bullet drifts
                    // slowly sideways during the delay.
                    desiredVelocity = bullet.velocity;
                    velocityNormal = new Vector2(desiredVelocity.Y, -desiredVelocity.X);
                    velocityNormal.Normalize();
                    velocityNormal *= 8;
                    if (RANDOM.chance(.5)) velocityNormal *= -1;
                    bullet.velocity = velocityNormal;
                    // Captured once, so the flash keeps the firing direction.
                    rotationAngle = (bullet.rotationAngle);
                    this.fired = true;
                }
                timer += elapsed;
                if (!launched && timer >= delayDuration)
                {
                    launched = true;
                    bullet.velocity = desiredVelocity;
                    // The trail starts only at launch, so the sideways drift leaves no trail.
                    this.itemRef = trailRef.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, this.trailWidth);
                }
                if (timer >= flashDelay)
                {
                    // A linear ramp from flashDelay: with .85 and .55, timer 1.125 gives .5 and
                    // timer 1.4 gives 1, and the value keeps rising after that.
                    flashIntensity = (timer - flashDelay)/flashDuration;
                   
                }
                if (launched)
                {
                    // itemRef is null before launch, so the trail update waits on the launched
                    // flag.
                    trailRef.updateTrail(this.itemRef, new Vector3(bullet.position, 0));
                }
            }
        }
        public override void shutDown(Vector2 lastPos, bool hit)
        {
            if (this.trailRef != null && itemRef != null)
            {
                trailRef.updateTrail(this.itemRef, new Vector3(lastPos, 0));
            }
            this.visible = false;
            base.shutDown(lastPos, hit);
        }

        public override void drawAdd(SpriteBatch batch)
        {
            // Replaces the field's rectangle on every draw, so this sprite region is the one that
            // is always drawn.
            sourceFlash = new Rectangle(128, 128, 128, 128);
            // Two copies of the same red sprite are layered, both tinted and sized by
            // ToolBox.spikeFunction of the flash ramp; their scales start at .11 and grow by .22
            // and .15 per unit of spike.
            batch.Draw(
                  SCREEN_MANAGER.GameArt[138],
                 position,
                  sourceFlash,
                  new Color(255, 80, 80, 255) * ToolBox.spikeFunction(flashIntensity) * 2,
                  rotationAngle,
                  origin,
                  ToolBox.spikeFunction(flashIntensity) * .22f + .11f,
                 SpriteEffects.None,
                  1f

              );
            batch.Draw(
                  SCREEN_MANAGER.GameArt[138],
                 position,
                  sourceFlash,
                  new Color(255, 80, 80, 255) * ToolBox.spikeFunction(flashIntensity) * 2,
                  rotationAngle,
                  origin,
                  ToolBox.spikeFunction(flashIntensity) * .15f + .11f,
                 SpriteEffects.None,
                  1f

              );
        }

    }
    /// <summary>
    /// Damages enemy missiles around a flak bullet every frame. When the bullet is about to expire,
    /// it ends the bullet with particles, an optional shockwave and a sound, then returns itself to
    /// storage.
    /// </summary>
    public class ShockFlakDetonation : BulletPointAnim
    {
        /// <summary>
        /// Pool of finished instances; reset must be called on one before reuse so that detonateNow
        /// and visible are cleared.
        /// </summary>
        public static Queue<ShockFlakDetonation> storage = new Queue<ShockFlakDetonation>();
        Bullet detonateNow;
        float shockrange = 40f;
        int missileDamage = 6;
        float prevDist;
        public void reset()
        {
            prevDist = 99999999;
            detonateNow = null;
            this.visible = true;
        }
        public ShockFlakDetonation()
            : base()
        {
            showBullet = true;
            this.visible = true;
            this.prevDist = 99999999;

        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            for (int j = 0; j < session.allMissiles.Count; j++)
            {
                // The reach grows with each missile's radius (40 plus radius) and is compared
                // squared against the squared distance to avoid a square root.
                float distMod = shockrange + session.allMissiles[j].radius;
                if (session.allMissiles[j].sourceFaction != bullet.sourceFaction && 
                   Vector2.DistanceSquared(bullet.position, session.allMissiles[j].position) < (distMod * distMod))
                {
                    // Computed as int so a result below zero is caught before the byte cast: hp 10
                    // becomes 4, while hp 5 gives −1 and detonates the missile.
                    int hp = session.allMissiles[j].hp - missileDamage;
                    if (hp <= 0)
                    {
                        session.allMissiles[j].detonate();
                    }
                    else
                    {
                        session.allMissiles[j].hp = (byte)(hp);
                    }
                }
            }
            // Marks the bullet once at most two frames of lifespan remain at the current frame
            // time, so step can detonate it before it runs out; the null check keeps the first
            // bullet marked.
            if (this.detonateNow == null && bullet.lifespan <= elapsed * 2)
            {
                this.detonateNow = bullet;
            }
        }
        public override void step(float elapsed, BattleSession session)
        {
            if (this.detonateNow != null)
            {
                // Zeroing lifespan ends the bullet now instead of letting it wait out the
                // remainder.
                detonateNow.lifespan = 0;
                this.visible = false;
                // Enqueued here so the instance can be taken again after reset.
                ShockFlakDetonation.storage.Enqueue(this);
                PARTICLE.systems[3].addParticle(new Vector3(detonateNow.position, 0), Vector3.Zero);
                PARTICLE.systems[3].addParticle(new Vector3(detonateNow.position, 0), Vector3.Zero);

                PARTICLE.systems[10].addParticle(new Vector3(this.position, 0), .275f, 1.65f, 0f, 105, .2f, (byte)0, (byte)4);

                // The shockwave ring appears on about 45 percent of detonations.
                if (RANDOM.chance(.45))
                {
                    PARTICLE.shockSystems[0].AddParticle(
                   new Vector3(position.X, position.Y, 0), new Color(255, 80, 20, 0), new Color(150, 85, 25, 25),
                   new Vector4(1f, .65f, .9f, 1.3f), new Vector4(.85f, .75f, .92f, 1.05f), new Color(255, 190, 75), new Color(255, 190, 32), new Color(3, 4, 0, 0),
                   new Vector4(1.6f, .015f, .3f, .012f), new Vector2(1.85f, 0), .45f, .09f, new Vector2(-.05f, -.075f), new Vector2(0, 25f)
                  );
                }
                if (CONFIG.sound)
                {
                    SCREEN_MANAGER.GameSounds[22].playAt(detonateNow.position);
                }
            }
        }
    }
}
