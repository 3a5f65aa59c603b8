/*
 * Presents one research project in the UI. ResearchOption is a stand-alone 300x80 button showing
 * an orange progress fill, a shortened name and the credits still due, and startResearch makes its
 * project the current research. ResearchRow wraps a ResearchSelector, so a research card can be
 * stacked as a row in ModuleSelectPage. ResearchSelector draws a card with a centered name, a
 * cropped progress bar and a right-aligned cost, and glows while hovered. Both pick a name from
 * LOOTBAG tips first, then from the module's tooltip via TILEBAG, then a placeholder.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    using CoOpSpRpG;

    public class ResearchOption
    {
        /// <summary>
        /// Project whose id, paid, cost and complete values drive the text and fill.
        /// </summary>
        public ResearchProgress item;

        //layoutish things
        private Vector2 position;
        private Vector2 textPos;
        private Vector2 remainPos;
        private Rectangle region;
        private Rectangle progressRect;
        private Rectangle iconRect;
        /// <summary>
        /// Width of the button and of a full progress fill.
        /// </summary>
        private const int wide = 300;

        //text stuffs
        public string fulltext = "";
        private string text = "";
        private string remaining = "";

        public ResearchOption(ResearchProgress research) {
            item = research;
            region = new Rectangle(0, 0, wide, 80);
            // The fill starts at wide times paid over cost in float math. Example: paid 250 of
            // cost 1000 gives a 75-pixel fill.
            progressRect = new Rectangle(0, 0, (int)((float)(wide)*((float)item.paid / (float)item.cost)), 80);
            iconRect = new Rectangle(256, 0, 32, 32);

            if (LOOTBAG.tips.ContainsKey(research.id)) {
                fulltext = LOOTBAG.tips[research.id];
            } else if (LOOTBAG.modules.ContainsKey(research.id)) {
                Module mod = TILEBAG.getModule(LOOTBAG.modules[research.id]);
                // The module's tooltip title is used when present, otherwise the generic "A
                // module".
                fulltext = (mod != null && mod.tip != null && mod.tip.tip != null) ? mod.tip.tip : "A module";
            } else {
                fulltext = "missing name";
            }
            // Names over 24 characters keep their first 24 and gain "...", so a 30-character name
            // is drawn as 27 characters.
            if (fulltext.Length > 24)
            {
                text = fulltext.Substring(0, 24) + "...";
            }
            else
            {
                text = fulltext;
            }
        }

        /// <summary>
        /// Must be called to place the button, since region and progressRect start at the origin.
        /// Text goes 38 pixels right of the corner, past the 32-wide icon, and 16 down; the
        /// remaining-credits line sits 30 below the text.
        /// </summary>
        public void setPos(Vector2 pos) {
            this.position = pos;
            textPos = pos;
            textPos.X += 38;
            textPos.Y += 16;
            remainPos = textPos;
            remainPos.Y += 30;
            region.X = (int)(pos.X);
            region.Y = (int)(pos.Y);
            this.progressRect.X = region.X;
            this.progressRect.Y = region.Y;
        }

        /// <summary>
        /// Call every cycle to see about updating the rectangles etc.
        /// </summary>
        /// <param name="elapsed"></param>
        public bool update(float elapsed) {
            // The fill and remaining text are recomputed on every call. Example: cost 1000 with
            // paid 400 gives a 120-pixel fill and 600 credits remaining. The return value reports
            // completion to the caller.
            progressRect.Width = (int)(wide * ((float)item.paid / (float)item.cost));
            remaining = SCREEN_MANAGER.formatCreditString((ulong)(item.cost - item.paid)) + " Credits";
            return item.complete;
        }

        /// <summary>
        /// Tests for the mouse click hitting this button
        /// </summary>
        /// <param name="click"></param>
        /// <returns></returns>
        public bool testClick(Rectangle click) {
            return click.Intersects(region);
        }

        /// <summary>
        /// Marks this research as the current item being researched.
        /// </summary>
        public void startResearch() {
            // Sets the shared current-research slot to this option's project.
            CHARACTER_DATA.currentResearch = item;
        }

        public void draw(SpriteBatch batch) {
            // Gray background, orange fill over it, then the 32x32 icon cut from GameArt[31] at
            // (256, 0), then text.
            batch.Draw(SCREEN_MANAGER.white, region, Color.DarkGray);
            batch.Draw(SCREEN_MANAGER.white, progressRect, Color.DarkOrange);
            batch.Draw(SCREEN_MANAGER.GameArt[31], position, iconRect, Color.White);
            if (item.complete)
            {
                batch.DrawString(SCREEN_MANAGER.Font1, "RESEARCH COMPLETE", textPos, Color.Red);
            } else {
                batch.DrawString(SCREEN_MANAGER.Font1, text, textPos, Color.Yellow);
                batch.DrawString(SCREEN_MANAGER.Font1, remaining, remainPos, Color.Yellow);
            }
        }
    }

    public class ResearchRow : ModSelectorRow
    {
        /// <summary>
        /// Card that does the hover test and drawing; this row only forwards to it.
        /// </summary>
        private ResearchSelector item;

        public ResearchRow(Vector2 pos, ResearchProgress loot) {
            item = new ResearchSelector(loot);
            // Assigning through the property also moves the card's hit region.
            item.position = pos;

            // Row height is the card texture's height, which ModuleSelectPage uses for stacking
            // and its fit check.
            this.height = SCREEN_MANAGER.MenuArt[66].Height;
        }
        /// <summary>
        /// Returns the card itself when hovered, so the caller gets the research item it holds.
        /// </summary>
        public override MenuListItem hover(Rectangle clickpos) {
            if (item.hover(clickpos)) {
                return item;
            }
            return null;
        }

        public override void makeInvisible() {
            item.visible = false;
        }

        public override void makeVisible() {
            item.visible = true;
        }

        public override void draw(SpriteBatch batch) {
            item.draw(batch);
        }
    }

    public class ResearchSelector : MenuListItem
    {
        /// <summary>
        /// Offsets of the bar, name and cost from the card's top-left corner.
        /// </summary>
        Vector2 progOffset;
        Vector2 nameOffset;
        Vector2 costOffset;
        Vector2 _position;
        string name;
        string cost;
        Rectangle progScaler;
        public ResearchProgress item;
        private static Color costColor = new Color(131, 184, 236, 255);


        public ResearchSelector(ResearchProgress p) {
            item = p;
            // Source rectangle for the bar texture: full height, with its width set in draw to
            // crop the bar to the progress fraction.
            progScaler = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[67].Height);
            if (LOOTBAG.tips.ContainsKey(item.id)) {
                this.name = LOOTBAG.tips[item.id];
            } else if (LOOTBAG.modules.ContainsKey(item.id)) {
                //module
                Module mod = TILEBAG.getModule(LOOTBAG.modules[item.id]);
                if (mod != null && mod.tip != null) {
                    this.name = mod.tip.tip;
                } else {
                    this.name = "A module";
                }
            } else {
                this.name = "missing name";
            }
            cost = SCREEN_MANAGER.formatCreditString((ulong)(item.cost));
            // The name is centered across the card and rounded to whole pixels; if measuring
            // fails, the offset stays zero and the name draws at the corner. Example: card 200
            // wide and text 80 wide give an X of 60.
            try {
                nameOffset = new Vector2((SCREEN_MANAGER.MenuArt[66].Width / 2 - SCREEN_MANAGER.FFSmall.MeasureString(this.name).X / 2), 9);
                nameOffset.X = (int)(nameOffset.X);
                nameOffset.Y = (int)(nameOffset.Y);
            } catch {
            }

            // The bar sits at (14, 39) and the cost row 9 pixels higher. The cost is shifted to
            // the bar's right end minus its text width and 5 pixels. Example: bar 170 wide and
            // text 40 wide give an X of 14 + 170 - 45 = 139.
            progOffset = new Vector2(14, 27 + 12);
            costOffset = progOffset;
            costOffset.Y -= 9;

            costOffset.X += SCREEN_MANAGER.MenuArt[67].Width;
            try {
                costOffset.X -= SCREEN_MANAGER.FFMed.MeasureString(cost).X + 5;
            } catch {
            }

            // Hit region matches the card texture; the position setter moves it.
            region = new Rectangle(0, 0, SCREEN_MANAGER.MenuArt[66].Width, SCREEN_MANAGER.MenuArt[66].Height);
        }

        /// <summary>
        /// Test if the given rectangle hovers over the item
        /// </summary>
        /// <param name="clickpos"></param>
        /// <returns></returns>
        public override bool hover(Rectangle clickpos) {
            // The hover test also sets glow, so the highlight follows the last test; an invisible
            // card never counts as hovered.
            bool retValue = visible && clickpos.Intersects(region);
            glow = retValue;
            return retValue;
        }

        /// <summary>
        /// Actually a bit of a dumb setter, because I have to setup a few region objects that need to change on item.position = Y
        /// </summary>
        public Vector2 position {
            get {
                return _position;
            }
            set {
                _position = value;
                region.X = (int)(value.X);
                region.Y = (int)(value.Y);
            }
        }

        public void draw(SpriteBatch batch) {
            if (visible) {
                // The bar crop is recomputed each draw as the bar width times paid over cost.
                progScaler.Width = (int)(SCREEN_MANAGER.MenuArt[67].Width * ((float)item.paid / (float)item.cost));
                batch.Draw(SCREEN_MANAGER.MenuArt[66], _position, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFSmall, this.name, _position + nameOffset, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[67], _position + progOffset, progScaler, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFMed, this.cost, _position + costOffset, costColor);
                if (glow) {
                    // The glow overlay is drawn last so it sits over the whole card.
                    batch.Draw(SCREEN_MANAGER.MenuArt[68], _position, Color.White);
                }
            }
        }
    }
}
