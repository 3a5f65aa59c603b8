/*
 * Names every kind of inventory item as a uint-backed enum whose values run from 0 upward in
 * declaration order.
 */
namespace CoOpSpRpG
{
    public enum InventoryItemType : uint
    {
        /// <summary>
        /// none is 0, so a zero or unset field of this type reads as none.
        /// </summary>
        none,
        gun,
        mining_laser,
        dirt,
        hand_radio,
        lead_ore,
        neutralino_shard,
        crystal_spore,
        data_chip,
        assorted_parts,
        nano_aura,
        armor,
        dodge_orb,
        doubleshot_capacitor,
        exotic_matter,
        repair_gun,
        fire_extinguisher,
        beam_dist_aura,
        vanity_shirt,
        data_core,
        junk_data,
        snacks,
        troilite_ore,
        iron_ingots,
        gold_wire,
        titanium_alloy,
        silicate_ore,
        cliftonite_ore,
        gold_ore,
        ilmenite_ore,
        graphite,
        silicon,
        titanium_ingots,
        steel_ingots,
        structural_components,
        carbon_nanotubes,
        graphene_sheets,
        thermal_plating,
        armor_plating,
        electronic_components,
        field_coils,
        consumer_goods,
        bullet_enhancer,
        crystal_branch,
        crystal_gene,
        crystal_shard,
        absorbspeed_orb,
        log_entry,
        accel_enhancer,
        biomass,
        /// <summary>
        /// Values are implicit, so each member's number is its position: gun is 1, log_entry_2 is
        /// 50 and gauntlet_scrap is 75, and inserting a member anywhere but the end would renumber
        /// every member after it.
        /// </summary>
        log_entry_2,
        core_node,
        dense_exotic_matter,
        ship_unlock,
        consumable,
        tuning_kit,
        trophy,
        artifact,
        fire_extinguisher_2,
        corpse,
        pvp_tuning_kit,
        turret_drop,
        grey_goo,
        ithacit_ore,
        iron_ore,
        titanium_ore,
        gauntlet_tuning_kit,
        marv_aura,
        bard_aura,
        zoey_aura,
        kali_aura,
        tony_aura,
        wade_aura,
        rhodium_ore,
        mitraxit_ore,
        /// <summary>
        /// New kinds placed after gauntlet_scrap leave every existing number unchanged.
        /// </summary>
        gauntlet_scrap,
    }
}
