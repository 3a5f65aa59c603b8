/*
 * Shows one player as a row, with a name label on the left and a 40 by 20 Invite button on the
 * right. The constructor sets size and position, builds region, then runs inicialize and
 * SetupEntry, which needs width and height already assigned. SetEntry fills in the player's id and
 * name afterwards. Pressing the Invite button calls Invite, which passes the row to clickEvent
 * when one is set; a right click on the row only gives it focus. reposition places the visible
 * children left to right, and Draw paints the tinted background and then the children.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class PlayerEntry : Canvas
    {
        #region Fields

        /// <summary>
        /// Callback type for the Invite button; it receives the row, so the handler can read
        /// playerId and name from it.
        /// </summary>
        public delegate void ClickEvent(PlayerEntry patryEntry);

        Color selectionColor = new Color(197, 250, 255, 42);

        private Rectangle boxTL;                                //Location of each corner of the selection indicator boxes
        private Label nameLabel;

        public ushort playerId;

        public Point grid;

        public Vector2 location;
        public TriggerEvent quest;

        public bool hasDestination = false;
        public bool tracked = false;

        /// <summary>
        /// Called only from Invite, which skips it when it is null.
        /// </summary>
        public ClickEvent clickEvent;

        private Rectangle selectionBox;
        private Rectangle originBox;
        private Rectangle targetBox;
        #endregion

        /// <summary>
        /// The sortType argument is replaced by horizontal below, matching the side-by-side layout
        /// in reposition.
        /// </summary>
        public PlayerEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, ClickEvent method) : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name =                 name;
            this.textureBase =          textureBase;
            this.width =                width;
            this.height =               height;
            this.offsetX =              offsetX;
            this.offsetY =              offsetY;

            boxTL =                     new Rectangle(0, 0, 8, 8);
            baseColor =                 new Color(197, 250, 255, 20);

            clickEvent =                method;

            currentValue = 1;

            this.posX =                 posX;
            this.posY =                 posY;
            this.sortType =             SortType.horizontal;

            selectionBox =              Rectangle.Empty;
            region =                    new Rectangle(posX, posY, width, height);

            inicialize();

            SetupEntry();
        }


        #region Methods

        public void SetupEntry()
        {            
            this.sortType = SortType.horizontal;

            // The label takes width minus 40, so label and the 40 pixel button fill the row; a 250
            // wide row gives a 210 pixel label, and after reposition the button starts at posX
            // plus 210.
            nameLabel = (Label)AddLabel("", SCREEN_MANAGER.FF12, 0, 0, width - 40, height, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.left, 3);
            // The button is 20 tall whatever the row height. Its click goes through Invite rather
            // than straight to clickEvent, so the callback may be left null.
            AddButton("Invite", SCREEN_MANAGER.white, 0, 0, 40, 20, new BasicButton.ClickEvent(Invite), null, SCREEN_MANAGER.FF12, CONFIG.textBrightColor);
        }

        public void Invite(GuiElement sender)
        {
            if (clickEvent != null)
            {
                clickEvent(this);
            }
        }

        public void SetEntry(string name, ushort playerId)
        {
            // The name field is updated as well as the label, so a handler reading name sees the
            // text that is shown.
            this.playerId = playerId;
            this.name = name;
            nameLabel.setText(name);
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            if (region.Intersects(mousePos) && isVisible)
            {
                // A right click focuses the row but fires no callback; inviting happens only
                // through the button.
                if (mouseClick == MouseAction.rightClick)
                {
                    hasFocus = true;
                }
                mouseOver = true;

                foreach (GuiElement i in elementList)
                {
                    // A left click clears focus on every child first; then only children under the
                    // cursor, such as the Invite button, get mouseCheck and can react.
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
                // This is the only place mouseOver is cleared.
                mouseOver = false;
            }
        }

        public void Placeholder(object sender)
        {
        }

        public override void reposition(bool autoscale)
        {
            // The children are laid out side by side by adding each visible child's width plus
            // offsetX to headPosition, so hidden children take up no space.
            headPosition = 0;

            foreach (GuiElement i in elementList)
            {
                if (i.isVisible)
                {
                    // Children get false for autoscale whatever was passed in.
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
                if (alphaMultiplier != 1f) //If visability changed
                {
                    // Only the background is faded: baseColor alpha 20 times an alphaMultiplier of
                    // 0.5 gives 10.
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
            }
        }
        #endregion
    }

}
