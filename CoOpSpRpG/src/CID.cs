namespace CoOpSpRpG
{
    /// <summary>
    /// Conversation node ids of the robot barkeep's dialogue.
    /// </summary>
    public static class CID
    {
        public const int SHIP_IS_READY = 0;
        public const int DRINK_SELECT = 1;
        public const int MOCK_DRINK_SELECT = 2;
        public const int THANKS_FOR_DRINK = 3;
        public const int DECLINE_DRINK = 4;
    }
}
