/*
 * Orders turret sizes as ushort values from fixe 0 to superHeavy 6.
 */
namespace CoOpSpRpG
{
    public enum TurretSize : ushort
    {
        fixe,
        tiny,
        small,
        medium,
        large,
        heavy,
        superHeavy,
    }
}
