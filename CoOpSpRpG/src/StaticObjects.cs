/*
 * Two display-only text elements. RichTextBox draws a list of CompiledText runs in the FF12 font,
 * each at its own offset plus a shared textOffset and in its own colour. TextBoxStatic draws one
 * word-wrapped string in a given font and colour, with the vertical placement fixed at
 * construction. Both follow the base class region animation: reposition records where the region
 * is and where it should go, and update calls moveRegion each frame. mouseCheck only raises
 * mouseOver, and update clears it again, so the flag holds only from a mouseCheck to the next
 * update.
 */
using System;
using System.Timers;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;
using Color = Microsoft.Xna.Framework.Color;

namespace CoOpSpRpG
{
    class RichTextBox : GuiElement
    {
        private Vector2 textSize;
        private Vector2 textPosition;
        private Vector2 textOrigin;
        private Vector2 textTarget;
        private Vector2 textOffset;

        public bool supressAlpha;

        /// <summary>
        /// This is the list passed in, not a copy, so later changes to it by the caller appear in
        /// the next Draw.
        /// </summary>
        private List<CompiledText> text;
        private string wrapedText;

        private float innerBorder;

        public RichTextBox(string name, List<CompiledText> compiledText, int posX, int posY, int offsetX, int offsetY, int width, int height, Vector2 textOffset)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.textOffset = textOffset;
            this.text = compiledText;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
        }

        public void SetText(List<CompiledText> compiledText)
        {
            this.text = compiledText;
        }

        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            // The current region becomes the animation start and a rectangle of the unchanged size
            // at the new position becomes the target. elapsedRegion restarts from zero so the move
            // runs its full length.
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);

            textOrigin = textPosition;

            elapsedRegion = 0;
            animateRegion = true;
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
            mouseOver = false;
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
            if (isVisible)
            {
                if (alphaMultiplier != 1.0f)
                {
                    foreach (var item in text)
                    {
                        var intColor = item.color;
                        intColor.A = (byte)((float)intColor.A * alphaMultiplier);
                        // Positions are taken from region, so the text follows the region while it
                        // animates. The alpha byte is scaled and truncated, so 255 at multiplier
                        // 0.4 gives 102.
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, item.text, new Vector2(this.region.X + item.offset.X + textOffset.X, this.region.Y + item.offset.Y + textOffset.Y), intColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    }
                }
                else
                {
                    foreach (var item in text)
                    {
                        spriteBatch.DrawString(SCREEN_MANAGER.FF12, item.text, new Vector2(this.region.X + item.offset.X + textOffset.X, this.region.Y + item.offset.Y + textOffset.Y), item.color, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    }
                }
            }
        }
    }

    class TextBoxStatic : GuiElement
    {
        public delegate void ClickEvent();

        public ClickEvent clickEvent;

        private SpriteFont font;
        private Vector2 textSize;
        private Vector2 textPosition;
        private Vector2 textOrigin;
        private Vector2 textTarget;

        public bool supressAlpha;

        private string wrapedText;
        private VerticalAlignment verticalAligment;
        private int textOffset;

        private float innerBorder;

        public TextBoxStatic(string name, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color, VerticalAlignment verticalAligment, int textOffset, float innerBorder)
        {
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
            this.innerBorder = innerBorder;
            region = new Rectangle(posX, posY, width, height);
            var fontheight = font.LineSpacing;
            // name is both the element name and the displayed text. If measuring it throws, for
            // example on a character the SpriteFont cannot render, a size just over half the
            // region is used so alignment can still be computed.
            try { textSize = font.MeasureString(name); } catch { textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4); }
            this.textOffset = textOffset;
            switch (verticalAligment)
            {
                case VerticalAlignment.top:
                    textPosition = new Vector2(innerBorder, textOffset);
                    break;

                case VerticalAlignment.center:
                    // region.Height / 2 is integer division, and Math.Round rounds half to even.
                    // Height 40 and text height 17 give 20 - 8.5 = 11.5, which rounds to 12, then
                    // textOffset is added.
                    textPosition = new Vector2(innerBorder, (float)Math.Round(region.Height / 2 - (textSize.Y / 2)) + textOffset);
                    break;

                case VerticalAlignment.bottom:
                    // Here textOffset is subtracted, so a positive value lifts bottom-aligned text
                    // upward, while for top and center alignment it moves text down.
                    textPosition = new Vector2(innerBorder, (float)Math.Round(region.Height - textSize.Y) - textOffset);
                    break;
            }
            // The wrap width leaves innerBorder on both sides. Width 200 and innerBorder 8 wrap at
            // 184.
            this.wrapedText = WaywardExtensions.ToolBox.WrapText(this.font, name, this.region.Width - 2 * this.innerBorder);
        }

        public void SetText(string input)
        {
            this.wrapedText = WaywardExtensions.ToolBox.WrapText(this.font, input, this.region.Width - 2 * this.innerBorder);
            // Only height changes here. region and textPosition keep their values until reposition
            // builds a target rectangle with the new height, and the vertical alignment measured
            // in the constructor is not recomputed.
            this.height = (int)this.font.MeasureString(this.wrapedText).Y;

        }

        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);

            textOrigin = textPosition;

            elapsedRegion = 0;
            animateRegion = true;
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
            mouseOver = false;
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
            // Any exception thrown while drawing is caught, and the text is simply left out for
            // that frame.
            try
            {
                if (this.isVisible)
                {
                    // When supressAlpha is set, the text is drawn at full baseColor even while the
                    // rest of the interface fades.
                    if (alphaMultiplier != 1.0f && !supressAlpha)
                    {
                        var intColor = baseColor;
                        intColor.A = (byte)((float)baseColor.A * alphaMultiplier);
                        spriteBatch.DrawString(font, wrapedText, new Vector2(this.region.X + textPosition.X, this.region.Y + textPosition.Y), intColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        spriteBatch.DrawString(font, wrapedText, new Vector2(this.region.X + textPosition.X, this.region.Y + textPosition.Y), baseColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
