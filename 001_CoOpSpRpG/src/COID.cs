namespace CoOpSpRpG
{
    /// <summary>
    /// Conversation option ids of the robot barkeep's dialogue.
    /// </summary>
    public static class COID
    {
        public const int ACCEPT_DRINK = 0;
        public const int DECLINE_DRINK = 1;
        public const int ORDER_ITEM_1 = 2;
        public const int ORDER_ITEM_2 = 3;
        public const int ORDER_ITEM_3 = 4;
        public const int ORDER_ITEM_4 = 5;
        public const int ORDER_ITEM_5 = 6;
        public const int ORDER_ITEM_6 = 7;
        public const int ORDER_ITEM_7 = 8;
        public const int CONFIRM_MECHANIC = 9;
        public const int REJECT_MECHANIC = 10;
        public const int ORDER_MORE = 11;
    }
}
