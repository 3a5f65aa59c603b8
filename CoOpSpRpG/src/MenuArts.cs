namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.MenuArt for the design stat bar and the crew follow widget;
    /// Game1 loads them by these names.
    /// </summary>
    public enum MenuArts
    {
        designBarTop = 284,
        designBarLeft = 285,
        designBarRight = 286,
        followHealth = 287,
        followMemberHud = 288,
        followNameDrawer = 289,
        followSimulacrum = 290,
        followWidgetActive = 291,
        followWidgetHidden = 292,
    }
}
