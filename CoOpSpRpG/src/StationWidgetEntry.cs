/*
 * Shows a list row that mirrors a GuiMapIcon: hovering the row marks the icon as hovered, and left
 * or right clicks call the icon's click actions. The constructor builds region, then runs
 * inicialize and the three-argument SetupEntry, which adds a square icon holder and a wider block
 * carrying the name. mouseCheck sets mouseOver, and update feeds that flag into a fading highlight
 * overlay and then clears it. The highlight therefore stays on only while mouseCheck keeps
 * reporting the cursor. reposition places the two blocks left to right, and Draw paints the
 * background, the overlay and the children.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class StationWidgetEntry : Canvas
    {
        private InventoryItemType itemType;
        private GuiMapIcon guiMapIcon;

        private Module originModule;

        /// <summary>
        /// Highlight drawn over the background. Its alpha starts at 0, so nothing shows until the
        /// row has been hovered.
        /// </summary>
        private Color overlayColor = new Color(196, 250, 255, 0);
        public StationWidgetEntry(string name, Texture2D texture, Rectangle iconSource, Color iconColor, GuiMapIcon guiMapIcon, int posX, int posY, int offsetX, int offsetY, int width, int height)
            : base(name, texture, posX, posY, offsetX, offsetY, width, height, SortType.none)
        {   
            textureBase =   texture;
            this.width =    width;
            this.height =   height;
            this.offsetX =  offsetX;
            this.offsetY =  offsetY;
            baseColor =     new Color(24, 31, 31, 15);

            // mouseCheck writes this icon's hover flag and calls its click actions, so it must not
            // be null.
            this.guiMapIcon = guiMapIcon;

            currentValue = 1;

            this.posX =     posX;
            this.posY =     posY;
            region =        new Rectangle(posX, posY, width, height);

            inicialize();
            SetupEntry(iconSource, iconColor, name);
        }

        #region Methods

        public void SetupEntry(Rectangle iconSource, Color color, string name)
        {
            this.name = name;

            // Square holder, height by height; the icon fills it, using the iconSource region of a
            // shared art sheet tinted with color.
            GuiElement iconHolder = AddCanvas("wrap", SCREEN_MANAGER.white, 0, 0, height, height, SortType.none, new Color(197, 250, 255, 25));
            iconHolder.AddIcon("Module Icon", SCREEN_MANAGER.GameArt[157], iconSource, 0, 0, height, height, color);

            // Offset 2 with width minus height minus 2 makes the blocks end exactly at the row's
            // right edge. In a 300 by 40 row, after reposition, the holder spans 0 to 40 and the
            // 258 wide block spans 42 to 300.
            GuiElement contextWrap = AddCanvas("wrap", SCREEN_MANAGER.white, 2, 0, width - height - 2, height, SortType.none, new Color(197, 250, 255, 12));
            // The name label gets half of width minus height, minus 1; a 300 by 40 row gives 129
            // pixels.
            contextWrap.AddLabel(name, SCREEN_MANAGER.FF14, 0, 0, ((width - height) / 2) - 1, height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 3);
        }

        /// <summary>
        /// Same layout as the three-argument overload plus a travel button sized like the label;
        /// the constructor calls the other overload.
        /// </summary>
        public void SetupEntry(Rectangle iconSource, Color color, string name, BasicButton.ClickEvent function)
        {
            this.name = name;

            GuiElement iconHolder = AddCanvas("wrap", SCREEN_MANAGER.white, 0, 0, height, height, SortType.none, new Color(197, 250, 255, 25));
            iconHolder.AddIcon("Module Icon", SCREEN_MANAGER.GameArt[157], iconSource, 0, 0, height, height, color);

            GuiElement contextWrap = AddCanvas("wrap", SCREEN_MANAGER.white, 2, 0, width - height - 2, height, SortType.none, new Color(197, 250, 255, 12));
            contextWrap.AddLabel(name, SCREEN_MANAGER.FF14, 0, 0, ((width - height) / 2) - 1, height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 3);
            contextWrap.AddButton("travel", SCREEN_MANAGER.white, 0, 0, ((width - height) / 2) - 1, height, null);
        }


        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // There is no else branch; clearing mouseOver is left to update.
            if (region.Intersects(mousePos) && isVisible)
            {
                guiMapIcon.mouseOver = true;

                mouseOver = true;

                foreach (GuiElement wrap in elementList)
                {
                    // Clicks anywhere in the row reach the map icon, not only clicks on a child.
                    // Children lose focus before any child under the cursor gets its own
                    // mouseCheck.
                    if (mouseClick == MouseAction.leftClick)
                    {
                        guiMapIcon.ClickAction();

                        wrap.hasFocus = false;
                    }
                    if (mouseClick == MouseAction.rightClick)
                    {
                        guiMapIcon.RightClickAction();

                        wrap.hasFocus = false;
                    }
                    if (wrap.region.Intersects(mousePos))
                    {
                        wrap.mouseCheck(mousePos, mouseClick);
                    }
                }
            }
        }

        public void Placeholder(object sender)
        {
        }

        public override void reposition(bool autoscale)
        {
            headPosition = 0;

            foreach (GuiElement i in elementList)
            {
                if (i.isVisible)
                {
                    i.reposition(posX + i.offsetX + headPosition, posY + i.offsetY, false);
                    headPosition = headPosition + i.width + i.offsetX;
                }
            }
        }
        #endregion

        #region Update
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            // Animates the overlay alpha between the bounds 0 and 40 at rate 500, depending on
            // whether mouseCheck reported the cursor since the last update.
            ToolBox.AnimateAlpha(ref overlayColor, 0, 40, mouseOver, elapsed, 500f);

            // Cleared right after use, so mouseCheck must set it again before the next update for
            // the row to still count as hovered.
            mouseOver = false;

            base.update(elapsed, mousePos, mouseState);
        }
        #endregion

        #region Draw
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                if (alphaMultiplier != 1f) //If visability changed
                {
                    // When faded, only the background is drawn, with scaled alpha, so the hover
                    // overlay is not shown; baseColor alpha 15 times 0.5 gives 7.
                    Color tempCol = baseColor; tempCol.A = (byte)(tempCol.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, tempCol);

                }
                else
                {
                    spriteBatch.Draw(textureBase, region, baseColor);
                    // The overlay goes over the background and under the children.
                    spriteBatch.Draw(textureBase, region, overlayColor);
                }

                foreach (GuiElement i in elementList)
                {
                    i.Draw(spriteBatch);
                }
            }
        }
        #endregion
    }
}
