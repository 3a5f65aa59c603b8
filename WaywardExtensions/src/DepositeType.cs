namespace WaywardExtensions
{
    /// <summary>
    /// Deposites and miner ops.
    /// </summary>
    public enum DepositeType : uint
    {
        /// <summary>
        /// Values run contiguously from 0 to 32, and iron_starter is what an unset field reads as.
        /// Add new kinds at the end so existing numbers keep their meaning wherever they are stored
        /// or cast.
        /// </summary>
        iron_starter = 0,
        gold_starter = 1,
        iron_small = 2,
        gold_small = 3,
        iron_gold_small = 4,
        iron_medium = 5,
        gold_medium = 6,
        iron_large = 7,
        ithacit_small = 8,
        titanium_small = 9,
        rhodium_small = 10,
        titanium_medium = 11,
        rhodium_medium = 12,
        titanium_large = 13,
        rhodium_large = 14,
        mitraxit_small = 15,
        mitraxit_medium = 16,
        mo_iron_pirates_small = 17,
        mo_gold_pirates_small = 18,
        mo_titanium_goliath_medium = 19,
        mo_titanium_goliath_large = 20,
        mo_rhodium_goliath_medium = 21,
        mo_rhodium_goliath_large = 22,
        mo_mitraxit_goliath_medium = 23,
        mo_iron_goliath_medium = 24,
        mo_gold_goliath_medium = 25,
        mo_iron_free_small = 26,
        mo_gold_free_small = 27,
        mo_ithacit_pirates_small = 28,
        mo_iron_free_medium = 29,
        mo_titanium_ssc = 30,
        debug = 31,
        thrullium = 32
    }
}
