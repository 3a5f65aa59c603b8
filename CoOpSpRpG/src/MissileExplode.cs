/*
 * Declares a callback signature taking an Actor and a Missile.
 */
namespace CoOpSpRpG
{
    public delegate void MissileExplode(Actor ship, Missile m);
}
