/*
 * Lists loot kinds as byte values, money 0 through gene 7.
 */
namespace CoOpSpRpG
{
    public enum LootType : byte
    {
        money,
        repair,
        rearm,
        full_repair_rearm,
        tech,
        gun,
        hull,
        gene,
    }
}
