/*
 * Implements a clickable GUI box that draws a texture region, can add a centred text label, and
 * paints a tinted fill overlay while its toggled state is on. The constructors set the look. The
 * ones that take a font measure the label once, and the two-name variant swaps labels by state.
 * Each frame, mouseCheck sets a hover flag and fires the click handler. update then fades the base
 * alpha toward highAlpha or lowAlpha from that flag, clears it and advances any move started by
 * reposition. Draw renders the base, then the label, then the fill, in that order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace CoOpSpRpG {
    public class CheckBoxAdv : GuiElement {
        public delegate void ClickEvent(GuiElement sender);
        /// <summary>
        /// Handler run on each left click inside the visible region. It is called without a null
        /// check, so every clickable box needs one.
        /// </summary>
        public ClickEvent clickEvent;
        /// <summary>
        /// Tint of the base texture. Its alpha is the value update fades between lowAlpha and
        /// highAlpha.
        /// </summary>
        private Color baseColor;
        private Color fontColor;
        /// <summary>
        /// Tint of the overlay drawn on top while state is on and fill is set.
        /// </summary>
        private Color fillColor;
        private Color previewBaseColor;
        /// <summary>
        /// Clamp bounds for the base alpha during the hover fade. The font constructors use 20–75;
        /// the texture-only ones use 240–255, so the image stays nearly opaque.
        /// </summary>
        public int lowAlpha;
        public int highAlpha;
        /// <summary>
        /// Part of textureBase drawn into region. It is the top-left width×height pixels unless a
        /// constructor receives one.
        /// </summary>
        private Rectangle sourceRectangle;
        private float phase;
        private SpriteFont font;
        /// <summary>
        /// Measured label sizes used to centre name and name2. They are computed only in the
        /// constructors, so nothing here updates them if the text changes.
        /// </summary>
        private Vector2 textSize;
        private Vector2 textSize2;
        /// <summary>
        /// When set, Draw shows name while state is on and name2 while it is off. The single-name
        /// constructors copy name into name2.
        /// </summary>
        private bool twoNames;
        private string name2;
        private byte minOpacity;
        private byte maxOpacity;
        /// <summary>
        /// Cleared only by the no-fill constructor, which stops the overlay from ever being drawn.
        /// </summary>
        private bool fill = true;

        /// <summary>
        /// A textured box with one name text.
        /// </summary>
        public CheckBoxAdv(string name, Texture2D textureBase, Texture2D textureFill, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor) {
            this.name = name;
            name2 = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            fill = true;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            twoNames = false;
            clickEvent = method;
            // Low starting alpha, so the box begins faint; update keeps it within 20–75.
            baseColor = new Color(196, 250, 255, 40);
            fillColor = new Color(196, 250, 255, 65);
            this.font = font;
            this.fontColor = fontColor;
            this.posX = posX;
            this.posY = posY;
            lowAlpha = 20;
            highAlpha = 75;
            // region is the live screen rectangle used for both hit testing and drawing.
            region = new Rectangle(posX, posY, width, height);
            sourceRectangle = new Rectangle(0, 0, region.Width, region.Height);
            try {
                textSize = font.MeasureString(name);
            } catch {
                // If measuring fails, for example with a null font, this falls back to half the
                // region plus 4. For a 120×40 box that gives (64, 24), which places the text
                // origin 28 px in and 8 px down from the corner.
                textSize = new Vector2((float)(region.Width / 2 + 4), (float)(region.Height / 2 + 4));
            }
        }

        public CheckBoxAdv(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, Color color) {
            this.name = name;
            name2 = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            fill = true;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            twoNames = false;
            clickEvent = method;
            // White at full alpha shows the texture unaltered. The fade then holds alpha between
            // 240 and 255.
            baseColor = Color.White;
            fillColor = new Color(196, 250, 255, 65);
            lowAlpha = 240;
            highAlpha = 255;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            sourceRectangle = new Rectangle(0, 0, region.Width, region.Height);
        }

        /// <summary>
        /// A textured box with no name txt
        /// </summary>
        public CheckBoxAdv(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, Color color, Rectangle sourceRectangle) {
            this.name = name;
            name2 = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            fill = true;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            twoNames = false;
            clickEvent = method;
            baseColor = Color.White;
            fillColor = new Color(196, 250, 255, 65);
            // A caller-supplied source rectangle lets one cell of a sprite sheet be shown instead
            // of the top-left corner.
            this.sourceRectangle = sourceRectangle;
            lowAlpha = 240;
            highAlpha = 255;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            this.sourceRectangle = sourceRectangle;
        }

        /// <summary>
        /// A textured box with one name text and no fill.
        /// </summary>
        public CheckBoxAdv(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor) {
            this.name = name;
            name2 = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.clickEvent = method;
            this.lowAlpha = 20;
            this.highAlpha = 75;
            this.baseColor = new Color(196, 250, 255, 40);
            // With no fill, state still toggles on click but Draw never paints the overlay.
            // fillColor is not set in this constructor.
            this.fill = false;
            this.twoNames = false;
            this.font = font;
            this.fontColor = fontColor;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            sourceRectangle = new Rectangle(0, 0, region.Width, region.Height);
            try {
                textSize = font.MeasureString(name);
            } catch {
                textSize = new Vector2((float)(region.Width / 2 + 4), (float)(region.Height / 2 + 4));
            }
        }

        /// <summary>
        /// A textured box with checkbox functionality and a switchable name display.
        /// </summary>
        public CheckBoxAdv(string name, String nameB, Texture2D textureBase, Texture2D textureFill, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickEvent method, SpriteFont font, Color fontColor) {
            this.name = name;
            name2 = nameB;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            clickEvent = method;
            // Fainter base and stronger fill than the single-name version, so the on state
            // contrasts more with the off state.
            baseColor = new Color(196, 250, 255, 20);
            fillColor = new Color(196, 250, 255, 155);
            fill = true;
            twoNames = true;
            lowAlpha = 20;
            highAlpha = 75;
            this.font = font;
            this.fontColor = fontColor;
            this.posX = posX;
            this.posY = posY;
            region = new Rectangle(posX, posY, width, height);
            sourceRectangle = new Rectangle(0, 0, region.Width, region.Height);
            try {
                textSize = font.MeasureString(name);
            } catch {
                textSize = new Vector2((float)(region.Width / 2 + 4), (float)(region.Height / 2 + 4));
            }
            try {
                // The second label is measured on its own because its size decides its own
                // centring.
                textSize2 = font.MeasureString(nameB);
            } catch {
                textSize2 = new Vector2((float)(region.Width / 2 + 4), (float)(region.Height / 2 + 4));
            }
        }
        public override void reposition(int posX, int posY, bool autoscale) {
            this.posX = posX;
            this.posY = posY;
            // Animates instead of jumping: the current region becomes the start, the new position
            // becomes the target, and the timer restarts.
            originRegion = region;
            targetRegion = new Rectangle(posX, posY, width, height);
            elapsedRegion = 0;
            animateRegion = true;
        }
        /// <summary>
        /// Fades in at 400 alpha per second and out at 300. The step is cast to byte before use, so
        /// at elapsed 0.0167 it is 6 up or 5 down, and very small elapsed values truncate to 0. The
        /// int sum can leave the 0–255 range before Clamp brings it back.
        /// </summary>
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState) {
            if (mouseOver) {
                baseColor.A = (byte)MathHelper.Clamp(baseColor.A + (byte)(elapsed * 400f), lowAlpha, highAlpha);
            } else {
                baseColor.A = (byte)MathHelper.Clamp(baseColor.A - (byte)(elapsed * 300f), lowAlpha, highAlpha);
            }
            moveRegion(elapsed);
            // Hover is cleared every frame, so it lasts only while mouseCheck keeps setting it
            // between updates.
            mouseOver = false;
        }
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick) {
            if (region.Intersects(mousePos) && isVisible) {
                mouseOver = true;
                if (mouseClick == MouseAction.leftClick) {
                    // The handler runs before the toggle, so inside it state still holds the value
                    // from before this click.
                    clickEvent(this);
                    state = !state;
                }
            }
        }
        public override void Draw(SpriteBatch spriteBatch) {
            if (isVisible) {
                // Fading branch: each colour's alpha is scaled by alphaMultiplier, so a base alpha
                // of 60 at 0.5 becomes 30.
                if (alphaMultiplier < 1f) {
                    Color c = baseColor;
                    c.A = (byte)(c.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, sourceRectangle, c);

                    if (font != null) {
                        c = fontColor;
                        c.A = (byte)(c.A * alphaMultiplier);
                        if (!twoNames) {
                            // Centring uses integer division for region.Width / 2 and rounds to
                            // whole pixels. A 120-wide box at X = 100 with a 50-wide label puts
                            // the text at X = 135.
                            spriteBatch.DrawString(font, name, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2))), c);
                        } else {
                            // Two-name mode: on shows name and off shows name2, each centred with
                            // its own measured size.
                            if (state) {
                                spriteBatch.DrawString(font, name, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2))), c);
                            } else {
                                spriteBatch.DrawString(font, name2, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize2.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize2.Y / 2))), c);
                            }
                        }
                    }
                    c = fillColor;
                    c.A = (byte)(c.A * alphaMultiplier);

                    // The fill uses the same texture and source rectangle, drawn last, so it tints
                    // the whole box over both base and label.
                    if (state && fill) {
                        spriteBatch.Draw(textureBase, region, sourceRectangle, c);
                    }
                } else {
                    // Full-opacity branch: the same drawing order, using the colours unscaled.
                    spriteBatch.Draw(textureBase, region, sourceRectangle, baseColor);
                    if (font != null) {
                        if (!twoNames && font != null) {
                            spriteBatch.DrawString(font, name, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2))), fontColor);
                        } else {
                            if (state) {
                                spriteBatch.DrawString(font, name, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize.Y / 2))), fontColor);
                            } else {
                                spriteBatch.DrawString(font, name2, new Vector2((float)Math.Round(region.X + (region.Width / 2 - textSize2.X / 2)), (float)Math.Round(region.Y + (region.Height / 2 - textSize2.Y / 2))), fontColor);
                            }
                        }
                    }
                    if (state && fill) {
                        spriteBatch.Draw(textureBase, region, sourceRectangle, fillColor);
                    }
                }
            }
        }
    }
}
