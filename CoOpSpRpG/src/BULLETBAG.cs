/*
 * Builds and hands out projectile data for every turret type. loadBullets fills the damage maps,
 * the beam cores, the sixteen splode byte maps and the bullets template table. makeBullet and
 * makeBulletBeam then configure a shot per call by TurretType, taking recycled bullets, anims,
 * trails and detonations from their pools before allocating. The collisionMap each shot carries is
 * an index into damageMaps, so every number written in the switches must name a slot that
 * makeDamageMaps fills. Art, anims and emitters are mostly created only when CONFIG.rendering is
 * set, while flight and damage values are always written. The explosion readers turn PNG pixels
 * into byte strengths by taking alpha minus green.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CoOpSpRpG
{
    /// <summary>
    /// Static registry of projectile definitions, keyed by turret type. Beams, explosion maps and
    /// damage maps live here too. loadBullets must run before these tables are read: bullets,
    /// splodelist, damageMaps and beamTemplates are filled only there.
    /// </summary>
    public static class BULLETBAG
    {
        // \\ damageMaps date ids // \\
        /*
         *  0   = explosive blaster
         *  1   = micro AP cannon
         *  2   = micro HE cannon
         *  3   = micro FR cannon (=37 for some reason??)
         *  4   = small AP cannon
         *  5   = small HE cannon
         *  6   = small FR cannon
         *  7   = medium AP cannon
         *  8   = medium HE cannon
         *  9   = medium FR cannon
         *  10  = small blast cannon
         *  11  = medium AP cannon
         *  12  = large AP cannon
         *  13  = huge AP cannon
         *  14  = large artillary
         *  15  = huge artillary
         *  16  = sillynuke
         *  17  = gimped AA flak (huge?)
         *  18  = gimped micro missile
         *  19  = gimped small missile
         *  20  = gimped large misile
         *  21  = gimped huge missile
         *  22  = micro shock cannon
         *  23  = small shock cannon
         *  24  = mini blast cannon
         *  25  = small AP cannon
         *  26  = small HE cannon
         *  27  = smalll FR cannon
         *  28  = large AP cannon
         *  29  = large HE cannon
         *  30  = large FR cannon
         *  31  = large antimatter gun
         *  32  = tiny blaster
         *  33  = micro beam
         *  34  = flak wad!
         *  35  = giant AP cannon
         *  36  = tank AP cannon
         *  37  = tank FR cannon
         *  38  = tank HE cannon
         *  39  = tiny artillery
         *  40  = small antimatter gun
         *  41  = large cannon burst 1300u hail
         *  42  = arti burst @150u dist
         *  43  = tank artillery c5
         *  44  = test explosive
         *  45  = tank stone wave. meant to look like stone wall in firing.
         *  46  = tank stone wave armor. completely symmetric rings
         *  47  = tank  stone wave armor. 3:1 ? Rings ignoring circles.
         *  48  = tank  stone wave armor. 3:1 ! Rings ignoring circles.
         *  49  = BFG - pimp detonation
         *  50  = gimped medium AP battleship bullets
         *  51  = SillyNuke WG
         *  52  = SillyNuke VG
         *  53  = small AP cannon engage spot
         *  54  = poor blast cannon
         *  55  = mining laser
         *  56  = NIB1 AP cannon, meant for de-armoring. sadly doy.
         *  57  = NIB1 HE cannon
         *  58  = NIB1 FR cannon
         *  59  = NIB1 AM cannon
         *  60  = Elder AP cannon
         *  61  = NIB1 AP cannon 250 hail
         *  62  = NIB1 AP cannon 500 hail
         *  63  = NIB1 AP cannon 800 hail
         *  64  = NIB1 Small Antimatter torpedo
         *  65  = NIB1 Medium Antimatter torpedo
         *  66  = NIB1 Large Antimatter torpedo
         *  67  = Heavy Blister
         *  68  = Superheavy Blister
         *  69  = Heavy Puncher
         *  70  = Tiny Simple. special - does all damage to armour.
         *  71  = Tiny Surpressor
         *  72  = Small Surpressor
         *  73  = Medium Surpressor
         *  74  = Small Simple Stone armor normal
         *  75  = Tiny Surener
         *  76  = Small Surener
         *  77  = Medium Surener
         *  78  = Oblivion - hell of a nuke bro. BANNED IN TEH BAG
         *  79  = Medium Puncher
         *  80  = Large Blister
         *  81  = Small Sublime
         *  82  = Tiny Sublime
         *  83  = basic flak - not 34
         *  84  = smart boi
         *  85  = new large antimatter torpedo
         *  86  = minivoid (for volcaric antipode)
         *  87  = huge nebular void missile
         *  88  = huge singularity torpedo
         */
        public static void addTemplate(TurretType id, Texture2D bulletArt, float spd, byte[] collide, ushort ht, ushort wth, float life, bool kin, UInt32 KE, Int32 hit, Int32 hitIn, WeaponEffectType effect)
        {
            // Templates are stored in the bullets dictionary. Adding an id a second time replaces
            // the earlier entry; it is not an error.
            BulletTemplate temp = new BulletTemplate();
            // Art is only touched when rendering is on. A headless run may pass a null texture
            // here without failing.
            if (CONFIG.rendering)
            {
                // When rendering is on, bulletArt must not be null, because its Width and Height
                // are read on the next line.
                temp.art = bulletArt;
                // Integer division, so an odd-sized texture gets its origin rounded down. A 5x7
                // texture gives an origin of (2, 3).
                temp.origin = new Vector2(bulletArt.Width / 2, bulletArt.Height / 2);
            }
            // Speed and lifespan are stored as given, with no scaling or checks. loadBullets
            // therefore passes ready per-second values such as 10f * 75f = 750.
            temp.speed = spd;
            temp.lifeSpan = life;
            temp.kinetic = kin;
            // Kinetic templates keep no collision map, because they carry kineticEnergy instead.
            // Every kinetic call in loadBullets passes null here for that reason.
            if (!kin)
            {
                // The template holds the array itself, not a copy. splodelist[11], for example, is
                // held by three templates at once, so changing its bytes changes all three.
                temp.collisionData = collide;
            }

            // KE is stored even when kin is false. Every non-kinetic call in loadBullets passes 0,
            // so those templates carry 0.
            temp.kineticEnergy = KE;
            // ht and wth describe the rows and columns of collisionData. For the hand-written
            // kernels in loadBullets their product equals the array length: 8 x 8 = 64, 3 x 3 = 9,
            // 4 x 4 = 16 and 5 x 5 = 25.
            temp.height = ht;
            temp.width = wth;
            // Both sound values are plain indices stored untouched. loadBullets always pairs 10
            // with 9 or 12 with 11.
            temp.hitSound = hit;
            temp.hitInSound = hitIn;
            temp.effect = effect;
            // The indexer add-or-replaces, so the last call for a given id wins.
            bullets[id] = temp;
        }
        /// <summary>
        /// Sixteen byte maps filled only by loadBullets. Templates and the reactor explosion hold
        /// references to these arrays, so writing into an entry after loading changes every holder.
        /// </summary>
        public static byte[][] splodelist;
        /// <summary>
        /// Fills all six slots of beamTemplates, so each index matches the number in its comment.
        /// The array size fixed at its declaration must stay at least 6.
        /// </summary>
        public static void makeBeamCores()
        {
            //0 red huge
            beamTemplates[0] = new BeamTemplate(
                new Vector3(1.0f, 205f/255f, 17f/255f),
                2f, 10, 90, 22f,
                740f, 1f/4f, 4.5f, 1.55f,
                4f, 3f, 1.5f);

            //1 cyan thin
            beamTemplates[1] = new BeamTemplate(
                new Vector3(10f / 255f, 175f / 255f, 250f / 255f),
                2.8f, 10, 120,26f,
                580f , rangemult, 2.8f, 1f,
                4f, 2f,3.2f);

            //2 NIB BODY (melee)
            beamTemplates[2] = new BeamTemplate(
                new Vector3(24f / 58f, 45f / 58f, 51f / 58f),
                3.4f,50,140,38f,
                700f, 0.65f,4.5f,1.55f,
                4f, 2f,3f);

            //3 pirate hanabi
            beamTemplates[3] = new BeamTemplate(
                new Vector3(1.0f, 10f/255f, 10f / 255f),
                4.5f, 50, 270, 15 + 45,
                950f, 0.5f, 4.5f, 1.55f,
                4f, 2f,3f);

            //4 pirate detector
            beamTemplates[4] = new BeamTemplate(
                new Vector3(95f / 255f, 255f / 255f, 5f / 255f),
                4.5f, 50, 16, 10,
                690f, 0.5f, 4.5f, 1.55f,
                4f, 2f, 3f);

            //5 - Indignation
            beamTemplates[5] = new BeamTemplate(
                new Vector3(1.0f, 70f / 255f, 70f / 255f),
                4.5f, 50, 210, 15+43,
                800f,0.8f, 2.2f, 1.05f,
                2f, 1.5f, 3f);
        }
        /// <summary>
        /// Float constructor, so (0.2, 1.0, 0.98) becomes bytes of about (51, 255, 250). The three
        /// cyan pulse cases apply it as the bullet tint and also hand it to their
        /// PulseTrailEmitter.
        /// </summary>
        public static Color cyanPulse = new Color(0.2f, 1.0f, 0.98f);
        /// <summary>
        /// Byte constructor with alpha 255. It is applied inside the rendering blocks of the
        /// autocannon, machine gun and vulcan rounds, and of the 150mm repeater.
        /// </summary>
        public static Color yellowBalistic = new Color(255, 229, 123);

        /// <summary>
        /// The same colour as cyanPulse on a 0 to 255 scale: 0.2 * 255 = 51 and 0.98 * 255 = 249.9.
        /// </summary>
        public static Vector3 cyanPulseVecCol = new Vector3(51f, 255f, 249.9f);


        /// <summary>
        /// Filled by addTemplate during loadBullets. makeBullet never reads this table, so editing
        /// a template here does not change the shots makeBullet builds. The two places also hold
        /// different numbers for the same type.
        /// </summary>
        public static Dictionary<TurretType, BulletTemplate> bullets = new Dictionary<TurretType, BulletTemplate>();
        /// <summary>
        /// Holds exactly six cores, indexed 0 to 5 by makeBeamCores. Adding a core means growing
        /// this array first.
        /// </summary>
        public static BeamTemplate[] beamTemplates = new BeamTemplate[6];
        /// <summary>
        /// Written by both setExplosion overloads and by loadBullets for standard_reactor. A second
        /// write for the same ExplosionType replaces the first.
        /// </summary>
        public static Dictionary<ExplosionType, ExplosionTemplate> explosions = new Dictionary<ExplosionType, ExplosionTemplate>();
        /// <summary>
        /// Allocated and filled in makeDamageMaps. Both Bullet.collisionMap and
        /// BulletBeam.collisionMap are used to pick an entry from this array.
        /// </summary>
        public static ProceduralDamageMap[] damageMaps;
        /// <summary>
        /// Pool of spent bullets. makeBullet takes from it before allocating. It is concurrent so
        /// bullets can be returned from another thread.
        /// </summary>
        public static ConcurrentQueue<Bullet> storage = new ConcurrentQueue<Bullet>();
        /// <summary>
        /// Speed scale for slow ordnance. For example, 11 * 75 * 3/4 gives 618.75 units/s.
        /// </summary>
        const float spdmult = 3f / 4f;
        /// <summary>
        /// Also reused as a plain scale value (s_b_railrepeater, h_b_graviton) and as a beam core's
        /// fourth-row argument. Changing it changes all of those together.
        /// </summary>
        const float rangemult = 0.35f;
        /// <summary>
        /// Returns null for any type that is not a pulse beam. Callers must check the result.
        /// </summary>
        public static BulletBeam makeBulletBeam(TurretType id)
        {
            // Stays null when no case matches, which gives the null result.
            BulletBeam toReturn = null;
            // Every case builds a new PulseBeam and sets range, collisionMap and isDamage
            // together. A case that left one out would keep whatever the PulseBeam constructor set
            // for it.
            switch (id)
            {
                case TurretType.s_e_smallpulsebeam:
                    // Beams are created fresh on each call. Unlike bullets, they are not drawn
                    // from a pool here.
                    toReturn = new PulseBeam(PulseBeamEffect.smallRed);
                    // collisionMap is used as an index into damageMaps. It must stay below the 89
                    // entries built in makeDamageMaps.
                    toReturn.range = 490f; toReturn.collisionMap = 66; toReturn.isDamage = true;
                    break;
                case TurretType.m_e_medpulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.mediumRed);
                    // The red beam ranges rise by 140 per size: 490, 630, 770 and 910, then 1050
                    // for the super-heavy. The first four use maps 66 to 69 in order.
                    toReturn.range = 630f; toReturn.collisionMap = 67; toReturn.isDamage = true;
                    break;
                case TurretType.l_e_lrgpulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.largeRed);
                    toReturn.range = 770f; toReturn.collisionMap = 68; toReturn.isDamage = true;
                    break;
                case TurretType.h_e_heavypulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.heavyRed);
                    toReturn.range = 910f; toReturn.collisionMap = 69; toReturn.isDamage = true;
                    break;
                case TurretType.sh_e_superheavypulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.heavyRed);
                    // Shares the heavyRed effect with the heavy beam, but uses a longer range and
                    // a different map.
                    toReturn.range = 1050f; toReturn.collisionMap = 12; toReturn.isDamage = true;
                    break;
                case TurretType.s_e_t2pulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.smallCyan);
                    // The cyan beam ranges run 420, 525 and 630, which is 105 apart, with maps 50
                    // to 52. Each is shorter than the red beam of the same size.
                    toReturn.range = 420f; toReturn.collisionMap = 50; toReturn.isDamage = true;
                    break;
                case TurretType.m_e_t2pulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.mediumCyan);
                    toReturn.range = 525f; toReturn.collisionMap = 51; toReturn.isDamage = true;
                    break;
                case TurretType.l_e_t2pulsebeam:
                    toReturn = new PulseBeam(PulseBeamEffect.largeCyan);
                    toReturn.range = 630f; toReturn.collisionMap = 52; toReturn.isDamage = true;
                    break;
                case TurretType.l_e_desintegrator:
                    toReturn = new PulseBeam(PulseBeamEffect.largeDesintegrator);
                    // The desintegrator ranges rise by 70: 1260, 1330 and 1400, with maps 58 to
                    // 60.
                    toReturn.range = 1260f; toReturn.collisionMap = 58; toReturn.isDamage = true;
                    break;
                case TurretType.h_e_desintegrator:
                    toReturn = new PulseBeam(PulseBeamEffect.heavyDesintegrator);
                    toReturn.range = 1330f; toReturn.collisionMap = 59; toReturn.isDamage = true;
                    break;
                case TurretType.sh_e_desintegrator:
                    toReturn = new PulseBeam(PulseBeamEffect.superheavyDesintegrator);
                    toReturn.range = 1400f; toReturn.collisionMap = 60; toReturn.isDamage = true;
                    break;
                case TurretType.s_e_mininglaser:
                    toReturn = new PulseBeam(PulseBeamEffect.largeDesintegrator);
                    // The small mining laser borrows the large desintegrator's effect. Its range
                    // is 560 and its map is its own, 75.
                    toReturn.range = 560f; toReturn.collisionMap = 75; toReturn.isDamage = true;
                    break;
                case TurretType.m_e_mininglaser:
                    toReturn = new PulseBeam(PulseBeamEffect.mediumOrange);
                    // Medium and large mining lasers share the same effect, range and map.
                    toReturn.range = 560f; toReturn.collisionMap = 76; toReturn.isDamage = true;
                    break;
                case TurretType.l_e_mininglaser:
                    toReturn = new PulseBeam(PulseBeamEffect.mediumOrange);
                    toReturn.range = 560f; toReturn.collisionMap = 76; toReturn.isDamage = true;
                    break;
                case TurretType.l_e_striplaser:
                    toReturn = new PulseBeam(PulseBeamEffect.largeOrangePlus);
                    // The strip laser reaches 910, the same as the heavy red beam, but uses its
                    // own effect and map 79.
                    toReturn.range = 910f; toReturn.collisionMap = 79; toReturn.isDamage = true;
                    break;
            }
            // Returns a new PulseBeam typed as BulletBeam, or null for any other type.
            return toReturn;
        }
        /// <summary>
        /// Returns a pooled or new Bullet filled for the given type. Any type not listed here comes
        /// back with only the values set by Reset, plus its type.
        /// </summary>
        public static Bullet makeBullet(TurretType id)
        {
            // Assigned on both branches below, so it is never null after the if.
            Bullet toReturn = null;
            // A reused bullet must go through Reset first. Otherwise fields that a case does not
            // set (scale, color, anim, armorDamageMulti) would carry over from its last life.
            if (storage.TryDequeue(out toReturn))
            {
                // Reset runs before any case writes, so the values a case sets override whatever
                // Reset leaves.
                toReturn.Reset();
            }
            else
            {
                // A new Bullet is built only when storage is empty. Its unwritten fields keep the
                // constructor's values, not Reset's.
                toReturn = new Bullet();
            }
            // Any exception inside the switch is caught and dropped. The bullet still comes back,
            // holding only the fields written before the throw, and without its type written.
            try
            {
                // One case per TurretType. Flight and damage fields (speed, lifespan,
                // collisionMap, kinetic, kineticEnergy, sounds, explosivePercent, effect) are
                // written outside the rendering check, and art inside it. A headless run therefore
                // gets the same flight values as a rendered one.
                switch (id)
                {
                    #region serpent
                    // Uses map 6 here. loadBullets gives this type splodelist[4] and a speed of
                    // 360, but those template values are separate and not read by this method.
                    case TurretType.s_e_basicblaster:
                        toReturn.collisionMap = 6;
                        toReturn.speed = 315f;
                        // 14/15 s at 315 units/s gives a reach of about 294 units.
                        toReturn.lifespan = 14f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        // Blasters and the heavier rounds use the sound pair 12 and 11. The
                        // lighter turret guns and rail repeaters use 10 and 9.
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.none;
                        // Written as the full value 1. Other cases here use 0.8, 0.6 or 0.4, and
                        // some leave it unwritten.
                        toReturn.explosivePercent = 1;

                        if (CONFIG.rendering)
                        {
                            // The GameArt indices are fixed slots. The draw art and the anim art
                            // can differ (72 versus 70 here).
                            toReturn.art = SCREEN_MANAGER.GameArt[72];
                            // Float halves keep the half pixel, so a 5-wide sprite gets an origin
                            // X of 2.5. The anim's origin below uses integer division and would
                            // get 2.
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            ParameterBulletAnim anim;
                            // Anim objects are pooled in their own buffer. A reused one must be
                            // reset before its fields are set again.
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                // Only a fresh anim needs visible set, because reset handles the
                                // pooled ones.
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[70];
                            // Integer division: a 7 by 9 texture gives the anim an origin of (3,
                            // 4).
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            // The source rectangle covers the whole texture, so the anim draws the
                            // full image rather than a frame of a sheet.
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            // A maxStep of -1 is used by every ParameterBulletAnim here.
                            anim.maxStep = -1; anim.additive = true;
                            // addDrawCount is 3 for the basic blaster. The advanced and fast
                            // blasters and the plasma use 4.
                            anim.drawColor = Color.White; anim.addDrawCount = 3;
                            // Across the blaster family the anim grows as its spin slows: size
                            // 0.065 at 18, 0.095 at 16, 0.11 at 14, and 0.15 at 12 for the plasma.
                            anim.size = 0.065f; anim.rotationVelocity = 18;
                            // The anim is attached only on the rendering path. A headless basic
                            // blaster keeps whatever anim the bullet already had, from Reset or
                            // the constructor.
                            toReturn.anim = anim;
                        }; break;
                    case TurretType.s_e_advancedblaster:
                        // Map 8, against 6 for the basic blaster and 5 for the fast one.
                        toReturn.collisionMap = 8;
                        toReturn.speed = 300f;
                        // 77/75 ≈ 1.027 s at 300 units/s gives a reach of about 308 units.
                        toReturn.lifespan = 77f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.none;
                        toReturn.explosivePercent = 1;
                        if (CONFIG.rendering)
                        {
                            // Draw art 76 paired with anim art 70, the same anim art as the basic
                            // blaster.
                            toReturn.art = SCREEN_MANAGER.GameArt[76];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[70];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1; anim.additive = true;
                            anim.drawColor = Color.White; anim.addDrawCount = 4;
                            anim.size = 0.095f; anim.rotationVelocity = 16f;
                            toReturn.anim = anim;
                        }; break;
                    case TurretType.s_e_fastblaster:
                        toReturn.collisionMap = 5;
                        toReturn.speed = 285f;
                        // 91/75 ≈ 1.213 s at 285 units/s gives a reach of about 346 units.
                        toReturn.lifespan = 91f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.none;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[75];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            // The fast blaster and the plasma share draw art 75 and anim art 81.
                            anim.art = SCREEN_MANAGER.GameArt[81];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1; anim.additive = true;
                            anim.drawColor = Color.White; anim.addDrawCount = 4;
                            anim.size = 0.11f; anim.rotationVelocity = 14;
                            toReturn.anim = anim;
                        }; break;
                    // Same speed, lifespan and art as the fast blaster. Only map 25 and the
                    // larger, slower-spinning anim differ.
                    case TurretType.s_e_superheavyplasma:
                        toReturn.collisionMap = 25;
                        toReturn.speed = 285f;
                        toReturn.lifespan = 91f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.none;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[75];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[81];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1; anim.additive = true;
                            anim.drawColor = Color.White; anim.addDrawCount = 4;
                            anim.size = 0.15f; anim.rotationVelocity = 12;
                            toReturn.anim = anim;
                        }; break;
                    #endregion

                    #region turret
                    case TurretType.t_e_blaster:
                        if (CONFIG.rendering)
                        {
                            // In the turret cases art is written before the flight values. Nothing
                            // below reads art, so the order has no effect.
                            toReturn.art = SCREEN_MANAGER.GameArt[14];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 4;
                        // 7.5 * 75 = 562.5 units/s. The "x * 75" form is a per-tick speed scaled
                        // by 75 to get a per-second speed.
                        toReturn.speed = (7.5f * 75f);
                        // 0.56 s at 562.5 units/s gives a reach of 315 units.
                        toReturn.lifespan = 0.56f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.t_e_pulser:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[2];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 2;
                        // 8.5 * 75 = 637.5 units/s. Over 0.56 s that reaches about 357 units.
                        toReturn.speed = 8.5f * 75f;
                        toReturn.lifespan = 0.56f; toReturn.kinetic = false;
                        // scale is written outside the rendering check, so headless bullets carry
                        // it too.
                        toReturn.scale = 0.33f;
                        toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.t_e_peashooter:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[2];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 1;
                        // 3.5 * 75 = 262.5 units/s for 14/15 s gives 245 units, the shortest reach
                        // among the turret guns.
                        toReturn.speed = 3.5f * 75f;
                        toReturn.lifespan = 14f / 15f; toReturn.kinetic = false;
                        toReturn.scale = 0.28f;
                        toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.s_e_railgun:
                        if (CONFIG.rendering)
                        {
                            // Art 55 is shared by the railguns, rail repeaters and arrays, the
                            // vortex rounds and the charged rail rounds.
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // This one is kinetic, so kineticEnergy matters and no collisionMap is
                        // set. The map keeps whatever Reset left.
                        toReturn.speed = 16f * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = true; toReturn.kineticEnergy = 2800;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.s_e_oprailgun:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[10];//thick
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 20 * 75 = 1500 units/s for 1.4 s reaches 2100 units, against 1680 for
                        // s_e_railgun. The energy rises from 2800 to 22000, matching this type's
                        // template.
                        toReturn.speed = 20f * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = true; toReturn.kineticEnergy = 22000;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.l_b_620mmautocannon:
                        if (CONFIG.rendering)
                        {
                            // Art 161 tinted with yellowBalistic. The tint is written only while
                            // rendering, so a headless bullet keeps its earlier color.
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        toReturn.collisionMap = 4;
                        toReturn.speed = 11 * 75f;
                        // 1.3533334 s at 825 units/s gives about 1116 units of travel.
                        toReturn.lifespan = 1.3533334f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        // 2/5 = 0.4 scale.
                        toReturn.scale = 2f / 5f;
                        // explosivePercent below 1 here (0.8). The hit is only partly explosive,
                        // unlike the blasters set to 1.
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_large;
                        break;
                    // The x2 and x3 cases repeat the single 620mm autocannon field for field. The
                    // returned bullets differ only in their type tag.
                    case TurretType.h_b_620mmautocannonx2:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        toReturn.collisionMap = 4;
                        toReturn.speed = 11 * 75f;
                        toReturn.lifespan = 1.3533334f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 2f / 5f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_large;
                        break;
                    case TurretType.h_b_620mmautocannonx3:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        toReturn.collisionMap = 4;
                        toReturn.speed = 11 * 75f;
                        toReturn.lifespan = 1.3533334f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 2f / 5f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_large;
                        break;

                    case TurretType.f_b_machinegun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[2];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 5.8 * 75 = 435 units/s for 91/75 s gives a reach of about 528 units.
                        toReturn.speed = 5.8f * 75f;
                        toReturn.collisionMap = 32; toReturn.lifespan = 91f / 75f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.15f;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_1;
                        break;
                    case TurretType.t_b_shotgun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 6 * 75 = 450 units/s for 0.84 s gives 378 units. The three shotguns
                        // differ only in scale (0.5, 0.2, 0.2) and map (10, 10, 25).
                        toReturn.speed = 6f * 75f;
                        toReturn.collisionMap = 10; toReturn.lifespan = 0.8399999f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.5f;
                        // No effect is set, so it keeps the value Reset leaves.
                        break;
                    case TurretType.s_b_shotgun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 6f * 75f;
                        toReturn.collisionMap = 10; toReturn.lifespan = 0.8399999f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        // No effect is written here either, so this shotgun also keeps its
                        // previous effect.
                        toReturn.scale = 0.2f;
                        break;
                    case TurretType.l_b_shotgun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 6f * 75f;
                        toReturn.collisionMap = 25; toReturn.lifespan = 0.8399999f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.2f;
                        break;
                    case TurretType.t_b_machinegun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[162];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 10 * 75 = 750 units/s for 14/15 s gives 700 units.
                        toReturn.speed = 10f * 75f;
                        toReturn.collisionMap = 0; toReturn.lifespan = 14f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_micro;
                        break;
                    case TurretType.s_b_vulcan1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[162];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 750 units/s for 0.91 s gives 682.5 units, slightly short of the turret
                        // machine gun.
                        toReturn.speed = 10f * 75f;
                        // 13.65/15 = 0.91 s.
                        toReturn.collisionMap = 30; toReturn.lifespan = 13.65f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_micro;
                        break;
                    case TurretType.s_b_toygun:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[2];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 6.6 * 75 = 495 units/s for 133/75 ≈ 1.773 s gives about 878 units.
                        // explosivePercent is not written, so it keeps the value the bullet
                        // already had.
                        toReturn.speed = 6.6f * 75f;
                        toReturn.collisionMap = 44; toReturn.lifespan = 133f / 75f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_1;
                        break;
                    case TurretType.s_b_machinegun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[162];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 12 * 75 = 900 units/s for 12.25/15 ≈ 0.817 s gives 735 units.
                        toReturn.speed = 12f * 75f;
                        toReturn.collisionMap = 0; toReturn.lifespan = 12.25f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_micro;
                        break;
                    case TurretType.m_b_machinegun1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[162];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // The same speed as the small machine gun but a 0.84 s lifespan, which
                        // gives 756 units.
                        toReturn.speed = 12f * 75f;
                        toReturn.collisionMap = 0; toReturn.lifespan = 0.8399999f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 0.6f;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_micro;
                        break;
                    case TurretType.t_b_150mmautocannon:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 900 units/s for 1.19 s gives about 1071 units.
                        toReturn.speed = 12f * 75f;
                        toReturn.collisionMap = 1; toReturn.lifespan = 1.1899999f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.scale = 0.19f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_tiny;
                        break;
                    case TurretType.s_b_220mmautocannon:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        toReturn.collisionMap = 2;
                        // 900 units/s for about 1.237 s gives 1113 units.
                        toReturn.speed = 12f * 75f;
                        toReturn.lifespan = 1.2366667f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.scale = 0.25f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_small;
                        break;
                    case TurretType.s_b_150mmrepeater1:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 9.5 * 75 = 712.5 units/s for 22.4/15 ≈ 1.493 s gives about 1064 units.
                        toReturn.speed = 9.5f * 75f;
                        toReturn.collisionMap = 1;
                        toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.scale = 0.2f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_small;
                        break;
                    case TurretType.m_b_380mmautocannon:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 900 units/s for 19.6/15 ≈ 1.307 s gives 1176 units, the longest of the
                        // 150, 220 and 380mm autocannons.
                        toReturn.collisionMap = 3;
                        toReturn.speed = 12f * 75f;
                        toReturn.lifespan = 19.6f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.scale = 0.3f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_medium;
                        break;
                    case TurretType.l_b_1320mmartillary:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[4];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 11 * 75 * 0.75 = 618.75 units/s. Over 78.4/15 ≈ 5.23 s that gives about
                        // 3234 units.
                        toReturn.speed = 11 * 75f * spdmult;
                        toReturn.collisionMap = 32;
                        toReturn.lifespan = 78.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        // The 0.4 scale is written outside the rendering check, like the other
                        // flight values.
                        toReturn.scale = 0.4f;
                        toReturn.effect = WeaponEffectType.artillary_eplosion_4;
                        break;
                    case TurretType.s_b_sillynuke:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[4];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 32;
                        // 7.4 * 75 * 0.75 = 416.25 units/s. Over 4.48 s that covers about 1865
                        // units.
                        toReturn.speed = 7.4f * 75f * spdmult;
                        // Evaluated left to right: 2.8/15 * 24 = 4.48 s.
                        toReturn.lifespan = 2.8f / 15f * 24f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.sillynuke_eplosion_4;
                        break;
                    case TurretType.m_b_rocket:
                        toReturn.collisionMap = 6;
                        // 2.8 * 75 * 0.75 = 157.5 units/s. With 56/15 ≈ 3.73 s the rocket covers
                        // 588 units.
                        toReturn.speed = 2.8f * 75f * spdmult;
                        toReturn.lifespan = 56f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            // Rockets use art 95 both as the bullet art and as the anim art.
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.25f;
                            // autoRotate and accelRate are written only for the missile-style
                            // anims. The blaster anims leave them as reset or the constructor sets
                            // them.
                            anim.autoRotate = true;
                            // accelRate is 90 for both rockets and the small antimatter round, 110
                            // for the medium and heavy antimatter rounds, and 190 for the ogre.
                            anim.accelRate = 90f;
                            toReturn.anim = anim;
                            // Trails are pooled separately from anims. The argument picks the
                            // trail style and must match between reset and the constructor.
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                // The trail is pooled separately from the anim, so a reused anim
                                // can get a reused trail or a new one.
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                anim.trail.reset(2); //white smoke
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(2);
                            }
                        }; break;
                    case TurretType.s_b_rocket:
                        toReturn.collisionMap = 5;
                        toReturn.speed = 2.8f * 75f * spdmult;
                        // 157.5 units/s for 3.5 s gives 551 units, a little under the medium
                        // rocket's 588.
                        toReturn.lifespan = 3.5f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.25f;
                            anim.autoRotate = true;
                            anim.accelRate = 90f;
                            toReturn.anim = anim;
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                anim.trail.reset(2); //white smoke
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(2);
                            }
                        }; break;
                    case TurretType.s_b_antimatter:
                        toReturn.collisionMap = 22;
                        // 2.45 * 75 = 183.75 units/s, with no spdmult applied. Over 56/15 s that
                        // reaches 686 units.
                        toReturn.speed = 2.45f * 75f;
                        toReturn.lifespan = 56f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_antimatter_tiny;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.25f;
                            anim.autoRotate = true;
                            anim.accelRate = 90f;

                            toReturn.anim = anim;
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                // Style 1 is used for antimatter rounds and style 2 for rockets,
                                // per the inline notes.
                                anim.trail.reset(1); //headlight beams
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(1);
                            }
                        }; break;
                    case TurretType.m_b_antimatter:
                        toReturn.collisionMap = 23;
                        // 2.9 * 75 = 217.5 units/s for 59.5/15 ≈ 3.97 s reaches about 863 units.
                        toReturn.speed = 2.9f * 75f;
                        toReturn.lifespan = 59.5f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_antimatter_medium;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.3f;
                            anim.autoRotate = true;
                            anim.accelRate = 110f;
                            toReturn.anim = anim;
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                anim.trail.reset(1); //headlight beams
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(1);
                            }
                        };; break;
                    case TurretType.h_b_antimatter:
                        toReturn.collisionMap = 23;
                        toReturn.speed = 2.9f * 75f;
                        // Same speed, map and effect as the medium antimatter round. The longer
                        // 84/15 = 5.6 s lifespan stretches its reach to 1218 units.
                        toReturn.lifespan = 84f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_antimatter_medium;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.3f;
                            anim.autoRotate = true;
                            anim.accelRate = 110f;
                            toReturn.anim = anim;
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                anim.trail.reset(1); //headlight beams
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(1);
                            }
                        }; break;
                    #region light cannon
                    case TurretType.l_b_vulcancutthroat:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[161];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            toReturn.color = yellowBalistic;
                        }
                        // 10.5 * 75 = 787.5 units/s for 12.95/15 ≈ 0.863 s reaches about 680
                        // units.
                        toReturn.speed = 10.5f * 75f;
                        toReturn.collisionMap = 31; toReturn.lifespan = 12.95f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.2f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.ballistic_hit_small;
                        break;
                    case TurretType.t_b_railrepeater:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 0.3 scale at 825 units/s. 1.4/1.5 s then gives 770 units.
                        toReturn.scale = 0.3f;
                        // 1.4/1.5 ≈ 0.933 s.
                        toReturn.speed = 11 * 75f; toReturn.lifespan = 1.4f / 1.5f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.collisionMap = 24;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.s_b_railrepeater:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 12;
                        // Uses rangemult (0.35) as a sprite scale.
                        toReturn.scale = rangemult;
                        // 1050 units/s for about 0.933 s reaches 980 units.
                        toReturn.speed = 14 * 75f; toReturn.lifespan = 1.4f / 1.5f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.s_b_railarray:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.scale = 0.4f;
                        // 825 units/s for 1.05/1.5 = 0.7 s reaches 577.5 units. The medium array
                        // below differs only by its 0.5 scale.
                        toReturn.speed = 11 * 75f; toReturn.lifespan = 1.05f / 1.5f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.collisionMap = 11;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.m_b_railarray:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.scale = 0.5f;
                        toReturn.speed = 11 * 75f; toReturn.lifespan = 1.05f / 1.5f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.collisionMap = 11;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.none;
                        break;
                    case TurretType.s_b_railgun:
                        // The small, medium, large and heavy railguns step their scale 0.4, 0.5,
                        // 0.6, 0.7 and use maps 13 to 16 in that order.
                        toReturn.scale = 0.4f;
                        toReturn.collisionMap = 13;
                        // Not kinetic, yet it sets kineticEnergy 2200. This is the same value as
                        // its kinetic template in loadBullets.
                        toReturn.speed = 15 * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 2200;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_S;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            // A new emitter is created on every shot, with no pool.
                            BulletPointEmitter emit = new BulletPointEmitter(PARTICLE.systems[0],230f,0f, 0.5f, 0.5f,true);
                            // The emitter becomes the bullet's anim. It exists only when
                            // rendering, so a headless railgun shot keeps its previous anim.
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_b_railgun:
                        toReturn.scale = 0.5f;
                        toReturn.collisionMap = 14;
                        // 1200 units/s for 1.4 s reaches 1680 units. kineticEnergy 2800 equals
                        // this type's template energy.
                        toReturn.speed = 16f * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 2800;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_M;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletPointEmitter emit = new BulletPointEmitter(PARTICLE.systems[0], 230f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_railgun:
                        toReturn.scale = 0.6f;
                        toReturn.collisionMap = 15;
                        // 17 * 75 = 1275 units/s for 1.4 s reaches 1785 units. The large railgun's
                        // template energy is 3400, but this bullet gets 0.
                        toReturn.speed = 17 * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            // The large and x2 railguns switch to BulletRailEmitter, with 340
                            // where the small and medium emitters pass 230.
                            BulletRailEmitter emit = new BulletRailEmitter(PARTICLE.systems[0], 340f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_railgunx2:
                        toReturn.scale = 0.6f;
                        toReturn.collisionMap = 15;
                        toReturn.speed = 17 * 75f; toReturn.lifespan = 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletRailEmitter emit = new BulletRailEmitter(PARTICLE.systems[0], 340f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_railgun:
                        toReturn.scale = 0.7f;
                        toReturn.collisionMap = 16;
                        // 1500 units/s for 133/75 ≈ 1.773 s reaches 2660 units.
                        toReturn.speed = 20f * 75f; toReturn.lifespan = 133f / 75f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_SH;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            // The heavy emitter takes two particle systems, 0 and 4.
                            BulletHeavyRailEmitter emit = new BulletHeavyRailEmitter(PARTICLE.systems[0], PARTICLE.systems[4], 340f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_railgunsuper:
                        toReturn.scale = 0.7f;
                        // The super railgun matches the heavy railgun in every value except map
                        // 17.
                        toReturn.collisionMap = 17;
                        toReturn.speed = 20 * 75f; toReturn.lifespan = 133f / 75f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.railgun_eplosion_SH;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletHeavyRailEmitter emit = new BulletHeavyRailEmitter(PARTICLE.systems[0], PARTICLE.systems[4], 340f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    #endregion
                    #endregion
                    #region misc
                    case TurretType.x_x_ogre:
                        toReturn.collisionMap = 35;
                        // 1.6 * 75 = 120 units/s, among the slowest shots built here.
                        toReturn.speed = 1.6f * 75f;
                        // The base is 4.9/1.5 ≈ 3.27 s. The next line adds 0 to 3 s, so the total
                        // falls between about 3.27 and 6.27 s.
                        toReturn.lifespan = 4.9f / 1.5f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        // A random lifetime staggers when these die.
                        toReturn.lifespan += (float)(RANDOM.NextDouble() * 3);
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ParameterBulletAnim anim;
                            if (ParameterBulletAnim.buffer.Count > 0)
                            {
                                anim = ParameterBulletAnim.buffer.Dequeue();
                                anim.reset();
                            }
                            else
                            {
                                anim = new ParameterBulletAnim();
                                anim.visible = true;
                            }
                            anim.art = SCREEN_MANAGER.GameArt[95];
                            anim.origin = new Vector2(anim.art.Width / 2, anim.art.Height / 2);
                            anim.artSource = new Rectangle(0, 0, anim.art.Width, anim.art.Height);
                            anim.maxStep = -1;
                            anim.drawColor = Color.White;
                            anim.size = 0.3f;
                            anim.autoRotate = true;
                            anim.accelRate = 190f;
                            // The rotation rate is random in [-0.03, 0.03).
                            anim.rotateRate = (float)(RANDOM.NextDouble() * 0.06 - 0.03);
                            // trailGlow is set only for the ogre in this method.
                            anim.trailGlow = true;
                            toReturn.anim = anim;
                            if (MissileTrailRev2.storage.Count > 0)
                            {
                                anim.trail = MissileTrailRev2.storage.Dequeue();
                                anim.trail.reset(2); //white smoke
                            }
                            else
                            {
                                anim.trail = new MissileTrailRev2(2);
                            }
                        }; break;
                    case TurretType.x_x_sinidal:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 32;
                        // 13.2 * 75 = 990 units/s. Over 30 s that gives a potential 29700 units.
                        toReturn.speed = 13.2f * 75f;
                        // A fixed 30 s lifespan. SinidalBulletAnim is attached even when rendering
                        // is off.
                        toReturn.lifespan = 30;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.none;
                        // A new anim is created on every call. It is not taken from any pool.
                        toReturn.anim = new SinidalBulletAnim();
                        break;
                    #region NEW FLAK
                    case TurretType.s_b_flak:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 495 units/s for 22.4/15 s reaches about 739 units.
                        toReturn.speed = 6.6f * 75f;
                        toReturn.collisionMap = 33; toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.17f;

                        toReturn.explosivePercent = 1f;

                        // The flak anim is attached whether or not rendering is on.
                        toReturn.anim = new FlakDetonation();

                        // The effect is written after the anim, and the order between them has no
                        // effect.
                        toReturn.effect = WeaponEffectType.flak_detonation_1;
                        break;
                    case TurretType.m_b_flak:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 6.6f * 75f;
                        toReturn.collisionMap = 33; toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.17f;

                        if (FlakDetonation.storage.Count > 0)
                        {
                            FlakDetonation temp = FlakDetonation.storage.Dequeue();
                            temp.reset();
                            toReturn.anim = temp;
                        }
                        toReturn.anim = new FlakDetonation();
                        toReturn.effect = WeaponEffectType.flak_detonation_1;
                        break;
                    // Map 34 is built in makeDamageMaps as ProceduralDamageMap(3, 220f), the
                    // smallest map used here.
                    case TurretType.t_b_flakPellet:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // No lifespan is set, so the pellet keeps its Reset value.
                        toReturn.speed = 5 * 75f;
                        toReturn.collisionMap = 34; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.04f;
                        break;
                    case TurretType.s_b_65mmmassdriver:
                        // 900 units/s for 23.8/15 ≈ 1.587 s reaches 1428 units.
                        toReturn.speed = 12f * 75f;
                        toReturn.collisionMap = 7;
                        toReturn.lifespan = 23.8f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.4f;
                        toReturn.scale = 0.11f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_2;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            // The trail transparency grows with calibre: 1, 1.5 and 2 for the
                            // three mass drivers.
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[1], transparency: 1);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_b_95mmmassdriver:
                        toReturn.collisionMap = 8;
                        toReturn.speed = 11.5f * 75f;
                        // The f on 15 makes this float division, about 1.867 s, so 862.5 units/s
                        // reaches 1610 units.
                        toReturn.lifespan = 28 / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.4f;
                        toReturn.scale = 0.14f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_3;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[1], transparency: 1.5f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_130mmmassdriver:
                        toReturn.collisionMap = 9;
                        toReturn.speed = 11f * 75f;
                        // 825 units/s for 32.2/15 ≈ 2.147 s reaches 1771 units. Across the three
                        // mass drivers speed falls while lifespan and reach grow.
                        toReturn.lifespan = 32.2f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.4f;
                        toReturn.scale = 0.18f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_4;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[1], transparency: 2f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_b_graviton:
                        toReturn.collisionMap = 26;
                        // 6.2 * 75 = 465 units/s for 2.38 s reaches about 1107 units.
                        toReturn.speed = 6.2f * 75f;
                        // 1.7 * 1.4 = 2.38 s, shared by every graviton, bola and hellbore.
                        toReturn.lifespan = 1.7f * 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.24f;
                        toReturn.effect = WeaponEffectType.graviton_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            // The emitter's first argument grows with graviton size: 20, 45, 110
                            // and 130.
                            BulletGravitonEmitter emit = new BulletGravitonEmitter(20f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_graviton:
                        toReturn.collisionMap = 27;
                        // 420 units/s for 2.38 s reaches about 1000 units.
                        toReturn.speed = 5.6f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.28f;
                        toReturn.effect = WeaponEffectType.graviton_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletGravitonEmitter emit = new BulletGravitonEmitter(45f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_graviton:
                        toReturn.collisionMap = 28;
                        // 375 units/s for 2.38 s gives 892.5 units, the same reach as the
                        // super-heavy graviton.
                        toReturn.speed = 5f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        // rangemult gives a 0.35 scale, between the large graviton's 0.28 and the
                        // super-heavy's 0.42.
                        toReturn.scale = rangemult;
                        toReturn.effect = WeaponEffectType.graviton_eplosion_2;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletGravitonEmitter emit = new BulletGravitonEmitter(110f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.sh_b_graviton:
                        toReturn.collisionMap = 29;
                        toReturn.speed = 5f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.42f;
                        toReturn.effect = WeaponEffectType.graviton_eplosion_3;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletGravitonEmitter emit = new BulletGravitonEmitter(130f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.s_b_cluster:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 8.9 * 75 = 667.5 units/s for 22.4/15 s reaches about 997 units. The
                        // small, medium and large cluster cases share every value.
                        toReturn.speed = 8.9f * 75f;
                        toReturn.collisionMap = 39; toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.11f;

                        if (ClusterDetonation.storage.Count > 0)
                        {
                            ClusterDetonation temp = ClusterDetonation.storage.Dequeue();
                            temp.reset();
                            toReturn.anim = temp;
                        }
                        toReturn.anim = new ClusterDetonation();

                        toReturn.effect = WeaponEffectType.cluster_detonation_1;
                        break;
                    case TurretType.m_b_cluster:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 8.9f * 75f;
                        toReturn.collisionMap = 39; toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.11f;

                        if (ClusterDetonation.storage.Count > 0)
                        {
                            ClusterDetonation temp = ClusterDetonation.storage.Dequeue();
                            temp.reset();
                            toReturn.anim = temp;
                        }
                        toReturn.anim = new ClusterDetonation();

                        toReturn.effect = WeaponEffectType.cluster_detonation_1;
                        break;
                    case TurretType.l_b_cluster:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 8.9f * 75f;
                        toReturn.collisionMap = 39; toReturn.lifespan = 22.4f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.11f;

                        if (ClusterDetonation.storage.Count > 0)
                        {
                            ClusterDetonation temp = ClusterDetonation.storage.Dequeue();
                            temp.reset();
                            toReturn.anim = temp;
                        }
                        toReturn.anim = new ClusterDetonation();
                        toReturn.effect = WeaponEffectType.cluster_detonation_1;
                        break;
                    case TurretType.t_b_clusterPellet:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // Map 39 is the same one the cluster shells use. As with the flak pellet,
                        // lifespan is not written and keeps its previous value.
                        toReturn.speed = 5 * 75f;
                        toReturn.collisionMap = 39; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.04f;
                        break;
                    // Two case labels share one body, so l_b_vortex and sh_b_wrath produce
                    // identical shots.
                    case TurretType.l_b_vortex:
                    case TurretType.sh_b_wrath:
                        toReturn.collisionMap = 19;
                        // 1275 units/s for 28/15 ≈ 1.867 s reaches 2380 units.
                        toReturn.speed = 17 * 75f; toReturn.lifespan = 28f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.vortex_eplosion_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[0], transparency: 3f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    // The vortex2 case repeats the vortex body. h_b_vortex below differs only by
                    // using map 20.
                    case TurretType.h_b_vortex2:
                        toReturn.collisionMap = 19;
                        toReturn.speed = 17 * 75f; toReturn.lifespan = 28f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.vortex_eplosion_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[0], transparency: 3f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_vortex:
                        toReturn.collisionMap = 20;
                        toReturn.speed = 17 * 75f; toReturn.lifespan = 28f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.vortex_eplosion_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[0], transparency: 3f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.s_b_cryo:
                        // 29 * 75 = 2175 units/s for 7/15 ≈ 0.467 s reaches 1015 units.
                        toReturn.speed = 29f * 75f;
                        toReturn.collisionMap = 30;
                        toReturn.lifespan = 7f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_2;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[2], transparency: 2);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    // Three labels share one body, so the medium, large and heavy cryo rounds
                    // share map 6 and a 2.5 trail transparency. Only the small cryo round uses map
                    // 30 and 2.
                    case TurretType.m_b_cryo:
                    case TurretType.l_b_cryo:
                    case TurretType.h_b_cryo:
                        toReturn.speed = 29f * 75f;
                        toReturn.collisionMap = 6;
                        toReturn.lifespan = 7f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_2;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[2], transparency: 2.5f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_lance:
                        // 40 * 75 = 3000 units/s for 7/15 s reaches 1400 units.
                        toReturn.speed = 40f * 75f;
                        toReturn.collisionMap = 36;
                        toReturn.lifespan = 7f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_2;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[3], transparency: 3);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_lance:
                        // 6000 units/s for 0.28 s reaches 1680 units. The super-heavy lance keeps
                        // 6000 but flies 7/15 s, giving 2800.
                        toReturn.speed = 80f * 75f;
                        toReturn.collisionMap = 37;
                        toReturn.lifespan = 0.28f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.lance_eplosion_H;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            // The lance trail transparency climbs 3, 6, 16 with size.
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[3], transparency: 6);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.sh_b_lance:
                        toReturn.speed = 80f * 75f;
                        toReturn.collisionMap = 38;
                        toReturn.lifespan = 7f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.explosivePercent = 0.8f;
                        toReturn.effect = WeaponEffectType.projectile_eplosion_2;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[3], transparency: 16);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    // The bola copies the medium graviton's speed, lifespan and effect, but uses
                    // map 40 and the large graviton's emitter value of 45.
                    case TurretType.l_b_bola:
                        toReturn.collisionMap = 40;
                        toReturn.speed = 6.2f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.28f;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.graviton_eplosion_1;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[110];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletGravitonEmitter emit = new BulletGravitonEmitter(45f, 0f, 0.5f,  0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_hellbore:
                        toReturn.collisionMap = 40;
                        // 7.8 * 75 = 585 units/s for 2.38 s reaches about 1392 units. All three
                        // hellbore types pair sound 89 with 11.
                        toReturn.speed = 7.8f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.28f;
                        toReturn.effect = WeaponEffectType.hellbore_impact_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[130];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            // The light hellbore passes null for the second system. The heavy and
                            // hammer versions pass tSystems[4].
                            BulletHellboreEmitter emit = new BulletHellboreEmitter(PARTICLE.systems[23], null, 0f, 130f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_hellbore:
                        toReturn.collisionMap = 40;
                        toReturn.speed = 7.8f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.28f;
                        toReturn.effect = WeaponEffectType.hellbore_impact_H;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[130];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            // The heavy hellbore passes tSystems[4] and 3f, 150f, where the light
                            // hellbore passes null, 0f and 130f.
                            BulletHellboreEmitter emit = new BulletHellboreEmitter(PARTICLE.systems[23], PARTICLE.tSystems[4], 3f, 150f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_hellhammer:
                        toReturn.collisionMap = 40;
                        toReturn.speed = 7.8f * 75f;
                        toReturn.lifespan = 1.7f * 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.28f;
                        // The hellhammer uses the light hellbore's impact effect together with the
                        // two-system emitter, with the values 1.8f and 100f.
                        toReturn.effect = WeaponEffectType.hellbore_impact_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[130];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletHellboreEmitter emit = new BulletHellboreEmitter(PARTICLE.systems[23], PARTICLE.tSystems[4], 1.8f, 100f, 0f, 0.5f, 0.5f, true);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.d_b_antimatter:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[136];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 42;
                        // 183.75 units/s for a flat 7 s reaches about 1286 units.
                        toReturn.speed = 2.45f * 75f;
                        toReturn.lifespan = 7f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.45f;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_antimatter_tiny;
                        break;
                    #endregion
                    #endregion
                    #region beam
                    case TurretType.b_e_beamshard:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[139];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 42;
                        // A flat 1600 units/s, not written as a multiple of 75 like most speeds
                        // here.
                        toReturn.speed = 1600f;
                        // 8 / 0.035 ≈ 228.6 s. In practice the shard is limited by hits rather
                        // than by time.
                        toReturn.lifespan = 8f / 0.035f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.explosivePercent = 1;
                        toReturn.hitSound = 12;
                        toReturn.scale = 0.45f;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.beam_shard_impact;
                        break;
                    case TurretType.s_e_t2pulse:
                        // 35 * 75 = 2625 units/s, shared by all three cyan pulses.
                        toReturn.speed = 35*75f;
                        toReturn.collisionMap = 53;
                        // 21/75 = 0.28 s at 2625 units/s gives a reach of about 735 units.
                        toReturn.lifespan = 21f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.15f;
                        toReturn.explosivePercent = 1f;
                        // cyanPulse is a shared static Color, so all cyan pulses tint alike.
                        toReturn.color = cyanPulse;
                        toReturn.effect = WeaponEffectType.pulseCyan_impact_S;
                        
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[160];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            // The trail's second argument grows with pulse size: 1.7, 2.65 and
                            // 3.65.
                            PulseTrailEmitter emit = new PulseTrailEmitter(PARTICLE.tSystems[7], 1.7f, cyanPulse);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_e_t2pulse:
                        toReturn.speed = 35 * 75f;
                        toReturn.collisionMap = 54;
                        // 28/75 ≈ 0.373 s at 2625 units/s reaches 980 units.
                        toReturn.lifespan = 28f/ 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.color = cyanPulse;
                        toReturn.effect = WeaponEffectType.pulseCyan_impact_M;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[160];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);


                            PulseTrailEmitter emit = new PulseTrailEmitter(PARTICLE.tSystems[7], 2.65f, cyanPulse);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_e_t2pulse:
                        toReturn.speed = 35 * 75f;
                        toReturn.collisionMap = 55;
                        // 29.75/75 ≈ 0.397 s reaches about 1041 units.
                        toReturn.lifespan = 29.75f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.3f;
                        toReturn.explosivePercent = 1;
                        toReturn.color = cyanPulse;
                        toReturn.effect = WeaponEffectType.pulseCyan_impact_L;

                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[160];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);


                            PulseTrailEmitter emit = new PulseTrailEmitter(PARTICLE.tSystems[7], 3.65f, cyanPulse);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.x_x_warpOrb:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.collisionMap = 32;
                        // 300 units/s for 12 s gives 3600 units. The anim below is attached
                        // outside the rendering check.
                        toReturn.speed = 4f * 75f;
                        // A fixed 12 s lifespan.
                        toReturn.lifespan = 12;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.warpOrb_impact_X;
                        toReturn.anim = new WarpOrbAnim();
                        break;
                    case TurretType.x_x_warpLance:
                        // 80 * 75 = 6000 units/s, the top speed shared with the heavy lances.
                        toReturn.speed = 80 * 75f;
                        toReturn.collisionMap = 56;
                        // 42/75 = 0.56 s at 6000 units/s gives a reach of about 3360 units.
                        toReturn.lifespan = 42f/75;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.effect = WeaponEffectType.wrapLance_impact_X;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            BulletSpinalLanceEmitter emit = new BulletSpinalLanceEmitter();
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_e_chaoswave:
                        toReturn.speed = 14f * 75f;
                        toReturn.collisionMap = 57;
                        // 21f / 15 divides a float by an int and gives 1.4 s. At 1050 units/s that
                        // reaches 1470 units.
                        toReturn.lifespan = 21f / 15;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.effect = WeaponEffectType.chaosWave_impact_h;
                        if (CONFIG.rendering)
                        {
                            // color is written only while rendering here. The canisters and the WD
                            // rocket write theirs whether rendering or not.
                            toReturn.color = new Color(255, 50, 50);
                            toReturn.art = SCREEN_MANAGER.GameArt[139];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ChaosWaveAnim emit = new ChaosWaveAnim(PARTICLE.cotrailSystems[1],50f,new Color(255, 100, 100));
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.sh_e_chaoswave:
                        toReturn.speed = 14 * 75f;
                        toReturn.collisionMap = 57;
                        toReturn.lifespan = 21f / 15;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.effect = WeaponEffectType.chaosWave_impact_h;
                        if (CONFIG.rendering)
                        {
                            toReturn.color = new Color(255, 50, 50);
                            toReturn.art = SCREEN_MANAGER.GameArt[139];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ChaosWaveAnim emit = new ChaosWaveAnim(PARTICLE.cotrailSystems[1], 50f, new Color(255, 100, 100));
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    // The quark rocket repeats the chaos wave body, including its map, effect and
                    // anim, and adds explosivePercent 1.
                    case TurretType.h_b_quarkrocket:
                        toReturn.speed = 14 * 75f;
                        toReturn.collisionMap = 57;
                        toReturn.lifespan = 21f / 15;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.chaosWave_impact_h;
                        if (CONFIG.rendering)
                        {
                            toReturn.color = new Color(255, 50, 50);
                            toReturn.art = SCREEN_MANAGER.GameArt[139];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            ChaosWaveAnim emit = new ChaosWaveAnim(PARTICLE.cotrailSystems[1], 50f, new Color(255, 100, 100));
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.x_x_mineCanister:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[101];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 435 units/s for about 3.827 s reaches roughly 1665 units.
                        toReturn.speed = 5.8f * 75f;
                        toReturn.collisionMap = 39;
                        toReturn.lifespan = 3.8266666f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 9;
                        // The 1.8 scale is the largest written in this method, and it is set
                        // outside the rendering check.
                        toReturn.scale = 1.8f;
                        // The canister anim is created even when rendering is off. Its arguments
                        // are fixed for this type.
                        toReturn.anim = new MineCanisterAnim(200f,3000f,0.32f);
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;
                        // The grey tint is set outside the rendering check, so a headless canister
                        // carries it too.
                        toReturn.color = new Color(0.25f, 0.25f, 0.25f, 1.0f);
                        break;
                    case TurretType.x_x_quickMine:
                        toReturn.scale = 0.5f;
                        toReturn.collisionMap = 61;
                        // 300 units/s for 20 s gives a potential 6000 units.
                        toReturn.speed = 4f * 75f;
                        // 60/3 = 20 s.
                        toReturn.lifespan = 60f/3f;
                        // Not kinetic, but carries 2800 energy like the medium railgun.
                        toReturn.kinetic = false; toReturn.kineticEnergy = 2800;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.quick_mine;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[101];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            QuickMineAnim emit = new QuickMineAnim();
                            toReturn.anim = emit;
                            emit.visible = true;
                            // When rendering, this overrides the 0.5 scale set at the top of the
                            // case with 1.
                            toReturn.scale = 1f;
                            toReturn.color = new Color(0.15f, 0.15f, 0.15f, 1.0f);
                        }
                        break;
                    case TurretType.x_x_fusionCanister:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[101];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.speed = 5.8f * 75f;
                        toReturn.collisionMap = 39;
                        toReturn.lifespan = 3.8266666f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 1.8f;
                        // The fusion canister is the mine canister field for field, with
                        // FusionCanisterAnim in place of MineCanisterAnim.
                        toReturn.anim = new FusionCanisterAnim(200f,3000f,0.32f);
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;
                        toReturn.color = new Color(0.25f, 0.25f, 0.25f, 1.0f);
                        break;
                    case TurretType.x_x_fissionTorpedo:
                        toReturn.collisionMap = 6;
                        toReturn.speed = 2.15f * 75f;
                        // 2.15 * 75 = 161.25 units/s for 28/3 ≈ 9.33 s reaches about 1505 units.
                        toReturn.lifespan = 28f / 3f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.rocket_eplosion_1;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[95];
                            // The origin's Y is the full height, not half, so the sprite pivots on
                            // its bottom edge.
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height);
                            // Takes two trail systems, tSystems[5] and tSystems[8]. The scale and
                            // grey tint that follow are set only inside this rendering block.
                            TorpedoTrailEmitter emit = new TorpedoTrailEmitter(PARTICLE.tSystems[5], PARTICLE.tSystems[8], 1f, new Color(100,240,255,255));
                            toReturn.scale = 1f;
                            toReturn.anim = emit;
                            toReturn.color = new Color(0.25f, 0.25f, 0.25f, 1.0f);
                            emit.visible = true;
                        }
                        break;
                    #endregion
                    #region rail pods
                    case TurretType.l_b_railgun_charged:
                        toReturn.collisionMap = 63;
                        // All three charged rail rounds fly at 1650 units/s. Their lifespans of
                        // 13.3/15, 14/15 and 16.8/15 s give reaches of about 1463, 1540 and 1848
                        // units.
                        toReturn.speed = 22f * 75f;
                        toReturn.lifespan = 13.3f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.28f;
                        toReturn.effect = WeaponEffectType.railgun_charged_L;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            // The trail transparency is 7, 9 and 11 across the three charged
                            // sizes.
                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[11], transparency: 7f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_railgun_charged:
                        toReturn.collisionMap = 64;
                        toReturn.speed = 22f * 75f;
                        toReturn.lifespan = 14f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.32f;
                        toReturn.effect = WeaponEffectType.railgun_charged_H;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[11], transparency: 9f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.sh_b_railgun_charged:
                        // Map 65 is also used by h_b_am_artillery below.
                        toReturn.collisionMap = 65;
                        toReturn.speed = 22f * 75f;
                        toReturn.lifespan = 16.8f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.34f;
                        toReturn.effect = WeaponEffectType.railgun_charged_SH;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[55];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[11], transparency: 11f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    #endregion
                    #region amplified
                    case TurretType.h_b_am_artillery:
                        toReturn.collisionMap = 65;
                        // 19 * 75 = 1425 units/s for 24.5/15 ≈ 1.633 s reaches about 2328 units.
                        toReturn.speed = 19f * 75f;
                        toReturn.lifespan = 24.5f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 89;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.34f;
                        toReturn.effect = WeaponEffectType.amp_hit_artillery;
                        // Armour takes 1.4 times damage. Only the amplified rounds set this.
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 4f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.s_b_seismic:
                        // 3.6 * 75 = 270 units/s for 14/5 = 2.8 s reaches 756 units.
                        toReturn.speed = 3.6f * 75f;
                        toReturn.collisionMap = 71;
                        toReturn.lifespan = 14f / 5f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.explosivePercent = 1;
                        toReturn.scale = 0.25f;
                        toReturn.effect = WeaponEffectType.seismic_hit_s;
                        if (CONFIG.rendering)
                        {
                            // The seismic rounds get art 198 but no anim or emitter.
                            toReturn.art = SCREEN_MANAGER.GameArt[198];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        break;
                    case TurretType.m_b_seismic:
                        // 262.5 units/s. 45.5/15 ≈ 3.033 s gives about 796 units, and the large
                        // seismic's 49/15 ≈ 3.267 s gives 857.5.
                        toReturn.speed = 3.5f * 75f;
                        toReturn.collisionMap = 72;
                        toReturn.lifespan = 45.5f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.explosivePercent = 1;
                        toReturn.effect = WeaponEffectType.seismic_hit_m;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[198];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        break;
                    case TurretType.l_b_seismic:
                        toReturn.speed = 3.5f * 75f;
                        toReturn.collisionMap = 73;
                        toReturn.lifespan = 49f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.4f;
                        toReturn.effect = WeaponEffectType.seismic_hit_l;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[198];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        break;
                    case TurretType.l_b_stripminer:
                        toReturn.speed = 3.6f * 75f;
                        // 270 units/s for 56/15 s reaches about 1008 units, using map 74.
                        toReturn.collisionMap = 74;
                        toReturn.lifespan = 56f / 15f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.explosivePercent = 1;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.25f;
                        toReturn.effect = WeaponEffectType.seismic_hit_la;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[198];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        break;
                    case TurretType.h_b_metalstorm:

                        toReturn.scale = 0.4f;
                        toReturn.collisionMap = 81;
                        // 1050 units/s for 1.4 s reaches 1470 units. explosivePercent is not
                        // written in the amplified cannon cases, so each keeps its previous value.
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.amp_hit_medium;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 2.8f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.h_b_3x_am_canon:

                        toReturn.scale = 0.4f;
                        // The 3x and 2x cannons match the metalstorm in every value except map 82.
                        toReturn.collisionMap = 82;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.amp_hit_medium;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 2.8f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_2x_am_canon:

                        toReturn.scale = 0.4f;
                        toReturn.collisionMap = 82;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.amp_hit_medium;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 2.8f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_am_canon:

                        toReturn.scale = 0.48f;
                        toReturn.collisionMap = 81;
                        // 15.5 * 75 = 1162.5 units/s for 1.4 s reaches about 1628 units, with a
                        // larger 0.48 scale and a 3.3 trail.
                        toReturn.speed = 15.5f * 75f;
                        toReturn.lifespan = 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.effect = WeaponEffectType.amp_hit_large;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 3.3f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_b_am_canon:

                        toReturn.scale = 0.4f;
                        toReturn.collisionMap = 82;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 1.4f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        // The medium amplified cannon uses railgun_eplosion_L, the effect shared
                        // with the large railguns.
                        toReturn.effect = WeaponEffectType.railgun_eplosion_L;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 2.8f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.l_b_am_rifle:
                        // Art is assigned twice when rendering. The second assignment (194) is the
                        // one that stays.
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[202];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.scale = 0.31f;
                        // 1275 units/s for 21.7/15 ≈ 1.447 s reaches about 1845 units.
                        toReturn.speed = 17f * 75f;
                        toReturn.lifespan = 21.7f / 15;
                        toReturn.kinetic = false; toReturn.collisionMap = 86; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.amp_hit_carabine;
                        toReturn.armorDamageMulti = 1.4f;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[194];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);

                            BulletTrailEmitter emit = new BulletTrailEmitter(PARTICLE.tSystems[13], transparency: 2f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    case TurretType.m_b_am_machinegun:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[202];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // The amplified machine guns share 1050 units/s and a 0.7 s lifespan,
                        // which gives 735 units. Their scale (0.22, 0.2, 0.18) and map (85, 84,
                        // 83) fall with size, and they get art 202 with no trail.
                        toReturn.scale = 0.22f;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 10.5f / 15;
                        toReturn.kinetic = false; toReturn.collisionMap = 85; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.amp_hit_carabine;
                        toReturn.armorDamageMulti = 1.4f;
                        break;
                    case TurretType.s_b_am_machinegun:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[202];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.scale = 0.2f;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 10.5f / 15;
                        toReturn.kinetic = false; toReturn.collisionMap = 84; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.amp_hit_carabine;
                        toReturn.armorDamageMulti = 1.4f;
                        break;
                    case TurretType.t_b_am_machinegun:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[202];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        toReturn.scale = 0.18f;
                        toReturn.speed = 14f * 75f;
                        toReturn.lifespan = 10.5f / 15;
                        toReturn.kinetic = false; toReturn.collisionMap = 83; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.effect = WeaponEffectType.amp_hit_carabine;
                        toReturn.armorDamageMulti = 1.4f;
                        break;
                    #endregion
                    #region wdr
                    case TurretType.h_b_WDrocket:
                        // 18 * 75 = 1350 units/s for 133/75 s reaches about 2394 units.
                        toReturn.speed = 18f * 75f;
                        toReturn.collisionMap = 0;
                        toReturn.lifespan = 133f / 75f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.55f;
                        toReturn.effect = WeaponEffectType.wdr_hit;
                        // A mid-grey tint set for every shot, not only when rendering.
                        toReturn.color = new Color(128, 128, 128, 255);
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[203];
                            // The origin is shifted 9 pixels down from centre to line the sprite
                            // up with its trail.
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f + 9);

                            DelayedBulletTrailEmitter emit = new DelayedBulletTrailEmitter(PARTICLE.tSystems[15], 2.25f);
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    #endregion
                    #region AA
                    case TurretType.h_b_aegis:
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[100];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                        }
                        // 7 * 75 = 525 units/s for 11.2/15 ≈ 0.747 s reaches 392 units.
                        toReturn.speed = 7f * 75f;
                        toReturn.collisionMap = 33; toReturn.lifespan = 11.2f / 15f; toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 10;
                        toReturn.hitInSound = 9;
                        toReturn.scale = 0.25f;

                        if (ShockFlakDetonation.storage.Count > 0)
                        {
                            ShockFlakDetonation temp = ShockFlakDetonation.storage.Dequeue();
                            temp.reset();
                            toReturn.anim = temp;
                        }
                        toReturn.anim = new ShockFlakDetonation();
                        toReturn.effect = WeaponEffectType.shock_flak_detonation;
                        break;
                    #endregion
                    #region hex arty
                    case TurretType.sh_b_quarkArtillery:
                        // 750 units/s for about 23.3 s gives up to 17500 units.
                        toReturn.speed = 10 * 75f;
                        toReturn.collisionMap = 56;
                        // 35/1.5 ≈ 23.3 s.
                        toReturn.lifespan = 35f/1.5f;
                        toReturn.kinetic = false; toReturn.kineticEnergy = 0;
                        toReturn.hitSound = 12;
                        toReturn.hitInSound = 11;
                        toReturn.scale = 0.11f;
                        toReturn.effect = WeaponEffectType.quarkArtilleryHit;
                        if (CONFIG.rendering)
                        {
                            toReturn.art = SCREEN_MANAGER.GameArt[44];
                            toReturn.artOrigin = new Vector2(toReturn.art.Width / 2f, toReturn.art.Height / 2f);
                            QuarkArtilleryEmitter emit = new QuarkArtilleryEmitter();
                            toReturn.anim = emit;
                            emit.visible = true;
                        }
                        break;
                    #endregion
                    // Unlisted types fall through here with no fields written by the switch.
                    default:
                        break;
                }
                // toReturn is never null by here, since it is dequeued or newly created above. The
                // type tag is always written.
                if (toReturn != null)
                {
                    // Written after the switch, so every returned bullet is tagged with the
                    // requested type unless an exception cut the switch short.
                    toReturn.type = id;
                }
            } catch
            {
            }
            // Always returns a bullet, even for an unlisted type.
            return toReturn;
        }
        /// <summary>
        /// Blends beam colour weights from the fire types given. Needs at least one entry, because
        /// the count is used as a divisor.
        /// </summary>
        public static BeamParticle getBeamAnim(List<FireType> types)
        {
            // Each entry adds log2(n)/n to its colour. For n = 4 that is 2/4 = 0.5 per entry, and
            // a single entry adds 0.
            float logdiv = (float)Math.Log(types.Count, 2) / types.Count;
            // Colour weights. Each stays 0 unless its fire type appears in the list.
            float BRED = 0, LASER = 0, CYAN = 0;
            float width = 0;
            float eff = 0;
            float length = 0;
            float fullPower = 0;
            float contrast = 0;


            // Types other than the three listed add nothing to a weight or to eff, but still count
            // in both divisions.
            foreach (FireType type in types)
            {
                switch (type)
                {
                    // Example with types {big_red, laser}: logdiv = log2(2)/2 = 0.5, so BRED =
                    // 0.5, LASER = 0.5, and eff sums to 8 + 3 = 11.
                    case FireType.big_red: BRED += logdiv; eff += 8;
                        break;
                    case FireType.laser: LASER += logdiv; eff += 3;
                        break;
                    case FireType.cyan_beam: CYAN += logdiv; eff += 5;
                        break;
                }
            }
            // eff becomes the mean: 8 for big_red, 3 for laser, 5 for cyan. Other types add 0 but
            // still count.
            eff /= types.Count;
            // Continuing the example, eff is 11 / 2 = 5.5 and width is 5 * 0.5 + 8 * 0.5 = 6.5.
            width += 3f * CYAN;
            width += 5f * LASER;
            width += 8f * BRED;
            // For the example, length is 5 * 0.5 + 7 * 0.5 = 6.
            length += 3f * CYAN;
            length += 5f * LASER;
            length += 7f * BRED;
            // For the example, fullPower is 600 * 0.5 + 500 * 0.5 = 550.
            fullPower += 550f * CYAN;
            fullPower += 600f * LASER;
            fullPower += 500f * BRED;
            // For the example, contrast is 0.3 * 0.5 + 0.5 * 0.5 = 0.4.
            contrast += 0.1f * CYAN;
            contrast += 0.3f * LASER;
            contrast += 0.5f * BRED;
            return null;
        }
        /// <summary>
        /// Builds an explosion map from a PNG under Content in the current working directory. The
        /// working directory must be the game folder, or the path misses.
        /// </summary>
        public static void setExplosion(ExplosionType type, string artfile)
        {
            // ".png" is appended here, so callers pass the bare name, as loadBullets does with
            // "hugeSplode".
            string info = Path.Combine(Directory.GetCurrentDirectory(), "Content", artfile + ".png");
            int width = 0, height = 0;
            // pngRead reports the size through the out parameters. The loop below reads width *
            // height entries from the returned array.
            Color[] map = SCREEN_MANAGER.pngRead(info, out width, out height);
            ExplosionTemplate temp = new ExplosionTemplate();
            temp.width = width; temp.height = height;
            // Integer centre, so a 13-wide map has originX 6.
            temp.originX = width / 2; temp.originY = height / 2;
            // The map is row-major: pixel (x, y) sits at y*width + x.
            int length = temp.width * temp.height;
            // One byte per pixel, in the same order as the colour array.
            temp.map = new byte[length];
            // A fully transparent pixel always gives 0. With A = 0 and G = 0 the difference is 0,
            // and with G above 0 the else branch keeps A, which is 0.
            for (int i = 0; i < length; i++)
            {
                // Strength is alpha minus green, so green paints weaker damage. With A=200 and
                // G=50 this gives 150. When green exceeds alpha, the raw alpha is kept instead of
                // going negative.
                if (map[i].A >= map[i].G)
                {
                    // The byte cast cannot wrap, because A >= G keeps the difference between 0 and
                    // 255.
                    temp.map[i] = (byte)(map[i].A - map[i].G);
                }
                else
                {
                    // Example: A = 40 and G = 90 store 40.
                    temp.map[i] = map[i].A;
                }
            }
            // Replaces any earlier template stored for this type.
            explosions[type] = temp;
        }
        /// <summary>
        /// Same decoding as setExplosion, but returns the template without registering it.
        /// </summary>
        public static ExplosionTemplate readTemplate(string artfile)
        {
            // loadBullets uses this to fill splodelist while keeping a whole template for the
            // reactor explosion.
            string info = Path.Combine(Directory.GetCurrentDirectory(), "Content", artfile + ".png");
            int width = 0, height = 0;
            Color[] map = SCREEN_MANAGER.pngRead(info, out width, out height);
            ExplosionTemplate temp = new ExplosionTemplate();
            temp.width = width; 
            temp.height = height;
            temp.originX = width / 2; temp.originY = height / 2;
            int length = temp.width * temp.height;
            temp.map = new byte[length];
            for (int i = 0; i < length; i++)
            {
                if (map[i].A >= map[i].G)
                {
                    temp.map[i] = (byte)(map[i].A - map[i].G);
                }
                else
                {
                    temp.map[i] = map[i].A;
                }
            }
            // Nothing in this method keeps a reference to the returned template.
            return temp;
        }
        /// <summary>
        /// Same decoding from a loaded texture. GetData needs a Color texture with exactly
        /// width*height pixels.
        /// </summary>
        public static void setExplosion(ExplosionType type, Texture2D map)
        {
            ExplosionTemplate temp = new ExplosionTemplate();
            temp.width = map.Width; temp.height = map.Height;
            temp.originX = map.Width / 2; temp.originY = map.Height / 2;
            int length = temp.width * temp.height;
            temp.map = new byte[length];
            Color[] colorMap = new Color[length];
            // GetData copies the texture's pixels into colorMap row by row, the same layout as the
            // file-based reader.
            map.GetData(colorMap);
            for (int i = 0; i < length; i++)
            {
                if (colorMap[i].A >= colorMap[i].G)
                {
                    temp.map[i] = (byte)(colorMap[i].A - colorMap[i].G);
                }
                else
                {
                    temp.map[i] = colorMap[i].A;
                }
            }
            // Registered under type, replacing any earlier entry, just like the file overload.
            explosions[type] = temp;
        }
        /// <summary>
        /// Returns a zeroed width x width map. dist is the distance of each pixel centre from the
        /// middle, over width.
        /// </summary>
        public static byte[] makeBulletTemplate(float intensity, int width)
        {
            byte[] map = new byte[width * width];
            int length = width * width;
            int w = width;
            // The centre of the square. For width 4 it is (2, 2), and pixel i = 5 sits at column
            // 1, row 1, with centre (1.5, 1.5), giving dist = 0.707 / 4 ≈ 0.177.
            Vector2 wv = new Vector2(width / 2f, width / 2f);
            Vector2 pv = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < length; i++)
            {
                float dist = Vector2.Distance(new Vector2(i % w, i / w) + pv, wv) / w;
            }
            return map;
        }
        /// <summary>
        /// Startup loader. Damage maps and beam cores are built first, then the sixteen splode maps
        /// and the bullet templates that use them.
        /// </summary>
        public static void loadBullets()
        {
            // Runs first so damageMaps exists before any shot is built. The collisionMap numbers
            // in makeBullet assume every slot they name is filled.
            makeDamageMaps();
            // Beam cores use only their own constants and rangemult, so their place in this order
            // does not depend on the splode maps.
            makeBeamCores();
            // Sixteen slots. Every index from 0 to 15 is filled below before any later read.
            splodelist = new byte[16][];
            #region bullets
            // An 8x8 radial falloff, row-major, peaking at 220 in the centre four cells.
            splodelist[0] = new byte[] { 0,  0,  19, 45, 45, 19, 0,  0,
                                          0,  19, 85, 107, 107,85, 19, 0,
                                          19, 85, 116,190,190,116,85, 19,
                                          45, 107,190,220,220,190,107,45,
                                          45, 107,190,220,220,190,107,45,
                                          19, 85, 116,190,190,116,85, 19,
                                          0,  19, 85, 107, 107,85, 19, 0,
                                          0, 0,  19, 45, 45, 19, 0,  0};
            // 64 cells to match the 8x8 map 0 it is derived from.
            splodelist[11] = new byte[64];
            for (int i = 0; i < splodelist[11].Length; i++)
            {
                // 10% stronger than map 0 and then plus 10 on non-zero cells. 220 becomes 242 + 10
                // = 252, which stays within a byte. The cast truncates: 107 * 1.1 = 117.7 gives
                // 117, then 127.
                splodelist[11][i] = (byte)(splodelist[0][i] * 1.1);
                // Zero cells stay zero, so the footprint keeps the same shape.
                if (splodelist[11][i] > 0)
                {
                    splodelist[11][i] += 10;
                }
            }
            // splodelist[11] must be assigned before this call, or the template would hold null.
            // The 8, 8 sizes match its 64 cells.
            addTemplate(TurretType.s_e_advancedblaster, SCREEN_MANAGER.GameArt[5], 400f, splodelist[11], 8, 8, 2.2f, false, 0, 12, 11, WeaponEffectType.none);
            // Both rockets take the advanced blaster's template values and splodelist[11], and
            // differ only in art 95.
            addTemplate(TurretType.s_b_rocket, SCREEN_MANAGER.GameArt[95], 400f, splodelist[11], 8, 8, 2.2f, false, 0, 12, 11, WeaponEffectType.none);
            addTemplate(TurretType.m_b_rocket, SCREEN_MANAGER.GameArt[95], 400f, splodelist[11], 8, 8, 2.2f, false, 0, 12, 11, WeaponEffectType.none);

            // A 3x3 cross-weighted kernel.
            splodelist[1] = new byte[] { 55, 105, 55, 105, 220, 105, 55, 105, 55 };
            // The template stores 750 units/s and 1.2 s for this type, while makeBullet gives
            // t_e_blaster 562.5 and 0.56.
            addTemplate(TurretType.t_e_blaster, SCREEN_MANAGER.GameArt[14], 10f * 75f, splodelist[1], 3, 3, 18f / 15f, false, 0, 10, 9, WeaponEffectType.none);
            splodelist[2] = new byte[] { 30, 60, 30, 60, 120, 60, 30, 60, 30 };
            // splodelist[2] follows map 1's shape at lower strength: the 220 centre becomes 120
            // and the 105 arms become 60.
            addTemplate(TurretType.t_e_pulser, SCREEN_MANAGER.GameArt[2], 850f, splodelist[2], 3, 3, 18f / 15f, false, 0, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.t_e_peashooter, SCREEN_MANAGER.GameArt[2], 350f, splodelist[2], 3, 3, 2f, false, 0, 10, 9, WeaponEffectType.none);

            // Map 7 halves map 2 cell by cell: 120 becomes 60, 60 becomes 30, and 30 becomes 15.
            splodelist[7] = new byte[] { 15, 30, 15, 30, 60, 30, 15, 30, 15 };
            // Kinetic railguns take null maps and a 1x1 size, and carry energy instead.
            addTemplate(TurretType.s_e_railgun, SCREEN_MANAGER.GameArt[55], 1600f, null, 1, 1, 4f, true, 2800, 10, 9, WeaponEffectType.none);
            // A 4x4 kernel, given 4 x 4 below.
            splodelist[3] = new byte[] { 20, 81, 81, 20, 81, 162, 162, 81, 81, 162, 162, 81, 20, 81, 81, 20 };
            // splodelist[3] is reused at 4 x 4 by the 150mm autocannon, the 150mm repeater and the
            // cutthroat vulcan templates.
            addTemplate(TurretType.s_e_fastblaster, SCREEN_MANAGER.GameArt[56], 500f, splodelist[3], 4, 4, 1.9f, false, 0, 12, 11, WeaponEffectType.none);
            // A 5x5 kernel, given 5 x 5 below.
            splodelist[4] = new byte[] {0, 100, 150, 100, 0, 
                                        100, 175, 200, 175, 100, 
                                        150, 200, 250, 200, 150, 
                                        100, 175, 200, 175, 100, 
                                        0, 100, 150, 100, 0 };
            // splodelist[4] is used again at 5 x 5 by the 220mm autocannon template.
            addTemplate(TurretType.s_e_basicblaster, SCREEN_MANAGER.GameArt[72], 360f, splodelist[4], 5, 5, 2f, false, 0, 12, 11, WeaponEffectType.none);
            // 22000 energy, the same value makeBullet gives the op railgun bullet.
            addTemplate(TurretType.s_e_oprailgun, SCREEN_MANAGER.GameArt[10], 2000f, null, 1, 1, 4f, true, 22000, 10, 9, WeaponEffectType.none);
            // These two maps are filled here as well. [6] holds the same values as [7].
            splodelist[5] = new byte[] { 120, 200, 120, 200, 255, 200, 120, 200, 120 };
            splodelist[6] = new byte[] { 15, 30, 15, 30, 60, 30, 15, 30, 15 };
            // Reads Content/hugeSplode.png. The width and height are not kept, but the artillery
            // template below assumes 40x40.
            ExplosionTemplate exTemp = readTemplate("hugeSplode");
            // Only the byte map is kept from this read. exTemp is reassigned by each readTemplate
            // call below.
            splodelist[8] = exTemp.map;

            exTemp = readTemplate("splodemap16x16");
            splodelist[9] = exTemp.map;
            // The weakest 3x3 kernel, with a centre of 40. The fighter machine gun and turret
            // shotgun templates use it.
            splodelist[10] = new byte[] { 5, 20, 5, 20, 40, 20, 5, 20, 5 };

            exTemp = readTemplate("splodemap12x12");
            // Index 11 already holds the computed map, so this file's bytes go to 12.
            splodelist[12] = exTemp.map;

            exTemp = readTemplate("SplodeMap64x64");
            splodelist[13] = exTemp.map;

            exTemp = readTemplate("splodemap28x28");
            splodelist[14] = exTemp.map;
            // A breaking reactor blasts its cosm with this map (MicroCosm.explode).
            explosions[ExplosionType.standard_reactor] = exTemp;

            // readTemplate returns a new object, so the template stored for standard_reactor keeps
            // the splodemap28x28 data after exTemp moves on.
            exTemp = readTemplate("splodemap20x38");
            splodelist[15] = exTemp.map;
            // The height and width given must match the map's real size, here 12x12 from
            // splodemap12x12.
            addTemplate(TurretType.l_b_620mmautocannon, SCREEN_MANAGER.GameArt[84], 700f, splodelist[12], 12, 12, 6.6f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_5);
            addTemplate(TurretType.h_b_620mmautocannonx2, SCREEN_MANAGER.GameArt[84], 700f, splodelist[12], 12, 12, 6.6f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_5);
            addTemplate(TurretType.h_b_620mmautocannonx3, SCREEN_MANAGER.GameArt[84], 700f, splodelist[12], 12, 12, 6.6f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_5);
            // Uses the hugeSplode bytes at 40 x 40, with 825 units/s and an 11.2 s life.
            addTemplate(TurretType.l_b_1320mmartillary, SCREEN_MANAGER.GameArt[66], 11f * 75f, splodelist[8], 40, 40, 11.2f, false, 0, 12, 11, WeaponEffectType.artillary_eplosion_4);
            addTemplate(TurretType.s_b_220mmautocannon, SCREEN_MANAGER.GameArt[44], 10f * 75f, splodelist[4], 5, 5, 4f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_3);
            // The 380mm template uses the hand-written 8x8 splodelist[0].
            addTemplate(TurretType.m_b_380mmautocannon, SCREEN_MANAGER.GameArt[4], 9.8f * 75f, splodelist[0], 8, 8, 4.6f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_4);
            addTemplate(TurretType.t_b_150mmautocannon, SCREEN_MANAGER.GameArt[2], 10.4f * 75f, splodelist[3], 4, 4, 3.4f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_2);
            addTemplate(TurretType.s_b_150mmrepeater1, SCREEN_MANAGER.GameArt[2], 10.4f * 75f, splodelist[3], 4, 4, 3.4f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_2);
            addTemplate(TurretType.f_b_machinegun1, SCREEN_MANAGER.GameArt[2], 8f * 75f, splodelist[10], 3, 3, 3f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            addTemplate(TurretType.t_b_shotgun1, SCREEN_MANAGER.GameArt[2], 8f * 75f, splodelist[10], 3, 3, 3f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            // Machine guns and vulcans share splodelist[7], at 660 or 780 units/s.
            addTemplate(TurretType.t_b_machinegun1, SCREEN_MANAGER.GameArt[2], 8.8f * 75f, splodelist[7], 3, 3, 3.2f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            addTemplate(TurretType.s_b_vulcan1, SCREEN_MANAGER.GameArt[2], 10.4f * 75f, splodelist[7], 3, 3, 3f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            addTemplate(TurretType.s_b_machinegun1, SCREEN_MANAGER.GameArt[2], 8.8f * 75f, splodelist[7], 3, 3, 3.2f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            addTemplate(TurretType.m_b_machinegun1, SCREEN_MANAGER.GameArt[2], 8.8f * 75f, splodelist[7], 3, 3, 3.2f, false, 0, 10, 9, WeaponEffectType.projectile_eplosion_1);
            // Uses the 64x64 map from SplodeMap64x64.
            addTemplate(TurretType.s_b_sillynuke, SCREEN_MANAGER.GameArt[4], 7.4f * 75f, splodelist[13], 64, 64, 9.6f, false, 0, 10, 9, WeaponEffectType.sillynuke_eplosion_4);
            addTemplate(TurretType.l_b_vulcancutthroat, SCREEN_MANAGER.GameArt[2], 10.4f * 75f, splodelist[3], 4, 4, 3.4f, false, 0, 12, 11, WeaponEffectType.projectile_eplosion_2);
            // All rail templates are kinetic with null maps. The repeaters and arrays come in
            // pairs of 1100 with 512 and 1400 with 860, and the railguns carry 2200, 2800 and
            // 3400.
            addTemplate(TurretType.t_b_railrepeater, SCREEN_MANAGER.GameArt[55], 1100f, null, 1, 1, 4f, true, 512, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.s_b_railrepeater, SCREEN_MANAGER.GameArt[55], 1400f, null, 1, 1, 4f, true, 860, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.s_b_railarray, SCREEN_MANAGER.GameArt[55], 1100f, null, 1, 1, 4f, true, 512, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.m_b_railarray, SCREEN_MANAGER.GameArt[55], 1400f, null, 1, 1, 4f, true, 860, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.s_b_railgun, SCREEN_MANAGER.GameArt[55], 1600f, null, 1, 1, 6f, true, 2200, 10, 9, WeaponEffectType.none);
            addTemplate(TurretType.m_b_railgun, SCREEN_MANAGER.GameArt[55], 1800f, null, 1, 1, 6f, true, 2800, 10, 9, WeaponEffectType.none);
            // The large railgun template carries 3400 energy, while makeBullet's large railgun
            // bullet is written with 0.
            addTemplate(TurretType.l_b_railgun, SCREEN_MANAGER.GameArt[55], 2000f, null, 1, 1, 6f, true, 3400, 10, 9, WeaponEffectType.none);
            #endregion
        }
        /// <summary>
        /// Builds the 89 procedural damage maps indexed by collisionMap. The numbers in the header
        /// list name what each index is for.
        /// </summary>
        static void makeDamageMaps()
        {
            // The size must exceed the highest collisionMap used (86). Indices 78 and 79 are
            // filled out of order below.
            damageMaps = new ProceduralDamageMap[89];
            //blaster
            damageMaps[0] = new ProceduralDamageMap(13, 1300f, 100f);
            //micro AP
            damageMaps[1] = new ProceduralDamageMap(17, 2800f);
            //micro HE
            damageMaps[2] = new ProceduralDamageMap(19, 4900f);
            //micro FR
            damageMaps[3] = new ProceduralDamageMap(23, 9900f);
            //small AP //tank?
            damageMaps[4] = new ProceduralDamageMap(27, 19000f);
            //small HE
            damageMaps[5] = new ProceduralDamageMap(23, 8000f);
            //small FR
            damageMaps[6] = new ProceduralDamageMap(27, 17000f);
            //medium AP // tank engage
            damageMaps[7] = new ProceduralDamageMap(17, 5800f);//<---gel test
            //medium HE
            damageMaps[8] = new ProceduralDamageMap(19, 16000f);
            //medium FR
            damageMaps[9] = new ProceduralDamageMap(21, 38000f);
            //small blast
            damageMaps[10] = new ProceduralDamageMap(9, 750f);
            //medium AP NEW
            damageMaps[11] = new ProceduralDamageMap(15, 3500f);//<---gel test
            //large AP
            damageMaps[12] = new ProceduralDamageMap(17, 5000f);
            //huge AP
            damageMaps[13] = new ProceduralDamageMap(19, 8000f);
            //large arti
            damageMaps[14] = new ProceduralDamageMap(23, 20000f);
            //huge arty
            damageMaps[15] = new ProceduralDamageMap(29, 48000f);
            //sillynuke
            damageMaps[16] = new ProceduralDamageMap(37, 82000f);
            //Flak dmg <-- obsolete!
            damageMaps[17] = new ProceduralDamageMap(43, 102000f);
            //gimped micro
            damageMaps[18] = new ProceduralDamageMap(21, 23000f);
            //gimped small
            damageMaps[19] = new ProceduralDamageMap(29, 54000f);
            //gimped large
            damageMaps[20] = new ProceduralDamageMap(37, 95000f);
            //gimped huge
            damageMaps[21] = new ProceduralDamageMap(33, 54000f);
            //micro shocker
            damageMaps[22] = new ProceduralDamageMap(23, 12500f);
            //small shocker
            damageMaps[23] = new ProceduralDamageMap(35, 35000f);
            //tiny blast
            damageMaps[24] = new ProceduralDamageMap(15, 3000f);
            //poor micro
            damageMaps[25] = new ProceduralDamageMap(13, 1150f);
            //tank AP
            damageMaps[26] = new ProceduralDamageMap(21, 33000f);
            //tank FR
            damageMaps[27] = new ProceduralDamageMap(29, 62000f);
            //tank HE
            damageMaps[28] = new ProceduralDamageMap(37, 98000f);
            //tank shock
            damageMaps[29] = new ProceduralDamageMap(43, 130000f);
            // gimped //<--- likely vestigal
            damageMaps[30] = new ProceduralDamageMap(13, 1500f);
            // gimped //<--- likely vestigal
            damageMaps[31] = new ProceduralDamageMap(17, 3500f);
            //tiny beam //cryo2
            damageMaps[32] = new ProceduralDamageMap(7, 550f, 80f);
            //micro beam //cryo3  vestigal?=-->
            damageMaps[33] = new ProceduralDamageMap(7, 1000f, 100f);
            //flak wad! //flak pellet
            damageMaps[34] = new ProceduralDamageMap(3, 220f);
            //giant AP
            damageMaps[35] = new ProceduralDamageMap(17, 19000f);
            //new heavy AA
            damageMaps[36] = new ProceduralDamageMap(36, 88000f);
            // Four-argument form, also used by 56 and 63 to 65.
            damageMaps[37] = new ProceduralDamageMap(39, 142000f, 10800f, 36);
            //giant shock
            damageMaps[38] = new ProceduralDamageMap(41,200000f);
            //tiny artillery
            damageMaps[39] = new ProceduralDamageMap(9, 1150f, 100f);
            //antivoidplox
            damageMaps[40] = new ProceduralDamageMap(31,68000f);
            //sinidaltest
            damageMaps[41] = new ProceduralDamageMap(51, 18000f);
            //small shock
            damageMaps[42] = new ProceduralDamageMap(31, 85500f);
            //railgun volt
            damageMaps[43] = new ProceduralDamageMap(31, 25000f);
            //poopscruff tnt
            damageMaps[44] = new ProceduralDamageMap(2, 0f);
            //hail 150u
            damageMaps[45] = new ProceduralDamageMap(17, 25000f);
            //hail 300u
            damageMaps[46] = new ProceduralDamageMap(25, 50000f);
            //hail 500u
            damageMaps[47] = new ProceduralDamageMap(31, 100000f);
            //hail 800u
            damageMaps[48] = new ProceduralDamageMap(41, 200000f);
            // The largest non-flagged map: 57 across, 400000.
            damageMaps[49] = new ProceduralDamageMap(57, 400000f);
            //poor small
            damageMaps[50] = new ProceduralDamageMap(19, 10000f);
            //NIB1 small
            damageMaps[51] = new ProceduralDamageMap(21, 25000f);
            //NIB1 medium
            damageMaps[52] = new ProceduralDamageMap(25, 55000f);

            //flak, absoluted
            damageMaps[53] = new ProceduralDamageMap(16, 4000f);
            //antivoid
            damageMaps[54] = new ProceduralDamageMap(17, 8000f);
            //NIB1Large
            damageMaps[55] = new ProceduralDamageMap(19, 14000f);
            //elder
            damageMaps[56] = new ProceduralDamageMap(61, 542000f,15800f,40);
            //NIB1Huge
            damageMaps[57] = new ProceduralDamageMap(37, 120000f);
            //Tank HE Ordnance engageTarget
            damageMaps[58] = new ProceduralDamageMap(43, 300000f);
            //Tank FR Ordnance engageTarget
            damageMaps[59] = new ProceduralDamageMap(53, 500000f);
            //AM AP Ordnance engageTarget
            damageMaps[60] = new ProceduralDamageMap(63, 800000f);
            //NIB1 AM cannon
            damageMaps[61] = new ProceduralDamageMap(33, 65000f);
            //zantiplox zantivoid
            damageMaps[62] = new ProceduralDamageMap(57, 100000f);

            //NIB1Huge
            damageMaps[63] = new ProceduralDamageMap(31, 68000f, 6000f, 8);
            //NIB1Large
            damageMaps[64] = new ProceduralDamageMap(39, 112000f, 6000f, 8);
            //NIB1Huge
            damageMaps[65] = new ProceduralDamageMap(45, 182000f, 6000f, 8);

            //block dmg td shell
            damageMaps[66] = new ProceduralDamageMap(21, 20000f);

            //eh
            damageMaps[67] = new ProceduralDamageMap(25, 45000f);
            //eh2
            damageMaps[68] = new ProceduralDamageMap(29, 75000f);
            //eh3
            damageMaps[69] = new ProceduralDamageMap(33, 125000f);

            //Bullet 2--legend. (apex)
            damageMaps[70] = new ProceduralDamageMap(101, (float)Math.Pow(10, 6), true);

            //Stone armor - std
            damageMaps[71] = new ProceduralDamageMap(17, 7000f);
            //Stone armor - thick
            damageMaps[72] = new ProceduralDamageMap(21, 16000f);
            //Stone armor - verythick
            damageMaps[73] = new ProceduralDamageMap(27, 34500f);

            //Stone armor - std2
            damageMaps[74] = new ProceduralDamageMap(27, 34500f);
            //Stone armor - thick2
            damageMaps[75] = new ProceduralDamageMap(17, 6000f);
            //Stone armor - verythick
            damageMaps[76] = new ProceduralDamageMap(19, 12000f);
            //Stone armor - verythick
            damageMaps[77] = new ProceduralDamageMap(21, 24500f);


            //Dmap -h Input Dog 
            damageMaps[79] = new ProceduralDamageMap(33, 70000f);
            //Dmap oblivion -> entire bag.
            damageMaps[78] = new ProceduralDamageMap(221, 5 * (int)Math.Pow(10, 6), true);
            //Dmap V2
            damageMaps[80] = new ProceduralDamageMap(35, 95000f);
            //Dmap Chemical testing. no relation to lore
            damageMaps[81] = new ProceduralDamageMap(29, 45000f);
            //Dmap Lightning Cluster - thin
            damageMaps[82] = new ProceduralDamageMap(21, 24000f);

            // Fills 83 before 84 to 88. Every slot up to 88 gets a map.
            damageMaps[83] = new ProceduralDamageMap(13, 2500f);
            //basic flak  xxTiny lightning
            damageMaps[84] = new ProceduralDamageMap(15, 5000f);
            //Hex antimatter
            damageMaps[85] = new ProceduralDamageMap(17, 14000f);
            //volcaric antipode - Shield lite
            damageMaps[86] = new ProceduralDamageMap(23, 65000f);
            //BFG
            damageMaps[87] = new ProceduralDamageMap(65, 230000f);
            //Orb
            damageMaps[88] = new ProceduralDamageMap(201, 8 * (int)Math.Pow(10, 6), true);
        }
    }
}
