/*
 * Declares a callback signature receiving the Ship concerned.
 */
namespace CoOpSpRpG
{
    public delegate void ShipDied(Ship ship);
}
