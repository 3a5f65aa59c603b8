namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of SCREEN_MANAGER.MenuArt used by the radial menu and routes widget.
    /// </summary>
    public enum MenuArt
    {
        RADIAL_ROUTES = 259,
        GUI_BASIC = 269,
    }
}
