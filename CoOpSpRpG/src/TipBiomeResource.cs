/*
 * Builds a tooltip row for an item's resource: its name, icon, base yield and rarity. All of these
 * are looked up once in the constructor from ITEMBAG and ORE_BAG tables keyed by item type. draw
 * then only blits the background strip, the icon and the text at fixed offsets scaled by uiScale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TipBiomeResource : TipElement
    {
        Vector2 nameOffset;
        Vector2 valueOffset;

        Color color;
        public string name;
        public string value;
        public float fvalue;
        SpriteFont font;
        SpriteFont fontSmall;

        Rectangle resourceUnderSource = new Rectangle(0,743,272,51);
        Rectangle iconArtSource = Rectangle.Empty;
        Color yieldColor = Color.White;


        Rarity rarity;
        Color rarityColor;
        float yield;
        Vector2 rarityOffset;

        /// <summary>
        /// Items without table entries keep the empty name, the empty icon rectangle, a yield of 0
        /// and the default rarity.
        /// </summary>
        public TipBiomeResource(InventoryItemType itemType)
        {
            source = resourceUnderSource;
            order = 100;
            this.color = new Color(215, 252, 255, 174);
            name = "";
            if(ITEMBAG.defaultTip.ContainsKey(itemType))
            {
                name = ITEMBAG.defaultTip[itemType].tip;
            }
            font = SCREEN_MANAGER.FF14;
            fontSmall = SCREEN_MANAGER.FF12reg;
            nameOffset = new Vector2(source.Width - (font.MeasureString(name).X) - 10, 2);

            if (ITEMBAG.defaultIcons.ContainsKey(itemType))
            {
                iconArtSource = ITEMBAG.defaultIcons[itemType];
            }

            if (ORE_BAG.ItemOre.ContainsKey(itemType))
            {
                // The ore color is the key shared by the yield and rarity tables.
                Color key = ORE_BAG.ItemOre[itemType];
                yield = ORE_BAG.oreYeild[key];
                // Negative yields are tinted red; all others stay white.
                if (yield < 0)
                {
                    yieldColor = new Color(229, 69, 69);
                }
                if (ORE_BAG.oreRarity.ContainsKey(key))
                {
                    rarity = ORE_BAG.oreRarity[key];
                    rarityColor = CONFIG.GetRarityColor(rarity);
                }

            }


            rarityOffset = Vector2.Zero;
            // Right-aligns the rarity text with a 4 pixel margin. Without a rarity entry, rarity
            // is the enum default and rarityColor stays default(Color), with every channel zero.
            rarityOffset.X = source.Width - fontSmall.MeasureString(rarity.ToString()).X - 4;
        }

        public override void draw(Vector2 position, SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, resourceUnderSource, Color.White, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            // The icon box is 53x53 and is drawn one pixel up and left of the row origin.
            batch.Draw(SCREEN_MANAGER.GameArt[31], new Rectangle((int)(position.X - 1), (int)(position.Y - 1), 53, 53), iconArtSource, Color.White);
            batch.DrawString(font, name, position + new Vector2(56, 4), color, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(fontSmall, "Base yield:", position + new Vector2(56, 30), CONFIG.textBrightColor, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            // The yield number follows the "Base yield:" label at x 126.
            batch.DrawString(fontSmall, yield.ToString(), position + new Vector2(126, 30), yieldColor, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(fontSmall, rarity.ToString(), position + rarityOffset + new Vector2(0, 30), rarityColor, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
