/*
 * Declares delegate types for a pirate death by id, bullet creation, and turret fire that flags
 * beams.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
  public delegate void BigPirateDeath(ulong id);
  public delegate void BulletCreated(Bullet bullet);
  public delegate void BulletFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam);
}
