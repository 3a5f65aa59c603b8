namespace CoOpSpRpG
{
    /// <summary>
    /// Brush pivot offsets for ModuleBrush.GetModuleForIndex; R0 is the unrotated brush.
    /// </summary>
    public static class DesignRotationDegree
    {
        public const int R0 = 0;
    }
}
