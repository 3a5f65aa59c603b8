using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Base of every item a crew member, a storage or a cargo bay can hold. A plain item (ores,
    /// refined goods) is this class alone: its type, its stack size, and the catalogue defaults
    /// of ITEMBAG for that type. Items with their own data derive from it.
    /// </summary>
    public class InventoryItem
    {
        public InventoryItemType type;
        public uint stackSize = 1;
        public uint refineValue;
        public uint skillID;
        public bool isUtility;
        public bool isArmor;
        public Rectangle iconArtSource;
        public Color color = Color.White;
        /// <summary>
        /// Where a mined piece of cargo sits, local to the rock it came from, until it is pushed
        /// out as a pod.
        /// </summary>
        public Vector2 spacePos;
        protected ToolTip _toolTip;

        public InventoryItem()
        {
        }

        public InventoryItem(InventoryItemType t)
        {
            type = t;
            ITEMBAG.defaultIcons.TryGetValue(t, out iconArtSource);
            ITEMBAG.defaultValues.TryGetValue(t, out refineValue);
            ITEMBAG.defaultSkills.TryGetValue(t, out skillID);
            ITEMBAG.defaultTip.TryGetValue(t, out _toolTip);
            if (ITEMBAG.defaultColor.ContainsKey(t))
            {
                color = ITEMBAG.defaultColor[t];
            }
        }

        /// <summary>
        /// Setting replaces the tooltip; reading goes through getTip, which an item with lazily
        /// built text overrides.
        /// </summary>
        public ToolTip toolTip
        {
            get { return getTip(); }
            set { _toolTip = value; }
        }

        protected virtual ToolTip getTip()
        {
            return _toolTip;
        }

        /// <summary>
        /// Splits one unit off a stack of more than one: the copy holds 1 and this stack keeps the
        /// rest.
        /// </summary>
        public InventoryItem takeOne()
        {
            InventoryItem one = (InventoryItem)MemberwiseClone();
            one.stackSize = 1;
            stackSize -= 1;
            return one;
        }

        /// <summary>
        /// Takes a random part of the stack, 1 up to all of it. When all of it is taken, this very
        /// item is returned, so the caller knows to clear its slot; otherwise a copy holding the
        /// part taken.
        /// </summary>
        public InventoryItem takeSome()
        {
            uint some = (uint)RANDOM.Next(1, (int)stackSize + 1);
            if (some >= stackSize)
            {
                return this;
            }
            InventoryItem part = (InventoryItem)MemberwiseClone();
            part.stackSize = some;
            stackSize -= some;
            return part;
        }

        /// <summary>
        /// Called every frame for the item a crew member holds (slot 32), its utility (33) and each
        /// bag slot. Items with an ongoing effect override it.
        /// </summary>
        public virtual void update(float elapsed, Crew source, int slot)
        {
        }
    }
}
