using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A data chip holding one research id; the LearnDesign skill turns it into queued research.
    /// </summary>
    public class ResearchLoot : InventoryItem
    {
        public uint lootId;

        public ResearchLoot(uint id)
        {
            lootId = id;
            setup();
        }

        /// <summary>
        /// The saved form is the research id alone, one uint with no version tag.
        /// </summary>
        public ResearchLoot(BinaryReader r)
        {
            lootId = r.ReadUInt32();
            setup();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(lootId);
        }

        void setup()
        {
            type = InventoryItemType.data_chip;
            skillID = 5;
            refineValue = (uint)Math.Max(0, LOOTBAG.getRewardCost(lootId));
            iconArtSource = new Rectangle(704, 0, 64, 64);
        }

        /// <summary>
        /// Built on first use, since the research tables are filled after items may be made.
        /// </summary>
        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
                _toolTip.botLeftText = "Research";
                _toolTip.tip = LOOTBAG.tips.ContainsKey(lootId) ? LOOTBAG.tips[lootId] : "Research data";
                string des = "Use this data chip to add its research to your queue.";
                if (LOOTBAG.description.ContainsKey(lootId))
                {
                    des = LOOTBAG.description[lootId] + "\n\n" + des;
                }
                _toolTip.setDescription(des);
            }
            return _toolTip;
        }
    }
}
