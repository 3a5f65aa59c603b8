/*
 * Charges at a spot on a ship and at a separate fixed target point, then puts SensorJamming on
 * ships near the target. Each step follows the ship with the spot and turns elapsed time into
 * chargePhase. While rendering it feeds two particle streams with separate timers: one at the spot
 * until phase 0.745, and one at the target between phases 0.05 and 0.845. After phase 0.945 it
 * flashes and runs FirePulse once, and it hides itself after chargeDuration. FirePulse adds a
 * shock particle at the target, then adds a new SensorJamming to each ship within 320 units of it,
 * even one that already has such an effect.
 */
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class TachyonBurstCharge : Animation
    {
        private float chargePhase = 0;
        private float chargeDuration = 3.0f;
        private float chargeTreshold = 0.945f;

        private float range = 2500;
        private float radius = 320;

        private Vector3 vecColor = new Vector3(125, 12, 255);
        Vector3 vecColor2 = new Vector3(145, 98, 255);
        private Color color = new Color(125, 12, 255);

        private Ship source;
        private Vector2 target;
        private BattleSession session;
        private Vector2 spot;

        private float timer;

        Vector3 targetPos3;
        private float particlesPerSecond = 70;
        private float particleTimer;
        private float particleTimer2;

        private Vector2 position;

        private Rectangle sourceFlash;
        private Vector2 origin;

        private float spawnFreq;

        private float flashDuration = 0.3f;
        private float flashPhase;
        private float flashTimer;
        private bool flashFired;

        private bool fired = false;

        /// <summary>
        /// The given duration replaces the 3.0 default, and visible is set so stepping starts at
        /// once.
        /// </summary>
        public TachyonBurstCharge(Vector2 target, Vector2 spot, BattleSession session, Ship source, float chargeDuration)
        {
            this.source = source;
            this.target = target;
            this.session = session;
            this.chargeDuration = chargeDuration;
            this.spot = spot;
            this.timer = 0;
            chargePhase = 0;
            fired = false;
            visible = true;

            this.sourceFlash = new Rectangle(128, 0, 128, 128);
            this.origin = new Vector2(64, 64);
            // The target is fixed at construction; only the ship-side spot moves.
            targetPos3 = new Vector3(target, 0);
            spawnFreq = 1.0f / particlesPerSecond;
        }

        public override void step(float elapsed, BattleSession session)
        {
            if (session != PLAYER.currentSession) { return; }

            if (visible)
            {
                Matrix rotMatrix = Matrix.CreateRotationZ(source.rotationAngle);

                position = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotMatrix) + source.position;
                Vector3 position3 = new Vector3(position, 0);
                timer += elapsed;
                particleTimer += elapsed;
                particleTimer2 += elapsed;

                chargePhase = timer / chargeDuration;

                if (CONFIG.rendering)
                {
                    if (chargePhase < chargeTreshold - 0.2f)
                    {
                        // The draining loop gives about 70 spawn rounds per second, as in the
                        // other charges.
                        float factor = spawnFreq * chargePhase;
                        while (particleTimer > factor)
                        {
                            particleTimer -= spawnFreq;
                            // One random pair sets both the position offset (±80) and the
                            // velocity. Negating the velocity makes it -(r - 0.5) * 220 plus the
                            // ship velocity, which points back toward the spot: r.X = 1 gives an
                            // offset of +80 and a velocity X of -110 + vx.
                            Vector2 randomOffset = new Vector2((float)RANDOM.NextDouble(), (float)RANDOM.NextDouble());
                            PARTICLE.systems[25].
                                addParticle(position3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f + new Vector3((randomOffset.X - 0.5f) * 160, (randomOffset.Y - 0.5f) * 160, 0),
                                new Vector3((randomOffset.X - 0.5f) * 220 - source.velocity.X, (randomOffset.Y - 0.5f) * 220 - source.velocity.Y, 0) * -1,
                                vecColor, 1.8f, 1.35f);

                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45));
                            // The last argument grows with the charge: 2.5 * (1 + chargePhase), so
                            // 3.75 at phase 0.5.
                            PARTICLE.systems[25].addParticle(position3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f, circlePoint - new Vector3(source.velocity.X, source.velocity.Y, 0), vecColor2, 1.2f, 2.5f * (1 + chargePhase));
                        }
                    }
                    // With the default 3 s this window runs from 0.15 s to 2.535 s, using its own
                    // timer so that it does not share spawns with the spot stream.
                    if (chargePhase < chargeTreshold - 0.1f && chargePhase > 0.05f)
                    {
                        float factor = spawnFreq * chargePhase;
                        while (particleTimer2 > factor)
                        {
                            particleTimer2 -= spawnFreq;
                            Vector2 randomOffset = new Vector2((float)RANDOM.NextDouble(), (float)RANDOM.NextDouble());
                            // The velocity is not negated here, so particles move away from the
                            // target along their offset: r.X = 1 gives an offset of +80 and a
                            // velocity X of 110 - vx.
                            PARTICLE.systems[25].addParticle(targetPos3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f + new Vector3((randomOffset.X - 0.5f) * 160, (randomOffset.Y - 0.5f) * 160, 0),
                                new Vector3((randomOffset.X - 0.5f) * 220 - source.velocity.X, (randomOffset.Y - 0.5f) * 220 - source.velocity.Y, 0),
                                vecColor, 1.8f, 1.35f);

                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45));
                            PARTICLE.systems[25].addParticle(targetPos3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f, circlePoint - new Vector3(source.velocity.X, source.velocity.Y, 0), vecColor2, 1.2f, 2.5f * (1 + chargePhase));
                        }
                    }

                    float attackFlareLevel = flashDuration;
                    if (chargePhase > chargeTreshold)
                    {
                        flashTimer += elapsed;
                        flashPhase = flashTimer / attackFlareLevel;
                        if (!flashFired)
                        { PARTICLE.systems[10].addParticle(position3, 0.1f, 0.0f, 0, 350f, 0.08f, 0, 4); }
                        flashFired = true;
                    }
                }

                // The fired flag keeps the jamming to a single application for each charge.
                if (chargePhase > chargeTreshold && !fired)
                {
                    FirePulse(session);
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

        private void FirePulse(BattleSession session)
        {
            if (CONFIG.rendering)
            {
                PARTICLE.shockSystems[0].
                    AddParticle(targetPos3, new Color(70, 0, 200, 0), new Color(80, 85, 255, 25), 
                    new Vector4(1f, 0.75f, 0.9f, 0.9f), new Vector4(0.85f, 0.95f, 0.92f, 1.35f), 
                    new Color(125, 12, 255), new Color(125, 12, 255), new Color(3, 4, 0, 0),
                    new Vector4(1.6f, 0.015f, 0.30f, 0.012f), new Vector2(1.85f, 0f), 0.45f, 0.18f, 
                    new Vector2(-0.15f, -0.095f), new Vector2(0, 250));
            }

            // Radius is measured from the fixed target, and a ship exactly 320 away is included.
            foreach (Ship ship in session.allShips.Values)
            {
                if (Vector2.Distance(target, ship.position) <= radius)
                { ship.status.Add(new SensorJamming(-250000, 15)); }
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (flashPhase > 0)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[138],
                    new Vector2(position.X, position.Y), sourceFlash, color,
                    source.rotationAngle, origin, ToolBox.spikeFunction(flashPhase) * 2.2f, SpriteEffects.None, 1);
            }
        }
    }
}
