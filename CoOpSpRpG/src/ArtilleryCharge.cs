/*
 * Marks a fixed target point with a growing circle for chargeDuration seconds and then strikes it.
 * step turns elapsed time into chargePhase. Once the phase passes 0.945, FirePulse runs a single
 * time: it adds a shock particle when rendering and queues an ExpandingHurtRing and a large
 * ExplosionRev3 on the session's new-animation queue. Once the timer passes chargeDuration the
 * effect hides itself. drawAdd passes the phase to a 16-sided primitive, whose shader shows the
 * progress. Nothing ties it to a ship, and position stays equal to the target.
 */
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class ArtilleryCharge : Animation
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

        private Primitive chargingPrimitive;

        private float spawnFreq;

        private float flashDuration = 0.3f;
        private float flashPhase;
        private float flashTimer;
        private bool flashFired;

        private bool fired = false;

        /// <summary>
        /// The given duration replaces the 3.0 default. visible is set here, so stepping starts at
        /// once.
        /// </summary>
        public ArtilleryCharge(Vector2 target, BattleSession session, float chargeDuration)
        {
            this.target = target;
            this.session = session;
            this.chargeDuration = chargeDuration;
            this.position = target;
            this.timer = 0;
            chargePhase = 0;
            fired = false;
            visible = true;
            if (CONFIG.rendering)
            {
                // The primitive exists only when rendering; drawAdd checks the same flag before
                // using it.
                chargingPrimitive = Primitive.CreateNgon(16, 1);
                chargingPrimitive.technique = chargingPrimitive.effect.Techniques["ChargeCircleTechnique"];
                chargingPrimitive.color = new Vector4(0.8f, 0.0f, 0.0f, 0.45f);
            }

            this.sourceFlash = new Rectangle(128, 0, 128, 128);
            this.origin = new Vector2(64, 64);
            // 3D copy of the target, cached for the shock particle in FirePulse.
            targetPos3 = new Vector3(target, 0);
            spawnFreq = 1.0f / particlesPerSecond;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // Only the player's current session advances this effect.
            if (session != PLAYER.currentSession) { return; }

            if (visible)
            {
                Vector3 position3 = new Vector3(position, 0);
                timer += elapsed;
                particleTimer += elapsed;
                particleTimer2 += elapsed;

                // Example with a duration of 3: the pulse fires once the timer passes 2.835 s, and
                // the effect hides after 3 s.
                chargePhase = timer / chargeDuration;

                // The fired flag keeps the strike to a single one even though the phase stays
                // above the threshold.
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
                    AddParticle(targetPos3, new Color(120, 50, 170, 0), new Color(80, 185, 65, 25), new Vector4(1f, 0.35f, 0.9f, 0.9f), new Vector4(0.85f, 0.65f, 0.92f, 1.35f), new Color(255, 12, 20), new Color(250, 12, 15), new Color(3, 4, 0, 0), new Vector4(1.6f, 0.015f, 0.30f, 0.012f), new Vector2(2.85f, 0.5f), 0.45f, 0.12f, new Vector2(-0.15f, -0.095f), new Vector2(0, 300));
            }

            // The ring sits at the strike position with source 2; it and the explosion are queued
            // on session.newAnims rather than being stepped here.
            ExpandingHurtRing ring = new ExpandingHurtRing(400, 400, 88);
            ring.position = position;
            ring.source = 2;
            session.newAnims.Enqueue(ring);
            ExplosionRev3 expl = new ExplosionRev3(ExplosionType.quarkHuge, position, Vector2.Zero, Point.Zero);
            session.newAnims.Enqueue(expl);
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (CONFIG.rendering)
            {
                // The primitive is placed at the target with size 200 and receives the current
                // chargePhase, then is added to complexWorldGui on every draw call.
                chargingPrimitive.SetPosition(new Vector3(position, 0), new Vector3(0, 0, 0), 200, 0);
                chargingPrimitive.ParameteraA = chargePhase;

                VNavigationRev3.complexWorldGui.Add(chargingPrimitive);
            }
        }
    }
}
