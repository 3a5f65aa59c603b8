/*
 * Animates a train that pulls into a station module, opens its doors while the module is tripped,
 * closes them and leaves, drawn in one of eight orientations. update moves trainXPos from +400
 * toward 110, easing its speed near the stop. It plays the door sheet forward while running is set
 * and backward once it is not. When the doors are back at frame 0 the train leaves, wraps to +400
 * past -400, and waits for the next trip. drawOver clips to the module's screen area, draws doors,
 * train and door frame for the current rotation, and sets the door offsets that drawUnderAdd
 * reads, so drawOver should run first.
 */
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System;

namespace CoOpSpRpG
{
    /// <summary>
    /// update does not call the base update, so the door sheet follows the train's arrival and
    /// departure instead of the base class's frame ranges.
    /// </summary>
    public class Magrail1Anim : TrippedModuleAnim
    {
        Vector2 dest;
        Rectangle bounding;
        float timer;
        byte rotation;
        /// <summary>
        /// Offset of the train along its track, in module pixels before rotation; it only ever
        /// decreases until the wrap back to trainStartPos.
        /// </summary>
        float trainXPos;
        /// <summary>
        /// Track positions: the train enters at +400, halts at 110 where its doors line up, and
        /// wraps back to +400 once it is below -400.
        /// </summary>
        float trainStopPos = 110;
        float trainEndPos = -400;
        float trainStartPos = +400;
        /// <summary>
        /// Recomputed at the start of every update from the distance to trainStopPos, so this
        /// initial value is replaced before it is used.
        /// </summary>
        float trainSpeed = -120;
        /// <summary>
        /// Door sprite offsets from corner. drawOver overwrites them for rotations 1, 2, 3, 5, 6
        /// and 7, and drawUnderAdd uses whatever was last written.
        /// </summary>
        Vector2 door1pos;
        Vector2 door2pos;
        Vector2 corner;
        bool waiting;
        /// <summary>
        /// Set once the approach starts, so the train keeps coming in later frames even after
        /// running stops being set.
        /// </summary>
        bool outofStation;
        /// <summary>
        /// True from the moment the door sheet returns to frame 0 at the stop until the train
        /// passes trainEndPos and the cycle resets.
        /// </summary>
        bool departed;
        bool doorsOpening;

        public Magrail1Anim(byte rotation, Rectangle bounding) : base(bounding)
        {
            // The train starts parked at trainStartPos and does not move until running is first
            // set.
            trainXPos = trainStartPos;
            sheet = new SheetAnimation(30, 59, 3, 0, 0.033333335F, 12, false);
            dest = new Vector2(bounding.X + 122, bounding.Y + 115);
            endRunningFrame = 47;
            this.bounding = bounding;
            this.rotation = rotation;
            // Top-left of the module in world pixels; door sprites are placed relative to it, the
            // train relative to bounding.
            corner = new Vector2(bounding.X, bounding.Y);
            door1pos = new Vector2(162, 52);
            door2pos = new Vector2(274, 52);
        }

        /// <summary>
        /// Advances one frame. The call ends by clearing running, so the owner must set it again
        /// before every update while the module stays tripped; one missed frame counts as not
        /// running.
        /// </summary>
        public override void update(float elapsed)
        {
            timer += elapsed;
            // Speed eases with distance to the stop: the full 200 from 80 out, slower closer in,
            // and never below 38. Example: at 150 the distance is 40, 40/80 = 0.5, 0.5^1.1 ≈
            // 0.467, so the speed is about 93. At the stop the distance is 0, and the floor of 38
            // is what starts a departing train moving.
            float m = Math.Abs(trainXPos - trainStopPos);
            m /= 80;
            m = MathHelper.Clamp(m, 0, 1);
            m = (float)Math.Pow(m, 1.1);
            trainSpeed = m * 200;
            trainSpeed = Math.Max(trainSpeed, 38);
            // Negated because the train always moves toward lower positions.
            trainSpeed *= -1;
            // This step still leaves the train short of the stop. A train parked at trainStartPos
            // moves only when running is set; after that, outofStation keeps it moving without
            // running.
            if ((trainXPos + trainSpeed * elapsed) >= trainStopPos)
            {
                if (running || outofStation)
                {
                    outofStation = true;
                    trainXPos = trainXPos + trainSpeed * elapsed;
                }
            }
            else if (!departed)
            {
                // The step would pass the stop, so the train is pinned exactly at trainStopPos
                // while the door sheet plays.
                trainXPos = trainStopPos;
                if (running)
                {
                    sheet.update(elapsed);
                }
                // Once running is off, the sheet is given negative time, and the train departs
                // when its index reads 0. If running was already off on arrival, the index is
                // still 0 and the train leaves at once without its door frames playing.
                if (!running)
                {
                    sheet.updateSmart(-elapsed);
                    if (sheet.index == 0)
                    {
                        departed = true;
                    }
                }
            }
            // A departing train moves every frame whether or not running is set. Its first step
            // from 110 uses the 38 floor, and it speeds up as it gets farther from the stop.
            if (departed)
            {
                trainXPos = trainXPos + trainSpeed * elapsed;
                // Past trainEndPos the cycle resets: the train goes back to trainStartPos, both
                // flags are cleared and the sheet returns to frame 0, so the next approach again
                // waits for running.
                if (trainXPos < trainEndPos)
                {
                    trainXPos = trainStartPos;
                    outofStation = false;
                    departed = false;
                    sheet.index = 0;
                }
            }
            running = false;
        }

