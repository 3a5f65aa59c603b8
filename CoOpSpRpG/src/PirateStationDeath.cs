/*
 * Declares a callback signature taking a ulong id and an int count.
 */
namespace CoOpSpRpG
{
    public delegate void PirateStationDeath(ulong id, int howManyDead);
}
