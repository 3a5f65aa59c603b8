using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// What a data core holds when its data turns out to be corrupt: worth only its refine value.
    /// </summary>
    public class JunkData : InventoryItem
    {
        public JunkData(int tier)
        {
            setup();
            refineValue = (uint)(100 * Math.Max(1, tier));
            setTip();
        }

        /// <summary>
        /// The saved form is the refine value alone, one uint with no version tag.
        /// </summary>
        public JunkData(BinaryReader r)
        {
            setup();
            refineValue = r.ReadUInt32();
            setTip();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(refineValue);
        }

        void setup()
        {
            type = InventoryItemType.junk_data;
            iconArtSource = new Rectangle(768, 0, 64, 64);
        }

        void setTip()
        {
            toolTip = new ToolTip();
            toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
            toolTip.tip = "Junk data";
            toolTip.description = "Corrupted data recovered from a data core. Nothing useful can be learned from it, but someone may still pay for it.";
        }
    }
}
