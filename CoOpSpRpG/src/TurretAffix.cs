/*
 * Lists turret affixes as ushort values: accurate 0, loaded 1.
 */
namespace CoOpSpRpG
{
    public enum TurretAffix : ushort
    {
        accurate,
        loaded,                
    }
}
