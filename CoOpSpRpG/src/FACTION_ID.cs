namespace CoOpSpRpG
{
    /// <summary>
    /// Faction ids the freelancer controller treats as threats: the pirate faction and the
    /// derelict faction's monsters, which are hostile to everyone.
    /// </summary>
    public static class FACTION_ID
    {
        public const ulong PIRATE = 4;
        public const ulong HOSTILE_MONSTER = 7;
    }
}
