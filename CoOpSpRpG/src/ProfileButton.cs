/*
 * Shows a profile's name and play time as a clickable panel. The constructor builds both labels,
 * SetData replaces their text, and mouseCheck runs on each mouse poll to track hover and pass left
 * clicks to the handler given at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Main menu panel naming the selected profile and its play time, one line under the other.
    /// Clicking anywhere on it raises the click event.
    /// </summary>
    public class ProfileButton : Canvas
    {
        public delegate void ClickProfileEvent(GuiElement sender);

        public ClickProfileEvent clickEvent;
        private Label nameLabel;
        private Label timePlayedLabel;

        public ProfileButton(string name, int posX, int posY, int offsetX, int offsetY, int width, int height, ClickProfileEvent method) :
            base(name, SCREEN_MANAGER.white, posX, posY, offsetX, offsetY, width, height, SortType.horizontal)
        {
            this.clickEvent = method;
            // Each label is half the panel's height, so the name takes the top half and the play
            // time the bottom; the play time stays blank until SetData is called.
            nameLabel = (Label)AddLabel(name, SCREEN_MANAGER.FF16, 0, 0, width, height / 2, CONFIG.textBrightColor, VerticalAlignment.center, 0, HorizontalAlignment.right, 8);
            timePlayedLabel = (Label)AddLabel("", SCREEN_MANAGER.FF14, 0, 0, width, height / 2, CONFIG.textColorMedium, VerticalAlignment.center, 0, HorizontalAlignment.right, 8);
        }

        public void SetData(string name, string time)
        {
            this.nameLabel.setText(name);
            this.timePlayedLabel.setText(time);
        }

        public override void mouseCheck(Rectangle mousePos, MouseAction mouseClick)
        {
            // A hidden panel neither highlights nor fires, even when the cursor is over its
            // region.
            if (this.region.Intersects(mousePos) && this.isVisible)
            {
                mouseOver = true;
                if (mouseClick == MouseAction.leftClick)
                    clickEvent(this);
            }
            else
            {
                mouseOver = false;
            }
        }
    }
}
