namespace CoOpSpRpG
{
    /// <summary>
    /// Slots of PARTICLE.guiSystemsExterior.
    /// </summary>
    public enum GUITYPES
    {
        BACK_CLOUD,
    }
}
