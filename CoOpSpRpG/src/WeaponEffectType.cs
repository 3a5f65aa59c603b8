/*
 * Numbers weapon effect kinds as uint values from none at 0 to quarkArtilleryHit at 62.
 */
namespace CoOpSpRpG
{
    public enum WeaponEffectType : uint
    {
        none,
        drill_bore,
        /// <summary>
        /// Members listed on one line still count left to right, so projectile_eplosion_1 is 2 and
        /// sillynuke_eplosion_4 is 8.
        /// </summary>
        projectile_eplosion_1, projectile_eplosion_2, projectile_eplosion_3, projectile_eplosion_4, artillary_eplosion_4, projectile_eplosion_5, sillynuke_eplosion_4,
        /// <summary>
        /// Numeric suffixes do not follow value order: rocket_eplosion_4 is 9 and rocket_eplosion_1
        /// is 10.
        /// </summary>
        rocket_eplosion_4, rocket_eplosion_1, railgun_eplosion_S, railgun_eplosion_M, railgun_eplosion_L, railgun_eplosion_SH, 
        flak_detonation_1,
        rocket_eplosion_antimatter_1, rocket_eplosion_antimatter_tiny, rocket_eplosion_antimatter_medium,
        graviton_eplosion_1, graviton_eplosion_2, graviton_eplosion_3,
        cluster_detonation_1,
        vortex_eplosion_L, vortex_eplosion_H,
        lance_eplosion_L, lance_eplosion_H, lance_eplosion_SH,
        interdict_missile,
        hellbore_impact_L, hellbore_impact_H,
        beam_shard_impact,
        add_monster_spawner,
        graviton_eplosion_missile,
        pulseCyan_impact_S, pulseCyan_impact_M, pulseCyan_impact_L,
        warpOrb_impact_X,
        wrapLance_impact_X,
        ballistic_hit_micro, ballistic_hit_tiny, ballistic_hit_small, ballistic_hit_medium, ballistic_hit_large,
        chaosWave_impact_h,
        quick_mine,
        fission_torpedo_x,
        /// <summary>
        /// railgun_charged_L, H and SH are 47 to 49, apart from railgun_eplosion_S to SH at 11 to
        /// 14.
        /// </summary>
        railgun_charged_L, railgun_charged_H, railgun_charged_SH,
        drill_progress,
        amp_hit_artillery, amp_hit_medium, amp_hit_large, seismic_hit_s, seismic_hit_m, seismic_hit_l, seismic_hit_la, amp_hit_carabine,
        penetration_particle_test,
        wdr_hit,
        shock_flak_detonation,
        quarkArtilleryHit,
    }
}
