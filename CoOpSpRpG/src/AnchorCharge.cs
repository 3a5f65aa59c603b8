/*
 * Draws a ring of anchor points around a spot on a ship; the points light up and are joined by
 * beam segments one after another as an outside phase value rises, and then the ring fades out.
 * The caller drives it through StepExternal, passing a phase where 0 to 1 is the charge and values
 * past 1 fade the effect over the next 0.04 of phase. Nothing in the class advances a clock of its
 * own, so until StepExternal is called chargePhase and overallIntensity stay 0 and neither draw
 * method draws anything. The constructor runs GeneratePoints once to lay out ship-relative
 * offsets, and drawAdd and drawBeam add these offsets to the position that StepExternal last
 * computed. FirePulse emits one particle burst at that same position whenever it is called.
 */
using System;
using System.Linq;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    class AnchorCharge : Animation
    {
        /// <summary>
        /// Clamped copy of the outside phase, kept in 0..1; drawAdd skips drawing while it is 0.
        /// </summary>
        private float chargePhase = 0;
        private float chargeDuration = 5.0f;
        private float chargeTreshold = 0.93f;

        /// <summary>
        /// Number of equal slices the charge is split into; it matches the 6 points the constructor
        /// generates, so each slice lights one point and grows one beam segment.
        /// </summary>
        private int subPhaseCount = 6;
        /// <summary>
        /// Progress through the fade-out: 0 until the phase passes 1, and 1 at phase 1.04.
        /// </summary>
        private float postPhase = 0;
        /// <summary>
        /// Brightness multiplier: 1 during the charge, then falling linearly across the fade; both
        /// draw methods skip when it is not above zero.
        /// </summary>
        private float overallIntensity = 0;

        private float range = 8000;

        private Vector3 vecColor = new Vector3(70, 250, 255);
        private Color color = new Color(70, 250, 255);

        private Ship source;
        private Vector2 target;
        private BattleSession session;
        private Vector2 spot;

        private float timer;

        private float particlesPerSecond = 70;

        private Vector2[] anchorPoints;
        private float[] anchorTimers;
        /// <summary>
        /// Index of the point being charged; the points below it are finished and the points above
        /// it are hidden.
        /// </summary>
        private int currentSubPhase = 0;
        /// <summary>
        /// Fractional progress through the current slice, from 0 to 1; drawBeam uses it as the
        /// length of the growing segment.
        /// </summary>
        private double currentSubPhasePhase = 0;
        /// <summary>
        /// Ramp that reaches 1 after the first 40% of a slice, used for the flare size of the
        /// current point.
        /// </summary>
        private double currentSubIntensity = 0;

        private float particleTimer;

        /// <summary>
        /// World position of the spot, recomputed by each StepExternal call; every drawn offset is
        /// added to it.
        /// </summary>
        private Vector2 position;

        private Rectangle sourceFlash;
        private Vector2 origin;

        private float spawnFreq;

        private float flashDuration = 0.3f;
        private float flashPhase;
        private float flashTimer;
        private bool flashFired;

        private bool fired = false;

        public AnchorCharge(Vector2 spot, BattleSession session, Ship source)
        {
            this.source = source;
            this.session = session;
            this.spot = spot;
            this.timer = 0;
            chargePhase = 0;
            fired = false;

            this.sourceFlash = new Rectangle(0, 128, 128, 128);
            this.origin = new Vector2(64, 64);

            spawnFreq = 1.0f / particlesPerSecond;
            // Ring radius is half the bounding-box radius times 0.82, so a radius of 1000 gives
            // 410. The offsets are never rotated afterwards, so the ring keeps a fixed orientation
            // in world space while following the spot.
            GeneratePoints(6, ToolBox.BoundingboxToRadius(source.bBox) * 0.5f * 0.82f);
        }

        public void StepExternal(float phase, BattleSession session)
        {
            // Only the player's current session is updated; otherwise all fields keep their last
            // values.
            if (session != PLAYER.currentSession) { return; }
            visible = true;

            if (visible)
            {
                Matrix rotMatrix = Matrix.CreateRotationZ(source.rotationAngle);

                // The spot is given relative to the art origin. Adding artCenter - artOrigin makes
                // it relative to the center, and the sum is then rotated by the ship angle and
                // moved to the ship position.
                position = Vector2.Transform(spot + (source.artCenter - source.artOrigin), rotMatrix) + source.position;
                Vector3 position3 = new Vector3(position, 0);

                // Example: phase 0.5 gives chargePhase 0.5, postPhase 0 and intensity 1. Phase
                // 1.02 gives chargePhase 1, postPhase 0.5 and intensity 0.5. From phase 1.04 on,
                // the Lerp reaches 0 or goes below it, and the draw methods stop.
                chargePhase = Math.Min(phase, 1.0f);
                postPhase = Math.Max(phase - 1, 0) / 0.04f;
                overallIntensity = (float)Math.Round(MathHelper.Lerp(1, 0, postPhase), 2);

                if (CONFIG.rendering)
                {

                    // Example: chargePhase 0.45 gives 2.7, so the sub-phase is 2, the fraction is
                    // 0.7 and the intensity is min(1.75, 1) = 1. At chargePhase 1 the index is 6,
                    // which equals the point count, so every point is drawn as finished and none
                    // as partial.
                    currentSubPhase = (int)Math.Floor(chargePhase * subPhaseCount);
                    currentSubPhasePhase = (chargePhase * subPhaseCount) - Math.Floor(chargePhase * subPhaseCount);
                    currentSubIntensity = Math.Min(currentSubPhasePhase / 0.4f, 1);
                }
            }
        }

        private void shutdown()
        {
            visible = false;
        }

        /// <summary>
        /// Emits one burst at the position from the last StepExternal call; before any such call
        /// that position is the zero vector.
        /// </summary>
        public void FirePulse(BattleSession session)
        {
            if (CONFIG.rendering)
            { PARTICLE.systems[10].addParticle(new Vector3(position.X, position.Y, 0), 0.65f, 0.8f, 0, 2000f, 0.15f, 0, 4); }
        }

        private void GeneratePoints(int points, float radius)
        {
            //assign a (variable) number of points around a center of radius
            float vectorShift = 0.0f;
            // For 6 points the step is pi/3, so the offsets sit at 0, 60, ... 300 degrees from a
            // starting angle of 0.
            float angleDelta = (float)(Math.PI * 2) / (float)points;

            anchorPoints = new Vector2[points];
            anchorTimers = new float[points];
            for (int i = 0; i < points; i++)
            {
                // Direction for this angle, scaled by the radius to give the point's offset from
                // the spot.
                Vector2 vector = SCREEN_MANAGER.AngleToVector(vectorShift + (angleDelta * i));
                anchorPoints[i] = vector * radius;
            }
        }

        /// <summary>
        /// Finished points are drawn at scale 0.11. The current point adds
        /// spikeFunction(currentSubIntensity) * 0.25 on top of that, and later points are not
        /// drawn. The tint is scaled by overallIntensity so that the whole ring fades together.
        /// </summary>
        public override void drawAdd(SpriteBatch batch)
        {
            if (chargePhase > 0 && overallIntensity > 0)
            {
                for (int i = 0; i < anchorPoints.Length; i++)
                {
                    if (i < currentSubPhase)
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[138],
                            anchorPoints[i] + position, sourceFlash, color * overallIntensity,
                            source.rotationAngle, origin, 0.11f, SpriteEffects.None, 1);
                    }
                    else if (i == currentSubPhase)
                    {
                        batch.Draw(SCREEN_MANAGER.GameArt[138],
                            anchorPoints[i] + position, sourceFlash, color * overallIntensity,
                            source.rotationAngle, origin, ToolBox.spikeFunction((float)currentSubIntensity) * 0.25f + 0.11f, SpriteEffects.None, 1);
                    }
                }
            }
        }

        /// <summary>
        /// The shared beam shader parameters are set once. Length values differ for each segment,
        /// so they are set before each DrawSegment and the batch is flushed right after it.
        /// </summary>
        public override void drawBeam(LineBatch line)
        {
            if (overallIntensity > 0)
            {
                SCREEN_MANAGER.spriteBasicBeamNoiseLength.SetValue(2);
                SCREEN_MANAGER.spriteBasicBeamNoiseScale.SetValue(2);
                SCREEN_MANAGER.spriteBasicBeamNoiseSpeed.SetValue(0.2f);
                SCREEN_MANAGER.spriteBasicBeamCoreClamp.SetValue(2);
                SCREEN_MANAGER.spriteBasicBeamCoreInt.SetValue(1);
                SCREEN_MANAGER.spriteBasicBeamType.SetValue(1);
                SCREEN_MANAGER.spriteBasic.Parameters["pulsePos"].SetValue(-200);
                SCREEN_MANAGER.spriteBasic.Parameters["texture01"].SetValue(SCREEN_MANAGER.GameArt[152]);

                for (int i = 0; i < anchorPoints.Length; i++)
                {
                    // The current segment grows from point i toward the next point by the slice
                    // fraction; a fraction of 0.5 reaches the midpoint.
                    if (currentSubPhase == i)
                    {
                        Vector2 pointA = anchorPoints[i];
                        Vector2 pointB;
                        // The last point links back to point 0, which closes the ring.
                        if (i >= anchorPoints.Length - 1)
                        { pointB = Vector2.Lerp(anchorPoints[i], anchorPoints[0], (float)currentSubPhasePhase); }
                        else
                        { pointB = Vector2.Lerp(anchorPoints[i], anchorPoints[i + 1], (float)currentSubPhasePhase); }


                        SCREEN_MANAGER.spriteBasicBeamLength.SetValue(Vector2.Distance(pointA, pointB));
                        // Max length is set to twice the drawn length for every segment.
                        SCREEN_MANAGER.spriteBasicBeamMaxLength.SetValue(Vector2.Distance(pointA, pointB) * 2);
                        line.DrawSegment(pointA + position, pointB + position,
                            color * overallIntensity, 3);

                        line.Flush();
                    }
                    else if (i < currentSubPhase)
                    {
                        // Finished segments use a Lerp factor of 1.0, so they reach the full next
                        // point.
                        Vector2 pointA = anchorPoints[i];
                        Vector2 pointB;
                        if (i >= anchorPoints.Length - 1)
                        { pointB = Vector2.Lerp(anchorPoints[i], anchorPoints[0], 1.0f); }
                        else
                        { pointB = Vector2.Lerp(anchorPoints[i], anchorPoints[i + 1], 1.0f); }

                        SCREEN_MANAGER.spriteBasicBeamLength.SetValue(Vector2.Distance(pointA, pointB));
                        SCREEN_MANAGER.spriteBasicBeamMaxLength.SetValue(Vector2.Distance(pointA, pointB) * 2);
                        line.DrawSegment(pointA + position, pointB + position,
                            color * overallIntensity, 3);
                        line.Flush();
                    }
                }
            }
        }
    }
}
