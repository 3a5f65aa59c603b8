/*
 * Lists spell kinds as consecutive byte values, shield_booster 0 through attack_fighter 21, so
 * each value names one kind rather than a combinable bit.
 */
namespace CoOpSpRpG
{
    public enum SpellTypeFlag : byte
    {
        shield_booster,
        dodge,
        tobi,
        attack_drone,
        repair_drone,
        hadron,
        teleport,
        inhibitor_pulse,
        sinidal_cascade,
        distant_AoE,
        drillbore,
        torpedoes,
        tachyon_ecm,
        graviton_web,
        heat_vent,
        lrds,
        warpOrb,
        projectile,
        cargo_tractor,
        mining_anchor,
        siege_anchor,
        attack_fighter,
    }
}
