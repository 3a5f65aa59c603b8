/*
 * Each test builds a fresh EconomyNode, writes its storage dictionary directly, and calls update
 * to recompute production and prices before reading storage, salesPrices, offerPrices or the
 * trader lists. The constructor runs ItemTests.prepareCatalogue before every test, because xUnit
 * makes a new instance of the class for each test. The Catalogue collection keeps these tests from
 * running in parallel with the other classes in that collection.
 */
using System.Collections.Generic;
using System.IO;
using CoOpSpRpG;
using Xunit;

namespace CoOpSpRpG.Tests
{
    /// <summary>
    /// An economy node's steps: production from inputs, prices from stock, what it lists to a
    /// trader, and its saved state.
    /// </summary>
    [Collection("Catalogue")]
    public class EconomyTests
    {
        public EconomyTests()
        {
            ItemTests.prepareCatalogue();
        }

        [Fact]
        public void AFactoryMakesGoodsFromItsInputsOnlyAsFarAsTheyLast()
        {
            // Consumer goods take armor plating and electronic components, 0.01 of each per unit
            // rate, at half rate (masterRateMod) with a full crew: 10 s make 0.05.
            EconomyNode node = new EconomyNode(EconomicStationType.goods_factory_a);
            node.storage[InventoryItemType.consumer_goods] = 0;
            node.storage[InventoryItemType.armor_plating] = 100;
            node.storage[InventoryItemType.electronic_components] = 100;
            // After 10 s each input falls by the 0.05 made, so 100 becomes 99.95.
            node.update(10f);
            Assert.Equal(0.05f, node.storage[InventoryItemType.consumer_goods], 4);
            Assert.Equal(99.95f, node.storage[InventoryItemType.armor_plating], 3);

            // With components for only 0.02, only that much is made.
            node.storage[InventoryItemType.consumer_goods] = 0;
            node.storage[InventoryItemType.electronic_components] = 0.02f;
            // Output is capped by the scarcest input: components for 0.02 allow only 0.02 goods,
            // though the rate alone would give 0.05, and the components run out to 0.
            node.update(10f);
            Assert.Equal(0.02f, node.storage[InventoryItemType.consumer_goods], 4);
            Assert.Equal(0f, node.storage[InventoryItemType.electronic_components], 4);
        }

        [Fact]
        public void PricesFallAsStockFillsAndTheNodeAsksMoreThanItPays()
        {
            EconomyNode node = new EconomyNode(EconomicStationType.goods_factory_a);
            node.storage[InventoryItemType.grey_goo] = 0;
            // A zero-length update passes no production time but still sets prices from the
            // current stock.
            node.update(0f);
            float emptySale = node.salesPrices[InventoryItemType.grey_goo];
            float emptyOffer = node.offerPrices[InventoryItemType.grey_goo];

            // This compares full stock against empty stock, and both the asking price and the
            // offer must drop.
            node.storage[InventoryItemType.grey_goo] = node.capacity[InventoryItemType.grey_goo];
            node.update(0f);

            Assert.True(node.salesPrices[InventoryItemType.grey_goo] < emptySale);
            Assert.True(node.offerPrices[InventoryItemType.grey_goo] < emptyOffer);
            // The node pays less for a good than it asks for it.
            Assert.True(emptyOffer < emptySale);
        }

        [Fact]
        public void ATraderSeesTheStockForSaleAndTheRoomLeftToBuy()
        {
            EconomyNode node = new EconomyNode(EconomicStationType.goods_factory_a);
            node.storage[InventoryItemType.consumer_goods] = 42.7f;
            node.storage[InventoryItemType.grey_goo] = 0.5f;
            node.storage[InventoryItemType.snacks] = 5000;
            node.update(0f);

            Dictionary<InventoryItem, int> wares = new Dictionary<InventoryItem, int>();
            Dictionary<InventoryItem, float> prices = new Dictionary<InventoryItem, float>();
            node.listWares(wares, prices);
            Dictionary<InventoryItemType, float> space = new Dictionary<InventoryItemType, float>();
            Dictionary<InventoryItemType, float> offers = new Dictionary<InventoryItemType, float>();
            List<InventoryItemType> traded = new List<InventoryItemType>();
            node.listOffers(space, offers, traded);

            // Less than one unit of goo is not for sale.
            KeyValuePair<InventoryItem, int> ware = Assert.Single(wares);
            Assert.Equal(InventoryItemType.consumer_goods, ware.Key.type);
            // The 42.7 in stock is listed as 42 whole units, and the 0.5 of goo gives no ware at
            // all.
            Assert.Equal(42, ware.Value);
            Assert.Equal(node.salesPrices[InventoryItemType.consumer_goods], prices[ware.Key]);
            Assert.Equal(1000f, space[InventoryItemType.snacks]);
            // The traded list holds inputs the node buys, such as armor plating, but not consumer
            // goods, its own product.
            Assert.Contains(InventoryItemType.armor_plating, traded);
            Assert.DoesNotContain(InventoryItemType.consumer_goods, traded);
        }

        [Fact]
        public void ANodeComesBackFromSaveWithItsStockPricesAndSteps()
        {
            EconomyNode node = new EconomyNode(EconomicStationType.electronics_lab);
            // Three seconds of update move the node off its initial state, so the round trip
            // covers stock and prices that a fresh node would not have.
            node.update(3f);
            MemoryStream saved = new MemoryStream();
            node.writeData(new BinaryWriter(saved));

            EconomyNode back = new EconomyNode(EconomicStationType.electronics_lab);
            back.readData(new BinaryReader(new MemoryStream(saved.ToArray())));
            MemoryStream again = new MemoryStream();
            back.writeData(new BinaryWriter(again));

            // Saving the reloaded node must give the same bytes, so readData restores every field
            // that writeData writes, in the same order.
            Assert.Equal(saved.ToArray(), again.ToArray());
        }
    }
}
