namespace CoOpSpRpG
{
    /// <summary>
    /// Ship design indices for SHIPBAG.makeShip used by story quests. The Higgs ship is a
    /// template ship, loaded from Templates/85.flt.
    /// </summary>
    public static class ShipBP
    {
        public const int higgsShip = 85;
    }
}
