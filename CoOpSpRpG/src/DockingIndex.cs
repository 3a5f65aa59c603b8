namespace CoOpSpRpG
{
    /// <summary>
    /// Indices into Ship.dockAvailable: own is this ship's spot, enter the partner spot to dock at.
    /// </summary>
    public enum DockingIndex
    {
        own,
        enter,
    }
}
