/*
 * Builds and runs one row of a scrollable research list. SetupEntry fills the row with a tier/type
 * icon, an optional tip label, a research progress bar and a control button, all bound to one
 * ResearchProgress. A left click on the row focuses it and passes the row to clickevent; the
 * button passes the row's research to clickbutton. update fades the row background on hover or
 * focus and turns the button state on when the research is CHARACTER_DATA.currentResearch. Once
 * the research completes, update hides the row and asks the parent ScrollCanvas to delete it and
 * re-sort. update reads resButton, which only SetupEntry creates, so SetupEntry must run before
 * the first update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
    public class ResearchEntry : Canvas
    {
        public delegate void ClickButton(ResearchProgress researchProg);
        public delegate void ClickEntry(ResearchEntry guiElement);
        Color selectionColor = new Color(197, 250, 255, 42);
        Color baseColor;
        Rectangle selectionBox;
        Rectangle originBox;
        Rectangle targetBox;
        Rectangle boxTL;
        /// <summary>
        /// Kept in 0..1; it drives the background alpha between 68 and 220, or up to 235 while
        /// focused.
        /// </summary>
        float alphaPhase;
        public Point grid;
        public Vector2 location;
        public TriggerEvent quest;
        public bool hasDestination;
        public bool tracked;
        public ResearchProgress research;

        public ClickButton clickbutton;
        public ClickEntry clickevent;
        public GuiElement distanceLabel;
        public GuiElement trackButton;
        GuiElement resButton;
        ScrollCanvas parent;
        /// <summary>
        /// The region is built from posX/posY and width/height before inicialize() is called.
        /// </summary>
        public ResearchEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType,
            ClickEntry methodEvent, ClickButton methodButton, ScrollCanvas parent) :
            base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.parent = parent;
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            boxTL = new Rectangle(0, 0, 8, 8);

            baseColor = new Color(114, 146, 149, 68);
            clickbutton = methodButton;
            clickevent = methodEvent;
            currentValue = 1; //priority
            this.posX = posX;
            this.posY = posY;
            selectionBox = Rectangle.Empty;
            region = new Rectangle(posX, posY, width, height);
            inicialize();

        }
        /// <summary>
        /// Adds the row's child elements to a full-size "base" canvas, so every child moves and
        /// draws through that canvas.
        /// </summary>
        public void SetupEntry(ResearchProgress research)
        {
            this.research = research;
            int qFontHeight = 32;
            int barGap = 34;

            Module module = null;
            // The module is looked up only when the id is a key of LOOTBAG.modules; it is used
            // only as a fallback source for the tip text.
            if (research != null && LOOTBAG.modules.ContainsKey(research.id))
                module = TILEBAG.getModule(LOOTBAG.modules[research.id]);

            var entryBase = AddCanvas("base", SCREEN_MANAGER.GameArt[140],
                       0, 0, width, height, SortType.none);

            Rectangle SRC = new Rectangle();
            // Chooses the icon row from the absolute tier: 1, 2 and 3 map to rows 0, 1 and 2, and
            // any other tier maps to row 3. A tier of -2 therefore picks the same row as 2.
            switch (Math.Abs(research.tier))
            {
                case 1: SRC.Y = 0; break;
                case 2: SRC.Y = 1; break;
                case 3: SRC.Y = 2; break;
                default: SRC.Y = 3; break;

            }
            // Chooses the icon column by type: ship 0, turret 1, module 2, and any other type 3.
            switch (research.researchType)
            {
                case ResearchType.ship: SRC.X = 0; break;
                case ResearchType.turret: SRC.X = 1; break;
                case ResearchType.module: SRC.X = 2; break;
                default: SRC.X = 3; break;

            }
            // Scales to 60-pixel cells, so a tier 2 turret reads the source rectangle (60, 60, 60,
            // 60).
            SRC.X *= 60;
            SRC.Y *= 60;
            SRC.Width = 60;
            SRC.Height = 60;
            // The icon is square, height by height.
            entryBase.AddCanvas("Icon", SCREEN_MANAGER.GameArt[154],
            0, 0, height, height, SortType.vertical, Color.White, SRC);

            // The column width is the row width minus the icon and the 34-pixel button; width 400
            // and height 60 give 306.
            var resbox = entryBase.AddCanvas("Name Prog canvas", SCREEN_MANAGER.white,
            0, 0, width - height - barGap, height, SortType.vertical);

            
            if (research != null)
            {
                // A tip found in LOOTBAG.tips takes precedence over the module's own tip.
                if (LOOTBAG.tips.ContainsKey(research.id))
                    resbox.addLabel(LOOTBAG.tips[research.id], SCREEN_MANAGER.FF14, 4, -2, 70, qFontHeight, new Color(167, 192, 195));
                else if (module != null && module.tip != null)
                    resbox.addLabel(module.tip.tip, SCREEN_MANAGER.FF14, 4, -2, 70, qFontHeight, new Color(167, 192, 195));
            }
            // The bar height is the row height minus 32 for the tip line and 4 more, so a 60-pixel
            // row gets a 24-pixel bar.
            resbox.AddResearchBar("progress bar", SCREEN_MANAGER.white,
               SCREEN_MANAGER.white, 0, 4,
               width - height - barGap, height - qFontHeight - 4, SCREEN_MANAGER.FF12, research);

            // btnREC, A and B are 34×60 slices of GameArt[141] at x 36, 0 and 72.
            Rectangle btnREC = new Rectangle(36, 0, 34, 60);

            Rectangle A = new Rectangle(0, 0, 34, 60);
            Rectangle B = new Rectangle(36 * 2, 0, 34, 60);
           resButton = entryBase.AddAdvancedButton("Controll research", SCREEN_MANAGER.GameArt[141], btnREC, A, B, 0, 0, barGap, height, controlResearch);


        }
        /// <summary>
        /// Inside a visible row, a left click focuses the row only when clickevent is set. Every
        /// left click also clears the focus of all direct children before the check is forwarded to
        /// the children under the pointer.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos) && isVisible)
            {
                if (mouseClick == MouseAction.leftClick)
                {
                    if (clickevent != null)
                    {
                        hasFocus = true;
                        clickevent(this);
                    }
                }
                mouseOver = true;
                foreach (GuiElement g in elementList)
                {
                    if (mouseClick == MouseAction.leftClick)
                        g.hasFocus = false;
                    if (g.region.Intersects(mousePos))
                        g.mouseCheck(mousePos, mouseClick);
                }
            }
        }

        public void Placeholder(object sender)
        {

        }
        /// <summary>
        /// Button callback; it passes this row's research rather than the button that was clicked.
        /// </summary>
        void controlResearch(GuiElement sender)
        {
            clickbutton(research);
        }
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            moveRegion(elapsed);
            if (animateAlpha) interpolateAlpha(elapsed);

            // isVisible is cleared first, so the removal runs once. The parent is then flagged for
            // re-sort, given the row for scheduled deletion, and repositioned.
            if (research != null && research.complete && parent != null && isVisible)
            {
                isVisible = false;
                parent.resortScheduled = true;
                parent.scheduleDelete(this);
                parent.reposition(false);

            }
            // Hover raises alphaPhase by 2 per second and leaving lowers it at the same rate, so a
            // full fade takes half a second. Focus pins the phase at 1 and adds 15 to the top
            // alpha.
            byte boost = 0;
            if (!hasFocus)
            {
                if (mouseOver)
                    alphaPhase += elapsed * 2;
                else alphaPhase -= elapsed * 2;
            }
            else
            {
                alphaPhase = 1;
                boost = 15;
            }
            alphaPhase = MathHelper.Clamp(alphaPhase, 0, 1);
            // The phase is clamped first, so the eased alpha stays between 68 and 220 + boost.
            baseColor.A = (byte)ToolBox.easeInEaseOut(68f, 220 + boost, alphaPhase);

            // Children receive this row's alphaMultiplier every frame before their own update.
            foreach (GuiElement g in elementList)
            {
                g.alphaMultiplier = alphaMultiplier;
                g.update(elapsed, mousePos, mouseState);
            }
            // The button state is on only for the row whose research is the current research.
            if (CHARACTER_DATA.currentResearch != null)
            {
                if (CHARACTER_DATA.currentResearch == research)
                    resButton.state = true;
                else resButton.state = false;
            }
            else resButton.state = false;


            // Cleared after the fade has read it, so hover stays true only on frames where
            // mouseCheck sets it again.
            mouseOver = false;
        }

        /// <summary>
        /// The background alpha is scaled by alphaMultiplier; a focused row draws the background a
        /// second time, making it more opaque.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                if (alphaMultiplier != 1)
                {
                    Color col = baseColor;
                    col.A = (byte)(col.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, col);
                }
                else spriteBatch.Draw(textureBase, region, baseColor);
                if (hasFocus)
                    spriteBatch.Draw(textureBase, region, baseColor);
                foreach (GuiElement g in elementList)
                    g.Draw(spriteBatch);
            }
        }
    }
}
