/*
 * Declares a callback signature taking a Ship and a Missile.
 */
namespace CoOpSpRpG
{
    public delegate void MissileFired(Ship ship, Missile m);
}
