using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Hand radio for giving orders: RadioOrder selects a crew mate with one click and sends them
    /// to the next. It carries no saved data.
    /// </summary>
    public class Radio : InventoryItem
    {
        public Crew selected;
        public float cooldown;
        public float rotationAnim;

        public Radio()
        {
            type = InventoryItemType.hand_radio;
            skillID = 2;
            iconArtSource = new Rectangle(256, 64, 64, 64);
            toolTip = new ToolTip();
            toolTip.tip = "Radio";
            toolTip.description = "Click on a crew mate to select them, then click on a spot in the ship to send them there.";
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.held)
            {
                if (cooldown > 0)
                {
                    cooldown -= elapsed;
                }
                // Spins the reticule drawn over the selected crew mate.
                rotationAnim += 4 * elapsed;
                if (rotationAnim >= MathHelper.TwoPi)
                {
                    rotationAnim = 0;
                }
            }
        }
    }
}
