/*
 * Lists turret categories as bytes: ballistic 0, energy 1.
 */
namespace CoOpSpRpG
{
    public enum TurretCategory : byte
    {
        ballistic, energy
    }
}
