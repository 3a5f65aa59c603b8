/*
 * A text block that wraps its text to its width, fades each wrapped line in over time and can
 * glide to a new position. The constructor measures the initial text, places it by vertical
 * alignment and wraps it; SetText rewraps and restarts the fade. update advances the fade clock
 * and any move started by reposition. Draw computes each line's alpha from that clock and the
 * line's timer.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    class TextBox : GuiElement
    {
        //events
        public ClickEvent clickEvent;

        //assets
        Texture2D textureBase;
        Color baseColor;
        SpriteFont font;

        //text
        Vector2 textSize;
        Vector2 textPosition;
        Vector2 textOrigin;
        Vector2 textTarget;
        DynamicText wrapedText;
        VerticalAlignment verticalAligment;
        int textOffset;
        string[] lineArray;
        float[] phaseArray;
        float animationPhase;
        float lineDuration;
        float innerBorder;

        //delegate
        public delegate void ClickEvent();

        public TextBox(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color, VerticalAlignment verticalAligment, int textOffset, float lineTimer, float innerBorder, float lineDuration)
        {
            // Stored as a rate, the reciprocal of the fade time: 0.5 seconds becomes 2, so the
            // clamp in Draw reaches 1 after 0.5 seconds.
            this.lineDuration = 1.0F / lineDuration;
            this.name = name;
            this.width = width;
            this.height = height;
            this.baseColor = color;
            this.font = font;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.baseColor = color;
            this.posX = posX;
            this.posY = posY;
            this.innerBorder = innerBorder; // horizontal inner border size
            this.region = new Rectangle(posX, posY, width, height);
            float spaceWidth = font.LineSpacing;
            try
            {
                // textSize only drives vertical alignment and comes from the initial text; if
                // measuring throws, a fallback from the region size is used, and SetText does not
                // remeasure.
                textSize = font.MeasureString(name);
            }
            catch
            {
                textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);

            }

            this.textOffset = textOffset;
            this.verticalAligment = verticalAligment;
            switch (verticalAligment)
            {
                case VerticalAlignment.top:
                    textPosition = new Vector2(region.X, (int)Math.Round((float)region.Y) + (float)textOffset);
                    break;
                case VerticalAlignment.center:
                    // Center example: Y 100, height 50, text height 20 and offset 2 give round(100
                    // + 25 - 10) + 2 = 117; the height is halved with integer division.
                    textPosition = new Vector2(region.X, (int)Math.Round(region.Y + region.Height / 2 - textSize.Y / 2) + (float)textOffset);
                    break;
                case VerticalAlignment.bottom:
                    textPosition = new Vector2(region.X, (int)Math.Round(region.Y + region.Height - textSize.Y) - (float)textOffset);
                    break;
                default: break;
            }
            // Passes the raw fade time, while SetText inverts the stored rate back, so both calls
            // hand the wrapper the same value.
            this.wrapedText = ToolBox.WrapDynamicText(font, name, region.Width, innerBorder, lineDuration);

        }
        public void SetText(string input)
        {
            wrapedText = ToolBox.WrapDynamicText(font, input, region.Width, innerBorder, 1.0F / lineDuration);
            // Resetting the clock restarts the per-line fade for the new text.
            animationPhase = 0;
        }
        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            // The text starts from its current, possibly mid-move, position and aims at the same
            // alignment rule applied to the new region.
            textOrigin = textPosition;
            switch (verticalAligment)
            {
                case VerticalAlignment.top:
                    textTarget = new Vector2(targetRegion.X, targetRegion.Y + (float)textOffset);
                    break;
                case VerticalAlignment.center:
                    textTarget = new Vector2(targetRegion.X, (int)Math.Round(targetRegion.Y + targetRegion.Height / 2 - textSize.Y / 2) + (float)textOffset);
                    break;
                case VerticalAlignment.bottom:
                    textTarget = new Vector2(targetRegion.X, (int)Math.Round(targetRegion.Y + targetRegion.Height - textSize.Y) - (float)textOffset);
                    break;
                default: break;
            }
            elapsedRegion = 0;
            animateRegion = true;
        }
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            animationPhase += elapsed;
            moveRegion(elapsed);
            // TextBox takes no input; hover is cleared every frame, after mouseCheck may have set
            // it.
            mouseOver = false;
        }
        public override void moveRegion(float elapsed)
        {
            if (animateRegion)
            {
                elapsedRegion += elapsed;
                // The phase runs from 0 to 1 over regionMoveDuration; it can pass 1 on the last
                // step, but the snap below then replaces the overshoot.
                phaseRegion = elapsedRegion / regionMoveDuration;
                region = ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);
                textPosition = Vector2.Lerp(textOrigin, textTarget, phaseRegion);
                textPosition.X = (float)Math.Truncate(textPosition.X);
                textPosition.Y = (float)Math.Truncate(textPosition.Y);
                // Once the duration has elapsed, region and text snap exactly to their targets and
                // the timer resets for the next reposition.
                if (elapsedRegion >= regionMoveDuration)
                {
                    animateRegion = false;
                    region = targetRegion;
                    textPosition = textTarget;
                    elapsedRegion = 0;
                }
            }
        }
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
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
                    for (int i = 0; i < wrapedText.textLines.Count; i++)
                    {
                        Color col = baseColor;
                        // Each line fades on its own: its alpha is base alpha times
                        // alphaMultiplier times (animationPhase + its timer) * rate, clamped to
                        // 0..1. For example, rate 2, timer 0 and phase 0.25 give half alpha.
                        col.A = (byte)((float)col.A * alphaMultiplier * MathHelper.Clamp((animationPhase + wrapedText.timers[i]) * lineDuration, 0, 1));
                        // Line offsets from the wrapper are added to the aligned text position;
                        // the 0.5 depth matters only when the batch sorts by depth.
                        spriteBatch.DrawString(font, wrapedText.textLines[i], wrapedText.offsets[i] + textPosition, col, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }
                }
            }
            catch { }
        }

    }
}
