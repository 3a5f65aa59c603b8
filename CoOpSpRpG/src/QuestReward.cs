/*
 * A quest reward of a given type with an integer value and an optional inventory item. It is saved
 * and read in matching order: type and value as 32-bit ints, a flag for whether an item follows,
 * then the item through ITEMBAG.
 */
using WaywardExtensions;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Describes a quest reward unlocking process type thing
    /// </summary>
    public class QuestReward
    {
        public QuestRewardType type;
        public int intval;
        public InventoryItem item;

        public QuestReward()
        {
        }

        public QuestReward(BinaryReader r)
        {
            type = (QuestRewardType)r.ReadInt32();
            intval = r.ReadInt32();
            // The flag written by writeData decides whether an item is read; without it, item
            // stays null.
            if (r.ReadBoolean())
            {
                item = CoOpSpRpG.ITEMBAG.readItem(r);
            }
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((int)type);
            w.Write(intval);
            w.Write(item != null);
            if (item != null)
            {
                CoOpSpRpG.ITEMBAG.writeItem(item, w);
            }
        }
    }
}
