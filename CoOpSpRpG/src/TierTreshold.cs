/*
 * Draws a named milestone marker: a framed box with centred text and a 24-pixel connector line
 * above it, the marker type GloryProgressBar creates and toggles. The constructor centres the text
 * in the region. moveRegion animates the box and the centred text together between an origin and a
 * target region. When state is on, Draw adds four corner pieces and a light overlay. Any exception
 * while drawing is caught and replaced by a fallback message.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
namespace CoOpSpRpG
{
    class TierTreshold : GuiElement
    {
        public delegate void ClickEvent();
        public ClickEvent clickEvent;
        Texture2D textureBase;
        Color baseColor;
        Color borderColor;
        SpriteFont font;
        Vector2 textSize;
        Vector2 textPosition;
        Vector2 textOrigin;
        Vector2 textTarget;
        VerticalAlignment verticalAligment;
        int textOffset;
        int threshold;


        /// <summary>
        /// The text is centred and lowered by 3 pixels: a 100×35 region at (0, 0) with 60×20 text
        /// places it at (20, 10).
        /// </summary>
        public TierTreshold(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.threshold = threshold;
            this.baseColor = color;
            this.font = font;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.baseColor = color;
            borderColor = new Color(196, 250, 255, 20);
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);

            verticalAligment = VerticalAlignment.center;

            // If measuring fails, the text size falls back to half the region plus 4 in each
            // dimension.
            try { textSize = font.MeasureString(name); }
            catch { textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4); }

            textPosition = new Vector2((int)Math.Round(region.X + (region.Width / 2) - (textSize.X / 2)),
                (int)Math.Round(region.Y + (region.Height / 2) - (textSize.Y / 2) + 3));

        }

        /// <summary>
        /// mouseOver is cleared after the move, so it stays true only from a mouseCheck until the
        /// next update.
        /// </summary>
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
            mouseOver = false;

        }
        /// <summary>
        /// This also lerps the text between the label positions centred in the origin and target
        /// regions.
        /// </summary>
        public override void moveRegion(float elapsed)
        {
            if (animateRegion)
            {
                elapsedRegion += elapsed;
                // The phase can pass 1 on the last frame; the check below then snaps everything to
                // the target.
                phaseRegion = elapsedRegion / regionMoveDuration;
                region = ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);
                // Both text endpoints use the same centring formula as the constructor with the
                // stored textSize, so the text stays centred at either end.
                textOrigin = new Vector2((int)Math.Round(originRegion.X + (originRegion.Width / 2) - (textSize.X / 2)),
                    (int)Math.Round(originRegion.Y + (originRegion.Height / 2) - (textSize.Y / 2) + 3));
                textTarget = new Vector2((int)Math.Round(targetRegion.X + (targetRegion.Width / 2) - (textSize.X / 2)),
                    (int)Math.Round(targetRegion.Y + (targetRegion.Height / 2) - (textSize.Y / 2) + 3));
                textPosition = Vector2.Lerp(textOrigin, textTarget, phaseRegion);
                // Truncated to whole pixels.
                textPosition.X = (int)textPosition.X;
                textPosition.Y = (int)textPosition.Y;
                // At or past the duration the box and text snap to the target, and elapsedRegion
                // resets for the next move.
                if (elapsedRegion >= regionMoveDuration)
                {
                    animateRegion = false;
                    region = targetRegion;
                    textPosition = textTarget;
                    elapsedRegion = 0;
                }
            }
        }
        /// <summary>
        /// Sets mouseOver on every call, true or false, from a plain intersection test.
        /// </summary>
        override public void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {

            if (region.Intersects(mousePos))
            {
                mouseOver = true;

            }
            else
            {
                mouseOver = false;
            }

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            try
            {



                if (isVisible)
                {
                    // Below full alpha only the text is drawn, with scaled alpha; the frame,
                    // connector and corners appear only at full alphaMultiplier.
                    if (alphaMultiplier < 1)
                    {
                        Color col = baseColor;
                        col.A = (byte)(col.A * alphaMultiplier);
                        spriteBatch.DrawString(font, name, textPosition, col, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        // The connector is 2 pixels wide and rises 24 pixels from the box top.
                        // Because addMilesStone places markers 24 pixels below the bar's top, the
                        // line reaches up to the bar.
                        Rectangle selectionBox = new Rectangle(region.X + region.Width / 2 - 1, region.Y - 24, 2, 24);
                        spriteBatch.Draw(SCREEN_MANAGER.white, selectionBox, borderColor);
                        spriteBatch.Draw(SCREEN_MANAGER.white, region, borderColor);
                        // The box interior is the region inset by 2, filled by stretching a 1×31
                        // slice of GameArt[143].
                        Rectangle boxMid = region.insetRectangle(2);
                        Rectangle boxMidSlice = new Rectangle(1, 3, 1, 31);

                        spriteBatch.Draw(SCREEN_MANAGER.GameArt[143], boxMid, boxMidSlice, baseColor);
                        spriteBatch.DrawString(font, name, textPosition, baseColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                        Rectangle entryTL = new Rectangle(6, 2, 8, 8);

                        // All four corners reuse the same 8×8 source. Rotations about Vector2.Zero
                        // pivot on each destination's top-left, so each destination point is
                        // offset to bring the rotated piece into place.
                        Rectangle boxTL = new Rectangle(boxMid.X + boxMid.Width - 5,
                            boxMid.Y - 3,
                            8, 8);

                        Rectangle boxBR = new Rectangle(boxMid.X - 5 + 2,
                            boxMid.Y - 3 + 8,
                            8, 8);

                        Rectangle boxTR = new Rectangle(boxMid.X + boxMid.Width + 8 - 5,
                            boxMid.Y - 2 + boxMid.Height - 3,
                            8, 8);
                        Rectangle boxBL = new Rectangle(boxMid.X - 3 + 8,
                            boxMid.Y + boxMid.Height + 3,
                            8, 8);

                        // GloryProgressBar.update sets state once the milestone value is reached.
                        if (state)
                        {
                            spriteBatch.Draw(SCREEN_MANAGER.GameArt[143], boxTL, entryTL, baseColor);

                            spriteBatch.Draw(SCREEN_MANAGER.GameArt[143],
                                destinationRectangle: new Rectangle(boxBR.X, boxBR.Y, 8, 8),
                                sourceRectangle: entryTL, color: baseColor, rotation: -(float)Math.PI / 2, origin: Vector2.Zero, effects: SpriteEffects.None, layerDepth: 1);
                            spriteBatch.Draw(SCREEN_MANAGER.GameArt[143],
                                destinationRectangle: new Rectangle(boxTR.X, boxTR.Y, 8, 8),
                                sourceRectangle: entryTL, color: baseColor, rotation: (float)Math.PI / 2, origin: Vector2.Zero, effects: SpriteEffects.None, layerDepth: 1);
                            spriteBatch.Draw(SCREEN_MANAGER.GameArt[143],
                                destinationRectangle: new Rectangle(boxBL.X, boxBL.Y, 8, 8),
                                sourceRectangle: entryTL, color: baseColor, rotation: -(float)Math.PI, origin: Vector2.Zero, effects: SpriteEffects.None, layerDepth: 1);
                            // Adds a 35% tint of baseColor over the interior when the milestone is
                            // reached.
                            spriteBatch.Draw(SCREEN_MANAGER.white, boxMid, boxMidSlice, baseColor * 0.35f);

                        }
                    }
                }
            }
            catch
            {
                // Any exception during drawing falls back to white text at the last text position;
                // if that also throws, nothing is drawn.
                try { spriteBatch.DrawString(font, "Something went wrong", textPosition, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f); }
                catch { }
            }
        }
    }
}
