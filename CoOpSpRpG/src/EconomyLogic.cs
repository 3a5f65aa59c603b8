/*
 * Defines the interfaces an economy node is driven through: an update that receives elapsed time,
 * listing of wares and offers into collections passed in by the caller, and station configuration
 * from a MicroCosm. It also declares delegates for goods bought and sold.
 */
using System.Collections.Generic;

namespace CoOpSpRpG
{
  public interface EconomyLogic
  {
    void update(EconomyNode node, float elapsed);
  }
  public interface EconomySales
  {
    void listWares(EconomyNode node, Dictionary<InventoryItem, int> inventory, Dictionary<InventoryItem, float> price);
    void listOffers(EconomyNode node, Dictionary<InventoryItemType, float> storageSpace, Dictionary<InventoryItemType, float> offerPrice, List<InventoryItemType> tradedItemTypes);
  }
  public interface EconomyStationBuilder
  {
    void configure(EconomyNode node, MicroCosm s);
  }
  public delegate void GoodsPurchased(InventoryItemType type, int quantity, uint price);
  public delegate void GoodsSold(InventoryItemType type, int quantity, uint price);
}