        public override void drawOver(SpriteBatch batch)
        {
            // Inset by 20 on every side, so the parts of the train outside this inner area, for
            // example while it enters from +400 or leaves past -400, are clipped away.
            Rectangle doorsBounds = new Rectangle(bounding.X + 20, bounding.Y + 20, bounding.Width - 40, bounding.Height - 40);
            // Combines ShipNavigationRev3.view with a 45 degree perspective at the viewport's
            // aspect ratio, so TransformRectangle can map the world-space rectangle to the screen
            // pixels the scissor rectangle needs.
            float p = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
            Matrix realProj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, p, 1f, 40000f);
            Matrix WVP = Matrix.Multiply(ShipNavigationRev3.view, realProj);
            doorsBounds = ToolBox.TransformRectangle(doorsBounds, WVP, SCREEN_MANAGER.Device.Viewport);

            // Clipping holds from here until the state is switched back at the end of the method.
            batch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestTrue;
            SCREEN_MANAGER.Device.ScissorRectangle = doorsBounds;


            // Rotations 0 and 4 draw the same, unrotated, using the constructor door offsets.
            // Example: with the train stopped at 110, its art begins at bounding.X + 110,
            // bounding.Y + 62.
            if (rotation == 0)
            {
                // At frame 0 no door sprite is drawn from this sheet.
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], door1pos + corner, sheet.source, Color.White);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], door2pos + corner, sheet.source, Color.White);
                }
                Rectangle drawArea = new Rectangle(bounding.X + (int)trainXPos, bounding.Y + 62, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle(bounding.X + 14, bounding.Y + 52, 468, 103), new Rectangle(0, 0, 468, 103), Color.White);
            }
            // Rotations 1 and 7 draw the same, turned a quarter clockwise, with the train moving
            // along Y, so a larger trainXPos places it lower.
            if (rotation == 1)
            {
                door1pos = new Vector2(109, 162);
                door2pos = new Vector2(109, 274);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X - 4, bounding.Y + (int)trainXPos + 234, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2) - 76, bounding.Y + (bounding.Height / 2));
                // At the stop, drawArea's Y is bounding.Y + 110 + 234 = bounding.Y + 344. The
                // origin (234, 103) is in source pixels; that texel is placed at drawArea's
                // top-left, and the art turns about it.
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
            }
            // Rotations 2 and 5 draw the same, turned a half circle, with the track mirrored: the
            // train's X is bounding.X + 260 - trainXPos, which is bounding.X + 150 at the stop.
            if (rotation == 2)
            {
                door1pos = new Vector2(222, 110);
                door2pos = new Vector2(334, 110);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X - (int)trainXPos + 260, bounding.Y - 5, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2), bounding.Y + (bounding.Height / 2) - 76);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, (float)Math.PI, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI, new Vector2(234, 103), SpriteEffects.None, 1);
            }
            // Rotations 3 and 6 draw the same, with the train turned a quarter counter-clockwise
            // and its Y at bounding.Y + 262 - trainXPos, which is bounding.Y + 152 at the stop.
            if (rotation == 3)
            {
                door1pos = new Vector2(50, 222);
                door2pos = new Vector2(50, 334);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X + 164, bounding.Y + 62 - (int)trainXPos + 200, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2) - 29, bounding.Y + (bounding.Height / 2));
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, -(float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
            }
            // Duplicates rotation 0; a change to either branch has to be copied to the other.
            if (rotation == 4)
            {
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], door1pos + corner, sheet.source, Color.White);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], door2pos + corner, sheet.source, Color.White);
                }
                Rectangle drawArea = new Rectangle(bounding.X + (int)trainXPos, bounding.Y + 62, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle(bounding.X + 14, bounding.Y + 52, 468, 103), new Rectangle(0, 0, 468, 103), Color.White);
            }
            // Duplicates rotation 2, including the door offsets it writes for drawUnderAdd; keep
            // the two in step.
            if (rotation == 5)
            {
                door1pos = new Vector2(222, 110);
                door2pos = new Vector2(334, 110);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X - (int)trainXPos + 260, bounding.Y - 5, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2), bounding.Y + (bounding.Height / 2) - 76);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, (float)Math.PI, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI, new Vector2(234, 103), SpriteEffects.None, 1);
            }
            // Duplicates rotation 3, including the door offsets it writes for drawUnderAdd; keep
            // the two in step.
            if (rotation == 6)
            {
                door1pos = new Vector2(50, 222);
                door2pos = new Vector2(50, 334);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X + 164, bounding.Y + 62 - (int)trainXPos + 200, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2) - 29, bounding.Y + (bounding.Height / 2));
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, -(float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
            }
            // Duplicates rotation 1, including the door offsets it writes for drawUnderAdd; keep
            // the two in step.
            if (rotation == 7)
            {
                door1pos = new Vector2(109, 162);
                door2pos = new Vector2(109, 274);
                if (sheet.index != 0)
                {
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                    batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                }
                Rectangle drawArea = new Rectangle(bounding.X - 4, bounding.Y + (int)trainXPos + 234, 405, 85);
                Rectangle from = new Rectangle(0, 0, 405, 85);
                Rectangle drawArea2 = drawArea;
                Rectangle from2 = from;
                Vector2 renderOff = new Vector2(bounding.X + (bounding.Width / 2) - 76, bounding.Y + (bounding.Height / 2));
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.CornflowerMaglevMk2Open], drawArea2, from2, Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.GameArt[(int)BTArt.Maglev1Door], new Rectangle((int)renderOff.X, (int)renderOff.Y, 468, 103), new Rectangle(0, 0, 468, 103), Color.White, (float)Math.PI / 2, new Vector2(234, 103), SpriteEffects.None, 1);
            }

            // Turns clipping off again for the draws that follow. This runs for every rotation
            // value, including values outside 0 to 7, which draw nothing.
            batch.GraphicsDevice.RasterizerState = SCREEN_MANAGER.scissorTestFalse;
        }

        /// <summary>
        /// Draws the Maglev1AddDrawOver sheet at the same frame, positions and angles as the door
        /// sprites in drawOver, but without the frame-0 check and without scissoring. It uses
        /// door1pos and door2pos as drawOver last set them, so before the first drawOver, rotations
        /// other than 0 and 4 use the constructor offsets.
        /// </summary>
        public override void drawUnderAdd(SpriteBatch batch)
        {
            if (rotation == 0)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], door1pos + corner, sheet.source, Color.White);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], door2pos + corner, sheet.source, Color.White);
            }
            // Each branch matches the door draw for the same rotation in drawOver; a change to an
            // angle or size there must be repeated here.
            if (rotation == 1)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
            if (rotation == 2)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
            if (rotation == 3)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
            if (rotation == 4)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], door1pos + corner, sheet.source, Color.White);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], door2pos + corner, sheet.source, Color.White);
            }
            if (rotation == 5)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
            if (rotation == 6)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30), sheet.source, Color.White, -(float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
            if (rotation == 7)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door1pos.X + corner.X), (int)(door1pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
                batch.Draw(SCREEN_MANAGER.AnimSheets[(int)BTAnimations.Maglev1AddDrawOver], new Rectangle((int)(door2pos.X + corner.X), (int)(door2pos.Y + corner.Y), 59, 30),
                        sheet.source, Color.White, (float)Math.PI / 2, Vector2.Zero,
                        SpriteEffects.None, 1);
            }
        }
    }
}
