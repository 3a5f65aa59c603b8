/*
 * Declares a callback signature taking a uint loot id.
 */
namespace CoOpSpRpG
{
    public delegate void ResearchUnlockEvent(uint lootid);
}
