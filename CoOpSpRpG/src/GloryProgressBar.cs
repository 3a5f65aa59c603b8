/*
 * Draws a horizontal progress bar whose fill eases toward the inherited currentValue, with a
 * "current/next" glory caption and labelled TierTreshold markers at milestone values.
 * addMilesStone places each marker at value/maxValue along the bar and records it with its value.
 * update compares currentValue with the previous frame's value. On a change it restarts a
 * half-second ease from the old value and switches each marker's state according to whether its
 * value has been reached. Draw only reads the pixel length that update computes, so update must
 * run for the fill to change. reposition just starts a region animation, which update advances
 * through moveRegion.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
namespace CoOpSpRpG
{
    public class GloryProgressBar : Canvas
    {
        #region Variables
        /// <summary>
        /// Pairs a marker element with the value at or above which update switches the marker's
        /// state on.
        /// </summary>
        public struct MileStone
        {
            public GuiElement element;
            public int value;
            public MileStone(GuiElement e, int v)
            {
                element = e;
                value = v;
            }
        }
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;
        public delegate void ClickThresh(GuiElement researchProg);
        Texture2D textureBase;
        Texture2D blankTexture;
        Color baseColor;
        Color defaultHandleColor = new Color(196, 250, 255, 100);
        Color redHandleColor = new Color(210, 15, 15);
        Color handleColor;
        Color tooltipColor;
        float minValue;
        public float maxValue;
        bool isDragged;
        bool isDrawingTooltip;
        bool mouseOverPrev;
        Vector2 tooltipPosition;
        Vector2 textSize;
        Rectangle handleRegion;
        Color underlayColor;
        Color fillUnderColor;
        Color fillColor;

        float prevValue;

        bool lengthAnimated;
        /// <summary>
        /// Ease duration in seconds: update advances lengthPhase by elapsed / 0.5, so the ease
        /// finishes after half a second of accumulated elapsed time.
        /// </summary>
        float lengthAnimDuration = 0.5f;
        List<MileStone> milestones;
        Rectangle sliderRegion;
        int sliderWidth;
        int sliderHeight;
        int handleHeight;
        /// <summary>
        /// These two numbers are only printed as the "current/next" caption in Draw; the fill
        /// length comes from currentValue and maxValue instead.
        /// </summary>
        public ulong currentRankGlory;
        public ulong nextRankGlory;
        SpriteFont font;
        public ClickThresh clickThreshAction;
        ResearchProgress research;
        string remainingCost;
        string remainingTime;
    
        float percentage;
       
        int fontVerticalOffest;
        int fontCharWidth;

        float targetValue;
        /// <summary>
        /// Runs from 0 to 1 over one ease; it stays at 1 once the ease ends.
        /// </summary>
        float lengthPhase;
        /// <summary>
        /// Value the current ease starts from, taken from the previous frame's currentValue when a
        /// change is seen.
        /// </summary>
        float originValue;
        /// <summary>
        /// Fill width in pixels, written by update and read by Draw; it stays 0 until the first
        /// value change triggers an ease.
        /// </summary>
        int currentVisualLength;
        #endregion

        /// <summary>
        /// maxValue is the value that fills the whole bar. The two font metrics are measured from a
        /// single "T" glyph of the given font.
        /// </summary>
        public GloryProgressBar(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SpriteFont font,  int max, Color color, ClickThresh clickTreshAction)
        {
            this.clickThreshAction = clickTreshAction;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.baseColor = color;

            fillUnderColor = new Color(0, 0, 0, 40);
            underlayColor = new Color(196, 250, 255, 40);

            fillColor = baseColor;
           

            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);
            this.font = font;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            handleHeight = sliderHeight;
            blankTexture = SCREEN_MANAGER.white;
            maxValue = max;
            // Vertically centres one glyph, e.g. region height 40 and glyph height 20 give 20 - 10
            // = 10.
            fontVerticalOffest = region.Height / 2 - (int)font.MeasureString("T").Y / 2;
            fontCharWidth = (int)font.MeasureString("T").X;
            sortType = SortType.none;
            elementList = new List<GuiElement>();
            milestones = new List<MileStone>();
        }
        /// <summary>
        /// Centres a marker 40 pixels wider than the measured name on the point value/maxValue of
        /// the bar width. For example, width 400, maxValue 100, value 25 and a 60-pixel name give
        /// 100 - 50 = 50 pixels from region.X. The marker is 35 tall and its top sits 24 pixels
        /// below the bar's top. The position uses the region as it is at call time.
        /// </summary>
        public void addMilesStone(int value, string name, SpriteFont font)
        {
            var size = font.MeasureString(name);
            var offset = (int)((region.Width * ((float)value / maxValue)) - ((size.X + 40) / 2));
            elementList.Add(new TierTreshold(name, font, region.X + offset, region.Y + 24, 0, 0, (int)size.X + 40, 35, baseColor));
            // Last() is the marker added just above, so each MileStone holds its own marker.
            milestones.Add(new MileStone(elementList.Last(), value));

        }
        /// <summary>
        /// Starts an animated move instead of jumping: moveRegion, called from update, carries
        /// region from originRegion to targetRegion. autoscale is not used here.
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
            // Fill span is the inner body width, matching the 2-pixel inset Draw uses for the
            // body.
            float length = region.Width - 4;
            if (lengthAnimated)
            {
                // With elapsed 0.1 the phase grows by 0.2, so five such frames complete the ease.
                lengthPhase += (elapsed) * (1 / lengthAnimDuration);
                if (lengthPhase >= 1)
                {
                    lengthPhase = 1;
                    lengthAnimated = false;
                }


                // Eases from originValue to currentValue and scales by the body width. For
                // example, with currentValue 60, maxValue 100 and length 396, phase 1 gives 0.6 ×
                // 396 = 237 pixels.
                var cVal = ToolBox.easeInEaseOut(originValue, currentValue, lengthPhase);
                currentVisualLength =
                 (int)((cVal / maxValue) * length);
            }
            // Recomputed every frame from lengthPhase, so the fill tint follows the ease and then
            // holds its phase-1 value.
            fillColor = baseColor * ToolBox.sinHill(0.5f, 0.95f, lengthPhase);
            // A change restarts the ease at prevValue, the last target, not at the length
            // currently drawn.
            if (prevValue != currentValue)
            {
                originValue = prevValue;
                targetValue = currentValue;
                lengthPhase = 0;
                lengthAnimated = true;
                foreach (var mil in milestones)
                {
                    // A milestone equal to currentValue counts as reached; e.g. value 50 with
                    // currentValue 50 switches the marker on.
                    if (mil.value <= currentValue)
                        mil.element.state = true;
                    else mil.element.state = false;
                }
            }
            moveRegion(elapsed);
            // Stored after the comparison so the next frame detects changes relative to this one.
            prevValue = currentValue;
        }
        /// <summary>
        /// Only the handleRegion hit test sets hover and drag flags; the check is not passed on to
        /// the milestone markers.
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
         

        /// <summary>
        /// Layers from back to front: an underlay over the whole region, a darker body inset by 2
        /// pixels, the fill, a cap slice from textureBase, the caption, and then the markers.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                spriteBatch.Draw(SCREEN_MANAGER.white, region, underlayColor);
                Rectangle body = new Rectangle(region.X + 2, region.Y + 2, region.Width - 4, region.Height - 4);
                spriteBatch.Draw(SCREEN_MANAGER.white, body, fillUnderColor);

                Rectangle fillRect =
                new Rectangle(body.X, body.Y, currentVisualLength, body.Height);
                spriteBatch.Draw(SCREEN_MANAGER.white, fillRect, fillColor);


                // The cap width is clamp(fill + 5, 0, 36), and its source slice ends at x 54 of
                // textureBase. With fill 10 the cap is 15 wide, the source x is 39, and the cap is
                // drawn at body.X + 10 - 15 + 5. Its right edge therefore always sits 5 pixels
                // past the end of the fill.
                int capWidth = 5;
                int currentValLength =
                    MathHelper.Clamp(currentVisualLength + capWidth, 0, 36);
                Rectangle filledFrom =
                new Rectangle(54 - currentValLength,
                 0, currentValLength, 36);

                Rectangle valueRect =
                new Rectangle(body.X + currentVisualLength - currentValLength
                + capWidth, region.Y + 2, currentValLength, 36);

                spriteBatch.Draw(textureBase, valueRect, filledFrom, baseColor);

                // The caption is centred on the region and raised by 4 pixels.
                string prog = currentRankGlory.ToString() + "/" + nextRankGlory.ToString();
                var messy = font.MeasureString(prog);
                spriteBatch.DrawString(font, prog,
                    new Vector2(
                    (int)(region.X + (region.Width / 2) - (messy.X / 2)),
                    (int)(region.Y + (region.Height / 2) - (messy.Y / 2)) - 4)
                    , baseColor);
                // Markers are drawn last, so they sit over the bar.
                foreach (GuiElement g in elementList)
                    g.Draw(spriteBatch);
            }
        }
    }
}
