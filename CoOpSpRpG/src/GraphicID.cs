namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.GameArt for the view screen's icons and markers.
    /// </summary>
    public enum GraphicID
    {
        Point = 208,
        RadeonRing = 209,
        Sieve12 = 210,
        RightArrow = 211,
        DroneIcon = 212,
        Bounty = 213,
        RedStar = 214,
        Qmark = 215,
        HomeBase = 216,
        Industrial1 = 217,
        ShipRotationArrow = 218,
        DrRed2 = 219,
    }
}
