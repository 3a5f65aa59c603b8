/*
 * Builds and runs one row of a resource list: a square icon followed by one or two formatted
 * numbers. The constructor only sets size, position and background. One SetupEntry overload must
 * then add the two child canvases, icon first and numbers second, and store the item type that the
 * hover tooltip needs. reposition lays the visible children out left to right, mouseCheck shows
 * the tooltip and passes the pointer on to children, and Draw paints the tinted background and
 * then each child. Only the float overload keeps its label, so SetValue can later refresh that
 * number in place.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// A resource row with an icon plus an available amount, and optionally a required amount or a
    /// live float value.
    /// </summary>
    public class ResourceLogisticEntry : Canvas
    {
        private InventoryItemType itemType;

        private Label valueLabel;

        public ResourceLogisticEntry(string name, Texture2D texture, int posX, int posY, int offsetX, int offsetY, int width, int height) : base(name, texture, posX, posY, offsetX, offsetY, width, height, SortType.none)
        {
            
            textureBase =   texture;
            this.width =    width;
            this.height =   height;
            this.offsetX =  offsetX;
            this.offsetY =  offsetY;
            // A mostly transparent tint; Draw scales its alpha further by alphaMultiplier.
            baseColor =     new Color(24, 31, 31, 15);


            currentValue = 1;

            this.posX =     posX;
            this.posY =     posY;
            region =        new Rectangle(posX, posY, width, height);

            inicialize();
        }

        #region Methods

        /// <summary>
        /// The two labels each take half of the context width, so available and required sit side
        /// by side.
        /// </summary>
        public void SetupEntry(Rectangle iconSource, string name, int available, int required, InventoryItemType itemtype)
        {
            this.name = name;

            itemType = itemtype;

            // The icon canvas is height by height, so the icon is as tall as the row: a 200 by 32
            // row gets a 32 by 32 icon.
            GuiElement iconHolder = AddCanvas("wrap", SCREEN_MANAGER.white, 0, 0, height, height, SortType.none, new Color(197, 250, 255, 25));
            iconHolder.AddIcon("Resource name", SCREEN_MANAGER.GameArt[31], iconSource, 0, 0, height, height, Color.White);

            // The context canvas fills the rest of the row after a 2 pixel gap. For a 200 by 32
            // row it is 166 wide, and reposition places it at x 34, so it ends at 200.
            GuiElement contextWrap = AddCanvas("wrap", SCREEN_MANAGER.white, 2, 0, width - height - 2, height, SortType.none, new Color(197, 250, 255, 12));
            // Each of the two labels is (width - height) / 2 - 1 wide. That is 83 for a 200 by 32
            // row, so together the labels match the 166 pixel context canvas.
            contextWrap.AddLabel(ToolBox.FormatNumber(available), SCREEN_MANAGER.FF14, 0, 0, ((width - height) / 2) - 1, height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 3);

            Color requiredColor;
            // A shortfall colours the required amount red; an equal amount counts as enough.
            if (available < required)
            {
                requiredColor = new Color(255, 120, 120, 255);
            }
            else
            {
                requiredColor = new Color(197, 255, 255, 255);
            }
            contextWrap.AddLabel(ToolBox.FormatNumber(required), SCREEN_MANAGER.FF14, 0, 0, ((width - height) / 2) - 1, height, requiredColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 3);
        }

        public void SetupEntry(Rectangle iconSource, string name, int available, InventoryItemType itemtype)
        {
            this.name = name;

            itemType = itemtype;

            GuiElement iconHolder = AddCanvas("wrap", SCREEN_MANAGER.white, 0, 0, height, height, SortType.none, new Color(197, 250, 255, 25));
            iconHolder.AddIcon("Resource name", SCREEN_MANAGER.GameArt[31], iconSource, 0, 0, height, height, Color.White);

            GuiElement contextWrap = AddCanvas("wrap", SCREEN_MANAGER.white, 2, 0, width - height - 2, height, SortType.none, new Color(197, 250, 255, 12));
            // With only one number, the label spans the whole context width.
            contextWrap.AddLabel(ToolBox.FormatNumber(available), SCREEN_MANAGER.FF14, 0, 0, ((width - height) - 1), height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 4);
        }

        public void SetupEntry(Rectangle iconSource, string name, float available, InventoryItemType itemtype)
        {
            this.name = name;

            itemType = itemtype;

            GuiElement iconHolder = AddCanvas("wrap", SCREEN_MANAGER.white, 0, 0, height, height, SortType.none, new Color(197, 250, 255, 25));
            iconHolder.AddIcon("Resource name", SCREEN_MANAGER.GameArt[31], iconSource, 0, 0, height, height, Color.White);
            
            GuiElement contextWrap = AddCanvas("wrap", SCREEN_MANAGER.white, 2, 0, width - height - 2, height, SortType.none, new Color(197, 250, 255, 12));
            // Only this overload sets valueLabel, so SetValue works only after it.
            valueLabel = (Label)contextWrap.AddLabel(ToolBox.FormatNumber((float)System.Math.Round(available, 2)), SCREEN_MANAGER.FF14, 0, 0, ((width - height) - 1), height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 4);
        }

        public void SetValue(float value)
        {
            // Values are rounded to two decimals before formatting, e.g. 3.14159 shows from 3.14.
            valueLabel.setText(ToolBox.FormatNumber((float)System.Math.Round(value, 2)));
        }

        public void SetTarget(Vector2 location, Point grid)
        {
            
        }

        /// <summary>
        /// Does nothing unless the pointer is over the row and the row is visible. A left click
        /// clears hasFocus on every child, even those away from the pointer. Only the children the
        /// pointer overlaps get the check passed on.
        /// </summary>
        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos) && isVisible)
            {
                // The hover tooltip is looked up by itemType, so SetupEntry must have run before
                // the row is hovered.
                SCREEN_MANAGER.toolTip = ITEMBAG.defaultTip[itemType];

                mouseOver = true;

                foreach (GuiElement i in elementList)
                {
                    if (mouseClick == MouseAction.leftClick)
                    {
                        i.hasFocus = false;
                    }
                    if (i.region.Intersects(mousePos))
                    {
                        i.mouseCheck(mousePos, mouseClick);
                    }
                }
            }
        }

        public void Placeholder(System.Object sender)
        {
        }

        /// <summary>
        /// autoscale is ignored here; children are always repositioned with false.
        /// </summary>
        public override void reposition(bool autoscale)
        {
            headPosition = 0;

            foreach (GuiElement i in elementList)
            {
                if (i.isVisible)
                {
                    i.reposition(posX + i.offsetX + headPosition, posY + i.offsetY, false);
                    // Hidden children take no space. Each child's offsetX shifts that child and
                    // also carries into headPosition for the ones after it. Example: a 32 wide
                    // icon at offset 0 leaves headPosition at 32, then the context at offset 2
                    // lands at 34 and moves headPosition to 200.
                    headPosition = headPosition + i.width + i.offsetX;
                }
            }
        }
        #endregion

        #region Update
        public override void update(float elapsed, Rectangle mousePos, MouseAction mouseState)
        {
            // mouseOver is cleared every frame and stays true only while mouseCheck keeps setting
            // it.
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
                    // Only the background's alpha is scaled, and the result is truncated to a
                    // byte: alpha 15 with multiplier 0.5 gives 7. Children are drawn by their own
                    // Draw and are not scaled here.
                    Color tempCol = baseColor; tempCol.A = (byte)(tempCol.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, tempCol);

                }
                else
                {
                    spriteBatch.Draw(textureBase, region, baseColor);
                }

                // Children are drawn after the background, in elementList order.
                foreach (GuiElement i in elementList)
                {
                    i.Draw(spriteBatch);
                }
            }
        }
        #endregion
    }
}
