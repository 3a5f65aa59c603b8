/*
 * Inventory item carrying five strings plus a width and a height, saved behind a version tag of
 * 73.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ShipUnlockDataItem : InventoryItem
    {
        //data1
        public string top, bot, emit, spec, bump;
        public int height, width;
        public ShipUnlockDataItem()
        {
            type = InventoryItemType.ship_unlock;
        }

        public ShipUnlockDataItem(System.IO.BinaryReader r)
        {
            type = InventoryItemType.ship_unlock;

            uint version = r.ReadUInt32();
            // Any other tag reads nothing past the tag and leaves the strings null and both sizes
            // zero.
            if (version == 73)
            {
                readData1(r);
            }
        }

        public void readData1(System.IO.BinaryReader r)
        {
            top = r.ReadString();
            bot = r.ReadString();
            emit = r.ReadString();
            spec = r.ReadString();
            bump = r.ReadString();
            width = r.ReadInt32();
            height = r.ReadInt32();
        }

        public void writeData(System.IO.BinaryWriter w)
        {
            // Field order must match readData1: the tag, the five strings in the same order, then
            // width and height.
            w.Write((uint)73);//version
            w.Write(top);
            w.Write(bot);
            w.Write(emit);
            w.Write(spec);
            w.Write(bump);
            w.Write(width);
            w.Write(height);
        }
    }
}
