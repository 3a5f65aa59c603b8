/*
 * Declares a per-frame update, a database pass, and report methods taking ships, bullets, beams,
 * missiles, crew, chat and position changes.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public interface UpdateRoot
    {
        /// <summary>
        /// The parent argument is itself an UpdateRoot, so an implementation can pass itself when
        /// updating nested roots.
        /// </summary>
        void updateViaRoot(float elapsed, UpdateRoot parent);

        void dataPassUpdate(DatabaseHandler database);

        /// <summary>
        /// Same signature as SpellTransportRoot.reportSpellMessage, so one public method in a class
        /// implementing both interfaces satisfies each.
        /// </summary>
        void reportSpellMessage(byte[] data, Ship ship, SystemSpell spell);

        void reportItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload);

        void reportDock(bool docked, Ship parent, Ship child);

        void reportTurretFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam);

        void reportBulletCreated(Bullet bullet);

        void reportBeamActive(byte direction, byte emitterIndex, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle);

        void reportMissile(Ship ship, Missile m);

        void reportMissileHit(Actor hit, Missile m);

        void corpseDetection(Crew crew);
        
        void cargoDetection(Vector2 position, bool added);

        void spriteUpdate(SpriteUpdate update);
        void breakUpdate(ShipBreakUpdate update);
        void explosionUpdate(ExplosionMessage update);
        void fireStartUpdate(ulong id, uint tile);
        void fireEndUpdate(ulong id, uint tile);

        void sendChat(ChatMessage message);

        void setShipPosition(Ship ship, Vector2 position, Vector2 velocity, float rotation, float rotationVelocity);
        /// <summary>
        /// changeShipPosition mirrors setShipPosition's four parameters, each named as a change.
        /// </summary>
        void changeShipPosition(Ship ship, Vector2 positionChange, Vector2 velocityChange, float rotationChange, float rotationVelocityChange);

        void discovery(byte type);
    }
}
