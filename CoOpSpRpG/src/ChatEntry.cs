/*
 * Shows one chat message as a canvas row holding a single static text box, whose text and color
 * come from SetEntry according to the message target. The constructor copies the layout values,
 * builds the hit region and then calls inicialize and SetupEntry, so the text box exists before
 * SetEntry can run. A left click inside the visible region focuses the entry and passes it to the
 * click callback, then routes the click to the children under the cursor. Both reposition
 * overloads stack visible children top to bottom, and Draw paints only those children.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class ChatEntry : Canvas
    {
        /// <summary>
        /// Signature of the click callback; mouseCheck passes the clicked entry itself as the
        /// argument.
        /// </summary>
        public delegate void ClickChatEvent(ChatEntry saveEntry);

        Color baseColor = new Color(196, 250, 255, 15);
        int headPosition = 0;
        int selectorID = -1;
        Rectangle selectionBox;
        Color selectionColor = new Color(197, 250, 255, 42);
        Rectangle originBox;
        Rectangle targetBox;
        Rectangle boxTL;
        string dateModified = "";

        public Point grid;
        public Vector2 location;
        public TriggerEvent quest;
        public bool hasDestination = false;
        public bool tracked = false;
        TextBoxStatic textBox;
        public ClickChatEvent clickEvent;
        public string sourceName = "";
        public MessageTarget messageType;
        public GuiElement distanceLabel;
        GuiElement distanceName; 

        /// <summary>
        /// Base fields are assigned again here, then region is built from position and size before
        /// inicialize and SetupEntry run.
        /// </summary>
        public ChatEntry(string name, Texture2D textureBase, int posX, int posY, int offsetX, int offsetY, int width, int height, SortType sortType, ClickChatEvent method) : base(name, textureBase, posX, posY, offsetX, offsetY, width, height, sortType)
        {
            this.name = name;
            this.textureBase = textureBase;

            this.width = width;
            this.height = height;

            this.offsetX = offsetX;
            this.offsetY = offsetY;

            boxTL = new Rectangle(0, 0, 8, 8);
            baseColor = new Color(196, 250, 255, 15);

            clickEvent = method;
            currentValue = 1;

            this.posX = posX;
            this.posY = posY;
            this.selectionBox = Rectangle.Empty;

            region = new Rectangle(posX, posY, width, height);

            inicialize();
            SetupEntry();
        }

        public void SetupEntry()
        {
            // The text box spans the full entry width and starts 120 high, and SetEntry later
            // resizes the entry to whatever height it reports.
            textBox = (TextBoxStatic)AddTextBoxStatic("", SCREEN_MANAGER.FF12, 0, 0, width, 120, Color.White, VerticalAlignment.top, 0, 2);
            textBox.supressAlpha = true;
        }

        public void SetEntry(string text, MessageTarget messageType)
        {
            textBox.SetText(text);
            // Height is read after SetText so it matches the laid-out text, but region keeps its
            // old height until reposition(x, y, autoscale) rebuilds it.
            height = textBox.height;

            // A message target not listed here leaves the text box with the color it already had.
            switch (messageType)
            {
                case MessageTarget.Global:
                    textBox.baseColor = CONFIG.colorChatGlobal;
                    break;
                case MessageTarget.Local:
                    textBox.baseColor = CONFIG.colorChatLocal;
                    break;
                case MessageTarget.Party:
                    textBox.baseColor = CONFIG.colorChatParty;
                    break;
                case MessageTarget.Whisper:
                    textBox.baseColor = CONFIG.colorChatWhisp;
                    break;
                case MessageTarget.Command:
                    textBox.baseColor = CONFIG.colorChatCommand;
                    break;
            }
            this.messageType = messageType;
        }

        public void SetTarget(Vector2 location, Point grid)
        {
            this.location = location;
            this.grid = grid;

            hasDestination = true;
            distanceLabel.isVisible = true;
            distanceName.isVisible = true;
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // Nothing reacts unless the entry is visible and the mouse rectangle overlaps region;
            // moving off the entry only clears mouseOver.
            if (region.Intersects(mousePos) && isVisible)
            {
                if (mouseClick == MouseAction.leftClick)
                {
                    hasFocus = true;

                    if(clickEvent != null)
                        clickEvent(this);
                }

                mouseOver = true;

                // On a left click every child loses focus first, and only children whose own
                // region overlaps the mouse then get mouseCheck.
                foreach (GuiElement element in elementList)
                {
                    if (mouseClick == MouseAction.leftClick)
                        element.hasFocus = false;

                    if (element.region.Intersects(mousePos))
                    {
                        element.mouseCheck(mousePos, mouseClick);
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
        #region Reposition
        /// <summary>
        /// Visible children are stacked downward from the new position, and each advance adds
        /// height plus offsetY. For example, two children 20 high with offsetY 2 land at posY + 2
        /// and posY + 24. Hidden children are neither moved nor counted.
        /// </summary>
        public override void reposition(int x, int y, bool autoscale)
        {
            posX = x;
            posY = y;
            region = new Rectangle(posX, posY, width, height);
            headPosition = 0;
            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    element.setPosition(posX + element.offsetX, posY + element.offsetY + headPosition);
                    headPosition += element.height + element.offsetY;
                }
            }
        }

        /// <summary>
        /// Uses the same stacking as the overload above but keeps posX and posY, calls reposition
        /// on the children instead of setPosition, and leaves region as it is.
        /// </summary>
        public override void reposition(bool autoscale)
        {
            headPosition = 0;
            foreach (GuiElement element in elementList)
            {
                if (element.isVisible)
                {
                    element.reposition(posX + element.offsetX, posY + element.offsetY + headPosition);
                    headPosition += element.height + element.offsetY;
                }
            }
        }
        #endregion
        private void showOnMap(GuiElement sender)
        {
        }

        /// <summary>
        /// The numeric distance is kept in currentValue and the display text goes into
        /// distanceLabel's name.
        /// </summary>
        public void SetDistance(string sDistance, float distance)
        {
            hasDestination = true;
            currentValue = distance;

            distanceLabel.name = sDistance;
        }

        /// <summary>
        /// Only the children are drawn, so the entry has no background of its own.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible == true)
            {

                foreach (GuiElement element in elementList)
                {
                    element.Draw(spriteBatch);
                }
            }
        }
    }
}
