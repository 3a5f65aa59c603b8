namespace CoOpSpRpG
{
    public partial class EconomyNode
    {
        /// <summary>
        /// Economy step that takes all exotic matter the node has bought off the market, so it is
        /// never sold on.
        /// </summary>
        public class DeleteExoticMatter : EconomyLogic
        {
            public void update(EconomyNode node, float elapsed)
            {
                if (node.storage.ContainsKey(InventoryItemType.exotic_matter))
                {
                    node.storage[InventoryItemType.exotic_matter] = 0;
                }
            }
        }
    }
}
