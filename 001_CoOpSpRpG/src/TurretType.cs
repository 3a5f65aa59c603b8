namespace CoOpSpRpG
{
    /// <summary>
    /// ushort-backed; none is 0 and the default, and the remaining members number 1 to 129.
    /// </summary>
    public enum TurretType : ushort
    {
        none,

        /// <summary>
        /// Members are numbered in reading order across rows: t_e_blaster is 1 and s_e_fastblaster
        /// is 5.
        /// </summary>
        t_e_blaster, s_e_advancedblaster, s_e_laser, s_e_railgun, s_e_fastblaster,
        s_e_basicblaster, t_e_pulser, t_e_peashooter, s_e_oprailgun, l_b_1100mmartillary,
        l_b_1320mmartillary, s_e_smallpulsebeam, m_e_medpulsebeam, l_e_lrgpulsebeam, h_e_heavypulsebeam,
        sh_e_superheavypulsebeam, s_e_superheavyplasma, l_b_620mmautocannon, h_b_620mmautocannonx2, h_b_620mmautocannonx3,
        s_b_220mmautocannon, m_b_380mmautocannon, t_b_150mmautocannon, t_b_machinegun1, s_b_machinegun1,
        m_b_machinegun1, f_b_machinegun1, s_b_150mmrepeater1, t_b_shotgun1, s_b_vulcan1,
        s_b_sillynuke, m_b_rocket, s_b_rocket, l_b_vulcancutthroat, t_b_railrepeater,
        s_b_railrepeater, s_b_railarray, m_b_railarray, s_b_railgun, m_b_railgun,
        l_b_railgun, s_b_shotgun1, l_b_shotgun1, x_x_ogre, s_b_flak,
        m_b_flak, s_b_65mmmassdriver, m_b_95mmmassdriver, l_b_130mmmassdriver, t_b_flakPellet,
        /// <summary>
        /// h_b_railgun opens this row as 51.
        /// </summary>
        h_b_railgun, h_b_railgunsuper, h_b_railgunx2, s_b_antimatter, m_b_antimatter,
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
        h_b_railgun_charged, sh_b_railgun_charged, t_b_am_machinegun, s_b_am_machinegun, m_b_am_machinegun,
        l_b_am_rifle, m_b_am_canon, l_b_am_canon, l_b_2x_am_canon, h_b_3x_am_canon,
        h_b_metalstorm, h_b_am_artillery, s_b_seismic, m_b_seismic, l_b_seismic,
        l_b_stripminer, s_e_mininglaser, m_e_mininglaser, l_e_mininglaser, l_e_striplaser,
        /// <summary>
        /// The last row holds four members, 126 to 129; a member added after sh_b_quarkArtillery
        /// becomes 130.
        /// </summary>
        l_b_WDrocket, h_b_WDrocket, h_b_aegis, sh_b_quarkArtillery,

    }
}
