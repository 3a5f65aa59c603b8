namespace CoOpSpRpG
{
    /// <summary>
    /// The main menu's backdrop: the nebula backdrop of the other menu screens, with a flag the
    /// menu raises while the arena gate is hovered.
    /// </summary>
    public class MenuBackground : NebShadBackdrop
    {
        public bool gateActive;
    }
}
