/*
 * Defines a single-use inventory item whose behavior is chosen by a ConsumableType. Refine value,
 * skill id and icon are fixed. Both constructors set the same fields and build the tooltip at
 * once, and the stream form stores only the action as one byte.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Consumable : InventoryItem
    {
        public ConsumableType action;
        public float duration = 120f;
        public float pixelsPersec = 120f;
        /// <summary>
        /// Delegates to the typed constructor with the patch action.
        /// </summary>
        public Consumable() : this(ConsumableType.patch)
        {
        }

        public Consumable(ConsumableType act)
        {
            refineValue = 2500;
            action = act;
            type = InventoryItemType.consumable;
            skillID = 11;
            iconArtSource = new Rectangle(30 * SCREEN_MANAGER.gridSize, 0 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            setTip();
        }

        public Consumable(BinaryReader r)
        {
            refineValue = 2500;
            // Reads the single byte written by writeData. The cast does not check the value, so a
            // byte outside the known actions yields an action with no tooltip wording.
            action = (ConsumableType)r.ReadByte();
            type = InventoryItemType.consumable;
            skillID = 11;
            iconArtSource = new Rectangle(30 * SCREEN_MANAGER.gridSize, 0 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            setTip();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((byte)action);
        }

        /// <summary>
        /// Title and description come from matching switches. An action other than patch or
        /// extinguish leaves only the shared prefixes. The cost line shows the fixed refine value
        /// of 2500.
        /// </summary>
        private void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            string pr = "Consumable: ";
            switch (action)
            {
                case ConsumableType.patch:
                    pr += "Patch";
                    break;
                case ConsumableType.extinguish:
                    pr += "Extinguish";
                    break;
            }
            toolTip.tip = pr;
            pr = "A one time use items which will ";
            switch (action)
            {
                case ConsumableType.patch:
                    pr += "apply a repair over time effect to your ship";
                    break;
                case ConsumableType.extinguish:
                    pr += "put out all fires on your ship";
                    break;
            }
            toolTip.description = pr;
        }
    }
}
