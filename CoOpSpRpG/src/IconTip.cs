/*
 * Draws an icon texture with its name as a label below it; the label fades in while the mouse is
 * over the icon. mouseCheck sets mouseOver from the icon's rectangle. update fades the label's
 * alpha between 0 and 255, advances any move started by reposition and clears the flag. Draw uses
 * a sprite-sheet source rectangle when one was given and the whole texture otherwise.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class IconTip : GuiElement
    {
        public delegate void ClickEvent();
        public ClickEvent clickEvent;

        SpriteFont font;
        Vector2 textSize;
        Vector2 textPosition;
        Color fontColor;
        HorizontalAlignment horizontalAlignment;

        Rectangle sourceRectangle;

        public IconTip(string name, Texture2D texture, SpriteFont font, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color)
        {
            this.name = name;
            this.width = width;
            this.height = height;

            this.textureBase = texture;
            this.baseColor = color;
            this.font = font;
            this.fontColor = CONFIG.textColorMedium;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.baseColor = new Color(255, 255, 255, 140);
            baseColor = color;
            color.A = 140;

            this.posX = posX;
            this.posY = posY;

            region = new Rectangle(posX, posY, width, height);

            // MeasureString throws for characters the font lacks. The fallback guesses a size from
            // the icon: a 32x32 icon gives 20x20.
            try { textSize = font.MeasureString(name); }
            catch { textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4); }
            // Centres the label under the icon, 8 pixels below its bottom. For example, width 32
            // and text 50 wide give X = round(16 - 25) = -9, so wider text overhangs both sides.
            textPosition = new Vector2((float)Math.Round(region.Width / 2 - textSize.X / 2), region.Height + 8);
        }

        public IconTip(string name, Texture2D texture, Rectangle sourceRectangle, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color)
        {
            this.name = name;
            this.width = width;
            this.height = height;

            this.textureBase = texture;
            this.sourceRectangle = sourceRectangle;
            this.baseColor = color;
            this.fontColor = CONFIG.textColorMedium;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.baseColor = new Color(255, 255, 255, 140);
            baseColor = color;
            color.A = 140;

            this.posX = posX;
            this.posY = posY;

            region = new Rectangle(posX, posY, width, height);
            // This constructor takes no font, so font is still null here and the fallback size is
            // used; Draw then never draws the label.
            if (font != null)
            {
                try { textSize = font.MeasureString(name); }
                catch { textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4); }
            }
            else
                textSize = new Vector2(region.Width / 2 + 4, region.Height / 2 + 4);
            textPosition = new Vector2((float)Math.Round(region.Width / 2 - textSize.X / 2), region.Height + 8);
        }

        /// <summary>
        /// Keeps the current region as the animation start and the new position as its target.
        /// update moves region toward the target over later frames.
        /// </summary>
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
            // Fades the label in while hovered and out otherwise. Draw skips the label once its
            // alpha reaches 0.
            WaywardExtensions.ToolBox.AnimateAlpha(ref fontColor, 0, 255, mouseOver, elapsed);
           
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
            if (font != null && fontColor.A != 0)
                spriteBatch.DrawString(font, name, new Vector2(region.X, region.Y) + textPosition, fontColor);
            // Rectangle.Empty means no source rectangle was given, as with the font constructor,
            // so the whole texture is drawn.
            if (sourceRectangle != Rectangle.Empty)
                spriteBatch.Draw(textureBase, region, sourceRectangle, baseColor);
            else
                spriteBatch.Draw(textureBase, region, baseColor);
        }
    }
}
