/*
 * Animates an interior door that opens frame by frame when its target actor comes within 64 units
 * of the door's centre and closes again when the target leaves. update picks and validates the
 * target, then moves step up or down by one per stepDuration and has setArt move down a vertical
 * frame strip. setTarget lets callers offer other ShipActors, and toggle holds the door open
 * regardless of targets. drawUnder places the current frame according to one of eight rotation
 * codes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Runtime.Serialization.Formatters.Binary;

namespace CoOpSpRpG
{
    [Serializable()]
    public class ModDoorAnim: ModuleAnimation
    {
        float stepTimer;
        /// <summary>
        /// Actor the door reacts to; it is cleared when the actor dies or once the door has fully
        /// closed with the actor out of range.
        /// </summary>
        public ShipActor target;
        public float stepDuration;
        public int maxStep;
        public int step;

        public Rectangle artSource;
        public Texture2D art;

        /// <summary>
        /// homeOffset is the door's centre relative to offset, after the swap for sideways
        /// rotations; distances to actors are measured to offset + homeOffset.
        /// </summary>
        Vector2 homeOffset;
        Vector2 artOrigin;

        /// <summary>
        /// When true, the door opens to maxStep and stays open whatever the target does.
        /// </summary>
        public bool toggle;

        /// <summary>
        /// Airlock doors skip the automatic crew scan, so they react only to targets given through
        /// setTarget or to toggle.
        /// </summary>
        public bool isAirlock;

        public ModDoorAnim(byte r, Rectangle source)
        {
            artSource = source;
            rotation = r;
            homeOffset = new Vector2(source.Width / 2f, source.Height / 2f);
            artOrigin = homeOffset;
            // Rotations 1, 3, 6 and 7 swap the centre offset because the frame is drawn sideways.
            if (rotation == 1 || rotation == 3||rotation==7||rotation==6)
            {
                float a = homeOffset.X;
                homeOffset.X = homeOffset.Y;
                homeOffset.Y = a;
            }
        }

        /// <summary>
        /// Keeps whichever of the current and offered actors is nearer the door centre. The first
        /// actor offered is taken unconditionally, and offering the current target again changes
        /// nothing.
        /// </summary>
        public void setTarget(ShipActor c)
        {
            if (target == null)
            {
                target = c;
            }
            else if(c!=target)
            {
                float newDist = Vector2.Distance(c.position, offset + homeOffset);
                float prevDist = Vector2.Distance(target.position, offset + homeOffset);
                if (newDist < prevDist)
                {
                    target = c;
                }
            }

        }

        public override void update(float elapsed)
        {
            if (!isAirlock)
            {
                if (PROCESS_REGISTER.multi_cosm != null)
                {
                    if (PROCESS_REGISTER.multi_cosm.crew != null)
                    {
                        // Any living crew member within 900 units replaces the current target,
                        // even a closer one set through setTarget; if no crew member is that
                        // close, the existing target is kept.
                        float dist = 900;
                        foreach (Crew c in PROCESS_REGISTER.multi_cosm.crew.Values)
                        {
                            if (c.state != CrewState.dead)
                            {
                                float ndist = Vector2.Distance(c.position, offset + homeOffset);
                                if (ndist < dist)
                                {
                                    dist = ndist;
                                    target = c;
                                }
                            }
                        }
                    }
                }
            }
            if (target != null)
            {
                // The exact-type comparison tests only objects whose runtime type is Monster or
                // Crew; other ShipActor types are kept without a death check.
                if (target.GetType() == typeof(Monster))
                {
                    if ((target as Monster).dead)
                    {
                        target = null;
                    }
                }
                else if (target.GetType() == typeof(Crew))
                {
                    if ((target as Crew).state == CrewState.dead)
                    {
                        target = null;
                    }
                }
            }
            if (target != null||toggle)
            {
                stepTimer += elapsed;
                // The timer resets to 0, so each step takes at least stepDuration; with a maxStep
                // of 4 and a stepDuration of 0.05, a full opening takes at least 0.2 seconds.
                if (stepTimer > stepDuration)
                {
                    stepTimer = 0;
                    if (toggle)
                    {
                        if (step < maxStep)
                        {
                            step++;
                            setArt();
                        }
                    }
                    else if (Vector2.Distance(target.position, offset + homeOffset) < 64)
                    {
                        // Within range the door opens one step per tick. The sound at index 33
                        // plays only as the door leaves step 0, and only when cosm is
                        // PROCESS_REGISTER.currentCosm.
                        if (step < maxStep)
                        {if (step == 0)
                            {
                            if (cosm==PROCESS_REGISTER.currentCosm)
                            {
                                SCREEN_MANAGER.GameSounds[33].playInsideAt(offset);
                            }
                            }
                            step++;
                            setArt();
                        }
                    }
                    else
                    {
                        // Out of range the door closes one step per tick, playing the sound at
                        // index 34 only as it leaves the fully open frame. Once the door is closed
                        // the target is dropped, which sends later updates to the silent closing
                        // branch below.
                        if (step > 0)
                        {
                            if (step == maxStep)
                            {
                                if (cosm == PROCESS_REGISTER.currentCosm)
                                {
                                    SCREEN_MANAGER.GameSounds[34].playInsideAt(offset);
                                }
                            }
                            step--;
                            setArt();
                        }
                        else
                        {
                            target = null;
                        }
                    }

                }
            }
            else
            {
                // With no target and no toggle the door closes without sound, for example after
                // toggle is cleared or after a target died while the door was open.
                stepTimer += elapsed;
                if (stepTimer > stepDuration)
                {
                    stepTimer = 0;
                    if (step > 0)
                    {
                            step--;
                            setArt();
                    }
                 }
            }
        }

        void setArt()
        {
            // Frames are stacked vertically: step 2 with 32-pixel-high frames reads from Y 64.
            artSource.Y = step * artSource.Height;
        }

        public override void drawUnder(SpriteBatch batch)
        {
            // Codes 0 and 5 draw unrotated at offset; 1 and 6 turn by π/2, 3 and 7 by -π/2, and 2
            // and 4 by π, each pivoting on the frame centre placed at offset + homeOffset. A 64 by
            // 16 door with code 1 has a homeOffset of (8, 32), so its rotated frame fills offset
            // to offset + (16, 64).
            switch (rotation)
            {
                case 0:
                    batch.Draw(art, offset, artSource, Color.White);
                    break;
                case 1:
                            batch.Draw(art,offset+homeOffset, artSource, Color.White, (float)(Math.PI / 2), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
                case 2:
                        batch.Draw(art, offset+homeOffset, artSource, Color.White, (float)(Math.PI), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
                case 3:
                    batch.Draw(art, offset+homeOffset, artSource, Color.White, (float)(-Math.PI / 2), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
                case 4:
                    batch.Draw(art, offset+homeOffset, artSource, Color.White, (float)(Math.PI), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
                case 5:
                    batch.Draw(art, offset, artSource, Color.White);
                    break;
                case 6:
                            batch.Draw(art, offset + homeOffset, artSource, Color.White, (float)(Math.PI/2), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
                case 7:
                    batch.Draw(art, offset + homeOffset, artSource, Color.White, (float)(-Math.PI / 2), artOrigin, 1f, SpriteEffects.None, 0);
                    break;
            }

            }
    }
}
