using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Mining laser used by the Dig skill: it digs one cell each timePerPoint seconds and draws its
    /// beam to spot while active. It carries no saved data.
    /// </summary>
    public class Digger : InventoryItem
    {
        public Vector2 spot;
        public bool active;
        public float timer;
        public float timePerPoint = 0.25f;

        public Digger()
        {
            type = InventoryItemType.mining_laser;
            skillID = 1;
            refineValue = 100;
            iconArtSource = new Rectangle(320, 64, 64, 64);
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Mining laser";
            toolTip.description = "Digs through dirt and rock, and harvests crystals when held on them.";
        }

        public override void update(float elapsed, Crew source, int slot)
        {
            if (slot == (int)EquipMap.held && timer < timePerPoint)
            {
                timer += elapsed;
            }
        }
    }
}
