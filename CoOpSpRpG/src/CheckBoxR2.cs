/*
 * Implements a toggle box with two layouts, chosen by whether a font is given. Without a font, the
 * check mark fills the box inset by 2 px and is also drawn while mouseOver is set. With a font, a
 * label sits at the left and a square check of side height sits at the right end. mouseCheck sets
 * hover and toggles on left click, while update fades the base alpha within 20–75 and advances any
 * move. The overridden moveRegion keeps the check rectangles and label position aligned with the
 * moving box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CoOpSpRpG {
    public class CheckBoxR2 : GuiElement {
        public override void reposition(int posX, int posY, bool autoscale) {
            this.posX = posX;
            this.posY = posY;
            // Starts an animated move from the current region; moveRegion below interpolates
            // toward the target.
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            animateRegion = true;
        }
        public delegate void ClickEvent(GuiElement sender);
        public ClickEvent clickEvent;
        private Texture2D textureBase;
        private Texture2D textureFill;
        /// <summary>
        /// Source cell of the check mark in textureFill: 28×28 pixels starting 36 px down.
        /// </summary>
        private Rectangle checkTextureRegion = new Rectangle(0, 36, 28, 28);
        private Color baseColor;
        private Color fontColor;
        /// <summary>
        /// Check mark tint with fixed full alpha, so the mark does not follow the hover fade.
        /// </summary>
        private Color checkColor = new Color(167, 216, 220);
        private SpriteFont font;
        /// <summary>
        /// checkRegion is where the mark is drawn; checkUnderRegion is the backing square behind it
        /// in the labelled layout.
        /// </summary>
        private Rectangle checkRegion;
        private Rectangle checkUnderRegion;
        private Vector2 textPosition;
        private Vector2 textSize;
        private string name;
        public CheckBoxR2(String name, Texture2D textureBase, Texture2D textureFill, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method)
            : base() {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.textureFill = textureFill;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.clickEvent = method;
            baseColor = new Color(196, 250, 255, 40);
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            // No-font layout: the mark is inset 2 px on each side, so a 30×30 box at (10, 10)
            // gives (12, 12, 26, 26).
            checkRegion = new Rectangle(region.X + 2, region.Y + 2, region.Width - 4, region.Height - 4);
        }
        public CheckBoxR2(String name, Texture2D textureBase, Texture2D textureFill, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor)
            : base() {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.textureFill = textureFill;
            this.font = font;
            this.fontColor = fontColor;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.clickEvent = method;
            baseColor = new Color(196, 250, 255, 40);
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            try {
                textSize = font.MeasureString(name);
            } catch {
                textSize = new Vector2((float)(region.Width / 2 + 4), (float)(region.Height / 2 + 4));
            }

            // Labelled layout: a square of side height flush with the right edge, so a 200×30 box
            // at X = 50 puts it at X = 220.
            checkUnderRegion = new Rectangle((posX + width) - height, posY, height, height);
            checkRegion = new Rectangle((posX + width) - height, posY, height, height);
            // The label sits 8 px in from the left and is centred vertically by its measured
            // height.
            textPosition = new Vector2(posX + 8, (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2)));
        }
        /// <summary>
        /// Recomputes the derived rectangles at each step from the interpolated region, choosing
        /// the layout by font just as the constructors do. Without this they would stay behind
        /// while the box moved. Once the timer reaches regionMoveDuration, region snaps to
        /// targetRegion and the timer resets.
        /// </summary>
        public override void moveRegion(float elapsed) {
            if (animateRegion) {
                elapsedRegion += elapsed;
                phaseRegion = elapsedRegion / regionMoveDuration;
                region = WaywardExtensions.ToolBox.lerpRectangle(originRegion, targetRegion, phaseRegion);
                checkUnderRegion = new Rectangle(region.X + width - height, region.Y, height, height);
                checkRegion = font != null ? new Rectangle(region.X + width - height, region.Y, height, height) : new Rectangle(region.X + 2, region.Y + 2, region.Width - 4, region.Height - 4);
                textPosition = new Vector2(region.X + 8, (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2)));
                if (elapsedRegion >= regionMoveDuration) {
                    animateRegion = false;
                    region = targetRegion;
                    elapsedRegion = 0;
                }
            }
        }
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState) {
            // Works in int so the subtraction can fall below 20 before clamping. It fades in at
            // 400 per second and out at 200, so at elapsed 0.0167 it moves +6 or -3. Unlike
            // CheckBoxAdv, the 20–75 bounds are fixed.
            int alpha = baseColor.A;
            if (mouseOver) {
                alpha += (byte)(elapsed * 400);
            } else {
                alpha -= (byte)(elapsed * 200);
            }
            alpha = (byte)MathHelper.Clamp(alpha, 20, 75);
            baseColor.A = (byte)alpha;
            moveRegion(elapsed);
            // Hover is cleared every frame, so it lasts only while mouseCheck keeps setting it.
            mouseOver = false;
        }
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick) {
            if (region.Intersects(mousePos) && isVisible) {
                mouseOver = true;
                if (mouseClick == MouseAction.leftClick) {
                    // The handler runs before the toggle, so it sees the state from before this
                    // click.
                    clickEvent(this);
                    state = !state;
                }
            }
        }
        public override void Draw(SpriteBatch spriteBatch) {
            Color c = baseColor;
            if (isVisible) {
                // The box background is drawn in both layouts with the fading base colour.
                spriteBatch.Draw(textureBase, region, baseColor);
                if (font != null) {
                    spriteBatch.DrawString(font, name, textPosition, fontColor);
                    // Backing square under the check in the labelled layout; the mark follows only
                    // when checked.
                    spriteBatch.Draw(textureBase, checkUnderRegion, baseColor);
                    c = baseColor;
                    c.A = (byte)(c.A * 2);
                    if (state) {
                        spriteBatch.Draw(textureFill, checkRegion, checkTextureRegion, checkColor);
                    }
                } else {
                    c = baseColor;
                    c.A = (byte)(c.A * 2);
                    // Without a label, the mark shows when checked or while mouseOver is set.
                    if ((state) || (mouseOver)) {
                        spriteBatch.Draw(textureFill, checkRegion, checkTextureRegion, checkColor);
                    }
                }
            }
        }
    }
}
