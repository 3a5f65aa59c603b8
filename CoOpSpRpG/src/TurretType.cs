/*
 * Lists every turret and module identifier as one ushort-backed enumeration whose values are
 * assigned implicitly in declaration order. No member has an explicit value, so each member's
 * number is its position counted from none, and the rows of five work as a counting grid: a
 * member's value is its row's first value plus its column, counted from zero. Inserting, removing
 * or reordering any member renumbers every member declared after it, so numeric values kept
 * outside the enum would then name different members. New members keep existing numbers only when
 * appended after ARCMini.
 */
namespace CoOpSpRpG
{
    /// <summary>
    /// ushort-backed; none is 0 and the default, and the remaining members number 1 to 311.
    /// </summary>
    public enum TurretType : ushort
    {
        none,

        /// <summary>
        /// Members are numbered in reading order across rows: t_e_blaster is 1 and s_e_fastblaster
        /// is 5.
        /// </summary>
        t_e_blaster, s_e_advancedblaster, s_e_laser, s_e_railgun, s_e_fastblaster,
        /// <summary>
        /// Second row, starting at 6 with s_e_basicblaster, since the first row ends at 5; each
        /// later full row adds 5.
        /// </summary>
        s_e_basicblaster, t_e_pulser, t_e_peashooter, s_e_oprailgun, l_b_1100mmartillary,
        l_b_1320mmartillary, s_e_smallpulsebeam, m_e_medpulsebeam, l_e_lrgpulsebeam, h_e_heavypulsebeam,
        sh_e_superheavypulsebeam, s_e_superheavyplasma, l_b_620mmautocannon, h_b_620mmautocannonx2, h_b_620mmautocannonx3,
        s_b_220mmautocannon, m_b_380mmautocannon, t_b_150mmautocannon, t_b_machinegun1, s_b_machinegun1,
        m_b_machinegun1, f_b_machinegun1, s_b_150mmrepeater1, t_b_shotgun1, s_b_vulcan1,
        s_b_sillynuke, m_b_rocket, s_b_rocket, l_b_vulcancutthroat, t_b_railrepeater,
        s_b_railrepeater, s_b_railarray, m_b_railarray, s_b_railgun, m_b_railgun,
        l_b_railgun, s_b_shotgun1, l_b_shotgun1, x_x_ogre, s_b_flak,
        /// <summary>
        /// Tenth row of this block, 46 to 50; t_b_flakPellet is its fifth member and so 50, the
        /// last value before h_b_railgun.
        /// </summary>
        m_b_flak, s_b_65mmmassdriver, m_b_95mmmassdriver, l_b_130mmmassdriver, t_b_flakPellet,
        /// <summary>
        /// h_b_railgun opens this row as 51.
        /// </summary>
        h_b_railgun, h_b_railgunsuper, h_b_railgunx2, s_b_antimatter, m_b_antimatter,
        /// <summary>
        /// Rows here keep the grid of five: h_b_antimatter is 56, and sh_b_quarkrocket, ending the
        /// tenth row of this block, is 100.
        /// </summary>
        h_b_antimatter, m_b_graviton, l_b_graviton, h_b_graviton, sh_b_graviton,
        s_b_cluster, m_b_cluster, l_b_cluster, t_b_clusterPellet, l_b_vortex,
        h_b_vortex2, h_b_vortex, sh_b_wrath, l_b_bola, s_b_cryo,
        m_b_cryo, l_b_cryo, h_b_cryo, l_b_lance, h_b_lance,
        sh_b_lance, x_x_sinidal, l_b_hellbore, h_b_hellbore, h_b_hellhammer,
        d_b_antimatter, b_e_beamshard, s_b_toygun, s_e_t2pulsebeam, m_e_t2pulsebeam,
        l_e_t2pulsebeam, s_e_t2pulse, m_e_t2pulse, l_e_t2pulse, l_e_ion,
        x_x_warpOrb, x_x_warpLance, l_e_desintegrator, h_e_desintegrator, sh_e_desintegrator,
        h_e_chaoswave, sh_e_chaoswave, l_b_quarkrocket, h_b_quarkrocket, sh_b_quarkrocket,
        /// <summary>
        /// x_x_mineCanister is 101 and l_b_railgun_charged is 105.
        /// </summary>
        x_x_mineCanister, x_x_quickMine, x_x_fusionCanister, x_x_fissionTorpedo, l_b_railgun_charged,
        /// <summary>
        /// Starts at 106 with h_b_railgun_charged; the four full rows through l_e_striplaser end at
        /// 125.
        /// </summary>
        h_b_railgun_charged, sh_b_railgun_charged, t_b_am_machinegun, s_b_am_machinegun, m_b_am_machinegun,
        l_b_am_rifle, m_b_am_canon, l_b_am_canon, l_b_2x_am_canon, h_b_3x_am_canon,
        h_b_metalstorm, h_b_am_artillery, s_b_seismic, m_b_seismic, l_b_seismic,
        l_b_stripminer, s_e_mininglaser, m_e_mininglaser, l_e_mininglaser, l_e_striplaser,
        /// <summary>
        /// The last row holds four members, 126 to 129; a member added after sh_b_quarkArtillery
        /// becomes 130.
        /// </summary>
        l_b_WDrocket, h_b_WDrocket, h_b_aegis, sh_b_quarkArtillery,
        /// <summary>
        /// Named by the unlock lists and tables that use them; numbered from 130 (BLANK) on.
        /// </summary>
        BLANK, t_b_bulletfuel, t_b_bulletfuel2, t_b_bulletspeed, t_b_bulletspeed2,
        /// <summary>
        /// The BLANK row covers 130 to 134, so this row begins at 135 with t_b_bulletrange, and
        /// each line below starts 5 higher.
        /// </summary>
        t_b_bulletrange, t_b_bulletrange2, t_b_bulletdmg, t_b_firefuel, t_b_firefuel2,
        t_b_fireratio, t_b_firerate, t_b_firerange, t_b_firerate2, t_b_firerange2,
        t_b_machinegun2, t_b_machinegun3, t_s_machinegun, t_m_machinegun, f_b_machinegun2,
        f_b_220mmcannon, f_b_150mmautocannon, f_b_380mmautocannon, s_b_machinegun2, s_b_machinegun3,
        m_b_machinegun2, m_b_machinegun3, m_b_550mmautocannon, m_b_380mmcannon, t_b_cannon,
        f_t_laser2, f_t_laserTriple, f_t_laserBeam, f_t_laseralpha, f_t_laseralphaTriple,
        f_t_laseralphaDouble, f_t_plasmatriple, f_t_plasmadouble, s_t_plasmatriple, s_t_plasmadouble,
        m_t_plasmatriple, m_t_plasmadouble, f_t_mass, f_t_mass2, f_t_mass3,
        s_t_mass, s_t_mass2, s_t_mass3, m_t_mass, m_t_mass2,
        m_t_mass3, f_c_shld, f_c_shld2, f_c_shld3, m_c_shld,
        m_c_shld2, m_c_shld3, s_c_shld, s_c_shld2, s_c_shld3,
        f_c_repair, f_c_repair2, f_c_repair3, m_c_repair, m_c_repair2,
        m_c_repair3, s_c_repair, s_c_repair2, s_c_repair3, f_t_stun,
        s_t_stun, m_t_stun, f_t_heal, s_t_heal, m_t_heal,
        f_t_mine, s_t_mine, m_t_mine, f_t_flak, s_t_flak,
        /// <summary>
        /// Row value check: m_t_flak is 210, so repair is 213 and repair_fixed is 214.
        /// </summary>
        m_t_flak, f_t_missile, s_t_missile, repair, repair_fixed,
        repair_fixed_small, repair_small, loaderaddon, passiveshieldregen, passiveshieldregen_small,
        automated_repair, automated_repair_small, automated_repair_fixed, automated_repair_fixed_small, precisionturret,
        highpowerturret, highpowerturretmissile, capless, harpointsc, disposable,
        rapidlychargingturret, auxcaps, auxcaps_fixed, auxcaps_fixed_small, auxcaps_small,
        shieldrepair_fixed, powerup, scrapslow, testbox, testmine,
        deployable_walkway, mapprojector, gridprojector, supercap, supercap_fixed,
        supercap_fixed_small, supercap_small, hsc, lsc, pderu,
        pderh, pderhs, hydrogenEngine, basicShield, scrapReclaimer,
        speedturret, speedturret_fixed, thrustloader_fixed, thrustloader_fixed_small, thrustloader,
        thrustloader_small, accelloader, accelloader_fixed, accelloader_fixed_small, accelloader_small,
        /// <summary>
        /// PacA opens this row at 265, 135 plus 26 rows of 5 after t_b_bulletrange's row.
        /// </summary>
        PacA, PacB, PacC, PacD, PacE,
        PacF, PacG, PacH, VoidRay, Photon,
        PhotonMini, Pulsar, Quark, Emerald, Saphire,
        BlastLong, BlastShort, Tachyon, TachyonMini, MCannon,
        MCannonMini, MCannonS, ParticleSmall, ParticleMedium, ParticleLarge,
        RailSmall, RailMedium, RailLarge, Spark, SparkMini,
        Shock, ShockMini, AG, LaserS1_Med, LaserS2_Lrg,
        LaseOK_Max, LaserS3_Rch, LaserS4_Pwr, LaserS5_Pls, LaserPhoton,
        LaserPhotonMini, Venetian, VenetianMini, Smite, SmiteMini,
        /// <summary>
        /// ARC is 310 and ARCMini 311, the highest value. Casting any other ushort, such as 312, to
        /// TurretType still succeeds and gives a value that matches no named member, and
        /// Enum.IsDefined returns false for it.
        /// </summary>
        ARC, ARCMini,

    }
}
