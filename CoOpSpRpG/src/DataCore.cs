using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// A sealed data core. Using it (LearnDesign) opens it into one research data chip drawn from
    /// its research categories (LOOTBAG.researchCategories), or into junk data with junkChance or
    /// when none of that research is left to find.
    /// </summary>
    public class DataCore : InventoryItem
    {
        public int tier;
        public float junkChance;
        public List<int> categories = new List<int>();

        public DataCore(int tier)
        {
            this.tier = tier;
            setup();
        }

        public DataCore(BinaryReader r)
        {
            // Only the datacoredata_first_draft layout is read; another tag leaves an empty core.
            if (r.ReadUInt32() == (uint)BinarySaveDataType.datacoredata_first_draft)
            {
                tier = r.ReadInt32();
                junkChance = r.ReadSingle();
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    categories.Add(r.ReadInt32());
                }
            }
            setup();
        }

        public void writeData(BinaryWriter w)
        {
            w.Write((uint)BinarySaveDataType.datacoredata_first_draft);
            w.Write(tier);
            w.Write(junkChance);
            w.Write(categories.Count);
            foreach (int c in categories)
            {
                w.Write(c);
            }
        }

        void setup()
        {
            type = InventoryItemType.data_core;
            skillID = 5;
            refineValue = (uint)(500 * Math.Max(1, tier));
            iconArtSource = new Rectangle(576, 0, 64, 64);
        }

        public void addCategory(int category)
        {
            if (!categories.Contains(category))
            {
                categories.Add(category);
                _toolTip = null;
            }
        }

        /// <summary>
        /// Opens the core: research the character has not excluded is drawn evenly from all of its
        /// categories.
        /// </summary>
        public InventoryItem getLoot(Crew source)
        {
            if (RANDOM.chance(junkChance))
            {
                return new JunkData(tier);
            }
            List<uint> found = new List<uint>();
            foreach (int c in categories)
            {
                if (c >= 0 && c < LOOTBAG.researchCategories.Length && LOOTBAG.researchCategories[c] != null)
                {
                    foreach (uint id in LOOTBAG.researchCategories[c])
                    {
                        if (!CHARACTER_DATA.hasResearchExclusion(id) && !found.Contains(id))
                        {
                            found.Add(id);
                        }
                    }
                }
            }
            if (found.Count == 0)
            {
                return new JunkData(tier);
            }
            return new ResearchLoot(found[RANDOM.Next(found.Count)]);
        }

        protected override ToolTip getTip()
        {
            if (_toolTip == null)
            {
                _toolTip = new ToolTip();
                _toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
                _toolTip.tip = "Data core (tier " + tier.ToString() + ")";
                _toolTip.setDescription("An encrypted data core. Use it to decrypt its contents, which may hold research data.");
                if (junkChance > 0)
                {
                    _toolTip.addStat("Corruption chance", ((int)(junkChance * 100)).ToString() + "%", false);
                }
            }
            return _toolTip;
        }
    }
}
