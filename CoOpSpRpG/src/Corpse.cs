/*
 * Represents a dead character as an inventory item holding a name, an id string, a glory value and
 * an optional list of killer names. Both constructors set the same skill id, zero refine value and
 * icon. writeData writes the name, guid and value, then a count and the killers, in the order the
 * stream constructor reads them back. The tooltip is built lazily from the name and value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

using WaywardExtensions;

namespace CoOpSpRpG
{
    public class Corpse : InventoryItem
    {
        public List<string> killers;
        public string name;
        public string guid;
        /// <summary>
        /// Glory shown in the tooltip. A value of zero switches the description to the no-glory
        /// text, and the stream constructor replaces the default 100 with the saved value.
        /// </summary>
        public ulong value = 100;

        public Corpse(string n, string g)
        {
            name = n;
            guid = g;
            skillID = 14;
            refineValue = 0;
            type = InventoryItemType.corpse;
            iconArtSource = new Microsoft.Xna.Framework.Rectangle(13 * SCREEN_MANAGER.gridSize, 3 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
        }

        public Corpse(BinaryReader r)
        {
            skillID = 14;
            refineValue = 0;
            type = InventoryItemType.corpse;
            iconArtSource = new Microsoft.Xna.Framework.Rectangle(13 * SCREEN_MANAGER.gridSize, 3 * SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize, SCREEN_MANAGER.gridSize);
            name = r.ReadString();
            guid = r.ReadString();
            value = r.ReadUInt64();
            // A count of zero leaves killers null. writeData writes 0 for a null list, so a null
            // list survives a save and load as null.
            int len = r.ReadInt32();
            if (len > 0)
            {
                killers = new List<string>(len);
                for (int i = 0; i < len; i++)
                {
                    killers.Add(r.ReadString());
                }
            }
        }

        public void writeData(BinaryWriter w)
        {
            w.Write(name);
            w.Write(guid);
            w.Write(value);
            if (killers == null)
                w.Write(0);
            else
            {
                w.Write(killers.Count);
                foreach (string killer in killers)
                    w.Write(killer);
            }
        }

        /// <summary>
        /// Fills _toolTip only on the first call and then returns base.getTip(). value &gt; 0 picks
        /// the honor description, zero picks the dump-the-body one, and the value is also listed as
        /// a Glory stat.
        /// </summary>
        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.tip = "Corpse of " + name;
                if (value > 0)
                    _toolTip.setDescription("The corpse someone who died in glorious combat against a worthy foe. Right click the corpse to honor it's owner for putting up a good fight. This grants bonus glory for you and " + name);
                else
                    _toolTip.setDescription("The corpse of some poor fool who was just going about their business in the wrong place at the wrong time. Right click to dump the body somewhere where nobody can find it. How embarrassing.");
                _toolTip.addStat("Glory", value.ToString(), true);
            }
            return base.getTip();
        }
    }
}
