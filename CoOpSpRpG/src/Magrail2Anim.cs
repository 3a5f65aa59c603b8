/*
 * Animates a rail station module: a train slides along one axis to a stop, its doors open while
 * the module keeps being tripped, they close when tripping ends, and the train then leaves and
 * loops back to its start. update moves trainXPos and steps the shared door sheet. drawOver and
 * drawUnderAdd read that same position, sheet frame and door offsets to place sprites for one of
 * eight rotation codes, where 0/4, 1/7, 2/5 and 3/6 draw alike. drawOver clips its sprites with a
 * scissor rectangle and turns clipping off again at its end. drawUnderAdd draws a second,
 * unclipped door layer at the door positions drawOver last stored.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Train position is a single scalar along the track: the train enters at 400, halts at 110 and
    /// is recycled once it passes -400.
    /// </summary>
    public class Magrail2Anim : TrippedModuleAnim
    {
        Vector2 dest;
        Rectangle bounding;
        float timer;
        byte rotation;
        /// <summary>
        /// Offset of the train along its track; each draw case turns it into an X or Y screen
        /// offset, with the sign flipped for rotations that run the other way.
        /// </summary>
        float trainXPos;
        /// <summary>
        /// Door offsets from corner; rotations 0 and 4 keep these constructor values, and every
        /// other rotation overwrites them inside drawOver.
        /// </summary>
        Vector2 door1pos;
        Vector2 door2pos;
        Vector2 corner;
        Boolean waiting;
        /// <summary>
        /// Set once the approach begins, so the train keeps coming in even on frames where running
        /// is false.
        /// </summary>
        Boolean outofStation;
        /// <summary>
        /// True from the moment the door frames rewind to 0 until the train passes trainEndPos;
        /// while set, the stop logic is skipped.
        /// </summary>
        Boolean departed;
        Boolean doorsOpening;

        float trainStopPos = 110;
        float trainEndPos = -400;
        float trainStartPos = 400;
        /// <summary>
        /// Recomputed at the top of every update before it is read, so this starting value never
        /// drives movement.
        /// </summary>
        float trainSpeed = -120;

        public Magrail2Anim(byte rotation, Rectangle bounding)
            : base(bounding)
        {
            // The train starts parked at trainStartPos and stays there until an update sees
            // running set.
            trainXPos = trainStartPos;
            sheet = new SheetAnimation(30, 59, 3, 0, (1f / 30f), 12, false);
            dest = new Vector2(bounding.X + 122, bounding.Y + 115);
            endRunningFrame = 47;
            this.bounding = bounding;
            this.rotation = rotation;
            corner = new Vector2(bounding.X, bounding.Y);

            door1pos = new Vector2(162, 52);
            door2pos = new Vector2(274, 52);
        }

        public override void update(float elapsed)
        {
            timer += elapsed;

            // Speed eases with distance from the stop: the gap is divided by 80, clamped to 0..1,
            // raised to 1.1 and scaled by 200. At x=400 the gap of 290 clamps to 1, giving 200; at
            // x=150 the gap of 40 gives 0.5^1.1 ≈ 0.467, about 93; at x=115 it gives about 9.5.
            float distanceFromStop = Math.Abs(trainXPos - trainStopPos);

            distanceFromStop = distanceFromStop / 80;
            distanceFromStop = MathHelper.Clamp(distanceFromStop, 0f, 1f);
            distanceFromStop = (float)Math.Pow(distanceFromStop, 1.1f);

            trainSpeed = distanceFromStop * 200;

            // Without this floor the speed would reach 0 at the stop itself, so a train standing
            // at 110 could never pull away; with it, x=115 moves at 38 instead of 9.5.
            trainSpeed = Math.Max(trainSpeed, 38);

            // Negated because the train always runs toward smaller trainXPos, from 400 through 110
            // down to -400.
            trainSpeed *= -1;


            // Approach phase: a step is taken only if it would not carry the train past the stop.
            // A parked train waits until running is true, and outofStation then keeps it moving on
            // later frames.
            if (trainXPos + (trainSpeed * elapsed) >= trainStopPos)
            {
                if (running || outofStation)
                {
                    outofStation = true;
                    trainXPos += trainSpeed * elapsed;
                }
            }
            else if (!departed)
            {
                // A step that would overshoot snaps to the stop instead, so the train halts at
                // exactly 110. On each later frame the next step overshoots again, which keeps
                // this branch active while the train is stopped.
                trainXPos = trainStopPos;
                // While tripped, the door sheet plays forward; once tripping stops it plays
                // backward, and reaching frame 0 marks the doors closed and starts the departure.
                if (running)
                    sheet.update(elapsed);
                if (!running)
                {
                    sheet.updateSmart(-elapsed);

                    if (sheet.index == 0)
                        departed = true;
                }
            }

            if (departed)
            {
                // Departure ignores running, so once the doors have closed the train always
                // leaves, speeding up toward 200 as the gap from the stop grows past 80.
                trainXPos += trainSpeed * elapsed;

                if (trainXPos < trainEndPos)
                {
                    // Wraps to the start and clears both flags and the frame, so the next approach
                    // again waits for running.
                    trainXPos = trainStartPos;

                    outofStation = false;
                    departed = false;
                    sheet.index = 0;
                }
            }

            // running is cleared after every update, so it counts only on frames where it is set
            // again before update runs. A single tripped frame is enough to start the approach,
            // but at the stop the doors close as soon as it is no longer renewed.
            running = false;
        }

        public override void drawOver(SpriteBatch batch)
        {
            // Clip area is the module bounds shrunk by 20 on every side; a 500x300 bounding at
            // (0,0) gives (20,20,460,260) before it is transformed.
            Rectangle testrect = new Rectangle(bounding.X + 20, bounding.Y + 20, bounding.Width - 40, bounding.Height - 40);

            // The projection is rebuilt on every draw from the current viewport aspect ratio and
            // combined with the static ShipNavigationRev3.view, so the scissor rectangle comes
            // from the view matrix as it stands at this call.
            float aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 40000);
            Matrix pv = Matrix.Multiply(ShipNavigationRev3.view, projection);

            testrect = ToolBox.TransformRectangle(testrect, pv, SCREEN_MANAGER.Device.Viewport);

            // Scissor testing is switched on here and off at the end of the method; a rotation
            // code outside 0-7 still toggles it but draws nothing.
            batch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestTrue;
            SCREEN_MANAGER.Device.ScissorRectangle = testrect;

            switch (rotation)
            {
                case (byte)0:

                    // Frame 0 is the closed-door state, so the front door layer is drawn only once
                    // the sheet has moved off it.
                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], door1pos + corner + new Vector2(0, 32), sheet.source, Color.White);

                        //draw right door
                        
                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], door2pos + corner + new Vector2(0, 32), sheet.source, Color.White);
                    }

                    //draw train

                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X + (int)trainXPos, bounding.Y + 94, 405, 85), new Rectangle(0, 0, 405, 85), Color.White);
                    // The train is placed at bounding.X + trainXPos, so at the stop its left edge
                    // sits 110 right of the module corner; the hull art is drawn after it at a
                    // fixed place.
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle(bounding.X + 14, bounding.Y + 84, 468, 103), new Rectangle(0, 0, 468, 103), Color.White);

                    break;

                case (byte)1:

                    // Rotations other than 0 and 4 store their door offsets here, during drawing,
                    // and drawUnderAdd reads the same fields.
                    door1pos = new Vector2(109, 162);
                    door2pos = new Vector2(109, 274);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    }
                    
                    //draw train
                    Vector2 center = new Vector2(bounding.X + bounding.Width / 2 - 91, bounding.Y + bounding.Height / 2);
                    // Quarter-turn case: the destination Y is bounding.Y + trainXPos + 234, so the
                    // train moves up the screen as trainXPos falls, sitting at bounding.Y + 344
                    // while stopped.
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X - 4, (int)(bounding.Y + trainXPos + 234), 405, 85), new Rectangle(0, 0, 405, 85), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);

                    break;

                case (byte)2:

                    door1pos = new Vector2(222, 110);
                    door2pos = new Vector2(334, 110);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);
                    }

                    //draw train

                    center = new Vector2(bounding.X + bounding.Width / 2, bounding.Y + bounding.Height / 2 - 91);
                    // Half-turn case: X is bounding.X + 260 - trainXPos, so the train moves right
                    // as trainXPos falls, sitting at bounding.X + 150 while stopped.
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X - (int)trainXPos + 260, bounding.Y - 5, 405, 85), new Rectangle(0, 0, 405, 85), Color.White, MathHelper.Pi, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.Pi, new Vector2(234, 103), SpriteEffects.None, 1);

                    break;
                case (byte)3:

                    door1pos = new Vector2(84, 222);
                    door2pos = new Vector2(84, 334);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door


                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    }

                    //draw train

                    center = new Vector2(bounding.X + bounding.Width / 2 - 12, bounding.Y + bounding.Height / 2);
                    // Negative quarter-turn case: Y is bounding.Y + 262 - trainXPos, so the train
                    // moves down as trainXPos falls, sitting at bounding.Y + 152 while stopped.
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X + 198, bounding.Y + 62 - (int)trainXPos + 200, 405, 85), new Rectangle(0, 0, 405, 85), Color.White, -MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);

                    break;

                // Draws exactly as case 0 and likewise keeps the constructor door offsets.
                case (byte)4:
                    
                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], door1pos + corner + new Vector2(0, 32), sheet.source, Color.White);

                        //draw right door


                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], door2pos + corner + new Vector2(0, 32), sheet.source, Color.White);
                    }


                    //draw train
                    
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X + (int)trainXPos, bounding.Y + 94, 405, 85), new Rectangle(0, 0, 405, 85), Color.White);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle(bounding.X + 14, bounding.Y + 84, 468, 103), new Rectangle(0, 0, 468, 103), Color.White);

                    break;
                // Draws exactly as case 2.
                case (byte)5:

                    door1pos = new Vector2(222, 110);
                    door2pos = new Vector2(334, 110);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);
                    }

                    //draw train

                    center = new Vector2(bounding.X + bounding.Width / 2, bounding.Y + bounding.Height / 2 - 91);
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X - (int)trainXPos + 260, bounding.Y - 5, 405, 85), new Rectangle(0, 0, 405, 85), Color.White, MathHelper.Pi, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.Pi, new Vector2(234, 103), SpriteEffects.None, 1);

                    break;

                // Draws exactly as case 3.
                case (byte)6:

                    door1pos = new Vector2(84, 222);
                    door2pos = new Vector2(84, 334);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    }

                    //draw train

                    center = new Vector2(bounding.X + bounding.Width / 2 - 12, bounding.Y + bounding.Height / 2);
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X + 198, bounding.Y + 62 - (int)trainXPos + 200, 405, 85), new Rectangle(0, 0, 405, 85), Color.White, -MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);

                    break;
                // Draws exactly as case 1.
                case (byte)7:

                    door1pos = new Vector2(109, 162);
                    door2pos = new Vector2(109, 274);

                    if (sheet.index != 0)
                    {
                        //draw left door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                        //draw right door

                        batch.Draw(SCREEN_MANAGER.AnimSheets[47], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    }

                    //draw train

                    center = new Vector2(bounding.X + bounding.Width / 2 - 91, bounding.Y + bounding.Height / 2);
                    batch.Draw(SCREEN_MANAGER.GameArt[199], new Rectangle(bounding.X - 4, (int)(bounding.Y + trainXPos + 234), 405, 85), new Rectangle(0, 0, 405, 85), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.GameArt[201], new Rectangle((int)center.X, (int)center.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, MathHelper.PiOver2, new Vector2(234, 103), SpriteEffects.None, 1);


                    break;
            }

            // Switches scissor testing back off for whatever is drawn after this module.
            batch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestFalse;

        }

        /// <summary>
        /// Draws the second door layer from AnimSheets[48] with the same sheet frame and rotation
        /// as drawOver, but on every frame including frame 0 and with no scissor clipping.
        /// </summary>
        public override void drawUnderAdd(SpriteBatch batch)
        {
            switch (rotation)
            {
                case (byte)0:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], door1pos + corner + new Vector2(0, 32), sheet.source, Color.White);

                    //draw right door


                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], door2pos + corner + new Vector2(0, 32), sheet.source, Color.White);
                    break;

                // Door offsets here are whatever drawOver last stored for this rotation; before
                // the first drawOver call they still hold the constructor values used by rotations
                // 0 and 4.
                case (byte)1:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door


                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    break;

                case (byte)2:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                    break;
                case (byte)3:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    break;

                // Same placement as case 0, with the unrotated (0, 32) offset below the door
                // positions.
                case (byte)4:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], door1pos + corner + new Vector2(0, 32), sheet.source, Color.White);

                    //draw right door


                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], door2pos + corner + new Vector2(0, 32), sheet.source, Color.White);
                    break;
                case (byte)5:

                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.Pi, Vector2.Zero, SpriteEffects.None, 1);

                    break;

                case (byte)6:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    break;
                case (byte)7:
                    //draw left door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);

                    //draw right door

                    batch.Draw(SCREEN_MANAGER.AnimSheets[48], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, MathHelper.PiOver2, Vector2.Zero, SpriteEffects.None, 1);
                    break;
            }
        }
    }
}
