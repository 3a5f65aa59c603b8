namespace CoOpSpRpG
{
    /// <summary>
    /// Dialogue opcodes a conversation reads back once its window closes. Trees that set none
    /// keep opcode 0.
    /// </summary>
    public static class CE
    {
        public static class dialogueOptions
        {
            public const int ACCEPT_MISSION = 1;
        }
    }
}
