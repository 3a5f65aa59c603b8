/*
 * Ranks rarity as ushort values from Common 0 to Exotic 3.
 */
namespace CoOpSpRpG
{
    public enum Rarity : ushort
    {
        Common,
        Uncommon,
        Rare,
        Exotic,
    }
}
