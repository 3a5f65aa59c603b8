/*
 * A clickable icon button with a fading hover overlay; a left click marks it selected and fires
 * its callback with its value. Update hit-tests the pointer, eases the overlay alpha between
 * overlayMin and overlayMax and clears the hover flag for the next frame. Draw stacks a flat fill,
 * the overlay and the icon from the shared menu sheet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    class ToggleButton
    {

        //Events
        public delegate void ClickEvent(int valueStatus);
        /// <summary>
        /// Must be set before the first click, since MouseCheck invokes it directly.
        /// </summary>
        public ClickEvent clickEvent;
        /// <summary>
        /// Only changes drawing; clicks still select the button and fire the callback when it is
        /// false.
        /// </summary>
        public bool isActive = true;

        //GFX assets
        Color inactiveColor = new Color(0, 0, 0, 35);
        Color baseColor;
        Color overColor;
        Color textureColor;
        Color textureOverColor;
        Color currentOverlayColor;
        Texture2D texture;

        //Values
        int value;
        float phase;
        int width;
        int height;
        int posX;
        int posY;
        /// <summary>
        /// Set true by a click and not reset in this class; callers clear it through this public
        /// field.
        /// </summary>
        public bool state;
        Rectangle sourceRectangle;        
        byte overlayMin;
        byte overlayMax;
        byte selectedMax;
        public bool isVisible;
        bool mouseOver;

        //position
        public Rectangle region;

        public ToggleButton(Rectangle sourceRectangle, int posX, int posY, int width, int height, ClickEvent method, Color baseColor, Color textureColor, byte overlayMin, byte overlayMax, int value)
        {
            this.texture = texture;
            this.width = width;
            this.height = height;
            this.clickEvent = method;
            this.value = value;
            this.overlayMin = overlayMin;
            this.overlayMax = overlayMax;
            this.textureColor = textureColor;
            this.baseColor = baseColor;
            this.posX = posX;
            this.posY = posY;
            this.sourceRectangle = sourceRectangle;
            currentOverlayColor = new Color(196, 250, 255, 20);
            // The overlay starts transparent; the first Update clamps it up to overlayMin.
            this.currentOverlayColor.A = 0;
            region = new Rectangle(posX, posY, width, height);
        }

        public void Update(float elapsed, Rectangle mousePos, MouseAction mouseAction)
        {
            MouseCheck(mousePos, mouseAction);
            if (mouseOver)
            {
                // Rises 200 alpha per second while hovered and falls 120 per second otherwise,
                // with the byte cast truncating each result.
                currentOverlayColor.A = (byte)MathHelper.Clamp(currentOverlayColor.A + elapsed * 200, overlayMin, overlayMax);
            }
            else
            {
                currentOverlayColor.A = (byte)MathHelper.Clamp(currentOverlayColor.A - elapsed * 120, overlayMin, overlayMax);
            }
            mouseOver = false;
        }

        void MouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos))
            {
                mouseOver = true;
                if (mouseClick == MouseAction.leftClick)
                {
                    this.state = true;
                    clickEvent(value);
                }
            }            
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (isActive)
            {
            spriteBatch.Draw(SCREEN_MANAGER.white, region, baseColor);
            // The overlay draws over the fill with no separate selected look; state does not
            // affect drawing.
            spriteBatch.Draw(SCREEN_MANAGER.white, region, currentOverlayColor);
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[258], region, sourceRectangle, textureColor);
            }
            else
            {
            spriteBatch.Draw(SCREEN_MANAGER.white, region, inactiveColor);
            }
        }
    }
}
