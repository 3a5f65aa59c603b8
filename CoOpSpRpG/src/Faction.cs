namespace CoOpSpRpG
{
    /// <summary>
    /// The two multiplayer war factions a server can put the avatar in (red and blue), by faction
    /// id. Their ids lie clear of the campaign factions' ids.
    /// </summary>
    public enum Faction : ulong
    {
        enardsOfKort = 10,
        ripley = 11,
    }
}
