/*
 * Draws a static thin bar: a tinted underlay across the region, a fill proportional to
 * currentValue / maxValue in the passed colour at half strength, and a 2-pixel tick at each value
 * added with addMilesStone. The fill is not animated; update only advances the region move that
 * reposition starts. Draw reads currentValue directly, so a change shows on the next frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
namespace CoOpSpRpG
{
    public class TierProgressMiniBar : Canvas
    {
        #region Variables
        public struct MileStone 
        	{ public GuiElement element;
		    public int value; }
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;
        Texture2D textureBase;
        Texture2D blankTexture;
        Color defaultHandleColor = new Color(196, 250, 255, 100);
        Color redHandleColor = new Color(210, 15, 15);
        Color handleColor;
        Color tooltipColor;
        float minValue;
        float maxValue;
        bool isDragged;
        bool isDrawingTooltip;
        bool mouseOverPrev;
        Vector2 tooltipPosition;
        Vector2 textSize;
        Rectangle handleRegion;
        Color underlayColor;
        Color fillUnderColor;
        Color fillColor;
        int sliderWidth;
        int sliderHeight;
        int tooltipState;
        SpriteFont font;
        ResearchProgress research;

        float percentage;

        int fontVerticalOffest;
        int fontCharWidth;
        List<int> mileStones;
        #endregion

        /// <summary>
        /// The passed colour is stored in baseColor and then replaced by the underlay colour, so it
        /// reaches the screen only through fillColor. currentValue starts at 0, which leaves the
        /// fill empty until it is set.
        /// </summary>
        public TierProgressMiniBar(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, int max, Color color)
        {
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.baseColor = color;

            fillUnderColor = new Color(0, 0, 0, 40);
            underlayColor = new Color(196, 250, 255, 40);

            baseColor = underlayColor;

            // Multiplying a Color by 0.5 halves all four channels, including alpha.
            fillColor = color * 0.5f;

            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            blankTexture = SCREEN_MANAGER.white;

            maxValue = max;
            mileStones = new List<int>();

            sortType = SortType.none;

            elementList = new List<GuiElement>();

            currentValue = 0;
        }
        /// <summary>
        /// Values are stored as given, without sorting or a duplicate check; a duplicate draws the
        /// same tick twice.
        /// </summary>
        public void addMilesStone(int value)
        {
            mileStones.Add(value);
        }
       
        /// <summary>
        /// Starts an animated move; moveRegion in update carries the region to the new position.
        /// </summary>
        public override void reposition(int posX, int posY, bool autoscale = false)
        {
            this.posX = posX;
            this.posY = posY;

            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            animateRegion = true;
        }
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
        }
        /// <summary>
        /// Sets hover and drag flags only when the pointer intersects handleRegion.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (handleRegion.Intersects(mousePos))
            {
                mouseOver = true;
                tooltipPosition = new Vector2(mousePos.Location.X, mousePos.Location.Y);
                if (mouseClick == MouseAction.leftDrag)
                    isDragged = true;
            }
        }

        void startdragEvent(Rectangle mousePos)
        {

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                spriteBatch.Draw(SCREEN_MANAGER.white, region, baseColor);
                // The fill width is currentValue / maxValue of the full region width; width 200,
                // value 30 and max 120 give 50 pixels.
                float length = region.Width;
                Rectangle fillRect =
                new Rectangle(region.X, region.Y,(int)((currentValue / maxValue) * length), region.Height);
                spriteBatch.Draw(SCREEN_MANAGER.white, fillRect, fillColor);


                int capWidth = 5;
                int currentValLength =
                    MathHelper.Clamp((int)((currentValue / maxValue) * length) + capWidth, 0, 36);

                Rectangle filledFrom =
                new Rectangle(54 - currentValLength,
                 0, currentValLength, 36);
                Rectangle valueRect =
                new Rectangle(region.X + (int)((currentValue / maxValue) * length
                - currentValLength) + capWidth, region.Y + 2, currentValLength, 36);

                if (mileStones != null)
                    foreach (var mileStone in mileStones)
                    {
                        // A tick sits at milestone / maxValue of the width; milestone 60 with max
                        // 120 on a 200-wide bar lands 100 pixels in. Ticks use fillColor and are
                        // drawn after the fill, so they appear on top of it.
                        int x = (int)((float)this.region.Width * ((float)mileStone / maxValue));
                        Rectangle r = new Rectangle(region.X + x, region.Y, 2, region.Height);
                        spriteBatch.Draw(SCREEN_MANAGER.white, r, fillColor);

                    }
            }
        }
    }
}
