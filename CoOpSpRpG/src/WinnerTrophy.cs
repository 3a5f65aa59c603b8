/*
 * Trophy inventory item with a fixed icon and a tooltip built once in the constructor, whose
 * description warns that the item drops on death.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class WinnerTrophy : InventoryItem
    {
        public WinnerTrophy()
        {
            type = InventoryItemType.trophy;
            iconArtSource = new Rectangle(1984, 64, 64, 64);
            setTip();
        }

        private void setTip()
        {
            toolTip = new ToolTip();
            string name = "Winner Trophy";
            toolTip.tip = name;
            name = "You've got the trophy, so you must be winning! Warning, this item drops on death.";
            toolTip.description = name;
        }
    }
}
