/*
 * Draws a value against a maximum as a bar with the text current/max centred on it. The fill eases
 * to each new value over lengthAnimDuration seconds. update detects a change by comparing
 * currentValue with prevValue from the end of the previous update, then starts the fill animation
 * from the old value and sets state on every milestone whose value has been reached. Draw stacks
 * the underlay, an inset backdrop, the solid fill, a head sprite cropped from textureBase at the
 * end of the fill, the text and finally the milestone markers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace CoOpSpRpG
{
    public class TierProgressBar : Canvas
    {
        public delegate void ClickEvent(GuiElement sender);

        public delegate void ClickThresh(GuiElement researchProg);

        

        public ClickEvent clickEvent;
        public ClickThresh clickThreshAction;

        private Texture2D textureBase;
        private Texture2D blankTexture;

        private Color baseColor;
        private Color handleColor;
        private Color defaultHandleColor = new Color(196, 250, 255, 100);
        private Color redHandleColor = new Color(210, 15, 15);

        private Color tooltipColor;

        private float minValue;
        private float maxValue;
        private bool isDragged;
        private bool isDrawingTooltip = false;
        private bool mouseOverPrev = false;

        private Vector2 tooltipPosition;
        private Vector2 textSize;
        private Rectangle handleRegion;

        private Color underlayColor;
        private Color fillUnderColor;
        private Color fillColor;

        private float prevValue;

        private bool lengthAnimated;
        private List<MileStone> milestones;
        /// <summary>
        /// Pairs a marker element with the value it stands for. Because element is a reference,
        /// setting state through a foreach copy of the struct still reaches the marker.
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

        Rectangle sliderRegion;
        int sliderWidth;
        int sliderHeight;
        int handleHeight;

        public int textOffset = -4;

        SpriteFont font;

        ResearchProgress research;

        string remainingCost;
        string remainingTime;
        float percentage;
        int fontVerticalOffest;
        int fontCharWidth;

        float targetValue;
        float lengthPhase;
        float lengthAnimDuration = 0.5f;
        float originValue;
        int currentVisualLength;

        public TierProgressBar(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SpriteFont font, int max, Color color, ClickThresh clickTreshAction)
        {
            this.clickThreshAction = clickTreshAction;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.baseColor = color;
            this.fillUnderColor = new Color(0, 0, 0, 40);
            this.underlayColor = new Color(196, 250, 255, 40);
            this.fillColor = this.baseColor;
            this.handleColor = new Color(196, 250, 255, 100);
            this.tooltipColor = new Color(196, 250, 255, 20);
            this.font = font;
            this.posX = posX;
            this.posY = posY;

            this.region = new Rectangle(posX, posY, width, height);
            this.sliderWidth = this.region.Width - 40;
            this.sliderHeight = this.region.Height / 2;
            this.handleHeight = this.sliderHeight;
            this.blankTexture = SCREEN_MANAGER.white;
            this.maxValue = max;
            // The label's vertical offset is half the bar height less half the height of a "T".
            // Height 40 and a 20-pixel glyph give 20 - 10 = 10.
            this.fontVerticalOffest = this.region.Height / 2 - (int)this.font.MeasureString("T").Y / 2;
            this.fontCharWidth = (int)this.font.MeasureString("T").X;
            this.sortType = SortType.none;
            this.elementList = new List<GuiElement>();
            this.milestones = new List<MileStone>();
        }

        public void addMilesStone(int value, string name, SpriteFont font)
        {
            Vector2 textSize = font.MeasureString(name);
            // maxValue is a float, so value / maxValue is not integer division. The marker box,
            // text width plus 40, is centred on the value's position. Width 400, max 1000, value
            // 250 and text width 60 give 100 - 50 = 50. Region and maxValue are read only now, so
            // a later SetMax does not move existing markers.
            int offset = (int)((this.region.Width * (value / this.maxValue)) - ((textSize.X+40) / 2));
            elementList.Add(new TierTreshold(name, font, this.region.X + offset, this.region.Y + 24, 0, 0, (int)textSize.X+40, 35, baseColor));
            milestones.Add(new MileStone(elementList.Last(), value));
        }

        public void SetMax(float maxValue)
        {
            this.maxValue = maxValue;
        }

        public override void reposition(int posX, int posY, bool autoscale)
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
            // The fill can reach region.Width - 4 pixels, matching the 2-pixel inset on each side
            // in Draw. With width 404 and max 1000, a value of 250 ends at 100 pixels.
            var endPos = region.Width - 4;

            //Visual length animation
            if (lengthAnimated)
            {
                // lengthPhase advances by elapsed / lengthAnimDuration and stops at 1, which ends
                // the animation. With 0.5 s, a 0.1 s frame adds 0.2.
                lengthPhase += elapsed * (1/lengthAnimDuration);
                if (lengthPhase >= 1)
                {
                    lengthPhase = 1;
                    lengthAnimated = false;
                }
                var val = ToolBox.easeInEaseOut(originValue, currentValue, lengthPhase);
                currentVisualLength = (int)((val/maxValue) * endPos);
            }

            fillColor = baseColor * ToolBox.sinHill(0.5f, 0.95f, lengthPhase);

            // This check runs after the animation step, so an animation started by a new value is
            // first drawn on the following frame.
            if (prevValue != currentValue)
            {
                originValue = prevValue;
                targetValue = currentValue;
                lengthPhase = 0;
                lengthAnimated = true;


                foreach (var item in milestones)
                {
                    // Markers are only ever switched on here. A lower value leaves markers that
                    // were already reached unchanged.
                    if (item.value <= this.currentValue) item.element.state = true;
                }
            }
            moveRegion(elapsed);

            this.prevValue = this.currentValue;
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {

            if (handleRegion.Intersects(mousePos))
            {
                mouseOver = true;
                tooltipPosition = mousePos.Location.ToVector2();
                if (mouseClick == MouseAction.leftDrag)
                {
                    isDragged = true;
                }
            }
        }
        void startdragEvent(Rectangle mousePos)
        {
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                //Draw underlay
                spriteBatch.Draw(SCREEN_MANAGER.white, region, underlayColor);

                //Draw visual fill
                var fillArea = new Rectangle(region.X + 2, region.Y + 2, region.Width - 4, region.Height - 4);
                spriteBatch.Draw(SCREEN_MANAGER.white, fillArea, fillUnderColor);

                //Draw solid fill
                var solidFillArea = new Rectangle(fillArea.X, fillArea.Y, currentVisualLength, fillArea.Height);
                spriteBatch.Draw(SCREEN_MANAGER.white, solidFillArea, fillColor);

                //Draw threshold head
                int treshHeadWidth = 5;
                // The head is 36 pixels wide at most and 5 pixels past the fill's end. Near the
                // start it is narrowed so it never begins left of the fill. With a 10-pixel fill
                // it is 15 wide, cut from source x 39 to 54, and drawn from fillArea.X. With a
                // 100-pixel fill it is 36 wide, drawn from fillArea.X + 69 to fillArea.X + 105.
                var treshHeadSize = MathHelper.Clamp(currentVisualLength + treshHeadWidth, 0, 36);

                var cropArea = new Rectangle(54-treshHeadSize, 0, treshHeadSize, 36);
                var thArea = new Rectangle(fillArea.X + currentVisualLength - treshHeadSize + treshHeadWidth, region.Y + 2, treshHeadSize, 36);
                spriteBatch.Draw(textureBase, thArea, cropArea, baseColor);

                //Draw text
                string final = string.Format("{0}/{1}",currentValue, maxValue);
                Vector2 textSize = font.MeasureString(final);
                // The centred position is cast to whole pixels. textOffset, -4 by default, moves
                // the text up.
                spriteBatch.DrawString(font, final, new Vector2((int)(region.X + (region.Width/2 - textSize.X/2)), (int)(region.Y + (region.Height/2 - textSize.Y/2) + textOffset)), baseColor);

                // Milestone markers are drawn last, so they appear over the bar and its text.
                foreach (var item in elementList)
                {
                    item.Draw(spriteBatch);
                }
            }
        }
    }
}
