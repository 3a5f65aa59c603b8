/*
 * Charges a shot at a spot on a ship and then fires a projectile along the ship's heading. Each
 * step recomputes the spot's world position from the ship's current rotation and position, and
 * turns elapsed time into chargePhase over 3.5 seconds. It sprays particles early in the charge
 * and starts a flash after phase 0.9. On that same step it fires once through FireProjectile, and
 * it hides itself after the duration. The constructor does not set visible, so step does nothing
 * while the base class leaves it false. drawAdd draws the flash sprite scaled by spikeFunction of
 * flashPhase.
 */
using System;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class ColosseumPulseCharge : Animation
    {
        private float chargePhase = 0;
        private float chargeDuration = 3.5f;
        private float chargeTreshold = 0.9f;

        private Vector3 vecColor = new Vector3(255, 60, 60);
        private Color color = new Color(255, 40, 40);

        private Ship source;
        private Vector2 target;
        private BattleSession session;
        private Vector2 spot;

        private float timer;

        private float particlesPerSecond = 70;
        private float particleTimer;

        private Vector2 position;

        private Rectangle sourceFlash;
        private Vector2 origin;

        private float spawnFreq;

        private float flashDuration = 0.3f;
        private float flashPhase;
        private float flashTimer;
        private bool flashFired;

        private bool fired = false;

        public ColosseumPulseCharge(Vector2 target, Vector2 spot, BattleSession session, Ship source)
        {
            this.source = source;
            this.target = target;
            this.session = session;
            this.spot = spot;
            this.timer = 0;
            chargePhase = 0;
            fired = false;

            this.sourceFlash = new Rectangle(128, 0, 128, 128);
            this.origin = new Vector2(64, 64);

            spawnFreq = 1.0f / particlesPerSecond;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession) { return; }

            if (visible)
            {
                Matrix rotMatrix = Matrix.CreateRotationZ(source.rotationAngle);

                // The spot is made relative to the art center, rotated by the ship angle and moved
                // to the ship position.
                position = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotMatrix) + source.position;
                Vector3 position3 = new Vector3(position, 0);
                timer += elapsed;
                particleTimer += elapsed;

                chargePhase = timer / chargeDuration;

                Vector2 shipVector = SCREEN_MANAGER.AngleToVector(source.rotationAngle);
                // Particles spawn only while the phase is below 0.7 (0.9 - 0.2).
                if (chargePhase < chargeTreshold - 0.2f)
                {
                    // The loop drains particleTimer in steps of spawnFreq (1/70 s) until it is at
                    // or below factor, giving about 70 spawn rounds per second. Example at phase
                    // 0.1: factor is about 0.0014, and a timer of 0.0167 runs two rounds before it
                    // drops below that.
                    float factor = spawnFreq * chargePhase;
                    while (particleTimer > factor)
                    {
                        float vectorLength = 7;
                        particleTimer -= spawnFreq;
                        // Velocity is random jitter of up to ±110 per axis plus 210 (30 * 7) times
                        // the heading vector.
                        PARTICLE.systems[25].addParticle(position3, new Vector3((float)RANDOM.NextDouble() - 0.5f, (float)RANDOM.NextDouble() - 0.5f, 0) * 220 + (new Vector3(shipVector.X, shipVector.Y, 0) * 30 * vectorLength), vecColor, 2.5f, 1.5f);
                        Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45));
                        // The second particle takes its velocity from RANDOM.getCirclePoint3 with
                        // a random argument between 0 and 45.
                        PARTICLE.systems[25].addParticle(position3, circlePoint, vecColor, 2.5f, 2f);
                    }
                }

                float attackFlareLevel = flashDuration;
                // After the threshold, flashPhase grows by 1 every 0.3 s. flashFired limits the
                // burst particle to the first such step.
                if (chargePhase > chargeTreshold)
                {
                    flashTimer += elapsed;
                    flashPhase = flashTimer / attackFlareLevel;
                    if (!flashFired)
                    { PARTICLE.systems[10].addParticle(position3, 0.2f, 0.0f, 0, 350f, 0.08f, 0, 4); }
                    flashFired = true;
                }

                // This uses the same threshold as the flash, so the projectile leaves on the step
                // the flash starts.
                if (chargePhase > chargeTreshold && !fired)
                {
                    FireProjectile();
                    fired = true;
                }

                if (timer > chargeDuration)
                {
                    shutdown();
                }
            }
        }

        private void shutdown()
        {
            visible = false;
        }

        /// <summary>
        /// The spot position is recomputed here into a local variable, so the shot starts from
        /// where the ship is at this moment.
        /// </summary>
        private void FireProjectile()
        {
            Matrix rotMatrix = Matrix.CreateRotationZ(source.rotationAngle);

            Vector2 position = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotMatrix) + source.position;
            Bullet projectile = BULLETBAG.makeBullet(TurretType.x_x_warpLance);
            projectile.sourceFaction = source.faction;
            projectile.rotationAngle = source.rotationAngle;
            projectile.velocity = new Vector2();
            // X = sin(angle) * speed and Y = cos(angle + pi) * speed = -cos(angle) * speed, so
            // angle 0 gives (0, -speed). The ship velocity is then added, and the shot inherits
            // the ship's motion.
            projectile.velocity.X = (float)Math.Sin(projectile.rotationAngle) * projectile.speed;
            projectile.velocity.Y = (float)Math.Cos(projectile.rotationAngle + Math.PI) * projectile.speed;
            projectile.position = position;
            projectile.grid = source.grid;
            projectile.velocity += source.velocity;
            session.localFireShot(projectile);
        }

        public override void drawAdd(SpriteBatch batch)
        {

            // This rectangle replaces the constructor's value on every draw.
            sourceFlash = new Rectangle(384, 128, 128, 128);

            if (flashPhase > 0)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[138],
                    new Vector2(position.X, position.Y), sourceFlash, color,
                    source.rotationAngle, origin, ToolBox.spikeFunction(flashPhase) * 2.2f, SpriteEffects.None, 1);
            }
        }
    }
}
