/*
 * Enumerates module kinds as byte values assigned 0 upward in declaration order.
 */
namespace CoOpSpRpG
{
    public enum ModuleType : byte
    {
        /// <summary>
        /// module is 0, the value any unset field of this type holds.
        /// </summary>
        module,
        conduit,
        powered,       
        powered_mount,
        reactor,
        injector,
        thruster,
        shield,
        shield_emitter,
        power_user,
        Console_Connect,
        Console_Access,
        Turret_Track,
        Life_Support,
        /// <summary>
        /// Values are positional, so Engine is 14 and magrail, the last, is 62; a byte leaves room
        /// up to 255, and inserting a member mid-list would renumber all later ones.
        /// </summary>
        Engine,
        radiator,
        capacitor,
        structure,
        gun_charger,
        airlock,
        launcher,
        missile_magazine,
        loader,
        loot,
        farm_plot,
        missile_factory,
        drill_bore,
        diggable,
        beam_emitter,
        beam_controller,
        walls,
        door,
        cargo_bay,
        screen_access,
        matter_furnace,
        bedroom,
        lift,
        monster_spawner,
        cloning_vat,
        scanner,
        OgreM42,
        tavern,
        med_bay,
        drone_launcher,
        trade_depot,
        specialty_shop,
        item_spawner,
        sinidal_cascade,
        quest_trigger,
        warp_coil,
        energy_use_activated,
        Interdictor,
        engineering_room,
        warhead_converter,
        inhibitor_pulse,
        artifact_activator,
        heat_vent,
        distant_AoE,
        fission_torpedoes,
        LRD_system,
        channeled_debuff,
        anchor,
        magrail,
    }
}
