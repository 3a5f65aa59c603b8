/*
 * Lists weapon hit presets as ushort values, largeShell 0 to drill 3.
 */
namespace CoOpSpRpG
{
    public enum WeaponHitPreset : ushort
    {
        largeShell,
        machineShell,
        largeChargedRail,
        drill,
    }
}
