/*
 * Shows one party member as a fixed-size row: a square picture area on the left, and a data column
 * with a name label above a distance label. SetEntry and UpdateDistance fill in those labels after
 * construction. The constructor stores size and position, builds region, then runs inicialize and
 * SetupEntry, so the child canvases are sized from width and height already in place. A right
 * click inside the visible row focuses it and passes the row to the clickEvent callback; other
 * clicks go to the child under the cursor. reposition places the children left to right, and Draw
 * paints the background, the children, then an art sprite on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class PartyEntry : Canvas
    {
        #region Fields

        /// <summary>
        /// Callback type for a right click on a row; it receives the row itself, so the handler can
        /// read playerId from it.
        /// </summary>
        public delegate void ClickPartyEvent(PartyEntry patryEntry);

        private Rectangle boxTL;                                //Location of each corner of the selection indicator boxes
        private Label nameLabel;
        private Label distanceLabel;

        /// <summary>
        /// Set by SetEntry; a click handler reads it from the row it receives to tell whose row was
        /// clicked.
        /// </summary>
        public ushort playerId;

        public Point grid;

        public Vector2 location;
        public TriggerEvent quest;

        public bool hasDestination = false;
        public bool tracked = false;

        /// <summary>
        /// mouseCheck invokes this on a right click without testing for null, so a row that can
        /// receive input needs one assigned.
        /// </summary>
        public ClickPartyEvent clickEvent;

        private Rectangle selectionBox;
        private Rectangle originBox;
        private Rectangle targetBox;

        private int selectorID = -1;

        private string dateModified = "";

        Color selectionColor = new Color(197, 250, 255, 42);
        #endregion

        /// <summary>
        /// The sortType argument is replaced by horizontal below, which matches the side-by-side
        /// layout in reposition.
        /// </summary>
        public PartyEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, ClickPartyEvent method) : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name =                 name;
            this.textureBase =          textureBase;
            this.width =                width;
            this.height =               height;
            this.offsetX =              offsetX;
            this.offsetY =              offsetY;

            boxTL =                     new Rectangle(0, 0, 8, 8);
            baseColor =                 new Color(255, 255, 255, 178);

            clickEvent =                method;

            currentValue = 1;

            this.posX =                 posX;
            this.posY =                 posY;
            this.sortType =             SortType.horizontal;

            selectionBox =              Rectangle.Empty;
            // region is built before inicialize and SetupEntry run, and width and height are
            // assigned earlier still, because SetupEntry sizes the children from them.
            region =                    new Rectangle(posX, posY, width, height);

            inicialize();
            SetupEntry();
        }


        #region Methods

        public void SetupEntry()
        {
            this.sortType = SortType.horizontal;

            // The picture square is height by height and the data canvas gets the rest, width
            // minus height, so the two fill the row; a 300 by 60 row gives a 60 by 60 picture and
            // a 240 by 60 data block.
            AddCanvas("Picture", SCREEN_MANAGER.white, 0, 0, height, height, SortType.vertical, CONFIG.transparentBlack);

            GuiElement picBlock = AddCanvas("Data", SCREEN_MANAGER.white, 0, 0, width - (height), height, SortType.vertical, CONFIG.transparentBlack);

            // The name label takes the top 27 pixels and the distance label takes height minus 27,
            // so together they match the data canvas height; a 60 pixel row gives 27 and 33, and
            // the row needs a height of at least 27.
            nameLabel = (Label)picBlock.AddLabel("", SCREEN_MANAGER.FF12, 0, 0, width - height, 27, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 3);
            distanceLabel = (Label)picBlock.AddLabel("", SCREEN_MANAGER.FF12, 0, 0, width - height, height - 27, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.right, 3);
        }

        /// <summary>
        /// Only the label text changes; the name field keeps the value passed to the constructor.
        /// </summary>
        public void SetEntry(string name, ushort playerId)
        {
            this.playerId = playerId;
            nameLabel.setText(name);
        }

        /// <summary>
        /// The caller supplies the formatted text; nothing here computes a distance.
        /// </summary>
        public void UpdateDistance(string distance)
        {
            distanceLabel.setText(distance);
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // Input is ignored while hidden; the cursor is a rectangle, so any overlap with the
            // row counts as inside.
            if (region.Intersects(mousePos) && isVisible)
            {
                if (mouseClick == MouseAction.rightClick)
                {
                    // A right click anywhere in the row, even over a child, focuses the row and
                    // fires the callback before any child sees the click.
                    hasFocus = true;
                    clickEvent.Invoke(this);
                }
                mouseOver = true;

                // On a left click every child loses focus first, and then only children whose
                // region overlaps the cursor get their own mouseCheck.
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
            else
            {
                // This is the only place mouseOver is cleared: when the cursor leaves or the row
                // is hidden.
                mouseOver = false;
            }
        }

        public void Placeholder(object sender)
        {
        }

        public override void reposition(bool autoscale)
        {
            // Visible children are placed side by side by accumulating their width plus offsetX.
            headPosition = 0;

            foreach (GuiElement i in elementList)
            {
                if (i.isVisible)
                {
                    // Example: a 60 wide picture followed by data with offsetX 0 puts the data
                    // block at posX plus 60; children get false for autoscale whatever was passed
                    // in.
                    i.reposition(posX + i.offsetX + headPosition, posY + i.offsetY, false);
                    headPosition = headPosition + i.width + i.offsetX;
                }
            }
        }
        #endregion

        #region Draw
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                // Only the background is faded here: baseColor alpha 178 with alphaMultiplier 0.5
                // draws at alpha 89. Children draw themselves in the loop below.
                if (alphaMultiplier != 1f) //If visability changed
                {
                    Color tempCol = baseColor; tempCol.A = (byte)(tempCol.A * alphaMultiplier);
                    spriteBatch.Draw(textureBase, region, tempCol);

                }
                else
                {
                    spriteBatch.Draw(textureBase, region, baseColor);
                }

                foreach (GuiElement i in elementList)
                {
                    i.Draw(spriteBatch);
                }

                // Drawn after the children at the region's top-left corner, at the texture's own
                // size and untinted, so it sits over them.
                spriteBatch.Draw(SCREEN_MANAGER.GameArt[181], new Vector2(region.X, region.Y), Color.White);
            }
        }
        #endregion
    }


}
