/*
 * Names loot tables as uint values from 0 in declaration order.
 */
namespace CoOpSpRpG
{
    public enum LootTableType : uint
    {
        pirate_a,
        civilian_a,
        pirate_b,
        ssc_a,
        station_a,
        research_store,
        item_store,
        /// <summary>
        /// Series interleave, so pirate_c is 7.
        /// </summary>
        pirate_c,
        ssc_b,
        derelict_guard_a,
        greenzone_escort,
        greenzone_ship,
        greenzone_capital,
        ssc_c,
    }
}
