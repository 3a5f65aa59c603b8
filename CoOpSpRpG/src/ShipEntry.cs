/*
 * Shows one hull as a clickable card with a title, the hull picture and a thumbnail of the
 * selected stored design, and steps through those designs in a ring. FillEntry must run first,
 * since it sets the name list, thumbnails and variantImage that NextVariant and PreviousVariant
 * move through via showVariant. A left click inside the card marks it focused and hands it to an
 * owning LogisticCanvas. Disposse frees the textures FillEntry kept.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// A hull card in the logistics and outfit lists: the hull's name and picture and one of its
    /// stored designs. variantID is 1-based, 0 while the hull has no design; clicking the card
    /// focuses it in its LogisticCanvas.
    /// </summary>
    public class ShipEntry : Canvas
    {
        public List<string> nameList = new List<string>();
        public List<string> priceList = new List<string>();
        public int variantID;
        public int mass;
        Canvas owner;
        List<Texture2D> textures = new List<Texture2D>();
        List<Texture2D> variants = new List<Texture2D>();
        GuiElement variantImage;

        public ShipEntry(string name, int posX, int posY, int offsetX, int offsetY, int width, int height, Color color, Canvas owner)
            : base(name, SCREEN_MANAGER.white, posX, posY, offsetX, offsetY, width, height, SortType.vertical, color)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The hull's maps and design thumbnails are kept so Disposse can free them.
        /// </summary>
        public void FillEntry(Texture2D diffuse, Texture2D roughness, Texture2D normal, Texture2D emission, List<Texture2D> botList, int mass, int surface, string displayName, List<string> nameList, List<string> priceList)
        {
            this.mass = mass;
            this.nameList = nameList;
            this.priceList = priceList;
            // Any of these maps may be null; Disposse skips null entries.
            textures.AddRange(new Texture2D[] { diffuse, roughness, normal, emission });
            variants = botList;
            variantID = nameList.Count > 0 ? 1 : 0;
            AddLabel(displayName, SCREEN_MANAGER.FF14, 0, 0, width, 30, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.center, 0);
            AddImage("hull", diffuse, 10, 0, width - 20, 220, Color.White);
            // With no design the thumbnail shows the plain white texture, and variantID stays 0.
            variantImage = AddImage("design", variantID > 0 ? variants[0] : SCREEN_MANAGER.white, 10, 10, width - 20, 150, Color.White);
        }

        public void NextVariant()
        {
            // Wraps forward in the 1-based range; with 3 names, 3 gives 3 % 3 + 1 = 1 and 1 gives
            // 2.
            showVariant(variantID % nameList.Count + 1);
        }

        public void PreviousVariant()
        {
            // Adding Count before subtracting keeps the value non-negative; with 3 names, 1 gives
            // (1 + 3 - 2) % 3 + 1 = 3.
            showVariant((variantID + nameList.Count - 2) % nameList.Count + 1);
        }

        void showVariant(int id)
        {
            variantID = id;
            // variantID changes even when no thumbnail exists for id; the image then keeps its
            // previous texture.
            if (variantImage != null && id - 1 < variants.Count)
            {
                variantImage.textureBase = variants[id - 1];
            }
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            base.mouseCheck(mousePos, mouseClick);
            // The click must land inside this card's region while it is visible.
            if (mouseClick == MouseAction.leftClick && isVisible && region.Intersects(mousePos))
            {
                hasFocus = true;
                LogisticCanvas list = owner as LogisticCanvas;
                if (list != null)
                {
                    list.SetFocusedElement(this);
                }
            }
        }

        public void Disposse()
        {
            foreach (Texture2D t in textures)
            {
                if (t != null)
                {
                    t.Dispose();
                }
            }
            foreach (Texture2D t in variants)
            {
                t.Dispose();
            }
        }
    }
}
