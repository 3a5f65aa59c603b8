/*
 * Plays a looping frame animation on a ship module and draws it in one or more sprite layers at a
 * quarter-turn orientation. update advances a frame timer only while the owning module is absent
 * or functioning, wraps the frame number with an optional pause, and has setArt move the source
 * rectangle to the new frame. The three draw methods share the same placement maths, and each
 * draws only when its own layer flag is set and the animation is running or drawWhenStopped is
 * set. The constructor derives the centre offsets from the first frame's size and leaves art,
 * stepDuration and maxStep for the caller to assign.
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
    public class GenericIdleModAnim : ModuleAnimation
    {
        
        /// <summary>
        /// Seconds each frame is shown; stepTimer accumulates elapsed time against this value.
        /// </summary>
        public float stepDuration;
        float stepTimer;
        /// <summary>
        /// Highest frame index, inclusive: frames 0 through maxStep are shown, so a maxStep of 3
        /// gives four frames.
        /// </summary>
        public int maxStep;
        public int step;

        public Rectangle artSource;
        public Texture2D art;

        /// <summary>
        /// homeOffset is where the sprite centre lands relative to offset once rotated; artOrigin
        /// is the unrotated frame centre used as the rotation pivot.
        /// </summary>
        Vector2 homeOffset;
        Vector2 artOrigin;
        /// <summary>
        /// Extra placement shift from the constructor, added in every draw case.
        /// </summary>
        Vector2 specialOffset;

        /// <summary>
        /// When null, the animation runs unconditionally; otherwise it runs only while this module
        /// reports functioning.
        /// </summary>
        public Module mod;

        public bool drawWhenStopped;
        public bool drawit;

        /// <summary>
        /// Layer selectors: each draw method checks its own flag, so setting more than one draws
        /// the same frame in several layers.
        /// </summary>
        public bool wayUnder;
        public bool under;
        public bool additive;

        /// <summary>
        /// Extra pause in seconds after the last frame before the loop restarts.
        /// </summary>
        public float interloopDelay;

        /// <summary>
        /// Added, in radians, to the quarter-turn angle in every draw case.
        /// </summary>
        float rotationOffset;

        /// <summary>
        /// When animColumns is above zero, frames come from a grid through
        /// SCREEN_MANAGER.getSheetAnimSource; otherwise they run down a single vertical strip.
        /// </summary>
        public int animColumns;
        public int animHeight;
        public int animWidth;

        public GenericIdleModAnim(byte r, Rectangle source,Rectangle bounding,Vector2 addtnlOffset,float addtnlRot)
        {
            rotationOffset = addtnlRot;
            artSource = source;
            rotation = r;
            // This is half the first frame's size; for example, a 64 by 32 source gives (32, 16).
            // For rotations 1 and 3 the swap below turns it into (16, 32), so the centre matches
            // the sideways 32 by 64 footprint.
            homeOffset = new Vector2(source.Width / 2f, source.Height / 2f);
            artOrigin = homeOffset;
            if (rotation == 1 || rotation == 3)
            {
                float a = homeOffset.X;
                homeOffset.X = homeOffset.Y;
                homeOffset.Y = a;
            }
            specialOffset = addtnlOffset;
        }

        public override void update(float elapsed)
        {
        // When the timer resets to 0, any time past stepDuration is dropped, so each frame lasts
        // at least stepDuration plus up to one update's elapsed time.
        if(mod==null||mod.functioning){
            stepTimer += elapsed;
            if (stepTimer >= stepDuration)
            {
                stepTimer = 0;
                step++;
                if (step > maxStep)
                {
                    step = 0;
                    // Subtracting interloopDelay from the just-zeroed timer makes it negative.
                    // With a stepDuration of 0.1 and an interloopDelay of 0.5, frame 0 holds for
                    // 0.6 seconds.
                    if (interloopDelay != 0)
                    {
                        stepTimer -= interloopDelay;
                    }
                }
                // The art changes only when the step changes, so the constructor's source
                // rectangle is shown until the first step.
                setArt();
            }
            // drawit is set while the module works and cleared once it stops.
            drawit = true;
        }
        else
        {
            // While stopped, the timer and step are frozen, so the animation resumes from the same
            // frame.
            drawit = false;
        }
        }

        void setArt()
        {
            if (animColumns > 0)
            {
                artSource = SCREEN_MANAGER.getSheetAnimSource(step, animColumns, animHeight, animWidth);
            }
            else
            {
                // For a vertical strip only Y moves: step 3 of 32-pixel-high frames gives Y 96,
                // and X keeps its constructor value.
                artSource.Y = step * artSource.Height;
            }
        }

        /// <summary>
        /// Draws in the lowest layer; a rotation value outside 0 to 3 matches no case, and nothing
        /// is drawn.
        /// </summary>
        public override void drawWayUnder(SpriteBatch batch)
        {
            if (wayUnder)
            {
                if (drawit || drawWhenStopped)
                {
                    switch (rotation)
                    {
                        // Case 0 omits homeOffset while pivoting on artOrigin: ANIMBAG's rotation 0
                        // offsets (the box centre for anims 11 and 20) already place the centre.
                        case 0:
                            batch.Draw(art, offset + specialOffset, artSource, Color.White, rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        // The rotated cases pivot on the frame centre placed at offset +
                        // homeOffset + specialOffset, so the quarter turn keeps the sprite centred
                        // on its footprint.
                        case 1:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 2:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(Math.PI) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 3:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(-Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same placement as drawWayUnder, gated by under instead of wayUnder.
        /// </summary>
        public override void drawUnder(SpriteBatch batch)
        {
            if (under)
            {
                if (drawit || drawWhenStopped)
                {
                    switch (rotation)
                    {
                        case 0:
                            batch.Draw(art, offset + specialOffset, artSource, Color.White, rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 1:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 2:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(Math.PI) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 3:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(-Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same placement again, gated by additive; the blend state is whatever the caller's batch
        /// was begun with.
        /// </summary>
        public override void drawUnderAdd(SpriteBatch batch)
        {
            if (additive)
            {
                if (drawit || drawWhenStopped)
                {
                    switch (rotation)
                    {
                        case 0:
                            batch.Draw(art, offset + specialOffset, artSource, Color.White, rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 1:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 2:
                            batch.Draw(art, offset + homeOffset + specialOffset, artSource, Color.White, (float)(Math.PI) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                        case 3:
                            batch.Draw(art, offset + homeOffset+specialOffset, artSource, Color.White, (float)(-Math.PI / 2) + rotationOffset, artOrigin, 1, SpriteEffects.None, 0);
                            break;
                    }
                }
            }
        }
    }
}
