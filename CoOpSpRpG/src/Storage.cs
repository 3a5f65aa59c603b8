/*
 * Keeps item slots in a nullable InventoryItem array, with optional per-slot prices. Items can be
 * stacked, counted, taken out and deleted by slot or by type. The array is created lazily:
 * counting methods treat a null inventory as empty, and the placement methods allocate it at
 * slotCount when first given an item. Saved data begins with a format tag that readData dispatches
 * on, and writeData always writes the second format, which adds prices after the items. The build
 * overloads lay the slots out as a grid of scaled rectangles and map each rectangle to its slot
 * index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
namespace CoOpSpRpG
{
    public class Storage : LootContainer
    {
        /// <summary>
        /// Number of usable slots. The build overloads can lower it to width times height; for
        /// example, 10 slots in a 3 by 3 layout become 9.
        /// </summary>
        public int slotCount;
        public int width, height;
        public InventoryItem[] inventory;
        /// <summary>
        /// Prices by slot index. Stays null until setPrice or loading creates it.
        /// </summary>
        public int[] prices;
        public string owner;
        /// <summary>
        /// Slot that forcePlaceInNextSlot overwrites when no slot is empty; it cycles from 0 to
        /// slotCount - 1.
        /// </summary>
        private int nextForceSlot = 0;

        //used for drawing
        public Dictionary<Rectangle, int> slots;
        public List<Rectangle> boxes;
        /// <summary>
        /// Holds the same rectangles as boxes, keyed by slot index instead.
        /// </summary>
        public Dictionary<int, Rectangle> iconSpots;
        public bool working;
        public bool looking = false;
        /// <summary>
        /// Leaves inventory null; the placement methods allocate it at slotCount on first use.
        /// </summary>
        public Storage(int count, int layoutWidth, int layoutHeight)
        {
            slotCount = count;
            width = layoutWidth;
            height = layoutHeight;
        }
        /// <summary>
        /// Uses the given array itself and takes slotCount from its length.
        /// </summary>
        public Storage(InventoryItem[] i, int layoutWidth, int layoutHeight) 
        {
            inventory = i;
            slotCount = i.Length;
            width = layoutWidth;
            height = layoutHeight;
        }
        public Storage(BinaryReader r)
        {
            readData(r);
        }

        /// <summary>
        /// A tag matching neither format reads nothing further and leaves the fields unchanged.
        /// </summary>
        public void readData(BinaryReader r)
        {
            switch ((BinarySaveDataType)r.ReadUInt32())
            {
                case BinarySaveDataType.storagedata_first_draft:
                    readData1(r);
                    break;
                case BinarySaveDataType.storagedata_second_draft:
                    readData2(r);
                    break;
            }
        }

        private void readData1(BinaryReader r)
        {
            //private method because implicit versioning is nice to have. Just keep track of things, and always assume the newest version.
            //Do version check and call previous version routines as necessary.
            slotCount = r.ReadInt32();
            width = r.ReadInt32();
            height = r.ReadInt32();
            // The item count is stored separately from slotCount. A count of 0 leaves inventory as
            // it was, so a new object keeps it null.
            int size = r.ReadInt32();
            if (size > 0)
            {
                inventory = new InventoryItem[size];
                for (int i = 0; i < size; i++)
                {
                    //a bool marks whether the slot holds an item
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }
        }

        private void readData2(BinaryReader r)
        {
            //private method because implicit versioning is nice to have. Just keep track of things, and always assume the newest version.
            //Do version check and call previous version routines as necessary.
            slotCount = r.ReadInt32();
            width = r.ReadInt32();
            height = r.ReadInt32();
            int size = r.ReadInt32();
            if (size > 0)
            {
                inventory = new InventoryItem[size];
                for (int i = 0; i < size; i++)
                {
                    //a bool marks whether the slot holds an item
                    if (r.ReadBoolean())
                    {
                        inventory[i] = ITEMBAG.readItem(r);
                    }
                }
            }
            // The price block follows the same count-then-values layout, and a count of 0 leaves
            // prices untouched.
            size = r.ReadInt32();
            if (size > 0)
            {
                prices = new int[size];
                for (int i = 0; i < size; i++)
                {
                    prices[i] = r.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Writes the tag, slotCount, width, height, the item block and then the price block,
        /// matching readData2. A null inventory or null prices is written as a count of 0, which
        /// the reader treats as no array.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            w.Write((UInt32)BinarySaveDataType.storagedata_second_draft);
            w.Write(slotCount);
            w.Write(width);
            w.Write(height);
            if (inventory != null)
            {
                w.Write(inventory.Length);
                for (int i = 0; i < inventory.Length; i++)
                {
                    //write a bool as a check for loss in the inventory
                    w.Write(inventory[i] != null);
                    if (inventory[i] != null)
                    {
                        ITEMBAG.writeItem(inventory[i], w);
                    }
                }
            }
            else
            {
                w.Write(0);
            }
            if (prices != null)
            {
                w.Write(prices.Length);
                for (int i = 0; i < prices.Length; i++)
                {
                    w.Write(prices[i]);
                }
            }
            else
            {
                w.Write(0);
            }

        }

        /// <summary>
        /// Empties every slot but keeps the array and its length.
        /// </summary>
        public void clear()
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    inventory[i] = null;
                }
            }
        }

        /// <summary>
        /// Lays out rows of 64 by 64 boxes, stepped 71 across and 70 down, all scaled by uiScale
        /// and starting right of screen centre. For example, at scale 1 on an 800-high screen the
        /// first row starts at y = 400 - 200 + 40 = 240. Cells after slotCount is reached are
        /// skipped, and slotCount becomes the number of boxes laid out.
        /// </summary>
        public void build(int screenWidth, int screenHeight)
        {

            int startY = screenHeight / 2 - (int)(200 * CONFIG.uiScale) + (int)(40 * CONFIG.uiScale);
            int startX;
            int count = 0;
            slots = new Dictionary<Rectangle, int>();
            boxes = new List<Rectangle>();
            iconSpots = new Dictionary<int, Rectangle>();
            for (int i = 0; i < height; i++)
            {
                startX = screenWidth / 2 + (int)(64 * CONFIG.uiScale);
                for (int j = 0; j < width; j++)
                {
                    if (count < slotCount)
                    {
                        Rectangle coords = new Rectangle(startX, startY, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                        boxes.Add(coords);
                        // Rectangles are compared by value as dictionary keys, so a hit-test
                        // rectangle maps back to its slot index.
                        slots[coords] = count;
                        Rectangle iconSpot = new Rectangle(startX, startY, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                        iconSpots[count] = iconSpot;
                        count++;
                        startX += (int)(71 * CONFIG.uiScale);
                    }
                }
                startY += (int)(70 * CONFIG.uiScale);
            }
            slotCount = count;
        }

        /// <summary>
        /// Same grid as the other overload, but starting at topLeft.
        /// </summary>
        public void build(Point topLeft)
        {

            int startY = topLeft.Y;
            int startX;
            int count = 0;
            slots = new Dictionary<Rectangle, int>();
            boxes = new List<Rectangle>();
            iconSpots = new Dictionary<int, Rectangle>();
            for (int i = 0; i < height; i++)
            {
                startX = topLeft.X;
                for (int j = 0; j < width; j++)
                {
                    if (count < slotCount)
                    {
                        Rectangle coords = new Rectangle(startX, startY, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                        boxes.Add(coords);
                        slots[coords] = count;
                        Rectangle iconSpot = new Rectangle(startX, startY, (int)(64 * CONFIG.uiScale), (int)(64 * CONFIG.uiScale));
                        iconSpots[count] = iconSpot;
                        count++;
                        startX += (int)(71 * CONFIG.uiScale);
                    }
                }
                startY += (int)(70 * CONFIG.uiScale);
            }
            slotCount = count;
        }

        /// <summary>
        /// Allocates prices at slotCount on first use. A slot past the array's length throws, and
        /// an array loaded from a save keeps its saved length.
        /// </summary>
        public void setPrice(int slot, int price)
        {
            if (prices == null)
            {
                prices = new int[slotCount];
            }
            prices[slot] = price;
        }

        /// <summary>
        /// A null inventory counts all slotCount slots as free. Otherwise the empty entries of the
        /// array are counted, which follows the array's length.
        /// </summary>
        public int freeSlots
        {
            get
            {
                if (inventory == null)
                {
                    return slotCount;
                }
                else
                {
                    int result = 0;
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] == null)
                        {
                            result += 1;
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Counts occupied slots, not the units in their stacks.
        /// </summary>
        public int Count()
        {
            if (inventory == null)
            {
                return 0;
            }
            else
            {
                int count = 0;
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Only data_chip items are checked, by reading them as ResearchLoot and comparing lootId.
        /// </summary>
        public bool hasResearch(UInt32 id)
        {
            if (inventory == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].type == InventoryItemType.data_chip)
                        {
                            if ((inventory[i] as ResearchLoot).lootId == id)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums stack sizes, so two slots holding 3 and 4 count as 7.
        /// </summary>
        public int countItemByType(InventoryItemType type)
        {
            if (inventory == null)
            {
                return 0;
            }
            else
            {
                int count = 0;
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].type == type)
                        {
                            count += (int)(inventory[i].stackSize);
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Counts the units that could still be added: a full stack for each empty slot plus the
        /// room left in stacks of the same type. For example, with stack size 20, an empty slot, a
        /// stack of 15 of this type and a slot of another type give 20 + 5 + 0 = 25. A null
        /// inventory gives slotCount times the stack size.
        /// </summary>
        public int countSpaceForItem(InventoryItemType type)
        {
            int stackSize = (int)ITEMBAG.getStackSize(type);
            if (inventory == null)
            {
                return this.slotCount * stackSize;
            }
            else
            {
                int count = 0;
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] == null)
                    {
                        count += stackSize;
                    }
                    else if (inventory[i].type == type)
                    {
                        count += stackSize - (int)inventory[i].stackSize;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// For more than one unit, the total is checked first, so a call that cannot be met removes
        /// nothing. Each pass of the outer loop then removes one unit from the first matching slot.
        /// For example, count 3 over stacks of 2 and 5 takes the first to 1, then empties it, then
        /// takes the second to 4, and returns true. A count of 0 returns true without changes.
        /// </summary>
        public bool consumeItemByType(InventoryItemType type, int count)
        {
            if (inventory == null)
            {
                return false;
            }
            else
            {
                if (count > 1)
                {
                    UInt32 quant = 0;
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null)
                        {
                            if (inventory[i].type == type)
                            {
                                quant += inventory[i].stackSize;
                            }
                        }
                    }
                    if (quant < count) { return false; }
                }
                int found = 0;
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < inventory.Length; j++)
                    {
                        if (inventory[j] != null)
                        {
                            if (inventory[j].type == type)
                            {
                                found += 1;
                                if (inventory[j].stackSize > 1)
                                {
                                    inventory[j].stackSize -= 1;
                                    break;
                                }
                                else
                                {
                                    inventory[j] = null;
                                    break;
                                }
                            }
                        }
                    }
                }
                return found == count;
            }

        }

        /// <summary>
        /// Clears every slot holding this type, whatever its stack size.
        /// </summary>
        public void deleteAllByType(InventoryItemType type)
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].type == type)
                        {
                            inventory[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes up to quantity units in slot order and returns how many were removed. That is
        /// less than quantity when not enough are held. For example, quantity 7 over stacks of 4
        /// and 5 clears the first, leaves 2 in the second, and returns 7.
        /// </summary>
        public int deleteByType(InventoryItemType type, int quantity)
        {
            int toDelete = quantity;
            int deleted = 0;
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (toDelete > 0)
                    {
                        if (inventory[i] != null)
                        {
                            if (inventory[i].type == type)
                            {
                                if (inventory[i].stackSize <= toDelete)
                                {
                                    deleted += (int)inventory[i].stackSize;
                                    toDelete -= (int)inventory[i].stackSize;
                                    inventory[i] = null;
                                }
                                else
                                {
                                    inventory[i].stackSize -= (UInt32)toDelete;
                                    deleted += toDelete;
                                    toDelete = 0;
                                }
                            }
                        }
                    }
                }
            }
            return deleted;
        }

        /// <summary>
        /// A stack of more than one is handed to takeOne, and the slot keeps its item. A single
        /// item is removed from the slot and returned itself. Returns null when nothing is held.
        /// </summary>
        public InventoryItem getFirstItem()
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].stackSize > 1)
                        {
                            return inventory[i].takeOne();
                        }
                        else
                        {
                            InventoryItem stack = inventory[i];
                            inventory[i] = null;
                            return stack;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Always starts from the first occupied slot; only the amount taken from a stack, chosen
        /// by takeSome, varies.
        /// </summary>
        public InventoryItem getSemiRandomItem()
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].stackSize > 1)
                        {
                            InventoryItem item = inventory[i].takeSome();
                            if (item == inventory[i])
                            {
                                //if the item to return was entirely consumed, then it will be the EXACT 
                                //inventory item, so it needs to be removed, otherwise it has been cloned
                                //and needs only to be returned
                                inventory[i] = null;
                            }
                            return item;
                        }
                        else
                        {
                            InventoryItem stack = inventory[i];
                            inventory[i] = null;
                            return stack;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes one unit from the first occupied slot and returns its refineValue, or returns 0
        /// when nothing is held.
        /// </summary>
        public uint destroyFirstItem()
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        if (inventory[i].stackSize > 1)
                        {
                            inventory[i].stackSize -= 1;
                            return inventory[i].refineValue;
                        }
                        else
                        {
                            InventoryItem stack = inventory[i];
                            inventory[i] = null;
                            return stack.refineValue;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the whole stack and empties the slot. Slots at or past slotCount return null.
        /// </summary>
        public InventoryItem getItem(int slot)
        {
            if (inventory != null)
            {
                if(slot < slotCount)
                {
                    InventoryItem item = inventory[slot];
                    inventory[slot] = null;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits off the smaller half and leaves the larger half in the slot; for example, a stack
        /// of 5 returns 2 and keeps 3. The split is built from the type alone, with only stackSize
        /// set here. A single item, or an empty slot, empties the slot and returns what was there.
        /// </summary>
        public InventoryItem getHalfStack(int slot)
        {
            if (inventory != null)
            {
                if (slot < slotCount)
                {
                    InventoryItem item = inventory[slot];
                    if (item != null && item.stackSize > 1)
                    {
                        InventoryItem split = new InventoryItem(item.type);
                        split.stackSize = item.stackSize / 2;
                        item.stackSize -= split.stackSize;
                        inventory[slot] = item;
                        return split;
                    }
                    else
                    {
                        inventory[slot] = null;
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Bounds are checked against the array's length. The slot must be occupied, because its
        /// stack size is read.
        /// </summary>
        public InventoryItem getOneOf(int slot)
        {
            if (inventory != null)
            {
                if (slot < inventory.Length)
                {
                    if (inventory[slot].stackSize > 1)
                    {
                        return inventory[slot].takeOne();
                    }
                    else
                    {
                        InventoryItem item = inventory[slot];
                        inventory[slot] = null;
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the slot's item without removing it.
        /// </summary>
        public InventoryItem seeItem(int slot)
        {
            if (inventory != null)
            {
                if (slot < slotCount)
                {
                    return inventory[slot];
                }
            }
            return null;
        }

        /// <summary>
        /// Moves one unit at a time so the destination can merge each unit into its stacks. When
        /// dest refuses a unit, placeInSlot puts it back, merging into what is left in slot i, and
        /// the loop moves on to the next slot.
        /// </summary>
        public void transferAllItems(Crew dest)
        {
            if (inventory != null)
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] != null)
                    {
                        while (inventory[i] != null)
                        {
                            InventoryItem got = getOneOf(i);
                            if (!dest.placeInFirstSlot(got))
                            {
                                placeInSlot(got, i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null inventory counts as having room, since placement allocates the array.
        /// </summary>
        public bool slotAvailable()
        {
            if (inventory == null)
            {
                return true;
            }
            else
            {
                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The result of placeInFirstSlot is dropped, so loot that does not fit is not stored.
        /// </summary>
        public void addLoot(InventoryItem i)
        {
            placeInFirstSlot(i);
        }

        /// <summary>
        /// Uses the first empty slot when there is one. Otherwise it overwrites slot nextForceSlot,
        /// which then advances and wraps, so with 3 full slots successive calls replace slots 0, 1,
        /// 2 and then 0 again. It never merges into existing stacks.
        /// </summary>
        public void forcePlaceInNextSlot(InventoryItem item)
        {
            if (item != null)
            {
                if (inventory == null)
                {
                    inventory = new InventoryItem[slotCount];
                    inventory[0] = item;
                    nextForceSlot = 0;
                }
                else
                {
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] == null)
                        {
                            inventory[i] = item;
                            return;
                        }
                    }
                    if (nextForceSlot >= slotCount)
                    {
                        nextForceSlot = 0;
                    }
                    inventory[nextForceSlot] = item;
                    nextForceSlot += 1;
                }
            }
        }

        public bool placeInFirstSlot(InventoryItem item)
        {
            if (item != null)
            {
                if (inventory == null)
                {
                    inventory = new InventoryItem[slotCount];
                    inventory[0] = item;
                    return true;
                }
                else
                {
                    // The first pass tops up every same-type stack in slot order, shrinking
                    // item.stackSize as it goes. The second pass puts what is left into the first
                    // empty slot. For example, with stack size 10, stacks of 8 and 9 take 2 and 1
                    // of a 5-unit item, and the remaining 2 go to the first empty slot. On false,
                    // the caller's item still holds the units that did not fit. A null item
                    // reports true.
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] != null)
                        {
                            if (inventory[i].type == item.type)
                            {
                                uint spaceRemaining = ITEMBAG.getStackSize(item.type) - inventory[i].stackSize;
                                if (spaceRemaining >= item.stackSize)
                                {
                                    inventory[i].stackSize += item.stackSize;
                                    return true;
                                }
                                else if (spaceRemaining > 0)
                                {
                                    item.stackSize -= spaceRemaining;
                                    inventory[i].stackSize += spaceRemaining;
                                }
                            }
                        }
                    }
                    for (int i = 0; i < inventory.Length; i++)
                    {
                        if (inventory[i] == null)
                        {
                            inventory[i] = item;
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the whole item is absorbed. A partial merge shrinks item and
        /// returns false. A full stack of the same type, a different type, or a slot at or past
        /// slotCount also returns false.
        /// </summary>
        public bool placeInSlot(InventoryItem item, int slot)
        {
            if (slot < slotCount)
            {
                if (inventory == null)
                {
                    inventory = new InventoryItem[slotCount];
                    inventory[slot] = item;
                    return true;
                }
                else
                {
                    if (inventory[slot] == null)
                    {
                        inventory[slot] = item;
                        return true;
                    }
                    else if (inventory[slot].type == item.type)
                    {
                        uint spaceRemaining = ITEMBAG.getStackSize(item.type) - inventory[slot].stackSize;
                        if (spaceRemaining >= item.stackSize)
                        {
                            inventory[slot].stackSize += item.stackSize;
                            return true;
                        }
                        else if (spaceRemaining > 0)
                        {
                            item.stackSize -= spaceRemaining;
                            inventory[slot].stackSize += spaceRemaining;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }
       
    }

}
