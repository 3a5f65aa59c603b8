/*
 * Holds the data for one wave: ship ids, a weight, item-and-count loot entries and a goal type.
 */
using System;
using System.Collections.Generic;

namespace CoOpSpRpG
{
    public class Wave
    {
        public List<int> shipIds;
        public float waveWeight;
        public List<Tuple<InventoryItemType, int>> loot;
        public ConsoleGoalType goal;
    }
}
