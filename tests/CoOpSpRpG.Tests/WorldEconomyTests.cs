/*
 * Both tests call ItemTests.prepareCatalogue before building any node. They run in the "Catalogue"
 * collection, so no other test in that collection runs alongside them.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// The world's economy as the world saves it (WorldRev3.saveEconomy) and loads it back
    /// (economyLoaded): every node returns under its id and station type, on its grid, with its
    /// stock, and indexed again as a seller and buyer of its goods.
    /// </summary>
    [Collection("Catalogue")]
    public class WorldEconomyTests
    {
        [Fact]
        public void AnEconomySavedWithTheWorldLoadsBack()
        {
            ItemTests.prepareCatalogue();
            var economy = new Economy();
            var farm = new EconomyNode(EconomicStationType.farm) { id = 41, grid = new Point(3, -2), position = new Vector2(100, 250) };
            // Both nodes share grid (3, -2), so after loading, that grid's nodeMap entry must hold
            // both.
            var trade = new EconomyNode(EconomicStationType.independent_trade) { id = 42, grid = new Point(3, -2), position = new Vector2(-500, 0) };
            economy.report(farm);
            economy.report(trade);
            // The generated grid set is saved with the nodes and must come back.
            economy.generated.Add(new Point(3, -2));
            // The farm is updated once before saving, so its stock and prices are compared as they
            // stand after that update.
            farm.update(60);

            byte[] saved;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                economy.writeData(writer);
                saved = stream.ToArray();
            }
            var loaded = new Economy();
            loaded.loadData(saved);

            Assert.Equal(2, loaded.nodes.Count);
            Assert.Contains(new Point(3, -2), loaded.generated);
            foreach (EconomyNode before in new[] { farm, trade })
            {
                // Nodes are looked up by id, so ids 41 and 42 must survive the round trip.
                EconomyNode after = loaded.allNodes[before.id];
                Assert.Equal(before.type, after.type);
                Assert.Equal(before.grid, after.grid);
                Assert.Equal(before.position, after.position);
                Assert.Equal(before.storage, after.storage);
                Assert.Equal(before.salesPrices, after.salesPrices);
                Assert.Contains(after, loaded.nodeMap[before.grid]);
                // Every good a node sells must list it in supply, and every good it buys must list
                // it in demand.
                foreach (InventoryItemType sold in after.salesPrices.Keys)
                    Assert.Contains(after, loaded.supply[sold]);
                foreach (InventoryItemType bought in after.offerPrices.Keys)
                    Assert.Contains(after, loaded.demand[bought]);
            }
        }

        [Fact]
        public void ANodeReportedAgainReplacesItselfAndAPurgedNodeLeavesEveryIndex()
        {
            ItemTests.prepareCatalogue();
            var economy = new Economy();
            var first = new EconomyNode(EconomicStationType.independent_trade) { id = 9, grid = new Point(1, 1) };
            // Same id 9 on another grid. Reporting it replaces the first node everywhere,
            // including the old grid's (1, 1) entry.
            var again = new EconomyNode(EconomicStationType.independent_trade) { id = 9, grid = new Point(2, 2) };
            economy.report(first);
            economy.report(again);

            Assert.Same(again, economy.allNodes[9]);
            Assert.Equal(new[] { again }, economy.nodes);
            Assert.False(economy.nodeMap.ContainsKey(new Point(1, 1)));

            // After purge every index is empty, so no empty per-grid or per-good list remains.
            economy.purge(again);
            Assert.Empty(economy.nodes);
            Assert.Empty(economy.allNodes);
            Assert.Empty(economy.nodeMap);
            Assert.Empty(economy.supply);
            Assert.Empty(economy.demand);
        }
    }
}
