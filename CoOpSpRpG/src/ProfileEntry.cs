/*
 * Shows one saved profile as a row of child canvases: a square image area, a column with the name
 * label, the time label and three tier progress mini bars, and a column with Select and Delete
 * buttons. The constructor builds the whole row through SetupEntry, and SetData later refills the
 * two labels. Both buttons call back through the delegates given to the constructor and pass the
 * entry itself, so one handler can serve every row. Mouse input is passed down only to children
 * under the cursor. reposition places the visible children one below another.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using WaywardExtensions;
using System.Windows.Forms;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace CoOpSpRpG
{
    public class ProfileEntry : Canvas
    {
        public delegate void ClickProfileDelEvent(ProfileEntry saveEntry);

        public delegate void ClickProfileEvent(ProfileEntry saveEntry);

        private Color baseColor;
        private int headPosition;
        private int selectorID = -1;

        private Color selectionColor = new Color(197, 250, 255, 42);
        private Rectangle selectionBox;
        private Rectangle originBox;
        private Rectangle targetBox;
        private Rectangle boxTL;

        public Point grid;
        public Vector2 location;
        public TriggerEvent quest;
        public bool hasDestination;
        public bool tracked;
        public ClickProfileEvent clickEvent;
        public ClickProfileDelEvent deleteEvent;
        private Label nameLabel;

        private Label timePlayedLabel;
        public TierProgressMiniBar tier1prog;
        public TierProgressMiniBar tier2prog;
        public TierProgressMiniBar tier3prog;

        public ProfileEntry(string name, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickProfileEvent method, ClickProfileDelEvent delMethod) : 
            base(name, SCREEN_MANAGER.white, posX, posY, offsetX, offsetY, width, height, SortType.horizontal)
        {
            this.name = name;
            this.textureBase = textureBase;
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.boxTL = new Rectangle(0, 0, 8, 8);
            this.baseColor = new Color(196, 250, 255, 15);
            this.clickEvent = method;
            this.deleteEvent = delMethod;
            this.currentValue = 1;
            this.posX = posX;
            this.posY = posY;
            this.selectionBox = Rectangle.Empty;

            this.sortType = SortType.horizontal;
            
            region = new Rectangle(posX, posY, width, height);
            this.inicialize();

            this.SetupEntry();
        }

        public void SetData(string name, string time)
        {
            this.nameLabel.setText(name);
            this.timePlayedLabel.setText(time);
        }

        public void SetupEntry()
        {
            this.AddCanvas("Image canvas", SCREEN_MANAGER.white, 0, 0, this.height, this.height, SortType.none);

            // The metadata column gets whatever width the square image canvas (height by height)
            // and the 80-pixel button column leave. For example, width 500 and height 90 give 500
            // - 90 - 80 = 330.
            int metaDataWidth = this.width - this.height - 80;

            var metaDataCanvas = AddCanvas("Metadata canvas", SCREEN_MANAGER.white, 0, 0, metaDataWidth, this.height/3, SortType.vertical);
            // The name and time labels each take a third of the entry height, and the research
            // canvas below them takes the last third.
            nameLabel = (Label)metaDataCanvas.AddLabel(this.name, SCREEN_MANAGER.FF16, 0, 0, metaDataWidth, this.height / 3, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 8);
            timePlayedLabel = (Label)metaDataCanvas.AddLabel("time played", SCREEN_MANAGER.FF14, 0, 0, metaDataWidth, this.height / 3, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 8);

            // The research canvas uses SortType.horizontal, so the three bars are flowed side by
            // side with the offsets given here as gaps.
            var researchCanvas = metaDataCanvas.AddCanvas("Research prog canvas", SCREEN_MANAGER.white, 0, 0, metaDataWidth, this.height / 3, SortType.horizontal);
            // Each bar is a third of the metadata width less 8 pixels. With a 330-pixel column
            // that is 110 - 8 = 102.
            tier1prog = (TierProgressMiniBar)researchCanvas.AddMiniTier("t1", SCREEN_MANAGER.white, 2, 4, metaDataWidth / 3 - 8, this.height / 3 - 8, LOOTBAG.tier1MaxProgress, CONFIG.t1ReserachColor);
            tier2prog = (TierProgressMiniBar)researchCanvas.AddMiniTier("t2", SCREEN_MANAGER.white, 5, 4, metaDataWidth / 3 - 8, this.height / 3 - 8, LOOTBAG.tier2MaxProgress, CONFIG.t2ReserachColor);
            tier3prog = (TierProgressMiniBar)researchCanvas.AddMiniTier("t3", SCREEN_MANAGER.white, 5, 4, metaDataWidth / 3 - 8, this.height / 3 - 8, LOOTBAG.tier3MaxProgress, CONFIG.t3ReserachColor);
            
            tier1prog.baseColor = CONFIG.t1UnderColor;
            tier2prog.baseColor = CONFIG.t2UnderColor;
            tier3prog.baseColor = CONFIG.t3UnderColor;

            var buttonCanvas = AddCanvas("Button wrap", SCREEN_MANAGER.white, 0, 0, 80, this.height, SortType.vertical);
            // Select is 28 pixels shorter than the entry, so together with the 28-pixel Delete
            // button the column fills the full height.
            buttonCanvas.AddButton("Select", SCREEN_MANAGER.white, 0, 0, 80, this.height-28, SelectClick, SCREEN_MANAGER.FF20, CONFIG.textBrightColor);
            buttonCanvas.AddButton("Delete", SCREEN_MANAGER.white, 0, 0, 80, 28, DeleteClick, SCREEN_MANAGER.FF16, CONFIG.textColorMedium);
            // Last() is the Delete button just added. Scaling its colour by 0.5 halves all four
            // channels, alpha included, which dims it next to Select.
            buttonCanvas.elementList.Last().baseColor = buttonCanvas.elementList.Last().baseColor * 0.5f;
            // Milestone markers for each bar come from the matching LOOTBAG list, one marker per
            // entry.
            foreach (var item in LOOTBAG.tier1MileStones)
            {
                this.tier1prog.addMilesStone(item.value);
            }
            foreach (var item in LOOTBAG.tier2MileStones)
            {
                this.tier2prog.addMilesStone(item.value);
            }
            // The third bar takes its markers from the tier 3 milestone list.
            foreach (var item in LOOTBAG.tier3MileStones)
            {
                this.tier3prog.addMilesStone(item.value);
            }
        }

        public void DeleteClick(GuiElement sender)
        {
            // Passes this entry rather than the button, so the handler knows which profile row was
            // asked to be deleted.
            this.deleteEvent(this);
        }

        public void SelectClick(GuiElement sender)
        {
            // Like DeleteClick, this hands the owning entry to the handler instead of the clicked
            // button.
            this.clickEvent(this);
        }

        /// <summary>
        /// A left click inside the row gives the row focus and clears hasFocus on every child
        /// before any child sees the event. After that, only children whose region meets the cursor
        /// receive the event. Moving outside the row only clears mouseOver, and children are not
        /// called.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (this.region.Intersects(mousePos) && this.isVisible)
            {
                if (mouseClick == MouseAction.leftClick)
                {
                    this.hasFocus = true;
                }
                mouseOver = true;
                foreach (GuiElement item in this.elementList)
                {
                    if (mouseClick == MouseAction.leftClick)
                    {
                        item.hasFocus = false;
                    }
                    if (item.region.Intersects(mousePos))
                    {
                        item.mouseCheck(mousePos, mouseClick);
                    }
                }
            }
            else
            {
                mouseOver = false;
            }
        }

        public void Placeholder(object sender)
        {
        }

        public override void reposition(bool autoscale)
        {
            headPosition = 0;
            // Hidden children are skipped and take no space. Each visible child's offsetY is added
            // to its own position and again to the running head. For example, heights 30 and 40
            // with offsetY 0 and 5 put the first child at posY and the second at posY + 5 + 30 =
            // 35, leaving headPosition at 75.
            foreach (GuiElement item in this.elementList)
            {
                if (item.isVisible)
                {
                    item.reposition(posX + item.offsetX, posY + item.offsetY + headPosition, false);
                    headPosition += item.height + item.offsetY;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                // Only the alpha byte is scaled, and the cast truncates. A base alpha of 15 at
                // multiplier 0.5 becomes 7.
                if (alphaMultiplier != 1.0f)
                {
                    var intColor = baseColor;
                    intColor.A = (byte)((float)intColor.A * alphaMultiplier);

                    spriteBatch.Draw(textureBase, region, intColor);
                }
                else
                {
                    spriteBatch.Draw(textureBase, region, baseColor);
                }
                // Children are drawn after the background and are not checked for visibility here.
                // Each one handles its own isVisible.
                foreach (GuiElement item in this.elementList)
                {
                    item.Draw(spriteBatch);
                }
            }
        }
    }
}
