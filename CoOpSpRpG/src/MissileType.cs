namespace CoOpSpRpG
{
    /// <summary>
    /// Kind of missile, drone or fighter a launcher, magazine or factory makes. Saved and sent as
    /// a UInt16. standard is 0, so a default value is a standard missile; NONE marks no missile.
    /// </summary>
    public enum MissileType : ushort
    {
        standard,
        interdict,
        antimatter_siege,
        drill_bore,
        repair_drone_t1,
        machinegun_drone_t1,
        supply_drone,
        railarray_drone_t2,
        antimatter_drone_t2,
        goliath_fighter_t2,
        goliath_support_t2,
        locust_drone_t3,
        armorpiercing,
        graviton,
        seeker_siege,
        mirv_siege,
        blue_spore,
        blue_biome_visuals,
        fission_siege,
        mine,
        red_siege,
        mt_t_machinelaunchedhunter,
        FUEL_AB,
        NONE,
    }
}
