using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class DepositTests
    {
        /// <summary>
        /// A sector names its deposits in its data ("deposit_" and a DepositeType name); each name
        /// reaches its own template, not the iron fallback that unknown types get.
        /// </summary>
        [Fact]
        public void DepositNamesFromSectorDataReachTheirOwnTemplates()
        {
            DEPOSITE_BAG.Init();
            DepositeTemplate fallback = DEPOSITE_BAG.GetTemplate(DepositeType.gold_starter);
            foreach (string name in new[] { "iron_medium", "mo_iron_pirates_small", "mo_titanium_goliath_large", "mo_gold_free_small" })
            {
                DepositeType type = (DepositeType)Enum.Parse(typeof(DepositeType), name);
                DepositeTemplate template = DEPOSITE_BAG.GetTemplate(type);
                Assert.Equal(type, template.type);
                Assert.NotSame(fallback, template);
            }
            Assert.Equal(4u, DEPOSITE_BAG.GetTemplate(DepositeType.mo_iron_pirates_small).defendersFaction);
            Assert.Equal(5u, DEPOSITE_BAG.GetTemplate(DepositeType.mo_gold_free_small).defendersFaction);
        }

        /// <summary>
        /// Ore survives a save: a loaded deposit keeps generated ore slots (DepositeBasic), and a
        /// loaded ore tracker keeps its grid timers, so saving again writes the same grids (OreTracker).
        /// </summary>
        [Fact]
        public void OreTrackerSaveLoadSaveKeepsGridsAndDepositOreSlots()
        {
            DEPOSITE_BAG.Init();
            Point grid = new Point(3, -2);
            OreTracker saved = new OreTracker();
            saved.oreTime[grid] = 120f;
            saved.spawners[grid] = new List<DepositeBasic> { new DepositeBasic(DepositeType.iron_small, new Vector2(100, 200), grid) };
            MemoryStream first = new MemoryStream();
            saved.writeData(new BinaryWriter(first));

            OreTracker loaded = new OreTracker();
            loaded.loadData(first.ToArray());
            Assert.NotEmpty(loaded.spawners[grid][0].oreSlots);
            MemoryStream second = new MemoryStream();
            loaded.writeData(new BinaryWriter(second));
            Assert.Equal(first.ToArray(), second.ToArray());
        }
    }
}
