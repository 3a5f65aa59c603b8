namespace CoOpSpRpG
{
    /// <summary>
    /// Mouse trigger numbers for KeyBind(int): 1 to 5 are the buttons in the order KeyBind checks
    /// them (left, right, middle, XButton1, XButton2). The wheel has no held state, so scrollUp and
    /// scrollDown lie past 5 and never count as pressed.
    /// </summary>
    public static class MouseKeys
    {
        public const int leftButton = 1;
        public const int rightButton = 2;
        public const int extraButton1 = 4;
        public const int scrollUp = 6;
        public const int scrollDown = 7;
    }
}
