/*
 * Draws a horizontal bar whose fill length animates toward currentValue as a share of maxValue,
 * with an arrow sprite at the end of the fill. It can also show a name, centred once SetText or
 * reposition has run, and a value label on the right. Each update first advances any running
 * length animation, then compares currentValue with last frame's value and starts a new animation
 * on a change, then moves the region through moveRegion. reposition does not jump to the new
 * place; it sets the base region-animation fields that moveRegion works from. Draw only reads
 * currentVisualLength and the text fields, so update must run for the fill to change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

//Simple Progress bar that displays a percentage

namespace CoOpSpRpG
{
    public class ProgressBar : Canvas
    {
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;

        public delegate void ClickThresh(GuiElement researchProg);

        public bool displayPercentage = true;
        public bool displayName = true;

        public ClickThresh clickThreshAction;

        String remainingCost;
        String remainingTime;
        float percentage;
        int fontVerticalOffest;
        int fontCharWidth;

        /// <summary>
        /// originValue is where the running length animation starts and lengthPhase is its progress
        /// from 0 to 1; update resets both when currentValue changes.
        /// </summary>
        float targetValue;
        float lengthPhase;
        float originValue;

        /// <summary>
        /// Fill width in pixels. Only update writes it, and only while an animation runs, so
        /// between animations it keeps its last value.
        /// </summary>
        int currentVisualLength;

        Texture2D blankTexture;
        Color handleColor;                                  //Slider handle color
        
        Color tooltipColor;

        float minValue;
        float maxValue;

        bool isDragged;
        bool isDrawingTooltip;
        bool mouseOverPrev;

        Color defaultHandleColor = new Color(196, 250, 255, 100);
        Color redHandleColor = new Color(210, 15, 15);

        Vector2 tooltipPosition;
        Vector2 textSize;
        Vector2 textPosition;

        Rectangle handleRegion;

        Color underlayColor;
        Color fillUnderColor;
        Color fillColor;

        public int textOffset;

        /// <summary>
        /// currentValue as seen at the end of the previous update. It starts at 0, so a non-zero
        /// currentValue animates up from empty on the first updates.
        /// </summary>
        float prevValue;
        bool lengthAnimated;

        Rectangle sliderRegion;

        int sliderWidth;
        int sliderHeight;
        int handleHeight;
        /// <summary>
        /// Length of the fill animation, in the units of update's elapsed argument.
        /// </summary>
        float lengthAnimDuration = 0.5f;

        SpriteFont font;

        /// <summary>
        /// The implicit parameterless base constructor is used, so region and elementList are set
        /// up here directly.
        /// </summary>
        public ProgressBar(string name,  int posX, int posY, int offsetX, int offsetY, int width, int height, SpriteFont font, int max, Color color)
        {
            this.textureBase = textureBase;


            this.width = width;
            this.height = height;
            

            this.name = name;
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
                
            // A 204 by 30 bar gives a 164 wide, 15 high slider with a handle of the same height.
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            handleHeight = sliderHeight;
                
            blankTexture = SCREEN_MANAGER.white;

            // The int max is stored as a float. update divides by it, so it needs to be non-zero.
            maxValue = max;
                
            // The cast binds before the division, so the T glyph height is truncated and then
            // halved in integer math; a 30 high bar with a 14 high glyph gives 15 minus 7, which
            // is 8.
            fontVerticalOffest = (region.Height / 2) - (int)font.MeasureString("T").Y / 2;
            fontCharWidth = (int)font.MeasureString("T").X;

            sortType = SortType.none;
            elementList = new List<GuiElement>();
        }

        #region Methods
        public void SetText(String text)
        {
            textSize = font.MeasureString(text);
            // Centres the text in the bar relative to region and shifts it down by textOffset; a
            // 200 wide bar with 80 wide text gives X of 100 minus 40, which is 60. The text also
            // becomes name, which Draw shows when displayName is set.
            textPosition = new Vector2((float)Math.Round(region.Width / 2 - textSize.X / 2f), (float)Math.Round(region.Height / 2 - textSize.Y / 2f) + textOffset);
            this.name = text;
        }

        //Updates the data used to draw the graphics of the progress bar
        public void SetMax(float maxValue)
        {
            // Only the stored maximum changes; currentVisualLength is not recomputed until update
            // runs the next length animation.
            this.maxValue =         maxValue;
        }

        //Moves the progress bar into the new location
        public override void reposition(int posX, int posY, bool autoscale)
        {
            // The region does not move here. Origin, target and elapsed are reset so that
            // moveRegion in update moves it over time, and a second call during a move starts
            // again from wherever region is at that moment.
            this.posX =             posX;
            this.posY =             posY;
            
            originRegion =          region;
            targetRegion =          new Rectangle(posX, posY, width, height);
            elapsedRegion =         0f;
            animateRegion =         true;
            
            // Recentres the name from the textSize stored by SetText, using the current region
            // size; unlike SetText it adds no textOffset.
            textPosition = new Vector2((float)Math.Round(region.Width / 2 - textSize.X / 2f), (float)Math.Round(region.Height / 2 - textSize.Y / 2f));
        }

        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            // Uses the same 2 pixel inset on each side as Draw, so a full value fills exactly the
            // inner rectangle.
            float contextLength = region.Width - 4; //width of the context area in the middle

            if (lengthAnimated)
            {
                // The phase grows by elapsed divided by lengthAnimDuration; with elapsed 0.1 and a
                // duration of 0.5 it rises by 0.2 per update and finishes after five updates.
                lengthPhase += elapsed * (1f / lengthAnimDuration);

                if (lengthPhase >= 1f)
                {
                    lengthPhase = 1f;
                    lengthAnimated = false;
                }

                // Eases from originValue to currentValue and then scales to pixels: a value of 50
                // out of a max of 100 on a 200 pixel inner width gives 100 pixels.
                float interpolated = ToolBox.easeInEaseOut(originValue, currentValue, lengthPhase);

                currentVisualLength = (int)(interpolated / maxValue * contextLength);
            }

            // Recomputed on every update from lengthPhase alone, so the fill tint shifts while an
            // animation runs and holds still between animations.
            fillColor = baseColor * ToolBox.sinHill(0.5f, 0.95f, lengthPhase);

            // This check runs after the animation step, so a value changed this frame starts
            // animating on the next update, from the previous value with the phase reset to 0.
            if (prevValue != currentValue)
            {

                originValue = prevValue;
                targetValue = currentValue;

                lengthPhase = 0f;
                lengthAnimated = true;
            }

            moveRegion(elapsed);
            // Must stay last, so that the next update can detect a change.
            prevValue = currentValue;
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {            
            // Only the handle area reacts; mouseOver is set here but never cleared in this method.
            if (handleRegion.Intersects(mousePos))
            {
                mouseOver = true;

                // The tooltip position follows the top-left corner of the cursor rectangle.
                tooltipPosition = (mousePos.Location).ToVector2();

                if (mouseClick == MouseAction.leftDrag)
                {

                    isDragged = true;

                }
            }
        }

        private void startdragEvent(Rectangle mousePos)
        {
        }
        #endregion

            #region Draw


            public override void Draw(SpriteBatch spriteBatch)
            {
                if (isVisible)
                {
                    spriteBatch.Draw(SCREEN_MANAGER.white, region, new Color(19, 25, 25, 200));

                    // Inset 2 pixels on every side, matching the width that update scales against.
                    Rectangle innerHitbox = new Rectangle(region.X + 2, region.Y + 2, region.Width - 4, region.Height - 4);
                    spriteBatch.Draw(SCREEN_MANAGER.white, innerHitbox, fillUnderColor);

                    Rectangle innerSize = new Rectangle(innerHitbox.X, innerHitbox.Y, currentVisualLength, innerHitbox.Height);
                    spriteBatch.Draw(SCREEN_MANAGER.white, innerSize, fillColor);

                    int arrowHeadSize = 5;
                    // The arrow is the fill length plus a 5 pixel head, capped at 36. Its source
                    // slice is taken from the right end of the art, so a short fill shows only the
                    // tip.
                    int arrowLength = MathHelper.Clamp(currentVisualLength + arrowHeadSize, 0, 36);
                    Rectangle arrowPortion = new Rectangle(54 - arrowLength, 0, arrowLength, 36);

                    // The arrow's right edge sits 5 pixels past the fill end. With a 100 pixel
                    // fill the arrow is 36 wide and spans inner X plus 69 to inner X plus 105;
                    // with a 10 pixel fill it is 15 wide and starts at inner X.
                    Rectangle arrowMain = new Rectangle(innerHitbox.X + currentVisualLength - arrowLength + arrowHeadSize, region.Y, arrowLength, region.Height);
                    spriteBatch.Draw(SCREEN_MANAGER.GameArt[143], arrowMain, arrowPortion, baseColor);
                    // The label is currentValue itself rounded to one decimal, not its share of
                    // maxValue, so 42.36 shows as 42.4%.
                    String text = Math.Round(currentValue, 1) + "%";

                    Vector2 textSize = font.MeasureString(text);

                    if (displayName)
                    {
                        spriteBatch.DrawString(font, name, new Vector2(region.X + textPosition.X, region.Y + textPosition.Y), baseColor);
                    }

                    if (displayPercentage)
                    {
                        // Right-aligned 10 pixels in from the bar's right edge and vertically
                        // centred, then shifted by textOffset; the local textSize here measures
                        // this label, not the name.
                        spriteBatch.DrawString(font, text, new Vector2((int)(region.X + region.Width - textSize.X - 10), (int)(region.Y + (region.Height / 2) - (textSize.Y / 2)) + textOffset), baseColor);
                    }

                }
            }
            #endregion
        
    }

}
