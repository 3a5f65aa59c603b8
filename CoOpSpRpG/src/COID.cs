namespace CoOpSpRpG
{
    /// <summary>
    /// Conversation option ids of the robot barkeep's dialogue: each is the option's place in its
    /// own node, in the order RobotBarkeep adds them (DialogueTree.addOption takes it as that place).
    /// </summary>
    public static class COID
    {
        public const int ACCEPT_DRINK = 0;
        public const int DECLINE_DRINK = 1;
        public const int ORDER_ITEM_1 = 0;
        public const int ORDER_ITEM_2 = 1;
        public const int ORDER_ITEM_3 = 2;
        public const int ORDER_ITEM_4 = 3;
        public const int ORDER_ITEM_5 = 4;
        public const int ORDER_ITEM_6 = 5;
        public const int ORDER_ITEM_7 = 6;
        public const int CONFIRM_MECHANIC = 0;
        public const int REJECT_MECHANIC = 1;
        public const int ORDER_MORE = 0;
    }
}
