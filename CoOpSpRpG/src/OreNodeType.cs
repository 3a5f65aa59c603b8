/*
 * Assigns each ore node variant an explicit uint value, grouped by ore and then by size, running 0
 * to 42 without gaps.
 */
namespace CoOpSpRpG
{
    public enum OreNodeType : uint
    {
        /// <summary>
        /// Because every value is written out, reordering lines changes no numbers, but the
        /// compiler accepts duplicates, so a new variant needs the next free value, 43.
        /// </summary>
        iron_micro_A                = 0,
        iron_micro_B                = 1,
        iron_micro_C                = 2,
        iron_micro_D                = 3,
        iron_small_A                = 4,
        iron_small_B                = 5,
        iron_small_C                = 6,
        iron_medium_A               = 7,
        iron_medium_B               = 8,
        iron_large_A                = 9,
        iron_large_B                = 10,
        gold_small_A                = 11,
        gold_small_B                = 12,
        gold_medium_A               = 13,
        gold_medium_B               = 14,
        gold_large_A                = 15,
        gold_large_B                = 16,
        /// <summary>
        /// ithacit has only small variants, 17 to 21.
        /// </summary>
        ithacit_small_A             = 17,
        ithacit_small_B             = 18,
        ithacit_small_C             = 19,
        ithacit_small_D             = 20,
        ithacit_small_F             = 21,
        /// <summary>
        /// Size order differs by ore: iron, gold and mitraxit go small to large, while rhodium and
        /// titanium start with large, so rhodium_large_A is 22 and rhodium_small_A is 27.
        /// </summary>
        rhodium_large_A             = 22,
        rhodium_large_B             = 23,
        rhodium_large_C             = 24,
        rhodium_medium_A            = 25,
        rhodium_medium_B            = 26,
        rhodium_small_A             = 27,
        rhodium_small_B             = 28,
        titanium_large_A            = 29,
        titanium_large_B            = 30,
        titanium_large_C            = 31,
        titanium_medium_A           = 32,
        titanium_medium_B           = 33,
        titanium_small_A            = 34,
        titanium_small_B            = 35,
        mitraxit_small_A            = 36,
        mitraxit_small_B            = 37,
        mitraxit_small_C            = 38,
        mitraxit_medium_A           = 39,
        mitraxit_medium_B           = 40,
        mitraxit_large_A            = 41,
        mitraxit_large_B            = 42,
    }
}
