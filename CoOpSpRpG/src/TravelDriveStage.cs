namespace CoOpSpRpG
{
    /// <summary>
    /// Values of Ship.boostStage: the travel drive is off, charging, or running.
    /// </summary>
    public static class TravelDriveStage
    {
        public const byte inactive = 0;
        public const byte charging = 1;
        public const byte active = 2;
    }
}
