/*
 * Draws a missile's exhaust trail as a ring of up to 40 thin segments, plus an optional thrust
 * flame. Each create call stretches the active segment from currentStart to the missile's new
 * position. When that segment bends too far from the previous one or grows longer than the art, it
 * is frozen and the next ring slot becomes active. step fades frozen segments while create calls
 * keep arriving. Once they stop, step fades every segment, then hides the trail and queues it in
 * storage for reuse through reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class MissileTrail : Animation
    {
        public static Texture2D art;
        public static Queue<MissileTrail> storage = new Queue<MissileTrail>();
        /// <summary>
        /// Bend limit in radians between consecutive segment angles; a larger change starts a new
        /// segment.
        /// </summary>
        static float rotBendMax = 0.8f; // < .pi

        Texture2D thrustArt;
        Vector2 thrustOffset;
        /// <summary>
        /// The parallel arrays below are indexed by ring slot and describe one segment each.
        /// </summary>
        Vector2[] positions;
        Rectangle[] segments;
        Vector2[] origins;
        float[] rotations;
        /// <summary>
        /// Slots with alpha 64 are the live, still-growing segment; frozen segments start at 63 and
        /// fade toward 0.
        /// </summary>
        byte[] alphas;
        bool[] vis;
        Vector2 register;
        Color drawColor;
        bool thrust;
        int activeIndex;
        Vector2 currentStart;
        Vector2 position;
        float previousRot;
        float currentRot;
        float timer;
        /// <summary>
        /// Set by every create and cleared by each fade tick, so it tells step whether the missile
        /// reported in since the last tick.
        /// </summary>
        bool maintain;


        //trails can use multiple images placed so that they fade out over time
        //they should fade out as fast as the missile moves
        //drawing is straightforward
        public MissileTrail(int color)
        {
            // Colour 1 and colour 2 choose different flame art and flame pivot heights; other
            // values leave the flame art unset.
            drawColor = new Color(202, 255, 254, 255);
            switch (color) {
                case 1:
                    thrustArt = SCREEN_MANAGER.GameArt[107];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 35);
                    break;
                case 2:
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    break;
            }
            // Fixed ring size. When the ring wraps, the oldest slot is reused for the newest
            // segment.
            int CAPACITY = 40;
            positions = new Vector2[CAPACITY];
            segments = new Rectangle[CAPACITY];
            origins = new Vector2[CAPACITY];
            rotations = new float[CAPACITY];
            alphas = new byte[CAPACITY];
            vis = new bool[CAPACITY];
            register = new Vector2();
            for (int count = 0; count < CAPACITY; count += 1)
            {
                positions[count] = new Vector2();
                // Source rectangles are 3 pixels wide and get their height per segment in
                // configure; the X origin of 1.5 is their horizontal middle.
                segments[count] = new Rectangle(0, 0, 3, 0);
                origins[count] = new Vector2(1.5f, 0);
            }
            timer = 0;
            maintain = true;
        }

        //reset a trail for a new use
        //in particular, no segments should be visible or exist, a new color may be given
        public void reset(int color)
        {
            // Hiding every slot and restarting at slot 0 keeps any segment from the trail's
            // previous use from being drawn.
            for (int count = 0; count < vis.Length; count += 1)
                vis[count] = false;
            activeIndex = 0;
            previousRot = 0;
            timer = 0;
            maintain = true;
            switch (color)
            {
                case 1:
                    thrustArt = SCREEN_MANAGER.GameArt[107];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 35);
                    break;
                case 2:
                    thrustArt = SCREEN_MANAGER.GameArt[97];
                    thrustOffset = new Vector2(SCREEN_MANAGER.GameArt[97].Width / 2, 11);
                    break;
            }
        }

        //pos = where this trail is located
        //t = whethe the missile is actually thrusting
        public void create(Vector2 pos, bool t, float rot)
        {
            currentRot = rot;
            thrust = t;
            maintain = true;
            position = pos;
            //find a suitable trail start (valid and not extremely bent)
            if (configure(activeIndex, pos))
            {
                // The frozen segment gets alpha 63, just under the live value 64, so the maintain
                // fade loop in step starts fading it.
                alphas[activeIndex] = 63;
                previousRot = rotations[activeIndex];
                activeIndex += 1;
                // Wrap to slot 0 after slot 39, which overwrites the oldest segment.
                if (activeIndex >= alphas.Length)
                    activeIndex = 0;
                currentStart = pos;
                
                // The new active slot still holds old data, so it stays hidden until the next
                // create configures it.
                vis[activeIndex] = false;
            }
            else
            {
                // The segment is still growing: it stays fully live at alpha 64 and visible.
                alphas[activeIndex] = 64;
                vis[activeIndex] = true;
            }
        }

        //fade the segments out and return the trail to storage once all have faded
        public override void step(float elapsed, BattleSession session)
        {
            timer += elapsed;
            // Fading advances one alpha unit per tick of just over 0.016 s, so a live segment at
            // 64 needs about 64 ticks to vanish once create stops.
            if(timer > 0.016f)
            {
                timer = 0;
                if(maintain)
                {
                    maintain = false;
                    for(int count = 0; count < alphas.Length; count += 1)
                        if (alphas[count] < 64)
                        {
                            // Only frozen segments (alpha below 64) fade here, so the segment
                            // still attached to the missile stays at full alpha.
                            if (alphas[count] == 0)
                                vis[count] = false;
                            else alphas[count] -= 1;
                        }
                }
                else
                {
                    // With no create since the last tick, every slot fades, including the live
                    // one. newCount counts slots that still had alpha left before this decrement.
                    int newCount = 0;
                    for (int count = 0; count < alphas.Length; count += 1)
                    {
                        if (alphas[count] == 0)
                            vis[count] = false ;
                        else
                        {
                            alphas[count] -= 1;
                            newCount += 1;

                        }
                    }
                    // When every slot has reached alpha 0, the trail hides itself and returns to
                    // storage.
                    if(newCount == 0)
                    {
                        this.visible = false;
                        storage.Enqueue(this);
                    }
                }
            }
        }

        public void init(Vector2 pos, Vector2 vel)
        {
            // Seeds the bend comparison with the launch direction, so the first segment is judged
            // against the missile's velocity.
            this.previousRot = SCREEN_MANAGER.VectorToAngle(vel);
            this.visible = true;
        }

        private bool configure(int index, Vector2 end)
        {
            // Segments are drawn at scale 0.333, so the source height is three times the world
            // distance. For example, a step from (0,0) to (30,40) has distance 50, giving height
            // 151 and a draw position at the midpoint (15,20).
            float distance = Vector2.Distance(currentStart, end) * 3;
            segments[index].Height = (int)distance + 1;

            register = end - currentStart;
            rotations[index] = SCREEN_MANAGER.VectorToAngle(register);
            origins[index].Y = distance / 2f;
            register = currentStart + (register / 2);

            positions[index].X = register.X;
            positions[index].Y = register.Y;
            // Freeze when the turn from the previous frozen segment exceeds rotBendMax, or when
            // the stretched height no longer fits in the trail art.
            if (Math.Abs(rotations[index] - previousRot) > rotBendMax || segments[index].Height > art.Height)
                return true;
            return false;
        }

        public override void draw(SpriteBatch batch)
        {
            for (int counter = 0; counter < positions.Length; counter += 1)
                if (vis[counter])
                {
                    drawColor.A = alphas[counter];
                    batch.Draw(art, positions[counter], segments[counter], drawColor, rotations[counter], origins[counter], 0.333f, SpriteEffects.None, 0f);
                }

        }

        public override void drawAdd(SpriteBatch batch)
        {

            if (thrust)
            {
                //draw fire at origin
                batch.Draw(thrustArt, position, null, Color.White, currentRot, thrustOffset, 0.25f, SpriteEffects.None, 0f);
                // Cleared after drawing, so the flame appears only while create keeps passing a
                // true thrust flag.
                thrust = false;
            }
        }
    }
}
