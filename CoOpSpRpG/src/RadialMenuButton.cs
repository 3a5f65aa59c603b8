/*
 * A clickable icon button whose hover highlight fades in and out and which stays selected after a
 * click. Each frame, Update hit-tests the pointer rectangle. On a left click while active, it
 * fires the click callback with the button's value. It then eases the overlay alpha and reports
 * whether the pointer was over the button. Draw layers a shape, a hover or selected overlay and
 * the icon from one shared menu sheet, all scaled by a caller-supplied alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using System.Windows.Forms;

namespace CoOpSpRpG
{
    class RadialMenuButton
    {

        //Events
        public delegate void ClickEvent(int valueStatus);
        /// <summary>
        /// Invoked with value on each left click over an active button; MouseCheck calls it
        /// directly, so it must be set before the first click.
        /// </summary>
        public ClickEvent clickEvent;
        public bool isActive = true;

        //GFX assets
        Color inactiveColor = new Color(0, 0, 0, 35);
        Color baseColor;
        Color overColor;
        Color textureColor;
        Color textureOverColor;
        Color currentOverlayColor;
        Color activeOverlayColor;
        Texture2D texture; 

        //Values
        public int value;
        float phase;
        int width;
        int height;
        int posX;
        int posY;
        /// <summary>
        /// Set true on click and not cleared in this class, so deselecting happens through this
        /// public field.
        /// </summary>
        public bool state;
        public bool inactive;
        Rectangle sourceRectangle;
        Rectangle shapeSourceRectangle;
        byte overlayMin;
        byte overlayMax;
        byte selectedMax;
        public bool isVisible;
        bool mouseOver;

        //position
        public Rectangle region;

        public RadialMenuButton(Rectangle sourceRectangle, int posX, int posY, int width, int height, ClickEvent method, Color baseColor, Color textureColor, byte overlayMin, byte overlayMax, int value)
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
            // Fixed cell of the shared sheet, drawn as the button shape beneath the icon.
            this.shapeSourceRectangle = new Rectangle(124, 0, 32, 32);
            this.currentOverlayColor = new Color(196, 250, 255, 20);
            // The overlay starts fully transparent; the first Update clamps it up to overlayMin.
            this.currentOverlayColor.A = 0;
            this.activeOverlayColor = new Color(196, 250, 255, 100);
            region = new Rectangle(posX, posY, width, height);            
        }

        public bool Update(float elapsed, Rectangle mousePos, MouseAction mouseAction)
        {
            MouseCheck(mousePos, mouseAction);
            if (mouseOver)
            {
                // Fades up 200 alpha per second while hovered and down 120 per second otherwise,
                // clamped to overlayMin..overlayMax; at 60 fps that is about 3.3 up or 2 down per
                // frame, with the byte cast truncating the result.
                currentOverlayColor.A = (byte)MathHelper.Clamp(currentOverlayColor.A + elapsed * 200, overlayMin, overlayMax);
            }
            else
            {
                currentOverlayColor.A = (byte)MathHelper.Clamp(currentOverlayColor.A - elapsed * 120, overlayMin, overlayMax);
            }
            // mouseOver is cleared after being reported, so hover must be detected again every
            // frame, and the return value is true only for frames where the pointer overlapped.
            bool wasOver = mouseOver;
            mouseOver = false;
            return wasOver;
        }
        void MouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos))
            {
                mouseOver = true;
                // On an inactive button a click still counts as hover but neither selects the
                // button nor fires the callback.
                if (mouseClick == MouseAction.leftClick && isActive)
                {
                    this.state = true;
                    clickEvent(value);
                }
            }
        }
        public void Draw(SpriteBatch spriteBatch, float alpha)
        {
            if (isActive)
            {
                spriteBatch.Draw(SCREEN_MANAGER.MenuArt[258], region, shapeSourceRectangle, baseColor * alpha);
                // A selected button shows the fixed brighter overlay instead of the hover fade.
                if (state)
                {
                    spriteBatch.Draw(SCREEN_MANAGER.MenuArt[258], region, shapeSourceRectangle, activeOverlayColor * alpha);                      
                }
                else
                {
                    spriteBatch.Draw(SCREEN_MANAGER.MenuArt[258], region, shapeSourceRectangle, currentOverlayColor * alpha);
                }
            spriteBatch.Draw(SCREEN_MANAGER.MenuArt[258], region, sourceRectangle, textureColor * alpha);
            }
            else
            {
                // An inactive button draws only a dim translucent block over its region, with no
                // shape or icon.
                spriteBatch.Draw(SCREEN_MANAGER.white, region, inactiveColor * alpha);
            }
        }
    }
}
