/*
 * A horizontal slider that maps a draggable handle to a float between minValue and maxValue and
 * prints the rounded value beside its track. mouseCheck hit-tests the handle from the previous
 * frame and starts a drag on a left drag. update recolors and fades the handle and follows any
 * reposition animation. It then either moves the handle to the pointer and derives the value, or
 * places the handle from the value. The mouseOver flag set in mouseCheck is cleared at the end of
 * update unless a drag is under way, and Draw renders the track, handle, a fill bar and the value
 * label.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class Slider : GuiElement
    {

        //events
        public ClickEvent clickEvent;

        //graphical components
        Texture2D textureBase;
        Texture2D blankTexture;

        //coloring
        Color baseColor;
        Color handleColor;
        Color tooltipColor;
        /// <summary>
        /// In update, the RGB of one of these two replaces the handle's RGB when a recommended
        /// minimum is set; the handle keeps its own alpha.
        /// </summary>
        Color defaultHandleColor = new Color(196, 250, 255, 100);
        Color redHandleColor = new Color(210, 15, 15);
        float minValue;
        float maxValue;

        //states
        bool isDragged;
        bool isDrawingTooltip;
        bool mouseOverPrev;

        //buttons tooltips
        Vector2 tooltipPosition;
        Vector2 textSize;
        
        //slider handle
        Rectangle handleRegion;
        Rectangle sliderRegion;
        int sliderWidth;
        int sliderHeight;
        int handleWidth;
        int handleHeight;
        /// <summary>
        /// Only the constructor taking minRecommened sets these; values below recommendedValue turn
        /// the handle and the label red.
        /// </summary>
        bool recommended;
        float recommendedValue;
        int precision;
        int tooltipState;
        SpriteFont font;

        //delegate
        public delegate void ClickEvent(GuiElement sender);
        
        public Slider(string name, Texture2D textureBase, Texture2D textureSlider, int posX, int posY, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, ClickEvent method, SpriteFont font)
        {
            this.textureBase = textureBase;                      
            this.width = width;
            this.height = height;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            clickEvent = method;
            baseColor = new Color(196, 250, 255, 20);
            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);
            this.font = font;
            this.posX = posX;
            this.posY = posY;
            this.region = new Rectangle(posX, posY, width, height);
            // The track stops 40 pixels short of the region's right edge, leaving room for the
            // value label drawn 30 pixels in from that edge; track and handle take the top half of
            // the region height.
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            handleWidth = 16;
            handleHeight = sliderHeight;
            this.blankTexture = SCREEN_MANAGER.white;
            // The number of decimals shown shrinks as maxValue grows. maxValue 0.5 gives
            // floor(0.70) = 0, so 2 decimals; 1 gives 2 - 1 = 1; 10 or more goes to zero or below
            // and clamps to 0. maxValue must be positive, since Log10 of zero or of a negative
            // number is not finite.
            precision = 2 - (int)Math.Floor(Math.Log10(maxValue) + 1);
            precision = MathHelper.Clamp(precision, 0, 3);
        }
        /// <summary>
        /// Same setup as the first constructor, but it also sets the starting value.
        /// </summary>
        public Slider(string name, Texture2D textureBase, Texture2D textureSlider, int posX, int posY, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, ClickEvent method, SpriteFont font, float initiaValue)
        {
            this.textureBase = textureBase;                      
            this.width = width;
            this.height = height;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.currentValue = initiaValue;
            clickEvent = method;
            baseColor = new Color(196, 250, 255, 20);
            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);
            this.font = font;
            this.posX = posX;
            this.posY = posY;
            this.region = new Rectangle(posX, posY, width, height);
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            handleWidth = 16;
            handleHeight = sliderHeight;
            this.blankTexture = SCREEN_MANAGER.white;
            precision = 2 - (int)Math.Floor(Math.Log10(maxValue) + 1);
            precision = MathHelper.Clamp(precision, 0, 3);
        }
        /// <summary>
        /// Also turns on the recommended check, so the handle is drawn red while the value is below
        /// minRecommened.
        /// </summary>
        public Slider(string name, Texture2D textureBase, Texture2D textureSlider, int posX, int posY, int offsetX, int offsetY, int width, int height, float minValue, float maxValue, ClickEvent method, SpriteFont font, float initiaValue, float minRecommened)
        {
            this.textureBase = textureBase;                      
            this.width = width;
            this.height = height;
            this.recommended = true;
            this.recommendedValue = minRecommened;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.currentValue = initiaValue;
            clickEvent = method;
            baseColor = new Color(196, 250, 255, 20);
            handleColor = new Color(196, 250, 255, 100);
            tooltipColor = new Color(196, 250, 255, 20);
            this.font = font;
            this.posX = posX;
            this.posY = posY;
            this.region = new Rectangle(posX, posY, width, height);
            sliderWidth = region.Width - 40;
            sliderHeight = region.Height / 2;
            handleWidth = 16;
            handleHeight = sliderHeight;
            this.blankTexture = SCREEN_MANAGER.white;
            precision = 2 - (int)Math.Floor(Math.Log10(maxValue) + 1);
            precision = MathHelper.Clamp(precision, 0, 3);
        }
        /// <summary>
        /// Only records the move; the animation flags set here are consumed by moveRegion, which
        /// update calls every frame.
        /// </summary>
        public override void reposition(int posX, int posY, bool autoscale)
        {
            this.posX = posX;
            this.posY = posY;
            this.originRegion = region;
            this.targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            animateRegion = true;
        }
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            if (recommended)
            {
                if (this.currentValue < this.recommendedValue)
                {
                    handleColor.R = redHandleColor.R;
                    handleColor.G = redHandleColor.G;
                    handleColor.B = redHandleColor.B;
                }
                else 
                {
                    handleColor.R = defaultHandleColor.R;
                    handleColor.G = defaultHandleColor.G;
                    handleColor.B = defaultHandleColor.B;
                }
            }

            // Alpha starts from the previous handle alpha, so the hover fade builds up between
            // frames toward 110 and falls back toward 35.
            int ElementAlpha = handleColor.A;
            if (mouseOver)
            {
                // The per-frame step is truncated to a byte, so at 60 fps each frame adds 3 rather
                // than 3.33.
                ElementAlpha += (byte)(elapsed * 200);
                if (!isDragged)
                {
                    // The tooltip counter rises at 200 per second while the handle is hovered and
                    // not dragged, falls twice as fast otherwise, and is held within 10..400.
                    tooltipState += (int)(elapsed * 200);
                }
            }
            else
            {
                ElementAlpha -= (byte)(elapsed * 200);
                tooltipState -= (int)(elapsed * 400);                
                isDrawingTooltip = false;
            }            
            ElementAlpha = (byte)MathHelper.Clamp(ElementAlpha, 35, 110);
            tooltipState = (int)MathHelper.Clamp(tooltipState, 10, 400);
            handleColor.A = (byte)ElementAlpha;

            // The track is rebuilt from region after moveRegion, so it follows the reposition
            // animation.
            moveRegion(elapsed);
            sliderRegion = new Rectangle(region.X, region.Y, sliderWidth, sliderHeight);
            if (isDragged)
            {
                // While dragging, the handle's left edge follows the pointer X, clamped so the
                // handle stays inside the track.
                handleRegion = new Rectangle(MathHelper.Clamp(mousePos.X, sliderRegion.X, sliderRegion.X + sliderRegion.Width - handleWidth), region.Y, handleWidth, sliderHeight);
                // The value is the handle's travel scaled to the range. With width 240 the track
                // is 200 and the travel 184, so for min 0 and max 1 a handle 92 pixels in gives 92
                // * (1 / 184) + 0 = 0.5.
                currentValue = (handleRegion.X - region.X) * ((maxValue - minValue) / (sliderRegion.Width - handleRegion.Width));
                currentValue += minValue;
            }
            else
            {
                // Inverse of the drag mapping. The offset is truncated to whole pixels, and
                // currentValue is not clamped here, so the handle position follows whatever value
                // was set.
                int handleOffset = (int)(((currentValue - minValue) / (maxValue - minValue)) * (sliderRegion.Width - handleWidth));
                handleRegion = new Rectangle(region.X + handleOffset, region.Y, handleWidth, sliderHeight);
            }

            mouseOverPrev = mouseOver;
            // Either a left click or a left release ends a drag; a new drag starts only when
            // mouseCheck sees leftDrag over the handle.
            if (mouseState == MouseAction.leftClick)
            {
                isDragged = false;
            }
            if (mouseState == MouseAction.leftRelease)
            {
                isDragged = false;
            }
            // While dragging, mouseOver stays true, so the handle keeps its hover highlight even
            // after the pointer slips off it.
            if (!isDragged)
            {
                mouseOver = false;
            }

        }        
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // Hit-tests the handle rectangle computed in the previous update, so the test lags the
            // value by one frame.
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
                spriteBatch.Draw(textureBase, sliderRegion, baseColor);
                spriteBatch.Draw(SCREEN_MANAGER.white, handleRegion, handleColor);
                Color fillColor = this.handleColor;
                // The fill uses the handle color at under a third of its alpha; for example, 110
                // becomes 31.
                fillColor.A = (byte)(handleColor.A / 3.5F);
                // Non-negative values fill the track from its left edge to the handle; negative
                // values fill from a quarter handle width left of the handle to the track's right
                // end.
                if (currentValue >= 0)
                {
                    spriteBatch.Draw(this.blankTexture, new Rectangle(sliderRegion.X, sliderRegion.Y, handleRegion.X - sliderRegion.X, sliderHeight), fillColor);
                }
                else
                {
                    spriteBatch.Draw(this.blankTexture, new Rectangle(handleRegion.X - handleWidth / 4, sliderRegion.Y, (sliderRegion.X + sliderWidth) - handleRegion.X + handleWidth / 4, sliderHeight), fillColor);
                }
                // The label sits above the right end: with height 20 its top is region.Y - 10 + 4
                // = region.Y - 6. It shares the handle's color, so it turns red too.
                spriteBatch.DrawString(font, Math.Round(currentValue, precision).ToString(), new Vector2(region.X + region.Width - 30, region.Y - region.Height / 2 + 4), this.handleColor);
            }
        }
    }
}
