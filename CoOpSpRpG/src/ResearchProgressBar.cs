/*
 * Draws a bar whose fill follows how much of a research's cost has been paid, with the remaining
 * credits on the left and the remaining seconds on the right. update turns the ResearchProgress
 * into a fill fraction and two strings each frame, and Draw only reads those cached values, so
 * update has to run before Draw shows current numbers. With no research the bar stays empty and
 * both strings are blank. mouseCheck only tracks hover and a left drag over handleRegion.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// A bar showing the progress of a research along with its remaining cost and time.
    /// </summary>
    public class ResearchProgressBar : GuiElement
    {
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;

        #region VARIABLE DECLARATION

        //Assets
        private Texture2D textureBase, blankTexture;
        private Color baseColor, handleColor, tooltipColor;

        private float minValue, maxValue;
        private bool isDragged, isDrawingTooltip;

        private bool mouseOverPrev;
        private Vector2 tooltipPosition;
        private Vector2 textSize;

        private Color defaultHandleColor = new Color(196, 250, 255, 100);
        private Color redHandleColor = new Color(210, 15, 15, 255);

        private Rectangle handleRegion;
        private Rectangle sliderRegion; //determines the actual x,y,width and height of the scrollbar, taking into account the type of scrolling, etc.
        private int sliderWidth, sliderHeight;
        private int handleWidth, handleHeight;

        private bool recommended = false;
        private float recommendedValue;
        private int precision;

        private int tooltipState;

        private SpriteFont font;

        private ResearchProgress research;
        private string remainingCost;
        private string remainingTime;
        private float percentage;
        private int fontVerticalOffest;
        private int fontCharWidth;
        #endregion

        /// <summary>
        /// Slider sizes come from the region: a 200 by 30 bar gets sliderWidth 160 and sliderHeight
        /// 15, and the handle is as tall as the slider. The font metrics measured at the end assume
        /// a single line of text.
        /// </summary>
        public ResearchProgressBar(string name, Texture2D textureBase, Texture2D textureSlider, int posX, int posY, int offsetX, int offsetY, int width, int height, SpriteFont font, ResearchProgress research)
        {
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            baseColor = new Color(32, 41, 42, 70);
            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);

            this.font = font;
            this.research = research;

            this.posX = posX;
            this.posY = posY;

            region = new Rectangle(posX, posY, width, height);
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height/2; //height of the slider.

            handleWidth = 16;
            handleHeight = sliderHeight;

            blankTexture = SCREEN_MANAGER.white;

            // Centres one line of text vertically, e.g. region height 30 and a glyph 14 high give
            // (30 / 2) - (14 / 2) = 8.
            fontVerticalOffest = region.Height / 2 - (int)font.MeasureString("T").Y / 2;
            // The width of one glyph, used later as the per-character estimate for right-aligning
            // the time string.
            fontCharWidth = (int)font.MeasureString("T").X;
        }

        /// <summary>
        /// The new position is not applied to region here; the old region becomes the origin, the
        /// new rectangle the target, and the elapsed time is reset for the region animation that
        /// update drives through moveRegion.
        /// </summary>
        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0f;
            animateRegion = true;
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            if (research != null)
            {
                // Done in float so the fill is fractional, e.g. paid 250 of cost 1000 gives 0.25;
                // cost is expected to be nonzero.
                percentage = (float)research.paid / (float)research.cost;
                // The remaining amount is clamped at 0 so an overpaid research shows zero rather
                // than a negative credit value.
                remainingCost = SCREEN_MANAGER.formatCreditString(Math.Max((int)(research.cost - research.paid), 0));
                // The remaining amount is divided by costpersec and formatted with no decimals,
                // e.g. 750 left at 50 per second gives "15s".
                remainingTime = Math.Max((int)(research.cost - research.paid) / research.costpersec, 0f).ToString("0") + "s";
            }
            else
            {
                percentage = 0f;
                remainingCost = "";
                remainingTime = "";
            }

            moveRegion(elapsed);
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (handleRegion.Intersects(mousePos))
            {
                mouseOver = true;
                tooltipPosition = mousePos.Location.ToVector2();

                if (mouseClick == MouseAction.leftDrag)
                    isDragged = true;
            }
        }

        private void startdragEvent(Rectangle mousePos)
        {
            
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                //The moving bar
                spriteBatch.Draw(blankTexture, region, baseColor);

                Color color = new Color(196, 250, 255, 38);
                // Alpha factor for the edge sprite: 0 at 12% progress and 1 at 32%, e.g. 0.22
                // gives (0.22 - 0.12) * 5 = 0.5, so the sprite fades in as the bar starts filling.
                float c = (percentage - .12f) * 5;

                // Fill width in pixels, e.g. a 200 wide region at 0.25 gives 50.
                int barWidth = (int)(region.Width * percentage);

                spriteBatch.Draw(blankTexture, new Rectangle(region.X, region.Y, barWidth, region.Height), color);

                // The source width shrinks when the sprite's right half would pass the bar's
                // width, e.g. width 200, sprite 32 wide, barWidth 190: 200 - (190 + 16) = -6, so
                // 26 columns are drawn and the sprite ends at the bar's edge.
                Rectangle Rect = new Rectangle(0, 0, SCREEN_MANAGER.GameArt[142].Width + Math.Min((width - (barWidth + SCREEN_MANAGER.GameArt[142].Width / 2)),0), SCREEN_MANAGER.GameArt[142].Height);
                // The sprite is centred on the fill edge (shifted left by half its width) and
                // stretched to the region height.
                spriteBatch.Draw(SCREEN_MANAGER.GameArt[142], new Rectangle(region.X + barWidth - SCREEN_MANAGER.GameArt[142].Width / 2, region.Y, Rect.Width, region.Height), Rect, Color.White * c);

                spriteBatch.DrawString(font, remainingCost, new Vector2(region.X + 8, this.region.Y + fontVerticalOffest), handleColor);
                // Right-aligned by estimating the text width as glyph width times length, e.g.
                // "15s" with a 9 pixel glyph sits 27 + 8 pixels in from the right edge.
                spriteBatch.DrawString(font, remainingTime, new Vector2(region.X + region.Width - fontCharWidth * remainingTime.Length - 8, this.region.Y + fontVerticalOffest), CONFIG.textBrightColor);
            }
        }
    }
}
