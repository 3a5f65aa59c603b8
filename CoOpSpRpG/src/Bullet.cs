/*
 * A short-lived projectile that advances each tick, carries its damage settings and drives an
 * optional trailing animation. update counts down lifespan and, once it falls below zero, sends
 * any stored damage through the struck ship's publisher and returns true to signal removal.
 * Otherwise it moves, feeds the animation and rebuilds transform and the 1x1 bBox. Reset and the
 * clearAnim overloads clear per-shot state so an instance can be set up again.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Bullet : Actor
    {
        public Texture2D art;
        public Vector2 lastPos;
        public Vector2 aim;
        public int collisionMap;
        public ulong sourceFaction;
        public ulong sourceID;
        public float speed;
        public float scale = 0.5f;
        public float lifespan;
        public bool kinetic;
        public uint kineticEnergy;
        public byte z;
        public float damageMod = 1;
        public int hitSound;
        public int hitInSound;
        public float yieldBonus;
        public float handling;
        public float armorDamageMulti;
        public float shieldDamageMulti;

        public float explosivePercent;
        public Color color = Color.White;
        public SpriteUpdate damageDone;
        public Ship hit;
        public WeaponEffectType effect;
        public TurretType type;
        public BulletPointAnim anim;

        public bool dodgeable = true;
        public bool dodged; // We need this as right now both the client and the server can dodge

        public Bullet(Texture2D sourceArt, Vector2 sourceOrigin, byte sourceData, float spd, float life,  bool kin, uint KE, int hit, int hitIn, WeaponEffectType e)
        { // The turret we were spawned from might have been destroyed 
            // A one-pixel box; update only moves its X and Y, so the size stays 1x1.
            bBox = new Rectangle(0, 0, 1, 1);
            art = sourceArt;
            artOrigin = sourceOrigin;
            collisionMap = sourceData;

            speed = spd;
            lifespan = life;
            kinetic = kin;
            z = (byte)2;
            kineticEnergy = KE;

            hitSound = hit;
            hitInSound = hitIn;

            effect = e;
            color = Color.White;
            armorDamageMulti = 1;
            shieldDamageMulti = 1;
        }

        /// <summary>
        /// Clears hit, damage, animation, effect and dodge state, but leaves position, velocity,
        /// lifespan, speed and damageMod alone, so the caller must set those before reuse.
        /// </summary>
        public void Reset()
        {
            z = (byte)2;
            hit = null;
            damageDone = null;
            anim = null;
            color = Color.White;
            effect = WeaponEffectType.none;
            dodgeable = true;
            dodged = false;

            armorDamageMulti = 1;
            shieldDamageMulti = 1;
            sourceID = 0;
        }

        /// <summary>
        /// Leaves lifespan at 0 and bBox empty, so the first update with a positive elapsed expires
        /// the bullet unless lifespan is set first.
        /// </summary>
        public Bullet() {
            z = (byte)2;
            armorDamageMulti = 1;
            shieldDamageMulti = 1;
        }

        /// <summary>
        /// Ends the animation at lastPos, the position before the latest move; clearing anim makes
        /// a second call do nothing.
        /// </summary>
        public void clearAnim(bool hit)
        {
            if (anim != null)
            {
                anim.shutDown(lastPos, hit);
                anim = null;
            }
        }

        public void clearAnim(Vector2 exactSpot, bool hit)
        {
            if (anim != null)
            {
                anim.shutDown(exactSpot, hit);
                anim = null;
            }
        }

        public bool netTick(float elapsed)
        {
            return false;
        }

        public virtual bool update(float elapsed, BattleSession session)
        {
            // Lifespan is checked before moving, so an expiring bullet does not advance on its
            // final tick. With lifespan 0.1 and elapsed 0.1 it reaches exactly 0, still moves, and
            // expires on the next call.
            lifespan -= elapsed;

            if (lifespan < 0)
            {
                // Damage is delivered only here, at expiry, and only if both a target and a damage
                // update were recorded.
                if (hit != null && damageDone != null)
                {
                    hit.publisher.publishClient(damageDone);
                }
                return true;
            }

            // Saved before advancing so clearAnim(bool) can end the animation at the previous
            // spot.
            lastPos = position;
            position += (velocity) * elapsed;

            if (anim != null)
            {
                anim.position = position;
                anim.bulletRot = rotationAngle;
                anim.fiddleWith(this, elapsed, session);
            }

            transform = getTransform(position);
            bBox.X = (int)position.X;
            bBox.Y = (int)position.Y;
            return false;
        }

        /// <summary>
        /// Shifts by -artOrigin, rotates, then moves to pos. Example: artOrigin (4,2), angle 0 and
        /// pos (100,50) map art point (4,2) to (100,50).
        /// </summary>
        public Matrix getTransform(Vector2 pos)
        {
            return
                Matrix.CreateTranslation(new Vector3(-artOrigin, 0)) *
                Matrix.CreateRotationZ(rotationAngle) *
                Matrix.CreateTranslation(new Vector3(pos, 0));
        }
    }
}
