namespace CoOpSpRpG
{
    /// <summary>
    /// Names for slots of SCREEN_MANAGER.GameSounds.
    /// </summary>
    public static class GAME
    {
        public enum gameSFXs
        {
            /// <summary>
            /// The teleport burst, the sound the hadron teleport plays.
            /// </summary>
            ice_ball_blow = 25,
        }
    }
}
