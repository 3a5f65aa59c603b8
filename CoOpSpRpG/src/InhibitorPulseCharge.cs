/*
 * Charges at a spot on a ship for 5 seconds, then puts an InterdictEffect on every ship within
 * range of the source ship. Each step follows the ship with the spot, turns elapsed time into
 * chargePhase, and while rendering sprays particles early on and flashes after phase 0.93.
 * FirePulse runs once past that threshold whether or not rendering is on, and the effect hides
 * itself after the duration. A ship that already has an InterdictEffect gets its timer reset
 * instead of receiving a second one. drawAdd draws the flash sprite scaled by spikeFunction of
 * flashPhase.
 */
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class InhibitorPulseCharge : Animation
    {
        private float chargePhase = 0;
        private float chargeDuration = 5.0f;
        private float chargeTreshold = 0.93f;

        private float range = 8000;

        private Vector3 vecColor = new Vector3(70, 250, 255);
        private Color color = new Color(70, 250, 255);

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

        /// <summary>
        /// The given range replaces the 8000 default. visible is not set here, so step only runs if
        /// the base class leaves it true.
        /// </summary>
        public InhibitorPulseCharge(Vector2 target, Vector2 spot, BattleSession session, Ship source, float range)
        {
            this.source = source;
            this.target = target;
            this.session = session;
            this.spot = spot;
            this.range = range;
            this.timer = 0;
            chargePhase = 0;
            fired = false;

            this.sourceFlash = new Rectangle(384, 128, 128, 128);
            this.origin = new Vector2(64, 64);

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

                chargePhase = timer / chargeDuration;

                // Only the visuals depend on rendering; the firing check below runs either way.
                if (CONFIG.rendering)
                {
                    if (chargePhase < chargeTreshold - 0.2f)
                    {
                        // Same draining loop as in the other charges: about 70 spawn rounds per
                        // second while the phase is below 0.73.
                        float factor = spawnFreq * chargePhase;
                        while (particleTimer > factor)
                        {
                            particleTimer -= spawnFreq;
                            // Particles start half the ship's velocity ahead of the spot, and
                            // their velocity is random jitter of up to ±110 minus the ship's
                            // velocity.
                            PARTICLE.systems[25].addParticle(position3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f, new Vector3((float)RANDOM.NextDouble() - 0.5f, (float)RANDOM.NextDouble() - 0.5f, 0) * 220 - new Vector3(source.velocity.X, source.velocity.Y, 0), vecColor, 1.8f, 1.35f);
                            Vector3 circlePoint = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(0, 45));
                            PARTICLE.systems[25].addParticle(position3 + new Vector3(source.velocity.X, source.velocity.Y, 0) * 0.5f, circlePoint - new Vector3(source.velocity.X, source.velocity.Y, 0), vecColor, 1.2f, 2f);
                        }
                    }

                    float attackFlareLevel = flashDuration;
                    if (chargePhase > chargeTreshold)
                    {
                        flashTimer += elapsed;
                        flashPhase = flashTimer / attackFlareLevel;
                        if (!flashFired)
                        { PARTICLE.systems[10].addParticle(position3, 0.2f, 0.0f, 0, 350f, 0.08f, 0, 4); }
                        flashFired = true;
                    }
                }

                // With the default duration this fires once after 4.65 s.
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
            { PARTICLE.systems[10].addParticle(new Vector3(position.X, position.Y, 0), 0.65f, 0.5f, 0, 20000f, 0.15f, 2, 4); }
            
            // Every ship in the session gets a marker particle when rendering, whatever its
            // distance.
            foreach (Ship ship in session.allShips.Values)
            {
                if (CONFIG.rendering)
                { PARTICLE.systems[10].addParticle(new Vector3(ship.position.X, ship.position.Y, 0), 0.35f, 0.0f, 650, 0f, 0.15f, 2, 4); }
                
                // Distance is measured from the source ship, not from the charge spot, and a ship
                // at exactly range is included.
                if (Vector2.Distance(source.position, ship.position) <= range)
                {
                    bool update = true;
                    // Every InterdictEffect already on the ship has its timer reset; a new effect
                    // is added only when none is found, so the effect does not stack.
                    foreach (StatusEffect status in ship.status)
                    {
                        if (status.GetType() == typeof(InterdictEffect))
                        {
                            (status as InterdictEffect).timer = 0;
                            update = false;
                        }
                    }
                    if (update)
                    { ship.status.Add(new InterdictEffect(20)); }
                }
            }
        }

        public override void drawAdd(SpriteBatch batch)
        {

            // flashPhase stays 0 until the threshold, so nothing is drawn before the flash.
            if (flashPhase > 0)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[138],
                    new Vector2(position.X, position.Y), sourceFlash, color,
                    source.rotationAngle, origin, ToolBox.spikeFunction(flashPhase) * 2.2f, SpriteEffects.None, 1);
            }
        }
    }
}
