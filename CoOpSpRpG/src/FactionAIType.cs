namespace CoOpSpRpG
{
    /// <summary>
    /// Faction ids the SSC controller names as threats: sentinel is the player's faction
    /// (CONFIG.playerFaction), the others are the factions hostile to the SSC: pirates, the
    /// derelicts and the friendly pirates.
    /// </summary>
    public enum FactionAIType : ulong
    {
        sentinel = 2,
        selene_aleph = 4,
        gojira_faction = 7,
        nex_sequor = 8,
    }
}
