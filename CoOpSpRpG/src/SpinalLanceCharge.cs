/*
 * Plays a spinal lance charge-up on a ship and fires the lance projectile partway through. Every
 * step recomputes the mount point in world space from the ship's current pose and emits particles
 * during the early charge. Past the threshold it fires one flash particle and one bullet, while
 * drawAdd scales a flash sprite by flashPhase. Nothing runs unless the session is the player's
 * current one, and the effect hides once timer passes chargeDuration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using WaywardExtensions;

namespace CoOpSpRpG
{
    class SpinalLanceCharge : Animation
    {
        public override void step(float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession)
                return;

            if (visible == true)
            {
                Matrix rotate = Matrix.CreateRotationZ(source.rotationAngle);
                // spot is measured from the art center, so artCenter - artOrigin shifts it into
                // origin space before it is rotated by the ship angle and offset by the ship
                // position.
                position = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotate) + source.position;
                Vector3 vecPos = new Vector3(position, 0);

                timer += elapsed;

                particleTimer += elapsed;

                // With chargeDuration 2, the phase runs 0..1. Particles stop at phase 0.5, and the
                // flash and shot come after 0.7, that is after 1.4 of elapsed time.
                chargePhase = timer / chargeDuration;

                Vector2 directionVector = SCREEN_MANAGER.AngleToVector(source.rotationAngle);
                float flashTreshold = 1.0f - flashDuration;

                if (chargePhase < chargeTreshold - 0.2f)
                {
                    // spawnFreq is 1/70, and the loop keeps particleTimer below spawnFreq *
                    // chargePhase, so long frames emit several pairs. Each pass emits one particle
                    // drifting forward (a random ±110 spread plus 210 along the facing) and one
                    // spark from getCirclePoint3.
                    float newTimer = spawnFreq * chargePhase;
                    while (particleTimer > newTimer)
                    {
                        float g = 7;
                            particleTimer -= spawnFreq;
                            PARTICLE.systems[25].addParticle(vecPos, new Vector3(((float)RANDOM.NextDouble() - 0.5f) * 220.0f + directionVector.X * 30.0f * g,
                                ((float)RANDOM.NextDouble() - 0.5f) * 220.0f + directionVector.Y * 30.0f * g, 0), vecColor, 2.5f, 1.5f);

                            Vector3 sparkVelocity = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45));

                            PARTICLE.systems[25].addParticle(vecPos, sparkVelocity, vecColor, 2.5f, 2);
                    }
                }

                // now the flashes
                float fadeInMultiplier = 0.3f;
                if (chargePhase > chargeTreshold)
                {
                    flashTimer += elapsed;
                    // flashPhase rises by 1 for every 0.3 of elapsed time after the threshold, and
                    // drawAdd feeds it to spikeFunction.
                    flashPhase = flashTimer / fadeInMultiplier;

                    // Hacky flash effect for now
                    if (!flashFired)
                        PARTICLE.systems[10].addParticle(vecPos, 0.2f, 0, 0, 350, 0.08f, 0, 4);

                    flashFired = true;
                }

                // and the actual firing hacky bullshit
                if (chargePhase > chargeTreshold && fired == false)
                {
                    FireProjectile();
                    fired = true;
                }

                // shutdown
                if (timer > chargeDuration)
                    shutdown();
            }
        }

        void shutdown()
        {
            visible = false;
        }

        void FireProjectile()
        {
            Matrix rotate = Matrix.CreateRotationZ(source.rotationAngle);
            Vector2 pos = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotate) + source.position;

            Bullet b = BULLETBAG.makeBullet(TurretType.x_x_warpLance);
            b.sourceFaction = source.faction;
            b.rotationAngle = source.rotationAngle;
            b.velocity = new Vector2();
            // Velocity is (sin a, -cos a) * speed, so angle 0 points toward negative Y; the ship's
            // velocity is then added.
            b.velocity.X = (float)Math.Sin(b.rotationAngle) * b.speed;
            b.velocity.Y = (float)Math.Cos(b.rotationAngle + Math.PI) * b.speed;
            b.position = pos;
            b.grid = source.grid;
            b.velocity += source.velocity;

            session.localFireShot(b);
        }

        public override void drawAdd(SpriteBatch batch)
        {
            // The source rectangle is set to (384, 128, 128, 128) on every draw, and origin (64,
            // 64) is its center.
            sourceFlash = new Rectangle(384, 128, 128, 128);
            if (flashPhase > 0)
                batch.Draw(SCREEN_MANAGER.GameArt[138], new Vector2(position.X, position.Y), sourceFlash, color, source.rotationAngle, origin, ToolBox.spikeFunction(flashPhase) * 2.2f, SpriteEffects.None, 1);
        }

        Vector3 vecColor = new Vector3(35, 130, 255);
        Color color = new Color(35, 130, 255);
        float particlesPerSecond = 70;
        float flashDuration = 0.3f;
        float chargeDuration = 2;
        float chargeTreshold = 0.7f;
        float chargePhase;
        Ship source;
        Vector2 target;
        BattleSession session;
        Vector2 spot;
        float timer;
        float particleTimer;
        Vector2 position;
        Rectangle sourceFlash;
        Vector2 origin;

        public SpinalLanceCharge(Vector2 target, Vector2 spot, BattleSession session, Ship source)
        {
            this.source = source;
            this.target = target;
            this.session = session;
            this.spot = spot;

            spawnFreq = 1.0f / particlesPerSecond;
            timer = 0;
            chargePhase = 0;
            fired = false;
            sourceFlash = new Rectangle(128, 0, 128, 128);
            origin = new Vector2(64, 64);
        }

        float spawnFreq;
        float flashPhase;
        float flashTimer;
        bool flashFired;
        bool fired;
    }
}
