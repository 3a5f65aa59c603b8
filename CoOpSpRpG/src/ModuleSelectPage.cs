/*
 * Builds a page of selector rows stacked downward from a start height and stops adding once a row
 * would pass a maximum height. Each add method checks whether the new row fits before appending
 * it. It then moves height down by that row's height and shrinks gapFiller, so the background
 * covers only the space below the last row. Consecutive addItem calls share one ItemRow, holding
 * up to three items, and any header or research row closes the open item row. Hover, visibility
 * and draw calls are passed on to every row in order.
 */
namespace CoOpSpRpG
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;

    public class ModuleSelectPage
    {
        /// <summary>
        /// Rows in top-to-bottom order; draw paints them in this order over the gap filler.
        /// </summary>
        public List<ModSelectorRow> rows;

        /// <summary>
        /// Y coordinate where the next row will be placed; grows by each accepted row's height.
        /// </summary>
        public int height;
        private int maxHeight;
        /// <summary>
        /// Item row still taking items; null means the next addItem opens a new row.
        /// </summary>
        private ItemRow currentRow;
        private int itemRowCount;
        /// <summary>
        /// Background area from the bottom of the last row down to maxHeight. Example: max 500 and
        /// start 100 give Y 100 and Height 400; after a 40-high header they become Y 140 and Height
        /// 360.
        /// </summary>
        private Rectangle gapFiller;

        private const int padx = 0;

        public ModuleSelectPage(int max, int start) {
            this.maxHeight = max;
            this.height = start;
            gapFiller = new Rectangle(0, start, SCREEN_MANAGER.MenuArt[16].Width, max - start);
            
            this.rows = new List<ModSelectorRow>();
        }

        public bool addHeader(string header) {
            // Closing the open item row makes an item added after this header start a fresh row
            // below it instead of joining the row above.
            currentRow = null;
            itemRowCount = 0;
            HeaderRow temp = new HeaderRow(new Vector2(0, height), header);
            // A row is accepted only if its bottom stays at or above maxHeight; otherwise nothing
            // changes and false tells the caller the page is full.
            if (height + temp.height <= maxHeight) {
                rows.Add(temp);
                height += temp.height;
                //padding
                gapFiller.Y += temp.height;
                gapFiller.Height -= temp.height;
                return true;
            }
            return false;
        }

        public bool addResearchItem(ResearchProgress item) {
            currentRow = null;
            itemRowCount = 0;
            ResearchRow temp = new ResearchRow(new Vector2(0, height), item);
            if (height + temp.height <= maxHeight) {
                rows.Add(temp);
                height += temp.height;
                //padding
                gapFiller.Y += temp.height;
                gapFiller.Height -= temp.height;
                return true;
            }
            return false;
        }

        public bool addItem(ModSelector item) {
            // Joining the open row adds no height, so no fit check is needed and this branch
            // always returns true.
            if (currentRow != null) {
                //add item
                currentRow.addItem(item);
                itemRowCount++;
                // Trace: item 1 opens a row with count 1, items 2 and 3 join it, and count 3
                // closes the row, so item 4 opens a new row below.
                if (itemRowCount >= 3) {//arbitrary for now
                    itemRowCount = 0;
                    currentRow = null;
                }
                return true;
            } else {
                ItemRow temp = new ItemRow(new Vector2(0, height));
                // A new item row needs the same fit check as headers; if it does not fit, the item
                // is dropped and false is returned.
                if(height + temp.height <= maxHeight) {
                    rows.Add(temp);
                    height += temp.height;
                    //padding
                    gapFiller.Y += temp.height;
                    gapFiller.Height -= temp.height;

                    //start out the row
                    itemRowCount = 1;
                    currentRow = temp;
                    currentRow.addItem(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every row is asked, not stopping at the first hit, so each row's hover runs
        /// (ResearchSelector uses it to set or clear its glow); if several rows report an item, the
        /// last one wins.
        /// </summary>
        public MenuListItem hover(Rectangle clickpos) {
            MenuListItem toret = null;

            foreach (ModSelectorRow row in rows) {
               MenuListItem temp = row.hover(clickpos);
                if (temp != null) {
                    toret = temp;
                }
            }
            return toret;
        }

        public void makeInvisible() {
            foreach (ModSelectorRow row in rows) {
                row.makeInvisible();
            }
        }

        public void makeVisible() {
            foreach (ModSelectorRow row in rows) {
                row.makeVisible();
            }
        }


        /// <summary>
        /// Hands the same queue to each row in list order.
        /// </summary>
        public void makeVisible(Queue<ModSelector> toLoad) {
            foreach (ModSelectorRow row in rows) {
                row.makeVisible(toLoad);
            }
        }

        public void draw(SpriteBatch batch) {
            // The gap filler is drawn first so the rows appear on top of it.
            batch.Draw(SCREEN_MANAGER.MenuArt[16], gapFiller, Color.White);
            foreach(ModSelectorRow row in rows) {
                row.draw(batch);
            }
        }
    }
}
