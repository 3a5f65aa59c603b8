/*
 * Drives a warp-orb bullet and, on a hit, hands it over to a singularity. While the bullet flies,
 * fiddleWith follows it, grows the orb over the first second, feeds the sprite shader's clock,
 * bids a light, emits three particles per update, brakes the bullet after 2.5 s, and every 0.1 s
 * pulls nearby ships of other factions and zaps some with bolts. When Intersect finds a segment
 * crossing the orb, CreateSingularity stops the bullet, queues a WarpSingularityAnim and sets
 * shutting; shutDown sets it too, and step then fades light and sprite over one second before
 * hiding. PulseTrailEmitter grows one trail from a bullet's path until shutdown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;

using CoOpSpRpG;
using WaywardExtensions;

using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
    public class WarpOrbAnim : BulletPointAnim
    {

        float timer = 0;

        /// <summary>
        /// Centre for drawing, pulls, bolts and light; copied from the bullet on every fiddleWith.
        /// </summary>
        private Vector2 drawSpot;
        private float scale = 0;
        private float outerRadius = 60;

        private float pulseTimer = 0;
        private float pulseDuration = 0.1f;
        
        private bool shutting = false;
        private float shuttingTimer = 0;
        private float phase = 0;
        private const float shuttinDuration = 1f;

        /// <summary>
        /// Bullet kept so CreateSingularity can stop it and spawn at its position.
        /// </summary>
        private Bullet bullet;

        public WarpOrbAnim()
        {
            this.visible = true;
        }

        /// <summary>
        /// Hit radius Intersect tests against.
        /// </summary>
        float boundRadius = 40;


        public override void step(float elapsed, BattleSession session)
        {
            // Runs only once shutting is set, keeping the shader clock moving while the fade
            // plays.
            if (shutting == true)
            {
                timer += elapsed;
                shuttingTimer += elapsed;

                SCREEN_MANAGER.spriteBasic.Parameters["CurrentTime"].SetValue(this.timer);
                SCREEN_MANAGER.spriteBasic.Parameters["SubSpeed"].SetValue(0.8f);

                // Fades from 1 to 0 over the first second; 0.25 s in gives phase 0.75 and a light
                // sized (2, 375).
                phase = Math.Max(0f, 1 - shuttingTimer);

                LIGHTBAG.bid(drawSpot, new Color(35, 140, 255), new Vector2(2, 500 * phase));

                if (shuttingTimer > shuttinDuration)
                {
                   visible = false;
                }
            }
        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            if (bullet != null)
            {
                this.bullet = bullet;
            }

            drawSpot = bullet.position;

            timer += elapsed;
            pulseTimer += elapsed;

            SCREEN_MANAGER.spriteBasic.Parameters["CurrentTime"].SetValue(this.timer);

            SCREEN_MANAGER.spriteBasic.Parameters["SubSpeed"].SetValue(0.8f);

            // scale and phase ramp linearly 0→1 over the first second, then hold; phase is the
            // sprite's alpha in drawAdd.
            scale = Math.Min(timer, 1.0f);

            phase = scale;

            LIGHTBAG.bid(drawSpot, new Color(35, 140, 255), new Vector2(2, 500 * Math.Min(timer, 1)));

            // After 2.5 s the orb brakes at 100 units/s²; the length check keeps Normalize away
            // from a zero vector, which gives NaN.
            if (timer > 2.5f)
            {
                if (bullet.velocity.Length() != 0)
                {
                    bullet.velocity -= Vector2.Normalize(bullet.velocity) * elapsed * 100;
                }
            }

            // Three particles per update on an offset whose size grows with min(timer, 1), placed
            // half a velocity ahead and moving outward at 1.2× the offset minus the orb's
            // velocity.
            int amount2toSpawn = 3;
            while (amount2toSpawn > 0)
            {
                amount2toSpawn -= 1;

                Vector3 pointfromStart = RANDOM.getCirclePoint3((float)RANDOM.getRandomNumber(140, 200));

                pointfromStart *= Math.Min(timer, 1f);

                PARTICLE.systems[25].addParticle(new Vector3(drawSpot, 0) + new Vector3(bullet.velocity, 0) * 0.5f + pointfromStart, pointfromStart * 1.2f + -new Vector3(bullet.velocity, 0), new Vector3(35, 130, 255), 2, (float)RANDOM.getRandomNumber(0.4f, 1.25d));
            }

            if (pulseTimer > pulseDuration)
            {
                // Subtracting keeps the remainder so pulses hold a 0.1 s cadence; one long frame
                // still yields only one pulse.
                pulseTimer -= pulseDuration;

                ushort maxCanHandle = 0;

                foreach (Ship s in session.allShips.Values)
                {
                    // Ships not of the shooter's faction within 500 units are pulled with strength
                    // 8000 and linear falloff; each has a 45% chance of a bolt from the orb's
                    // 60-unit edge.
                    if (s.faction != bullet.sourceFaction)
                    {
                        if (Vector2.Distance(s.position, drawSpot) < 500)
                        {
                            s.ApplyPull(drawSpot, 8000, FallOffType.linear);

                            if (RANDOM.chance(0.45))
                            {

                                var dir = s.position - drawSpot;
                                dir.Normalize();

                                PARTICLE.ligSystems[1].CreatePropagatedBolt(new Vector3(drawSpot + dir * outerRadius, 0), new Vector3(s.randomEdgePixelSpot(), 0), 32, new Color(35, 130, 255));

                                maxCanHandle += 1;
                            }
                        }
                    }
                    // Stops after the sixth bolt: each ship adds at most one, so a pulse draws at
                    // most six, and return is enough because nothing follows the loop.
                    if (maxCanHandle > 5)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Two particle bursts at the bullet, the bullet halted with lifespan 0, and a
        /// WarpSingularityAnim queued through session.newAnims; shutting hands the orb's fade to
        /// step.
        /// </summary>
        void CreateSingularity(BattleSession session)
        {
            shutting = true;

            PARTICLE.systems[10].addParticle(new Vector3(bullet.position, 0), 0.25f, 8.65f, 8, 880, 0.28f, 0, 4);
            PARTICLE.systems[10].addParticle(new Vector3(bullet.position, 0), 0.25f, 8.65f, 1200, 10, 0.28f, 0, 3);

            if (bullet != null)
            {
                bullet.velocity = Vector2.Zero;
                bullet.lifespan = 0;
            }

            WarpSingularityAnim singularity = new WarpSingularityAnim(bullet.position);

            session.newAnims.Enqueue(singularity);
        }

        /// <summary>
        /// True when segment x–y crosses the 40-unit circle around the orb; the first hit spawns
        /// the singularity and sets shutting, so later calls return false.
        /// </summary>
        public bool Intersect(Vector2 x, Vector2 y, BattleSession session)
        {
            if(shutting == false)
            {
                if (CoOpSpRpG.Static.UTILITIES.LineAndCircleIntersection(ref drawSpot, boundRadius, ref x, ref y))
                {
                    CreateSingularity(session);
                    return true;
                }

                return false;
            }

            return false;
        }

        public override void drawAdd(SpriteBatch batch)
        {
            if (visible == true)
            {
                // Flushing before and after confines the mask and normal textures and subUVWorld
                // technique to this one draw; the technique is then set back to
                // spriteBasicPixelNO.
                batch.ForceFlush();
                SCREEN_MANAGER.spriteBasic.Parameters["maskTex"].SetValue(SCREEN_MANAGER.GameArt[158]);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasic.Techniques["subUVWorld"];
                SCREEN_MANAGER.spriteBasic.Parameters["normalTex"].SetValue(SCREEN_MANAGER.GameArt[114]);

                SCREEN_MANAGER.Device.BlendState = BlendState.Additive;

                // 512-pixel texture drawn centred at half size, turning half a radian per second,
                // alpha from phase.
                batch.Draw(SCREEN_MANAGER.GameArt[159], drawSpot, null, Color.White * phase, this.timer / 2, new Vector2(512, 512) / 2, 0.5f, SpriteEffects.None, 1);

                batch.ForceFlush();

                SCREEN_MANAGER.Device.BlendState = BlendState.Additive;

                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixelNO;
            }
        }

        public override void shutDown(Vector2 exactSpot, bool hit)
        {
            // Only the first call starts the fade; later calls leave shuttingTimer running.
            if(shutting == false)
            {
                shutting = true;
                shuttingTimer = 0;
            }
        }
    }

    /// <summary>
    /// Draws one trail behind a bullet: the first visible update opens it at the bullet's previous
    /// position and heading, each later update extends it to the current position, and shutDown
    /// ends it at the final spot.
    /// </summary>
    public class PulseTrailEmitter : BulletPointAnim
    {

        /// <summary>
        /// internal keeping track
        /// </summary>
        private TrailSystem trailRef; //reference to the TrailSystem used
        private bool fired;
        private TrailItem itemRef;
        private float trailWidth;
        private Color color;

        public PulseTrailEmitter(TrailSystem system, float width, Color color)
        {
            trailRef = system;
            this.showBullet = true;
            this.fired = false;
            this.trailWidth = width;
            this.color = color;

        }

        public override void fiddleWith(Bullet bullet, float elapsed, BattleSession session)
        {
            // Trails are only built for the player's current session.
            if (session != PLAYER.currentSession) return; //Dont need to do any computations on shit thats not getting rendered
            if (visible == true)
            {
                if (!fired)
                {
                    // itemRef is the handle every later updateTrail call extends.
                    itemRef = trailRef.newTrail(new Vector3(bullet.lastPos, 0), bullet.rotationAngle, trailWidth, color);
                    fired = true;
                }
                trailRef.updateTrail(itemRef, new Vector3(bullet.position, 0));
            }
        }

        public override void shutDown(Vector2 lastPos, bool hit)
        {

            if (trailRef != null && itemRef != null)
            {
                // Extends the trail to the exact end point, skipped if no trail was opened.
                trailRef.updateTrail(itemRef, new Vector3(lastPos, 0));
            }
            visible = false;
            base.shutDown(lastPos, hit);
        }

    }
}
