/*
 * Keeps a resource asteroid genome as lists of upgrades and derives growth and spread stats from
 * them. The parameterless constructor sets those stats directly. The BinaryReader constructor
 * reads a version tag, loads the upgrade lists through readData1 only for version 2, and then
 * calls calculateStats. writeData writes the layout the reader expects: the version, then seven
 * lists, each as a count followed by its entries. The derived fields do not follow the lists by
 * themselves, so calculateStats must run again after any list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;using Lidgren.Network;

namespace CoOpSpRpG
{
    /// <summary>
    /// This handles resource asteroid genomes
    /// </summary>
    public class Genome
    {
        /// <summary>
        /// calculateStats sets this to 100 plus the sum of sizeUpgrades; uint addition is unchecked
        /// by default, so an overflowing sum wraps around.
        /// </summary>
        public uint maxSize;
        /// <summary>
        /// The reciprocal of baseGrowPot times the product of growthPUpgrades, so factors above 1
        /// lower it: a single upgrade of 2 gives 1 / 3.
        /// </summary>
        public float growthPotency;
        /// <summary>
        /// minSpreadPot plus the reciprocal of basespreadPot times the product of spreadPUpgrades,
        /// so it stays above 0.1 for positive factors; with no upgrades it is 0.1 + 1 / 1.2, about
        /// 0.933.
        /// </summary>
        public float spreadPotency;
        public float growthFrequency; //cooldown on growth chance
        public float spreadFrequency; //cooldown on spawn chance
        public uint growthAmount; //pixels grown per round
        /// <summary>
        /// Both constructors leave this at 100, calculateStats resets it to 100, and no upgrade
        /// list changes it.
        /// </summary>
        public uint bonusThreshold;

        /// <summary>
        /// Each list is saved by writeData as a count plus entries and rebuilt in the same order by
        /// readData1; the derived fields above come from these lists.
        /// </summary>
        public List<uint> sizeUpgrades;
        public List<Color> colorUpgrades;
        public List<float> growthPUpgrades;
        public List<float> spreadPUpgrades;
        public List<float> growthFreqUpgrades;
        public List<float> spreadFreqUpgrades;
        public List<uint> growAmtUpgrades;

        /// <summary>
        /// A static table shared by every genome, so setup affects all instances at once.
        /// </summary>
        public static Dictionary<Color, float> standardReturns = new Dictionary<Color, float>();
        private const float baseGrowPot = 1.5f;
        private const float basespreadPot = 1.2f;
        private const float minSpreadPot = 0.1f;
        private const float baseGrowfreq = 4f;
        private const float basespreadfreq = 50;
        private const uint baseGrowAmt = 1;

        /// <summary>
        /// The dictionary indexer overwrites an existing key, so calling this more than once leaves
        /// a single Teal entry rather than throwing.
        /// </summary>
        public static void setup()
        {
            standardReturns[Color.Teal] = minSpreadPot;
        }

        /// <summary>
        /// These values equal what calculateStats derives from empty lists: 2/3 is 1 / 1.5, 14/15
        /// is 0.1 + 1 / 1.2, and 4 and 50 are the base frequencies.
        /// </summary>
        public Genome()
        {
            maxSize = 100;
            growthPotency = 2 / 3f;
            spreadPotency = 14 / 15f;
            growthFrequency = 4;
            spreadFrequency = basespreadfreq;
            growthAmount = 1;
            bonusThreshold = 100;
            sizeUpgrades = new List<uint>();
            colorUpgrades = new List<Color>();
            growthPUpgrades = new List<float>();
            spreadPUpgrades = new List<float>();
            growthFreqUpgrades = new List<float>();
            spreadFreqUpgrades = new List<float>();
            growAmtUpgrades = new List<uint>();
        }
        public Genome(BinaryReader r)
        {
            sizeUpgrades = new List<uint>();
            colorUpgrades = new List<Color>();
            growthPUpgrades = new List<float>();
            spreadPUpgrades = new List<float>();
            growthFreqUpgrades = new List<float>();
            spreadFreqUpgrades = new List<float>();
            growAmtUpgrades = new List<uint>();
            // Only version 2 has a payload reader; any other tag reads nothing more from the
            // stream, leaving every list empty so calculateStats yields the default stats.
            uint version = r.ReadUInt32();
            if (version == 2)
            {
                readData1(r);
            }
            // Runs after reading so the derived fields reflect the loaded upgrades instead of
            // zero-valued field defaults.
            calculateStats();
        }

        /// <summary>
        /// Recomputes every derived stat from the base constants, so repeated calls give the same
        /// result. Size and growth amount add their entries, and the other four multiply theirs and
        /// divide by the product. Example: growthFreqUpgrades of [2, 2] gives growthFrequency 4 / 4
        /// = 1.
        /// </summary>
        public void calculateStats()
        {
            bonusThreshold = 100;
            maxSize = 100;
            foreach (uint u in sizeUpgrades)
            {
                maxSize += u;
            }
            float b = Genome.baseGrowPot;
            foreach (float f in growthPUpgrades)
            {
                b *= f;
            }
            growthPotency = 1 / b;

            b = Genome.basespreadPot;
            foreach (float f in spreadPUpgrades)
            {
                b *= f;
            }
            // With spreadPUpgrades [2], b is 2.4 and the result is 0.1 + 0.4167 = 0.5167.
            spreadPotency = minSpreadPot + 1 / b;
            
            float c = Genome.baseGrowfreq;
            b = 1f;
            foreach (float f in growthFreqUpgrades)
            {
                b *= f;
            }
            // A zero entry makes b zero, and float division then yields infinity instead of
            // throwing.
            growthFrequency = 0 + c / b;

            c = Genome.basespreadfreq;
            b = 1f;
            foreach (float f in spreadFreqUpgrades)
            {
                b *= f;
            }
            spreadFrequency = 0 + c / b;

            growthAmount = Genome.baseGrowAmt;
            foreach (uint u in growAmtUpgrades)
            {
                growthAmount += u;
            }

        }

        /// <summary>
        /// Reads the seven counted lists in exactly the order writeData writes them; a count of
        /// zero or less adds nothing to that list.
        /// </summary>
        private void readData1(BinaryReader r)
        {
            int lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                sizeUpgrades.Add(r.ReadUInt32());
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                // C# evaluates arguments left to right, so the three bytes land in R, G and B in
                // the order writeData stores them; alpha is not part of the stream.
                colorUpgrades.Add(new Color(r.ReadByte(), r.ReadByte(),r.ReadByte()));
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                growthPUpgrades.Add(r.ReadSingle());
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                spreadPUpgrades.Add(r.ReadSingle());
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                growthFreqUpgrades.Add(r.ReadSingle());
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                spreadFreqUpgrades.Add(r.ReadSingle());
            }
            lc = r.ReadInt32();
            for (int i = 0; i < lc; i++)
            {
                growAmtUpgrades.Add(r.ReadUInt32());
            }
        }

        public void writeData(BinaryWriter w)
        {
            // The version tag that the reading constructor must see as 2 before it reads any list.
            w.Write((uint)2);
            w.Write(sizeUpgrades.Count);
            foreach (uint u in sizeUpgrades)
            {
                w.Write(u);
            }

            w.Write(colorUpgrades.Count);
            foreach (Color c in colorUpgrades)
            {
                w.Write(c.R);
                w.Write(c.G);
                w.Write(c.B);
            }

            w.Write(growthPUpgrades.Count);
            foreach (float c in growthPUpgrades)
            {
                w.Write(c);
            }

            w.Write(spreadPUpgrades.Count);
            foreach (float c in spreadPUpgrades)
            {
                w.Write(c);
            }

            w.Write(growthFreqUpgrades.Count);
            foreach (float c in growthFreqUpgrades)
            {
                w.Write(c);
            }

            w.Write(spreadFreqUpgrades.Count);
            foreach (float c in spreadFreqUpgrades)
            {
                w.Write(c);
            }

            w.Write(growAmtUpgrades.Count);
            foreach (uint u in growAmtUpgrades)
            {
                w.Write(u);
            }
        }
    }
}
