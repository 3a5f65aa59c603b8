/*
 * Builds tooltips from stacked elements. Each element carries a source rectangle into art sheet
 * 294, a height, a sort order and a draw at a given position. CompareTo sorts by order. The values
 * set here put the description (1) first, then large stats (30), small stats (100) and the cost
 * row (100000) last. Most constructors skip font measurement and art setup when CONFIG.rendering
 * is false. Each stat or cost row can be edited in place by updateStat, which recomputes its value
 * offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CoOpSpRpG {
    public class TipElement : IComparable
    {
        public Rectangle source;
        public int height;
        public int order;
        public bool visible = true;

        public virtual void draw(Vector2 position, SpriteBatch batch) { }

        /// <summary>
        /// Orders elements by ascending order value. A null argument returns 1, so this element
        /// sorts after null.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            TipElement otherTip = obj as TipElement;

            return this.order.CompareTo(otherTip.order);
        }
    }

    public class TipDescElement : TipElement {
        public string description;
        public string unformattedDesc;
        private Vector2 textOffset;
        private Vector2 midOffset;
        private Vector2 botOffset;
        private Rectangle sourceBot;
        private Rectangle sourceCenter;
        private SpriteFont font;
        private int textCanvasHeight;
        /// <summary>
        /// Static, so the assignment in the constructor changes the colour for every description
        /// element.
        /// </summary>
        private static Color color = new Color(215, 252, 255, 180);

        public TipDescElement(string desc) {
            unformattedDesc = desc;
            order = 1;
            // When rendering is off, the font stays null and no wrapping or measuring happens.
            if (CONFIG.rendering) {
                source = Rectangle.Empty;
                sourceCenter = new Rectangle(0, 64, 272, 1);
                sourceBot = new Rectangle(0, 243, 272, 2);
                color = CONFIG.textBrightColor;
                font = SCREEN_MANAGER.FF12reg;
                // Wraps the raw text to 260 pixels inside the 272-pixel row. unformattedDesc keeps
                // the unwrapped text.
                description = SCREEN_MANAGER.wrapText(font, desc, 260);
                textOffset = new Vector2(6, 3);
                try {
                    // Canvas height is the measured text height plus 6, or 15 if measuring throws.
                    // For example, 48 gives 54, and source.Height becomes 54 + 2 = 56 with the
                    // bottom strip.
                    textCanvasHeight = (int)font.MeasureString(description).Y + 6;
                } catch {
                    textCanvasHeight = 15;
                };
                botOffset = new Vector2(0, textCanvasHeight);
                source.Height = textCanvasHeight + sourceBot.Height;
            }//DrawString takes a surprisingly long time - so avoid it when the client is a dedicated server.
        }

        /// <summary>
        /// Takes text already wrapped by the caller and only recomputes heights. With a null font,
        /// the call throws and is caught, so the canvas falls back to 15.
        /// </summary>
        public void updatePreformattedDescription(string desc) {
            unformattedDesc = desc;
            description = desc;
            try {
                textCanvasHeight = (int)font.MeasureString(description).Y + 6;
            } catch {
                textCanvasHeight = 15;
            };
            botOffset = new Vector2(0, textCanvasHeight);
            source.Height = textCanvasHeight + sourceBot.Height;
        }


        public override void draw(Vector2 position, SpriteBatch batch) {
            // Stretches the single-pixel row at y 64 into a 272 by canvas-height block. The
            // 2-pixel bottom strip then goes at the scaled canvas height below the top.
            batch.Draw(SCREEN_MANAGER.MenuArt[294], new Rectangle((int)position.X, (int)position.Y, (int)(272 * CONFIG.uiScale), (int)(textCanvasHeight * CONFIG.uiScale)), sourceCenter, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position + botOffset * CONFIG.uiScale, sourceBot, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(font, description, position + textOffset * CONFIG.uiScale, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    public class TipStatLarge : TipElement {
        private Vector2 nameOffset;
        private Vector2 valueOffset;
        private Color color;
        public string name;
        public string value;
        public bool red;
        private SpriteFont font = SCREEN_MANAGER.FF16;
        public TipStatLarge(string statName, string statValue) {
            name = statName;
            value = statValue;
            order = 30;
            if (CONFIG.rendering) {
                source = new Rectangle(0, 245, 272, 36);
                color = new Color(215, 252, 255, 255);
                nameOffset = new Vector2(12, 6);
                font = SCREEN_MANAGER.FF16;
                try {
                    // Right-aligns the value 10 pixels inside the 272 row. A value 50 wide starts
                    // at 212 and ends at 262. If measuring throws, the offset is pushed to the
                    // right edge.
                    valueOffset = new Vector2(272 - font.MeasureString(value).X - 10, 6);
                } catch {
                    valueOffset = new Vector2(272, 3);
                }
                // Uses the 36-pixel source row as the element's height.
                height = source.Height;
            }
        }
        
        public void updateStat(string newValue) {
            value = newValue;
            try {
                valueOffset = new Vector2(272 - font.MeasureString(value).X - 10, 6);
            } catch {
                valueOffset = new Vector2(272, 3);
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch) {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            // The red flag recolours both name and value. Otherwise both use the element's own
            // colour.
            if (red) {
                batch.DrawString(font, name, position + nameOffset * CONFIG.uiScale, Color.Red, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                batch.DrawString(font, value, position + valueOffset * CONFIG.uiScale, Color.Red, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            } else {
                batch.DrawString(font, name, position + nameOffset * CONFIG.uiScale, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                batch.DrawString(font, value, position + valueOffset * CONFIG.uiScale, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            }
        }
    }
    public class TipCostElement : TipElement {
        private Color color;
        public string c;
        private SpriteFont font;
        public Vector2 valueOffset;
        public TipCostElement(string cost) {
            // Unlike the other elements, the art row, font and offset are set up whether or not
            // rendering is on.
            source = new Rectangle(0, 407, 272, 38);
            order = 100000;
            c = cost;
            color = new Color(215, 252, 255, 255);
            height = source.Height;
            font = SCREEN_MANAGER.FF16;
            try {
                // Leaves a 34-pixel right margin. A cost 40 wide starts at 198 and ends at 238.
                valueOffset = new Vector2(272 - font.MeasureString(c).X - 34, 6);
            } catch {
                valueOffset = new Vector2(272, 3);
            }
        }

        public void updateStat(string newValue) {
            c = newValue;
            try {
                valueOffset = new Vector2(272 - font.MeasureString(c).X - 34, 6);
            } catch {
                valueOffset = new Vector2(272, 3);
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch) {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(font, c, position + valueOffset * CONFIG.uiScale, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }

    public class TipStatSmall : TipElement {
        private Vector2 nameOffset;
        private Vector2 valueOffset;
        private Color color;
        public string name;
        public string value;
        private SpriteFont font;
        private bool highlighted;

        /// <summary>
        /// Runs the two-argument constructor first, then swaps in the art row at y 355. That
        /// assignment happens even when rendering is off.
        /// </summary>
        public TipStatSmall(string statName, string statValue, bool highlighted) : this(statName, statValue) {
            this.highlighted = highlighted;
            source = new Rectangle(0, 355, 272, 26);
        }

        public TipStatSmall(string statName, string statValue) {
            name = statName;
            value = statValue;
            order = 100;
            if (CONFIG.rendering) {
                source = new Rectangle(0, 281, 272, 26);
                color = new Color(215, 252, 255, 174);
                nameOffset = new Vector2(12, 2);
                font = SCREEN_MANAGER.FF12reg;
                try {
                    valueOffset = new Vector2(272 - font.MeasureString(value).X - 10, 2);
                } catch {
                    valueOffset = new Vector2(272, 0);
                }
                // Height comes from the art at index 50 rather than from the 26-pixel source row.
                height = SCREEN_MANAGER.MenuArt[50].Height;
            }
        }
        
        public void updateStat(string newValue) {
            value = newValue;
            try {
                valueOffset = new Vector2(272 - font.MeasureString(value).X - 10, 2);
            } catch {
                valueOffset = new Vector2(272, 0);
            }
        }

        public override void draw(Vector2 position, SpriteBatch batch) {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(font, name, position + nameOffset, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
            // The value uses the shared bright text colour, while the name uses this element's
            // partly transparent colour.
            batch.DrawString(font, value, position + valueOffset, CONFIG.textBrightColor, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
