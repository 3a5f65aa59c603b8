/*
 * Shows a research preview image centred in a panel, scaled down to fit, with measurement bars and
 * size labels along its bottom and right edges. On hover, update fades the panel background
 * between alpha 190 and 255 and, while previewing, eases previewColor toward white; it then clears
 * mouseOver. mouseCheck sets mouseOver again on each hovered frame and raises mouseOverEvent. Draw
 * labels modules with moduleSize and ships with the drawn pixel size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ImageCanvas:GuiElement
    {
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;

        public delegate void MouseOverEvent(GuiElement sender);
        public MouseOverEvent mouseOverEvent;

        byte lowAlpha;
        byte highAlpha;
        
        public Color baseColor;
        public Color fontColor;
        public Color previewColor;
        public Color previewBaseColor;

        Texture2D blankTexture;
        Texture2D textureBase2;
        
        public ResearchType researchType;

        Vector2 textSize;
        public Vector2 moduleSize;

        float phase;

        SpriteFont font;
        Vector2 charSize = Vector2.Zero;

        public ImageCanvas(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.font = SCREEN_MANAGER.FF14;
            // Size of one character. Draw multiplies the width by a label's length to centre it,
            // which treats the font as fixed-width.
            charSize = font.MeasureString("T");
            
            this.baseColor = color;
            this.previewBaseColor = new Color(196, 250, 255, 80);

            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);

            this.highAlpha = 255;
            this.lowAlpha = 190;
            blankTexture = SCREEN_MANAGER.white;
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
            // Alpha rises at 300 per second and falls at 400 per second, clamped to 190..255. For
            // example, 0.1 s of hover starting from 190 reaches 220.
            if (mouseOver)
                baseColor.A = (byte)MathHelper.Clamp(baseColor.A+(elapsed * 300),lowAlpha, highAlpha);
            else
                baseColor.A = (byte)MathHelper.Clamp(baseColor.A-(elapsed * 400), lowAlpha, highAlpha);

            // phase fills in 0.5 s of hovered preview and empties in about 0.83 s. It is then
            // clamped to 0..1 and used to mix previewBaseColor toward white.
            if (mouseOver && isPreviewing)
                phase += elapsed * 2;
            else
                phase -= elapsed * 1.2f;
            phase = MathHelper.Clamp(phase, 0, 1);

            previewColor = Color.Lerp(previewBaseColor, Color.White, phase);

            moveRegion(elapsed);
            mouseOver = false;
        }

        public override void mouseCheck(Microsoft.Xna.Framework.Rectangle mousePos, MouseAction mouseClick)
        {
            // Only sets mouseOver and never clears it; update clears it after each use, so a frame
            // without hover leaves it false. mouseOverEvent fires on every hovered frame, not just
            // when the mouse enters.
            if (region.Intersects(mousePos) && isVisible)
            {
                mouseOver = true;
                if (mouseOverEvent != null)
                    mouseOverEvent(this);
            }
        }
        
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible && texturePreview != null)
            {
                // Takes the bottom region.Height rows of GameArt[144] at full width, so a shorter
                // panel shows only the lower part of that art.
                Rectangle sourceImage = new Rectangle(0, SCREEN_MANAGER.GameArt[144].Height - region.Height, SCREEN_MANAGER.GameArt[144].Width, region.Height);
                // When alphaMultiplier is not 1, the plain textureBase is drawn at the scaled
                // alpha instead of the art strip.
                if (alphaMultiplier != 1)
                {
                    Color color = baseColor;
                    color.A = (byte)(color.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, color);
                }
                else
                {
                    spriteBatch.Draw(SCREEN_MANAGER.GameArt[144], region, sourceImage, baseColor);
                }
                
                // preview images should be scaled if excessively large
                int padding = 24 + 42;

                int actualWidth;
                int actualHeight;
                // Taller-than-wide images are fitted to the height minus 66 px of padding, all
                // others to the width, keeping the aspect ratio. For example, a 100x300 image in a
                // 266-high panel becomes 66x200.
                if (texturePreview.Height > texturePreview.Width)
                {
                    // stand
                    if (texturePreview.Height > region.Height - padding)
                    {
                        actualHeight = region.Height - padding;
                        actualWidth = (int)((texturePreview.Width) * ((float)(region.Height - padding) / (float)texturePreview.Height));
                    }
                    else
                    {
                        actualWidth = texturePreview.Width;
                        actualHeight = texturePreview.Height;
                    }
                }
                // lay
                else
                {
                    if (texturePreview.Width > region.Width - padding)
                    {
                        actualWidth = region.Width - padding;
                        actualHeight = (int)((texturePreview.Height) * ((float)(region.Width - padding) / (float)texturePreview.Width));
                    }
                    else
                    {
                        actualWidth = texturePreview.Width;
                        actualHeight = texturePreview.Height;
                    }
                }

                // module check.
                int thickness = 2;
                // The image is drawn centred in the panel. A 2 px bar sits 10 px below it with the
                // width label underneath, and another bar sits 10 px to its right with the height
                // label centred on the panel's vertical middle.
                int previewWidth = 0;
                string sizeWidth = "";
                int previewHeight = 0;
                string sizeHeight = "";

                // Modules show moduleSize as both labels; ships show the drawn pixel size, such as
                // 66 and 200 in the example above. Any other type leaves both labels empty.
                switch (researchType)
                {
                    case ResearchType.module:
                        previewWidth = actualWidth / 16;
                        sizeWidth = moduleSize.X + "";
                        previewHeight = actualHeight/16;
                        sizeHeight = moduleSize.Y + "";
                        break;
                    case ResearchType.ship:
                        previewWidth = actualWidth;
                        sizeWidth = previewWidth +"";
                        previewHeight = actualHeight;
                        sizeHeight = previewHeight + "";
                        break;
                }

                // draw image
                spriteBatch.Draw(texturePreview,
                    new Rectangle(region.X + region.Width / 2 - actualWidth/2, region.Y + region.Height / 2 - actualHeight / 2, actualWidth, actualHeight), Color.White);

                // draw under bar
                spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle(region.X + region.Width / 2 - actualWidth / 2, region.Y + region.Height / 2 - actualHeight / 2 + actualHeight + 10, actualWidth, thickness), CONFIG.textColorMedium);

                // draw under text
                spriteBatch.DrawString(SCREEN_MANAGER.FF14, sizeWidth, new Vector2(region.X + region.Width / 2 - sizeWidth.Length * charSize.X / 2, region.Y + region.Height / 2 - actualHeight / 2 + actualHeight + 12), CONFIG.textBrightColor);
                // draw right bar
                spriteBatch.Draw(SCREEN_MANAGER.white,
                        new Rectangle(region.X + region.Width / 2 - actualWidth / 2 + actualWidth + 10, region.Y + region.Height / 2 - actualHeight / 2, thickness, actualHeight), CONFIG.textColorMedium);

                // draw right text
                spriteBatch.DrawString(SCREEN_MANAGER.FF14, sizeHeight, new Vector2(region.X + region.Width / 2 - actualWidth / 2 + actualWidth + 16, region.Y + region.Height / 2 - charSize.Y / 2), CONFIG.textBrightColor);
            }
        }
    }
}
