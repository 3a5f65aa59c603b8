/*
 * Generates, saves and runs crew energy weapons whose stats are rebuilt from two seeds, a quality
 * value and spawn flags, rather than taken from the save. Construction picks the seeds.
 * generateNewWeapon then rolls a category from SeedType and hands off to one per-category
 * generator, which draws its stats from SeedStats; generateSpecialWeapon is the alternative path
 * when SpecialTag is set. setIcon and makeTip run last and derive particles, icon, barrel offset,
 * movement speed and the tooltip from the finished category and stats. writeData stores the seeds
 * and inputs along with the raw stats; the BinaryReader constructor reads one of three layouts,
 * keeps the energy fill fraction and regenerates. Each frame, update recovers aim spread and
 * refills energy by reload or recharge, and getShot copies bullet fields into a ShipShot.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using Steamworks;

namespace CoOpSpRpG
{
    /// <summary>
    /// The energy pool is storage, spent cost at a time, so a magazine holds (int)(storage / cost)
    /// shots. fireRate is seconds between shots, and currentAngle is the live spread that settles
    /// back to minAngle.
    /// </summary>
    public class Gun : InventoryItem
    {
        public static readonly string[] specialWeapons = new string[]
        {

        };

        public static readonly string[] oldSpecials = new string[]
        {

        };
        /// <summary>
        /// Assigned only when CONFIG.rendering is on, so otherwise it stays null; getShot copies it
        /// into every ShipShot.
        /// </summary>
        public Texture2D bulletArt;
        public Vector2 artOrigin;
        
        /// <summary>
        /// Bullet speed, lifetime and damage radius. Every generator sets velocity and duration,
        /// while none of the generators in this class assign radius, so it stays at the 1 from
        /// zeroOutStats.
        /// </summary>
        public float velocity;
        public float duration;
        public float radius;

        /// <summary>
        /// Energy taken per shot. It is 1 for every type generateNewWeapon builds except the
        /// railgun, where it is 100.
        /// </summary>
        public float cost;
        /// <summary>
        /// Energy capacity. With cost 1 it is the magazine size; for example, storage 7.5 shows as
        /// 7 shots because makeTip truncates storage / cost.
        /// </summary>
        public float storage;
        /// <summary>
        /// Energy regained per second. update uses it only when reqReload is false, and makeTip
        /// shows storage / recharge as the time to refill from empty.
        /// </summary>
        public float recharge;
        /// <summary>
        /// Seconds per shot, not shots per second. Generators convert from rounds per minute with
        /// 60 / rpm, and the tooltip prints 1 / fireRate per second.
        /// </summary>
        public float fireRate;
        /// <summary>
        /// Sets the stat fields it covers to baseline values, so those stats don't carry over from
        /// a save or an earlier roll into a new generation. currentAngle goes to 0 and the next
        /// update lifts it to minAngle. range, color, hitSound, reloadTimer, freeReloadTimer,
        /// moveSpeedMultiplier and the visual fields are not touched here.
        /// </summary>
        void zeroOutStats()
        {
            velocity = 1000.0f;
            duration = 0;
            radius = 1.0f;

            cost = 1.0f;
            storage = 1.0f;
            recharge = 1.0f;
            fireRate = 1.0f;

            minAngle = 0.0f;
            maxAngle = 1.0f;
            anglePerShot = 1.0f;
            anglePerSecond = 1.0f;
            currentAngle = 0.0f;

            shotTimer = 0;
            energy = 1.0f;
            reloadTime = 1.0f;
            damage = 1;
            pellets = 1;
            penetration = 1;

        }
        /// <summary>
        /// setIcon assigns this per category after every generator has run, and makeTip shows (1 -
        /// value) * 100 as the movement penalty.
        /// </summary>
        public float moveSpeedMultiplier = 1.0f;

        /// <summary>
        /// Default 3000. Every generator replaces it, for example with 600 + 10 * quality for
        /// assault rifles.
        /// </summary>
        public float range = 3000.0f;
        /// <summary>
        /// Resting spread in radians. update pulls currentAngle back down to it, and the tooltip
        /// lists it as Accuracy.
        /// </summary>
        public float minAngle;
        public float maxAngle;
        public float anglePerShot;
        /// <summary>
        /// Spread recovery rate in radians per second. update subtracts anglePerSecond * elapsed
        /// from currentAngle, and does so twice per frame once shotTimer has reached 2 * fireRate.
        /// </summary>
        public float anglePerSecond;
        /// <summary>
        /// Saved and read back, but zeroOutStats resets it to 0 before regeneration.
        /// </summary>
        public float currentAngle;
        public float flashLength;
        public float flashWidth;

        /// <summary>
        /// Time since it was last reset. update advances it only until it reaches 2 * fireRate.
        /// </summary>
        public float shotTimer;
        public float energy;
        public float reloadTime;
        /// <summary>
        /// Time the crew has spent with bodyPointing false. Exceeding reloadTime refills energy
        /// outright, whether or not reqReload is set.
        /// </summary>
        public float freeReloadTimer;

        /// <summary>
        /// An empty tag means a normally generated gun. Any other value makes the loading
        /// constructor rebuild through generateSpecialWeapon instead of generateNewWeapon.
        /// </summary>
        public string SpecialTag = "";

        public int damage;

        public int shotSound;
        public int hitSound;
        public int pellets;
        public int penetration;

        public int fireAnimationIndex;
        public int fireShader;
        public int fireAsset;

        /// <summary>
        /// Chooses the energy model in update: true empties the pool and refills it whole after
        /// reloadTime, false recharges continuously at recharge per second.
        /// </summary>
        public bool reqReload;

        /// <summary>
        /// Input to generation. The generate methods store it clamped to 10 to 39.9, and values
        /// above 20 switch bullet color and, for some categories, effects and icon.
        /// </summary>
        public float Quality = 1f;
        public CrewGunType category;
        public int armType;

        /// <summary>
        /// The spawn flags passed in, plus any force_ flag generateNewWeapon adds when it picks a
        /// fallback category. Regenerating with these flags therefore lands on the same category.
        /// </summary>
        public GunSpawnFlags GenerationFlags;
        /// <summary>
        /// Seeds the category roll in generateNewWeapon.
        /// </summary>
        public int SeedType;
        /// <summary>
        /// Seeds every per-category stat generator. Each one creates its own Random(SeedStats), so
        /// the same seed, quality and category give the same stats.
        /// </summary>
        public int SeedStats;
        /// <summary>
        /// Muzzle offset, picked from armType at the end of setIcon.
        /// </summary>
        public Vector2 barrel;

        public float endDelay;
        
        
        public TracerSystem tracerSystem;
        public ParticleSystem impactParticle;
        public ParticleSystem muzzleParticle;
        public Vector3 effectColor;
        /// <summary>
        /// Tints that setIcon assigns to effectColor. The second one is used only by categories
        /// that have a Quality above 20 variant.
        /// </summary>
        public Vector3 t1EffectColor = new Vector3(1f, 0.75f, 0.2f);
        public Vector3 t2EffectColor = new Vector3(0.45f, 0.92f, 1f);
        public float muzzleID = 0;

        /// <summary>
        /// Time spent reloading while energy is below cost. update refills and clears it once it
        /// reaches reloadTime. It is read from saves and zeroOutStats does not reset it.
        /// </summary>
        public float reloadTimer;
        /// <summary>
        /// Loads a saved gun. The leading UInt32 selects a layout reader; the first two layouts get
        /// seeds and a quality from fixupSaveData. The stats are then regenerated from seeds,
        /// Quality, flags and SpecialTag, so most saved stat values matter only for the energy fill
        /// ratio. Fields no generator assigns, such as hitSound, reloadTimer and
        /// fireAnimationIndex, keep the values read. A tag that matches no case reads nothing
        /// further, and generation runs from field defaults.
        /// </summary>
        public Gun(BinaryReader r)
        {
            penetration = 1;
            flashLength = 10f;
            flashWidth = 10f;
            type = InventoryItemType.gun;

            skillID = (uint)8;

            // Art is touched only when rendering is on, so runs without rendering never index
            // GameArt.
            if (CONFIG.rendering)
            {
                 
                bulletArt = SCREEN_MANAGER.GameArt[27];
                iconArtSource = new Rectangle(0, 0, 64, 64);
                artOrigin = new Vector2(19.5f, 20.0f);
            }

            // Each case reads a fixed field sequence. A reader that no longer matches the bytes
            // writeData produced misaligns every later read from the stream.
            switch ((BinarySaveDataType)r.ReadUInt32())
            {
                case BinarySaveDataType.gunddata_first_draft:
                    readData1(r);
                    // Runs after the read, so its seeds and quality replace whatever that layout
                    // held.
                    fixupSaveData(BinarySaveDataType.gunddata_first_draft);
                    break;
                case BinarySaveDataType.gunddata_second_draft:
                    readData2(r);
                    fixupSaveData(BinarySaveDataType.gunddata_second_draft);
                    break;
                case BinarySaveDataType.gunddata_third_draft:
                    readData3(r);
                    fixupSaveData(BinarySaveDataType.gunddata_third_draft);
                    break;
            }

            //PreGenUpdate
            float energyn = energy / storage;
            // energy / storage is captured before zeroOutStats so the fill level survives
            // regeneration as a fraction. For example, 15 of 30 gives 0.5, and a regenerated
            // storage of 40 restarts the gun with 20.
            zeroOutStats();

            // Only the third layout sets SpecialTag; the first two leave it empty, so they always
            // regenerate through generateNewWeapon.
            if(SpecialTag != "")
            {
                generateSpecialWeapon(Quality, SpecialTag);
            }
            else
            {
                generateNewWeapon(Quality, GenerationFlags);
            }
            
            energy = Math.Min(storage * energyn, storage);
            // setIcon must run before makeTip because it sets moveSpeedMultiplier, which the
            // tooltip's movement penalty reads.
            setIcon();
            makeTip();
        }
        /// <summary>
        /// Gives first and second layout guns the seeds those layouts never stored, drawn from the
        /// shared RANDOM. Their regenerated stats therefore differ on each load until writeData
        /// stores the seeds.
        /// </summary>
        void fixupSaveData(BinarySaveDataType saveDataType)
        {
            switch(saveDataType)
            {
                case BinarySaveDataType.gunddata_first_draft:

                    SeedType = RANDOM.Next();
                    SeedStats = RANDOM.Next();

                    // Quality comes from a fresh Random seeded with SeedStats, so it lies in [0,
                    // 25) and follows from the seed; a quality read from the second layout is
                    // replaced here. With no force flag set, anything under 10 later becomes a
                    // quality 10 pistol in generateNewWeapon, so 6.3 gives hand_gun at 10.
                    Quality = (float)(new Random(SeedStats).NextDouble() * 25);

                    break;
                case BinarySaveDataType.gunddata_second_draft:

                    SeedType = RANDOM.Next();
                    SeedStats = RANDOM.Next();

                    Quality = (float)(new Random(SeedStats).NextDouble() * 25);

                    break;
            }
            
        }
        /// <summary>
        /// Reads the first layout, which has no quality, seeds, penetration, range or animation
        /// index. Only three color bytes are stored, so alpha is forced to 255.
        /// </summary>
        void readData1(BinaryReader r)
        {
            category = (CrewGunType)r.ReadInt32();

            //Bulletdata

            refineValue = r.ReadUInt32();

            velocity = r.ReadSingle();
            duration = r.ReadSingle();
            radius = r.ReadSingle();

            //Weapon Properties
            cost = r.ReadSingle();
            storage = r.ReadSingle();
            recharge = r.ReadSingle();
            fireRate = r.ReadSingle();

            //Angle
            minAngle = r.ReadSingle();
            maxAngle = r.ReadSingle();
            anglePerShot = r.ReadSingle();
            anglePerSecond = r.ReadSingle();
            currentAngle = r.ReadSingle();

            shotTimer = r.ReadSingle();
            energy = r.ReadSingle();
            damage = r.ReadInt32();

            shotSound = r.ReadInt32();
            hitSound = r.ReadInt32();
            pellets = r.ReadInt32();


            color = new Color();
            color.R = r.ReadByte();
            color.G = r.ReadByte();
            color.B = r.ReadByte();
            color.A = 255;

            reloadTime = r.ReadSingle();

            reloadTimer = r.ReadSingle();

            reqReload = r.ReadBoolean();
        }

        /// <summary>
        /// Second layout: the first layout plus Quality right after category, with penetration,
        /// range and fireAnimationIndex at the end.
        /// </summary>
        void readData2(BinaryReader r)
        {

            category = (CrewGunType)r.ReadInt32();

            Quality = r.ReadSingle();

            refineValue = r.ReadUInt32();

            velocity = r.ReadSingle();
            duration = r.ReadSingle();
            radius = r.ReadSingle();

            //Weapon Properties
            cost = r.ReadSingle();
            storage = r.ReadSingle();
            recharge = r.ReadSingle();
            fireRate = r.ReadSingle();

            //Angle
            minAngle = r.ReadSingle();
            maxAngle = r.ReadSingle();
            anglePerShot = r.ReadSingle();
            anglePerSecond = r.ReadSingle();
            currentAngle = r.ReadSingle();

            shotTimer = r.ReadSingle();
            energy = r.ReadSingle();
            damage = r.ReadInt32();

            shotSound = r.ReadInt32();
            hitSound = r.ReadInt32();
            pellets = r.ReadInt32();


            color = new Color();
            color.R = r.ReadByte();
            color.G = r.ReadByte();
            color.B = r.ReadByte();
            color.A = 255;

            reloadTime = r.ReadSingle();

            reloadTimer = r.ReadSingle();

            reqReload = r.ReadBoolean();

            penetration = r.ReadInt32();

            range = r.ReadSingle();

            fireAnimationIndex = r.ReadInt32();
        }
        /// <summary>
        /// Third layout, which matches writeData field for field: SpecialTag, flags and both seeds
        /// follow category, and energy and storage come ahead of refineValue.
        /// </summary>
        void readData3(BinaryReader r)
        {

            category = (CrewGunType)r.ReadInt32();

            // ReadString expects the length-prefixed form that BinaryWriter.Write(string) produces
            // in writeData.
            SpecialTag = r.ReadString();
            GenerationFlags = (GunSpawnFlags)(r.ReadUInt32());

            SeedType = r.ReadInt32();
            SeedStats = r.ReadInt32();
            
            Quality = r.ReadSingle();

            energy = r.ReadSingle();
            storage = r.ReadSingle();
            refineValue = r.ReadUInt32();

            velocity = r.ReadSingle();
            duration = r.ReadSingle();
            radius = r.ReadSingle();

            //Weapon Properties
            cost = r.ReadSingle();
            recharge = r.ReadSingle();
            fireRate = r.ReadSingle();

            //Angle
            minAngle = r.ReadSingle();
            maxAngle = r.ReadSingle();
            anglePerShot = r.ReadSingle();
            anglePerSecond = r.ReadSingle();
            currentAngle = r.ReadSingle();

            shotTimer = r.ReadSingle();
            
            damage = r.ReadInt32();

            shotSound = r.ReadInt32();
            hitSound = r.ReadInt32();
            pellets = r.ReadInt32();


            color = new Color();
            color.R = r.ReadByte();
            color.G = r.ReadByte();
            color.B = r.ReadByte();
            color.A = 255;

            reloadTime = r.ReadSingle();

            reloadTimer = r.ReadSingle();

            reqReload = r.ReadBoolean();

            penetration = r.ReadInt32();

            range = r.ReadSingle();

            fireAnimationIndex = r.ReadInt32();
        }
        /// <summary>
        /// Writes a type tag and then the fields in exactly the order readData3 reads them, so
        /// adding or reordering a field means changing both methods. Color is written as three
        /// bytes, and alpha is restored to 255 on load.
        /// </summary>
        public void writeData(BinaryWriter w)
        {
            // The loading constructor switches on this tag, and it must equal the
            // BinarySaveDataType case that calls readData3 for a saved gun to load through that
            // reader.
            w.Write((UInt32)71);

            w.Write((Int32)category);

            w.Write(SpecialTag);
            w.Write((UInt32)GenerationFlags);

            w.Write(SeedType);
            w.Write(SeedStats);

            w.Write(Quality);

            w.Write(energy);
            w.Write(storage);
            w.Write(refineValue);

            w.Write(velocity);
            w.Write(duration);
            w.Write(radius);

            //Weapon Properties
            w.Write(cost);
            w.Write(recharge);
            w.Write(fireRate);

            //Angle
            w.Write(minAngle);
            w.Write(maxAngle);
            w.Write(anglePerShot);
            w.Write(anglePerSecond);
            w.Write(currentAngle);

            w.Write(shotTimer);
            w.Write(damage);

            w.Write(shotSound);
            w.Write(hitSound);
            w.Write(pellets);

            w.Write(color.R);
            w.Write(color.G);
            w.Write(color.B);

            w.Write(reloadTime);

            w.Write(reloadTimer);

            w.Write(reqReload);

            w.Write(penetration);

            w.Write(range);

            w.Write(fireAnimationIndex);
        }

        /// <summary>
        /// Carries Obsolete with error set to true, so any call to it fails to compile. It rolls
        /// stats from the shared RANDOM and leaves SeedType and SeedStats unset.
        /// </summary>
        [Obsolete("For generating weapons use different constructor", true)]
        public Gun(float quality)
        {
            
            this.Quality = quality;
            penetration = 1;
            flashLength = 10.0f;
            flashWidth = 10.0f;
            type = InventoryItemType.gun;

            skillID = (uint)8;

            if (CONFIG.rendering)
            {
                bulletArt = SCREEN_MANAGER.GameArt[27];
                
                artOrigin = new Vector2(19.5f, 20.0f);
            }

            // Quality here is on a small scale: 1 gives 20, 2 gives 220, and the Max keeps
            // anything below 1 at 20.
            refineValue = (uint)Math.Max(20.0f, 20.0f + 200 * (quality - 1.0f));
            
            // Above 1.5 the assault roll runs, and it can itself turn into a shotgun, rifle, mini
            // gun, repeater or SMG.
            if(quality > 1.5)
            {
                makeRandomAssault(quality);
            }
            else
            {
                makeRandomPistol(quality);
            }

            energy = storage;
            setIcon();
            makeTip();
        }
        /// <summary>
        /// Also a compile error to call. customBuild 1 builds the fixed makeSquishe gun with its
        /// own tooltip text; any other value generates no stats and sets energy to the default
        /// storage.
        /// </summary>
        [Obsolete("For generating weapons use different constructor", true)]
        public Gun(float quality, int customBuild)
        {
            this.Quality = quality;
            penetration = 1;
            flashLength = 10.0f;
            flashWidth = 10.0f;
            type = InventoryItemType.gun;

            skillID = (uint)8;

            refineValue = (uint)Math.Max(20.0f, 20.0f + 200 * (quality - 1.0f));

            if(customBuild == 1)
            {
                makeSquishe(quality);
                setIcon();
                makeTip();
                // These replace the name and description that makeTip just set.
                toolTip.tip = "Squishe";
                toolTip.description = "This is my Squishe. There are none like it, and this one is mine. Go away, I hate you.";
            }

            energy = storage;
        }

        /// <summary>
        /// SeedType comes from an unseeded Random, which .NET seeds from the system's random
        /// source, and SeedStats is drawn after 0 to 9 extra draws taken from the shared RANDOM,
        /// so the two seeds differ between guns built in the same tick.
        /// </summary>
        public Gun(float quality, GunSpawnFlags flags = GunSpawnFlags.none)
        {
            Random tempRandInst = new Random();
            SeedType = tempRandInst.Next();

            int someRandCalls = RANDOM.Next(10);

            for (int i = 0; i < someRandCalls; i++)
            {
                tempRandInst.Next();
            }

            SeedStats = tempRandInst.Next();

            
            // Stored before generation because generateNewWeapon ORs fallback force_ flags into
            // GenerationFlags, which writeData then saves.
            GenerationFlags = flags;
            generateNewWeapon(quality, flags);
        }
        /// <summary>
        /// SeedType depends on customSeed alone, so the category roll repeats for the same seed,
        /// quality and flags. SeedStats does not: it follows 0 to 9 skipped draws chosen by the
        /// shared RANDOM, so one customSeed can give any of ten stat draws.
        /// </summary>
        public Gun(float quality, int customSeed, GunSpawnFlags flags = GunSpawnFlags.none)
        {
            Random tempRandInst = new Random(customSeed);
            SeedType = tempRandInst.Next();

            int someRandCalls = RANDOM.Next(10);

            for (int i = 0; i < someRandCalls; i++)
            {
                tempRandInst.Next();
            }

            SeedStats = tempRandInst.Next();


            GenerationFlags = flags;
            generateNewWeapon(quality, flags);

        }
        /// <summary>
        /// SeedStats keeps its default 0 here, so the hand gun stats are drawn from Random(0).
        /// </summary>
        public Gun(float quality, string special)
        {
            generateSpecialWeapon(quality, special);
        }

        

        /// <summary>
        /// Used by the special constructor and when tagged guns are loaded. After the common setup
        /// it clamps Quality and prices the gun. Stats come from generateHandGun at a fixed quality
        /// of 10 with no flags, whatever the tag or Quality. category is not assigned here, so
        /// setIcon and makeTip use whatever category already holds.
        /// </summary>
        void generateSpecialWeapon(float quality, string special)
        {
            zeroOutStats();
            penetration = 1;
            flashLength = 10.0f;
            flashWidth = 10.0f;
            type = InventoryItemType.gun;

            skillID = (uint)8;

            if (CONFIG.rendering)
            {
                bulletArt = SCREEN_MANAGER.GameArt[27];

                artOrigin = new Vector2(19.5f, 20.0f);
            }

            if(quality < 0)
            {
                quality = 0f;
            }

            // Quality ends up in [10, 39.9]. It does not reach generateHandGun on this path, but
            // it sets refineValue and the above-20 visuals.
            Quality = MathHelper.Clamp(quality, 10f, 39.9f);

            

            SpecialTag = special;

            // Price is 100 + 100 * Quality^1.2. Quality 10 gives 100 + 1584.9, stored as 1684, and
            // 20 gives about 3741. Since Quality is at least 10 here, the result always exceeds
            // the floor of 100.
            refineValue = (uint)Math.Max(100.0d, 100.0d + 100.0d * Math.Pow(Quality, 1.2f));
            
            generateHandGun(10f, 0);


            this.energy = this.storage;
            this.setIcon();
            this.makeTip();
        }

        /// <summary>
        /// Picks a category and fills the stats deterministically from SeedType, SeedStats, quality
        /// and flags. Any fallback is recorded in GenerationFlags, so the loading constructor,
        /// which calls this again with the stored Quality and flags, lands on the same category.
        /// </summary>
        void generateNewWeapon(float quality, GunSpawnFlags flags)
        {
            zeroOutStats();
            // Only the category roll uses this SeedType stream; each generator draws stats from
            // its own SeedStats stream.
            Random tempRandInst = new Random(this.SeedType);

            penetration = 1;
            flashLength = 10.0f;
            flashWidth = 10.0f;
            type = InventoryItemType.gun;

            skillID = (uint)8;

            if (CONFIG.rendering)
            {
                bulletArt = SCREEN_MANAGER.GameArt[27];

                artOrigin = new Vector2(19.5f, 20.0f);
            }

            

            // A negative request forces a pistol, both for this call and in the saved flags.
            if(quality < 0)
            {
                quality = 0;
                flags = GunSpawnFlags.force_pistol;
                GenerationFlags |= GunSpawnFlags.force_pistol;
            }

            // Quality is clamped to [10, 39.9], but the local quality keeps the unclamped request
            // for the under-10 test below.
            Quality = MathHelper.Clamp(quality, 10.0f, 39.9f);

            // no_oneshot replaces heavy_rifle and railgun outcomes of the roll with assault_rifle
            // or smg; mini guns are unaffected.
            bool noautoshotgun = flags.HasFlag(GunSpawnFlags.no_oneshot);
            
            refineValue = (uint)Math.Max(100.0d, 100.0d + 100.0d * Math.Pow(Quality, 1.2f));

            bool specialChosen = false;

            // Force flags are checked in this order and the first one present wins. A gun whose
            // saved flags hold both force_assault_rifle and force_special therefore regenerates as
            // an assault rifle.
            if(flags.HasFlag(GunSpawnFlags.force_pistol))
            {

                this.category = CrewGunType.hand_gun;
                specialChosen = true;
            }
            else if(flags.HasFlag(GunSpawnFlags.force_assault_rifle))
            {
                this.category = CrewGunType.assault_rifle;
                specialChosen = true;
            }
            else if(flags.HasFlag(GunSpawnFlags.force_smg))
            {
                this.category = CrewGunType.smg;
                specialChosen = true;
            }
            else if(flags.HasFlag(GunSpawnFlags.force_auto_shotgun))
            {
                this.category = CrewGunType.auto_shotgun;
                specialChosen = true;
            }
            else if(flags.HasFlag(GunSpawnFlags.force_shotgun))
            {
                this.category = CrewGunType.shotgun;
                specialChosen = true;
            }
            else if(flags.HasFlag(GunSpawnFlags.force_special))
            {
                this.category = CrewGunType.mini_gun;

                // force_special gives a mini gun below Quality 20 and a railgun from 20 up;
                // no_oneshot is not consulted on this path.
                if(Quality >= 20)
                {
                    this.category = CrewGunType.railgun;
                }

                specialChosen = true;
            }

            

            if (!specialChosen)
            {


                // Tests the unclamped request, so 6.3 lands here even though Quality was already
                // raised to 10, and the pistol is recorded in the flags.
                if(quality < 10)
                {
                    Quality = 10;
                    this.category = CrewGunType.hand_gun;
                    GenerationFlags |= GunSpawnFlags.force_pistol;
                }
                else if(Quality < 20)
                {
                    // Quality 10 to under 20 uses one roll of 0 to 99. At Quality 18 the odds are:
                    // mini gun 10%, heavy rifle 10%, assault rifle 15%, SMG 15%, shotgun 30%,
                    // pistol 20%. At lower quality, low rolls fall through, so at Quality 12 a
                    // roll of 7 gives a repeater rifle.
                    int randCost = tempRandInst.Next(100);
                    if ( randCost < 10 && Quality > 17)
                    {
                        this.category = CrewGunType.mini_gun;
                    }
                    else if (randCost < 20 && Quality > 15)
                    {
                        this.category = CrewGunType.heavy_rifle;
                        if (noautoshotgun)
                        {
                            this.category = CrewGunType.assault_rifle;
                        }
                    }
                    else if (randCost < 35)
                    {
                        this.category = CrewGunType.repeater_rifle;

                        if (Quality > 13)
                        {
                            this.category = CrewGunType.assault_rifle;
                        }
                    }
                    else if (randCost < 50)
                    {
                        this.category = CrewGunType.smg;
                    }
                    else if (randCost < 80)
                    {
                        this.category = CrewGunType.shotgun;
                    }
                    else
                    {
                        this.category = CrewGunType.hand_gun;
                    }
                    
                }
                else if(Quality < 30)
                {
                    // For Quality 20 to under 30, a railgun needs a roll under 5 and Quality above
                    // 26. Otherwise rolls under 15 give a heavy rifle, so at Quality 25 the odds
                    // are: heavy rifle 15%, assault rifle 15%, shotgun 30%, SMG 25%, pistol 15%.
                    int randCost = tempRandInst.Next(100);
                    if(randCost < 5 && Quality > 26)
                    {
                        this.category = CrewGunType.railgun;
                        if (noautoshotgun)
                        {
                            this.category = CrewGunType.assault_rifle;
                        }
                    }
                    else if (randCost < 15)
                    {
                        this.category = CrewGunType.heavy_rifle;
                        if (noautoshotgun)
                        {
                            this.category = CrewGunType.smg;
                        }
                    }
                    else if(randCost < 30)
                    {
                        this.category = CrewGunType.assault_rifle;
                    }
                    else if (randCost < 60)
                    {
                        this.category = CrewGunType.shotgun;
                    }
                    else if (randCost < 85)
                    {
                        this.category = CrewGunType.smg;
                    }
                    else
                    {
                        this.category = CrewGunType.hand_gun;
                    }
                    
                }
                else
                {
                    // Quality 30 and above is pinned to 29 with a railgun. force_special is
                    // recorded, so a regeneration at Quality 29 takes that branch and again gets a
                    // railgun, or an assault rifle when force_assault_rifle was also added.
                    Quality = 29;
                    this.category = CrewGunType.railgun;
                    GenerationFlags |= GunSpawnFlags.force_special;
                    if (noautoshotgun)
                    {
                        this.category = CrewGunType.assault_rifle;
                        GenerationFlags |= GunSpawnFlags.force_assault_rifle;
                    }
                }
            }







                // Every generator receives the clamped Quality, at least 10, which keeps their 1 /
                // quality spread terms finite.
                switch (this.category)
                {
                    case CrewGunType.heavy_rifle:
                        generateHeavyRifle(this.Quality, flags);
                        break;
                    case CrewGunType.repeater_rifle:
                        generateRepeaterRifle(this.Quality, flags);
                        break;
                    case CrewGunType.shotgun:
                        generateShotgun(this.Quality, flags);
                        break;
                    case CrewGunType.auto_shotgun:
                        generateAutoShotgun(this.Quality, flags);
                        break;
                    case CrewGunType.assault_rifle:
                        generateAssualtRifle(this.Quality, flags);
                        break;
                    case CrewGunType.smg:
                        generateSMG(this.Quality, flags);
                        break;
                    case CrewGunType.mini_gun:
                        generateMinigun(this.Quality, flags);
                        break;
                    case CrewGunType.railgun:
                        generateRailgun(this.Quality, flags);
                        break;
                    case CrewGunType.hand_gun:
                        generateHandGun(this.Quality, flags);
                        break;
                    default:
                    generateHandGun(this.Quality, flags);

                    break;
                }

            
            

            
            // A freshly generated gun starts full; the loading constructor then replaces this with
            // the saved fraction.
            energy = storage;
            setIcon();
            makeTip();
        }

        /// <summary>
        /// Repeater rifle: a full assault rifle roll, after which storage, reload and fire interval
        /// are replaced with draws from a separate Random(SeedStats) stream advanced past its first
        /// 10 values.
        /// </summary>
        void generateRepeaterRifle(float quality, GunSpawnFlags flags)
        {
            Random tempRandInst = new Random(this.SeedStats);

            
            int someRandCalls = 10;

            for (int i = 0; i < someRandCalls; i++)
            {
                tempRandInst.Next();
            }

            if (quality < 0)
                quality = 0;

            generateAssualtRifle(quality, flags);
            // Holds 4 to 6 rounds because the cast term 3 * quality / 40 * r stays below 3. At
            // quality 20 it is below 1.5, adding 0 or 1.
            storage = 4 + (int)(3 * quality / 40 * tempRandInst.NextDouble());
            // At quality 20 with a draw of 0.5, reload is 2 - 0.375 = 1.625 s and the fire
            // interval is 1 - 0.25 = 0.75 s; 0.2 is the floor for both.
            reloadTime = Math.Max(0.2f, 2 - 1.5f * quality / 40 * (float)tempRandInst.NextDouble());
            fireRate = Math.Max(0.2f, 1 - 0.5f * quality / 40);

        }

        /// <summary>
        /// Heavy rifle: penetration 20, sniper round damage, fixed range 3000 and a maxAngle of
        /// 0.18; it sells for 1.5 times the base price.
        /// </summary>
        void generateHeavyRifle(float quality, GunSpawnFlags flags)
        {
            Random tempRandInst = new Random(this.SeedStats);


            if (quality < 0)
                quality = 0;

            recharge = 100;
            reqReload = true;

            pellets = 1;
            shotSound = 70;
            range = 3000;

            penetration = 20;
            duration = 1.5f;
            // Quality 20 gives 6.3 - 2 * 0.5 = 5.3 s, and quality 39.9 about 4.3 s.
            reloadTime = 6.3f - 2 * (Math.Max(quality / 40, 0.2f));
            cost = (float)1;
            // Quality 20 with a draw of 0.5 gives 5 + 1 + 1.5 = 7.5, which makeTip shows as 7
            // shots.
            storage = 5 + quality * 0.05f + 0.15f * quality * (float)tempRandInst.NextDouble();
            velocity = (float)(2000 + 1000 * tempRandInst.NextDouble()) + 600 * (quality / 10);


            damage = generateSniperRoundDamage(quality, tempRandInst);
            fireRate = 2 - 0.5f * (quality / 40);

            minAngle = 0;
            maxAngle = 0.18f;
            anglePerShot = 0.04f + (float)(0.12 / quality + 0.12 * tempRandInst.NextDouble());
            anglePerSecond = 0.001f + (float)(0.001 * quality + 0.001 * tempRandInst.NextDouble());

            color = new Color(255, 213, 138);

            if(quality > 20f)
            {
                color = new Color(120, 212, 255);
            }
            // Scales the base price that generateNewWeapon set before calling this generator.
            refineValue = (uint)(((float)refineValue) * 1.5f);

        }

        /// <summary>
        /// Shotgun: several pellets per shot, each dealing shotgun pellet damage, with a short
        /// range that grows 8 per quality point.
        /// </summary>
        void generateShotgun(float quality, GunSpawnFlags flags)
        {
            Random tempRandInst = new Random(this.SeedStats);

            if (quality < 0)
                quality = 0;

            recharge = 100;
            reqReload = true;

            pellets = 1;
            moveSpeedMultiplier = 0.8f;
            shotSound = 70;
            range = 300 + quality * 8;

            penetration = 1;
            duration = 1.5f;
            reloadTime = 5.7f - (Math.Max(quality / 20, 0.2f));
            cost = (float)1;
            // Quality 20 gives 5 + 2 plus up to 1, so 7 to 8 energy, shown as 7 shots.
            storage = (float)(5 + 4 * quality / 40 + 2 * quality / 40 * tempRandInst.NextDouble());
            velocity = 3000;
            // The extra pellet roll contributes only once (int)(3 * quality / 40) reaches 2, from
            // quality 26.67 up; below that, Next returns 0. Quality 20 gives (int)6.25 = 6
            // pellets, and 39.9 gives 7 or 8.
            pellets = (int)(5 + 2.5 * quality / 40 + tempRandInst.Next((int)(3 * quality / 40)));

            damage = generateShotgunPelletDamage(quality, tempRandInst);
            // Quality 20 gives 0.9 s between shots.
            fireRate = 1.1f - 0.1f * (quality / 10);

            minAngle = 0.03f;
            maxAngle = 0.08f;
            anglePerShot = 0.08f + (float)(0.12 / quality + 0.06 * tempRandInst.NextDouble());
            anglePerSecond = 0.001f + (float)(0.015 * quality / 40 + 0.003 * tempRandInst.NextDouble());

            color = new Color(255, 213, 138);

            if (quality > 20f)
            {
                color = new Color(120, 212, 255);
            }
        }

        /// <summary>
        /// Auto shotgun: a full shotgun roll, then 5 * quality / 40 more storage (2.5 at quality
        /// 20), a reload 1.5 times longer and half the interval between shots.
        /// </summary>
        void generateAutoShotgun(float quality, GunSpawnFlags flags)
        {
            Random tempRandInst = new Random(this.SeedStats);


            int someRandCalls = 6;

            for (int i = 0; i < someRandCalls; i++)
            {
                tempRandInst.Next();
            }

            if (quality < 0)
                quality = 0;

            generateShotgun(quality, flags);
            storage += (5 * quality / 40);
            reloadTime *= 1.5f;
            fireRate /= 2;
        }


        /// <summary>
        /// Assault rifle, also the base of the repeater rifle: penetration 2, rifle round damage
        /// and about 23 to 72 energy at cost 1.
        /// </summary>
        void generateAssualtRifle(float quality, GunSpawnFlags flags)
        {
            Random tempRandInst = new Random(this.SeedStats);


            if (quality < 0)
                quality = 0;

            recharge = 100;
            reqReload = true;

            pellets = 1;
            shotSound = 70;
            range = 600 + quality * 10;


            penetration = 2;
            duration = 1.5f;
            // 3.8 - quality / 40, so 3.55 s at quality 10 and 3.3 s at 20.
            reloadTime = 3.8f - (Math.Max(quality / 40, 0.2f));
            cost = (float)1;
            storage = 20 + quality * 0.3f + quality * (float)tempRandInst.NextDouble();
            // Bullet speed shared by most generators: 2000 to 3000 plus 60 per quality point, so
            // quality 20 with a draw of 0.5 gives 3700.
            velocity = (float)(2000 + 1000 * tempRandInst.NextDouble()) + 600 * (quality / 10);


            damage = generateRifleRoundDamage(quality, tempRandInst);

            // Rounds per minute: quality 20 with a draw of 0.5 gives 100 + 100 + 25 = 225, so
            // fireRate is 60 / 225, about 0.27 s.
            float rpm = 100 + 200 * quality / 40 + 100 * (float)tempRandInst.NextDouble() * quality / 40;

            fireRate = 60 / rpm;

            // Resting spread shrinks with quality: quality 20 with a draw of 0.5 gives 0.0002 +
            // 0.0005 = 0.0007 rad, and the Max floors it at 0.
            minAngle = Math.Max(0.000f, (float)(0.004 / quality + 0.02 * tempRandInst.NextDouble() / quality));
            maxAngle =  Math.Max(0f,0.06f - 0.01f * quality / 40 - (float)tempRandInst.NextDouble() * 0.01f * quality / 40);
            anglePerShot = 0.04f + (float)(0.12 / quality + 0.12 * tempRandInst.NextDouble());
            anglePerSecond = 0.001f + (float)(0.002 * quality + 0.005 * tempRandInst.NextDouble());

            color = new Color(255, 213, 138);

            if (quality > 20f)
            {
                color = new Color(120, 212, 255);
            }
        }


        /// <summary>
        /// SMG: pistol damage scaled by 0.8, faster fire than the assault rifle, and a wider cone
        /// whose maxAngle includes minAngle.
        /// </summary>
        void generateSMG(float quality, GunSpawnFlags flags)
        {

            Random tempRandInst = new Random(this.SeedStats);


            if (quality < 0)
                quality = 0;

            recharge = 100;
            reqReload = true;

            pellets = 1;
            shotSound = 70;
            range = 500 + quality * 4;

            penetration = 1;
            duration = 1.5f;
            
            // Quality 20 with a draw of 0.5 gives 2.6 - 0.5 - 0.1 = 2.0 s.
            reloadTime = 2.6f - (MathHelper.Clamp(quality / 40, 0, 1.0f)) - 0.4f * (float)tempRandInst.NextDouble() * quality / 40;
            cost = (float)1;
            storage = 20 + quality * 0.3f + 0.5f * quality * (float)tempRandInst.NextDouble();
            velocity = (float)(2000 + 1000 * tempRandInst.NextDouble()) + 600 * (quality / 10);


            // The int cast truncates after scaling, so 52 pistol damage becomes 41.
            damage = (int)(generatePistolRoundDamage(quality, tempRandInst) * 0.8f);
            
                // Quality 20 with a draw of 0.5 gives 200 + 100 + 75 = 375 rpm, a 0.16 s interval.
                float rpm = 200 + 200 * quality / 40 + 300 * (float)tempRandInst.NextDouble() * quality / 40;

                fireRate = 60 / rpm;

            minAngle = (float)(0.01f + (0.004 / (quality * quality) + 0.02 * tempRandInst.NextDouble() / quality));
            maxAngle = (float)(0.15f + minAngle + 0.1f / quality + 0.06 * tempRandInst.NextDouble());
            anglePerShot = (float)(0.02f +(0.12 / quality + 0.06 * tempRandInst.NextDouble()));
            anglePerSecond = (float)(0.03f + (0.1 * quality / 40 + 0.02 * tempRandInst.NextDouble()));

            color = new Color(255, 213, 138);

            if (quality > 20f)
            {
                color = new Color(120, 212, 255);
            }
        }

        /// <summary>
        /// Mini gun: fixed range 4500, a pool of 150 plus up to 2 * quality, rifle damage times 0.8
        /// and a long reload; it sells at double the base price.
        /// </summary>
        void generateMinigun(float quality, GunSpawnFlags flags)
        {

            Random tempRandInst = new Random(this.SeedStats);


            if(quality < 0)
            {
                quality = 0f;
            }

            recharge = 100;
            reqReload = true;

            pellets = 1;
            shotSound = 70;
            range = 4500f;

            penetration = 2;
            duration = 1.5f;
            // 10.6 - quality / 20 gives 9.6 s at quality 20.
            reloadTime = Math.Max(1f, 10.6f - quality / 20);
            cost = (float)1;
            storage = 150 + (int)(tempRandInst.NextDouble() * 2 * quality);
            velocity = (float)(2000 + 1000 * tempRandInst.NextDouble()) + 600 * (quality / 10);


            damage = (int)(generateRifleRoundDamage(quality, tempRandInst) * 0.8f);

            

            // Quality 20 with a draw of 0.5 gives 600 + 150 + 75 = 825 rpm, about 0.073 s per
            // shot.
            float rpm = 600 + 300 * (quality / 40) + 300 * (float)tempRandInst.NextDouble() * (quality / 40);

            fireRate = 60 / rpm;

            minAngle = (float)(0.02f + (0.2 / (quality * quality) + 0.02 * tempRandInst.NextDouble() / quality));
            maxAngle = (float)(0.18f + 0.15f / quality + 0.1 * tempRandInst.NextDouble());
            anglePerShot = (float)(0.03f + (0.12 / quality + 0.06 * tempRandInst.NextDouble()));
            anglePerSecond = 0.002f + (float)(0.004 * quality + 0.01 * tempRandInst.NextDouble());

            color = new Color(255, 213, 138);

            if (quality > 20f)
            {
                color = new Color(120, 212, 255);
            }

            refineValue *= 2;
        }


        /// <summary>
        /// Railgun: no reload, so energy recharges continuously, with cost 100 against storage 100
        /// + 5 * quality. Quality 20 gives 200 storage, 2 shots and 20 energy per second, shown as
        /// a 10 s recharge. Damage is twice the sniper round, and the price triples.
        /// </summary>
        void generateRailgun(float quality, GunSpawnFlags flags)
        {

            Random tempRandInst = new Random(this.SeedStats);

            if (quality < 0)
                quality = 0;

            
            reqReload = false;

            // With reqReload false, update uses reloadTime only for the free refill, so this value
            // means over 1000 s without bodyPointing.
            reloadTime = 1000;

            pellets = 1;
            moveSpeedMultiplier = 1.0f;
            shotSound = 70;
            range = 4500f;

            penetration = 15;
            duration = 1.5f;


            velocity = 5000;

            damage = generateSniperRoundDamage(quality, tempRandInst) * 2;
            fireRate = 0.5f;
            storage = 100f + quality * 5.0f;
            cost = 100;
            recharge = 10 + quality * 0.5f;

            minAngle = 0;
            maxAngle = 1;
            anglePerShot = maxAngle;
            anglePerSecond = 0.06f + (float)(0.001 * quality + 0.06 * tempRandInst.NextDouble());

            color = new Color(120, 240, 255);

            refineValue *= 3;
        }


        /// <summary>
        /// Pistol, also used for every special weapon: a fixed 1.6 s reload, 7 to 14 rounds and
        /// pistol round damage.
        /// </summary>
        void generateHandGun(float quality, GunSpawnFlags flags)
        {

            Random tempRandInst = new Random(this.SeedStats);


            if (quality < 0)
                quality = 0;

            recharge = 100;
            reqReload = true;

            reloadTime = 1.6f;
            pellets = 1;
            shotSound = 70;
            range = 500 + quality * 4;

            penetration = 1;
            duration = 1.5f;
            
            cost = (float)1;
            // Next(8) returns 0 to 7, so storage is 7 to 14.
            storage = 7 + tempRandInst.Next(8);
            velocity = (float)(2000 + 1000 * tempRandInst.NextDouble()) + 600 * (quality / 10);


            damage = generatePistolRoundDamage(quality, tempRandInst);
            // Quality 20 with a draw of 0.5 gives 1 - 0.25 - 0.1 = 0.65 s between shots.
            fireRate = (float)(1 - 0.5 * (quality / 40) - tempRandInst.NextDouble() * 0.2f);

            // Quality 10 with a draw of 0.5 gives 0.1 - 0.005 - 0.01 = 0.085 rad; maxAngle then
            // starts from 0.1 + 2 * minAngle.
            minAngle = (float)(0.1f - 0.05f / quality - 0.02 * tempRandInst.NextDouble());
            maxAngle = (float)(0.1f + minAngle * 2 + 0.12f / quality + 0.1 * tempRandInst.NextDouble());
            anglePerShot = (float)(0.12f - 0.05f * tempRandInst.NextDouble() * quality / 40);
            anglePerSecond = (float)(0.06f + (0.1 * quality / 40 + 0.02 * tempRandInst.NextDouble()));

            color = new Color(255, 213, 138);

            if (quality > 20f)
            {
                color = new Color(120, 212, 255);
            }

        }

        /// <summary>
        /// The damage helpers draw from the caller's stream only at quality 10 and above, so the
        /// draw count and every later seeded stat depend on that threshold. Pistol rounds deal 45 +
        /// 0.25q plus up to 0.25q, so quality 20 with a draw of 0.5 gives (int)52.5 = 52.
        /// </summary>
        int generatePistolRoundDamage(float quality, Random randInstance)
        {
            if (quality >= 10)
                return (int)(45 + 0.25 * quality + 0.25 * randInstance.NextDouble() * quality);
            return 45;
        }

        /// <summary>
        /// Shotgun pellets: quality 20 with a draw of 0.5 gives 30 + 5 + 2.5 = 37; below 10 the
        /// result is a flat 30.
        /// </summary>
        int generateShotgunPelletDamage(float quality, Random randInstance)
        {
            if(quality >= 10)
                return (int)(30 + 0.25 * quality + 0.25 * randInstance.NextDouble() * quality);
            return 30;
        }

        /// <summary>
        /// Rifle rounds: quality 20 with a draw of 0.5 gives 50 + 10 + 5 = 65; below 10 the result
        /// is a flat 50.
        /// </summary>
        int generateRifleRoundDamage(float quality, Random randInstance)
        {
            if (quality >= 10)
                return (int)(50+ 0.5 * quality + 0.5 * randInstance.NextDouble() * quality);
            return 50;
        }

        /// <summary>
        /// Sniper rounds: quality 20 with a draw of 0.5 gives 180 + 66 + 15 = 261; below 10 the
        /// result is a flat 210.
        /// </summary>
        int generateSniperRoundDamage(float quality, Random randInstance)
        {
            if (quality >= 10)
                return (int)(180+ 3.3 * quality + 1.5 * randInstance.NextDouble() * quality);
            return 210;
        }

        /// <summary>
        /// Rolls a pistol from the shared RANDOM on the small quality scale of the Gun(float)
        /// constructor. One global multiplier trades damage against fire interval and price per
        /// shot.
        /// </summary>
        void makeRandomPistol(float quality)
        {

            reqReload = true;

            reloadTime = 1.2f;
            int baseDamage = 50 + (int)(10 * quality);
            int damageRange = 8 + (int)(1 * quality);

            // Damage spreads in steps of 2 around the base: quality 1 gives base 60 and range 9,
            // so 51 + 2 * (0 to 8), that is 51 to 67.
            this.damage = baseDamage - damageRange + 2 * RANDOM.Next(damageRange);
            this.cost = 100 - quality;
            // 50 / (50 - quality) is float division because quality is a float; at quality 1 it is
            // about 1.02, so recharge is 20 to about 28.
            this.recharge = 20 + (float)RANDOM.NextDouble() * (8f * (50 / (50 - quality)));
            // Quality 1 with a draw of 0.5 gives 1.3. Damage is divided by it with the divisor
            // capped at 3, while cost and fire interval use it uncapped: cost 99 / 1.3 = 76.2 and
            // fireRate 1 / 1.3 = 0.77 s.
            float globalCostMult = 0.3f + (float)RANDOM.NextDouble() + quality / 2;

            float globalDamageMult = globalCostMult;

            if (globalDamageMult > 3)
            {
                globalDamageMult = 3;
            }

            this.damage = (int)(this.damage / globalDamageMult);
            cost = cost / globalCostMult;
            this.fireRate = 1 / globalCostMult;
            // Divided by cost, this is 5 + Next(7) + quality shots, so 6 to 12 at quality 1.
            this.storage = cost * 5 + cost * RANDOM.Next(7) + cost * quality * 1.0f;
            this.velocity = (float)(2000 + 1000 * RANDOM.NextDouble()) + 600 * (quality / 10);
            this.duration = 1.5f + (float)(RANDOM.NextDouble() * 4);
            this.minAngle = (float)(0.004 / (quality * quality) + 0.02 * RANDOM.NextDouble() / quality);
            this.maxAngle = (float)(0.16f + this.minAngle * 4 + 0.15f / quality + 0.1 * RANDOM.NextDouble());
            this.anglePerShot = (float)(0.08f + (0.12 / quality + 0.06 * RANDOM.NextDouble()));
            this.anglePerSecond = (float)(0.06f + (0.04 * quality + 0.06 * RANDOM.NextDouble()));
            this.pellets = 1;
            // Eight of the 32 outcomes pick a named XNA color; the other 24 use the default warm
            // tint.
            switch (RANDOM.Next(32))
            {
                case 0:
                    this.color = Color.Yellow;
                    break;
                case 1:
                    this.color = Color.Orange;
                    break;
                case 2:
                    this.color = Color.Red;
                    break;
                case 3:
                    this.color = Color.Green;
                    break;
                case 4:
                    this.color = Color.GreenYellow;
                    break;
                case 5:
                    this.color = Color.Azure;
                    break;
                case 6:
                    this.color = Color.Purple;
                    break;
                case 7:
                    this.color = Color.BlueViolet;
                    break;
                default:
                    {

                        color = new Color(255, 213, 138);
                    }
                    break;
            }

            moveSpeedMultiplier = 0.9f;
            category = CrewGunType.hand_gun;
            shotSound = 70;

        }

        /// <summary>
        /// Rolls a gun from the shared RANDOM, then classifies it by pellet count and fire interval
        /// into shotgun, auto shotgun, heavy rifle, assault rifle, mini gun, repeater or SMG,
        /// applying each type's adjustments.
        /// </summary>
        void makeRandomAssault(float quality)
        {
            reqReload = true;
            reloadTime = 2f;
            int baseDamage = 100 + (int)(35 * quality);
            int damageRange = 10 + (int)(2 * quality);

            // Quality 2 gives base 170 and range 14, so 156 + 2 * (0 to 13), that is 156 to 182.
            this.damage = baseDamage - damageRange + 2 * RANDOM.Next(damageRange);
            this.cost = 100 - quality;
            this.recharge = 20 + (float)RANDOM.NextDouble() * (8f * (50 / (50 - quality)));
            // 2.1 + 3 * r1 * (3 + quality / 4) - 2 * r2, which at quality 2 spans about 0.1 to
            // 12.6. Damage is divided by it with the divisor capped at 15 - quality / 4 (14.5 at
            // quality 2); cost uses it uncapped.
            float globalCostMult = 2.1f + (float)(3 * (RANDOM.NextDouble() * (3f + quality / 4))) - (float)(RANDOM.NextDouble() * 2);

            float globalDamageMult = globalCostMult;

            if (globalCostMult > (15 - quality / 4))
            {
                globalDamageMult = 15 - quality / 4;
            }


            this.damage = (int)(this.damage / globalDamageMult);
            cost = cost / globalCostMult;

            // The multiplier is cut to 60% and then raised 5% per loop pass. The float comparison
            // gives ceil(quality) passes, so quality 2.5 gives three, a factor of about 1.158, and
            // fireRate is the inverse of the result.
            globalCostMult *= 0.6f;

            for(int i = 0; i < quality; i++)
            {
                globalCostMult *= 1.05f;
            }
            fireRate = 1 / globalCostMult;

            float clipMult = (1 + quality / 10 + (float)RANDOM.NextDouble());
            // Divided by cost, the shot count is 1 + multiplier * clipMult + draw * quality / 4.
            this.storage = cost + (globalCostMult) * clipMult * cost + (float)(RANDOM.NextDouble() * (quality/4) * cost);
            this.velocity = (float)(2000 + 1000 * RANDOM.NextDouble()) + 600 * (quality / 10);
            this.duration = 1.5f + (float)(RANDOM.NextDouble() * 4);
            this.minAngle = (float)(0.004  / (quality * quality) + 0.02 * RANDOM.NextDouble() / quality);
            this.maxAngle = (float)(0.16f + this.minAngle * 4 + 0.15f / quality + 0.1 * RANDOM.NextDouble());
            this.anglePerShot = (float)(0.06f + (0.10 / quality + 0.04 * RANDOM.NextDouble()));
            this.anglePerSecond = (float)(0.04f + (0.02 * quality + 0.04 * RANDOM.NextDouble()));
            // About one gun in five becomes multi-pellet. It gets 2 to 17 pellets, damage split
            // between them plus (int)quality each, and minimum spread raised by 0.3. Each pellet
            // also lengthens the interval by 10% and shrinks the pool by 10%, so 5 pellets give
            // factors of 1.61 and 0.59.
            if (RANDOM.NextDouble() > 0.8)
            {
                this.pellets = 2 + RANDOM.Next(16);
                this.damage = this.damage / this.pellets + (int)quality;
                this.minAngle = this.maxAngle / 2.0f;
                minAngle += 0.3f;
                this.maxAngle /= 2.0f;
                this.anglePerShot /= 2;
                for (int i = 0; i < this.pellets; i++)
                {
                    this.fireRate *= 1.1f;
                    this.storage *= 0.9f;
                }
            }
            else
            {
                this.pellets = 1;
            }
            switch (RANDOM.Next(32))
            {
                case 0:
                    this.color = Color.Yellow;
                    break;
                case 1:
                    this.color = Color.Orange;
                    break;
                case 2:
                    this.color = Color.Red;
                    break;
                case 3:
                    this.color = Color.Green;
                    break;
                case 4:
                    this.color = Color.GreenYellow;
                    break;
                case 5:
                    this.color = Color.Azure;
                    break;
                case 6:
                    this.color = Color.Purple;
                    break;
                case 7:
                    this.color = Color.BlueViolet;
                    break;
                default:
                    {

                        color = new Color(255, 213, 138);
                    }
                    break;
            }

            // More than two pellets: with an interval over 0.8 s it is a shotgun, cut to 0.1 s
            // when it holds 2 shots or fewer. Otherwise a pool above 2 shots makes an auto shotgun
            // with double reload and one more shot, and the rest become shotguns at 0.1 s. Exactly
            // two pellets fall through to the rifle checks.
            if(this.pellets > 2)
            {
                if(this.fireRate > 0.8)
                {
                    category = CrewGunType.shotgun;
                    this.shotSound = 28;
                    if ((int)(this.storage / this.cost) <= 2)
                    {
                        fireRate = 0.1f;
                    }
                }
                else if ((int)(this.storage / this.cost) > 2)
                {

                    category = CrewGunType.auto_shotgun;
                    this.shotSound = 28;
                    this.reloadTime *= 2;
                    storage += cost;
                }
                else
                {
                    category = CrewGunType.shotgun;
                    this.shotSound = 28;
                    fireRate = 0.1f;
                }
            }
            else if (this.fireRate > 0.6)
            {
                // Intervals over 0.6 s make a heavy rifle, with extra penetration, 2 damage per
                // whole quality point and two more shots.
                category = CrewGunType.heavy_rifle;

                this.penetration += (int)(4 + quality * 2);
                this.damage += (int)quality * 2;
                this.storage += this.cost * 2;
                this.shotSound = 40;

            }
            else if(this.fireRate > 0.15)
            {
                // Intervals between 0.15 and 0.6 s make an assault rifle with recoil cut to 70%
                // and recovery raised by 20%.
                category = CrewGunType.assault_rifle;
                this.penetration += 1 + (int)(quality * 0.4);
                this.shotSound = 71;
                this.anglePerShot *= 0.7f;
                this.anglePerSecond *= 1.2f;

            }
            else
            {
                //Possibilty for special weapons since quality is high enough

                double rand = RANDOM.NextDouble(); 
                this.shotSound = 41;

                // Intervals of 0.15 s or less take one more draw: above 0.96 gives a mini gun
                // (4%), above 0.72 a repeater (24%), and anything else an SMG (72%). Each rescales
                // price, penetration, pool and reload.
                if (rand > 0.96)
                {
                    this.refineValue = (uint)(this.refineValue * 1.6);
                    category = CrewGunType.mini_gun;

                    this.penetration += 1 + (int)(quality * 0.7);
                    this.fireRate *= 0.5f;
                    globalCostMult *= 2;
                    this.storage += globalCostMult * 4 * this.cost;
                    this.reloadTime *= 3f;
                    
                    this.damage = (int)Math.Max((float)damage * 0.8f, 1.0f);
                    this.anglePerShot *= 0.6f;

                }
                else if(rand > 0.72)
                {
                    this.refineValue = (uint)(this.refineValue * 1.2);
                    category = CrewGunType.repeater_rifle;
                    this.penetration += 2 + (int)(quality * 0.8);
                    this.reloadTime *= 1.8f;
                    this.storage *= 1.6f;
                    this.storage += 5*2*this.cost;
                }
                else
                {
                    this.refineValue = (uint)(this.refineValue * 0.9);
                    this.moveSpeedMultiplier = 0.9f;
                    category = CrewGunType.smg;
                    this.reloadTime *= 0.5f;
                    this.storage *= 0.75f;
                    this.damage = (int)Math.Max((float)damage * 0.8f, 1.0f);
                    this.minAngle *= 1.8f;
                    this.maxAngle *= 0.8f;
                    this.anglePerShot *= 1.2f;
                    this.anglePerSecond *= 1.5f;
                    shotSound = 70;
                }

                

            }
            moveSpeedMultiplier += 0.01f * quality;
            // Ensures the pool holds at least one shot.
            if (storage < cost)
            {
                storage = cost;
            }

            }

        /// <summary>
        /// Follows makeRandomAssault's formulas with constants in place of its random draws and
        /// always applies the mini gun adjustments, so the result depends only on quality.
        /// </summary>
        void makeSquishe(float quality)
        {
            reqReload = true;
            reloadTime = 2f;
            int baseDamage = 100 + (int)(35 * quality);
            int damageRange = 10 + (int)(2 * quality);

            // The range cancels, so damage starts at the base: 170 at quality 2, then (int)(170 /
            // 6.3) = 26 after the multiplier, and 20 after the mini gun's 0.8 cut.
            this.damage = baseDamage - damageRange + damageRange;
            this.cost = 100 - quality;
            this.recharge = 20 + 2.4f * (50 / (50 - quality));
            float globalCostMult = 2.1f + (3 * (0.4f * (3f + quality / 4)));

            float globalDamageMult = globalCostMult;

            if (globalCostMult > (15 - quality / 4))
            {
                globalDamageMult = 15 - quality / 4;
            }


            this.damage = (int)(this.damage / globalDamageMult);
            cost = cost / globalCostMult;

            globalCostMult *= 0.6f;

            for (int i = 0; i < quality; i++)
            {
                globalCostMult *= 1.05f;
            }
            fireRate = 1 / globalCostMult;

            float clipMult = (1 + quality / 10 + 3);
            this.storage = cost + (globalCostMult) * clipMult * cost + (0.7f * (quality / 4) * cost);
            this.velocity = 2300 + 600*(quality/10);
            this.duration = 1.5f + 1.2f;
            this.minAngle = (float)(0.004 / (quality * quality) + 0.006 / quality);
            this.maxAngle = (float)(0.16f + this.minAngle * 4 + 0.15f / quality + 0.03);
            this.anglePerShot = (float)(0.08f + (0.12 / quality + 0.018));
            this.anglePerSecond = (float)(0.06f + (0.04 * quality + 0.018));
            this.pellets = 1;

            {
                this.color = new Color(255, 213, 138);
            }

            this.refineValue = (uint)(this.refineValue * 1.6);
            category = CrewGunType.mini_gun;
            this.penetration += 1 + (int)(quality * 0.7);
            this.fireRate *= 0.5f;
            globalCostMult *= 2;
            this.storage += globalCostMult * 4 * this.cost;
            this.reloadTime *= 3f;

            this.damage = (int)Math.Max((float)damage * 0.8f, 1.0f);
            this.anglePerShot *= 0.6f;


            moveSpeedMultiplier += 0.01f * quality;
            if (storage < cost)
            {
                storage = cost;
            }
        }
        /// <summary>
        /// Derives visuals and handling from category and Quality. Particles, tracer, tint, icon
        /// cell, arm type and flash size are set only when rendering is on, while
        /// moveSpeedMultiplier and barrel are set regardless. It runs after the generators, so a
        /// movement value set before this call is replaced for any of the nine listed categories.
        /// </summary>
        void setIcon()
        {
            if (CONFIG.rendering)
            {
                switch (category)
                {
                    case CrewGunType.shotgun:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        tracerSystem = null;
                        effectColor = t1EffectColor;
                        // Icon cells are 64-pixel squares in a shared sheet, with x equal to 64
                        // times the column. The row at y 64 holds the Quality above 20 variants
                        // and the railgun.
                        iconArtSource = new Rectangle(64 * 16, 0, 64, 64);
                        // Above Quality 20, shotguns, heavy rifles, assault rifles, SMGs and
                        // pistols switch to the second tint and impact particles. All but the
                        // shotgun also take the second tracer, and the heavy rifle, assault rifle
                        // and SMG get a 0.15 endDelay.
                        if (Quality > 20.0f)
                        {
                            effectColor = t2EffectColor;
                            muzzleID = 1.0f;
                            impactParticle = PARTICLE.systems[27];
                            iconArtSource = new Rectangle(64 * 17, 64, 64, 64);
                        }
                        armType = 0;
                        flashLength = 45.0f;
                        flashWidth = 15.0f;
                        break;
                    case CrewGunType.auto_shotgun:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        tracerSystem = null;
                        effectColor = t1EffectColor;
                        iconArtSource = new Rectangle(64 * 17, 0, 64, 64);
                        armType = 0;
                        flashLength = 45.0f;
                        flashWidth = 15.0f;
                        break;
                    case CrewGunType.heavy_rifle:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 15, 0, 64, 64);
                        if (Quality > 20.0f)
                        {
                            muzzleID = 1.0f;
                            effectColor = t2EffectColor;
                            endDelay = 0.15f;
                            impactParticle = PARTICLE.systems[27];
                            tracerSystem = PARTICLE.tracSystems[1];
                            iconArtSource = new Rectangle(64 * 15, 64, 64, 64);
                        }
                        armType = 0;
                        flashLength = 30.0f;
                        flashWidth = 8.0f;
                        break;
                    case CrewGunType.assault_rifle:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 18, 0, 64, 64);
                        if (Quality > 20.0f)
                        {
                            muzzleID = 1.0f;
                            effectColor = t2EffectColor;
                            endDelay = 0.15f;
                            tracerSystem = PARTICLE.tracSystems[1];
                            impactParticle = PARTICLE.systems[27];
                            iconArtSource = new Rectangle(64 * 14, 64, 64, 64);
                        }
                        armType = 0;
                        flashLength = 25.0f;
                        flashWidth = 10.0f;
                        break;
                    case CrewGunType.repeater_rifle:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 14, 0, 64, 64);
                        armType = 0;
                        flashLength = 20.0f;
                        flashWidth = 12.0f;
                        break;
                    case CrewGunType.smg:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 19, 0, 64, 64);
                        if (Quality > 20.0f)
                        {
                            muzzleID = 1.0f;
                            effectColor = t2EffectColor;
                            endDelay = 0.15f;
                            tracerSystem = PARTICLE.tracSystems[1];
                            impactParticle = PARTICLE.systems[27];
                            iconArtSource = new Rectangle(64 * 19, 64, 64, 64);
                        }
                        armType = 1;
                        flashLength = 14.0f;
                        flashWidth = 8.0f;
                        break;
                    case CrewGunType.mini_gun:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 20, 0, 64, 64);
                        armType = 2;
                        flashLength = 50.0f;
                        flashWidth = 10.0f;
                        break;
                    case CrewGunType.railgun:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 16, 64, 64, 64);
                        armType = 2;
                        flashLength = 50.0f;
                        flashWidth = 10.0f;

                        break;
                    case CrewGunType.hand_gun:
                        muzzleParticle = PARTICLE.systems[17];
                        impactParticle = PARTICLE.systems[15];
                        effectColor = t1EffectColor;
                        tracerSystem = PARTICLE.tracSystems[0];
                        iconArtSource = new Rectangle(64 * 10, 0, 64, 64);
                        if (Quality > 20.0f)
                        {
                            muzzleID = 1.0f;
                            effectColor = t2EffectColor;
                            tracerSystem = PARTICLE.tracSystems[1];
                            impactParticle = PARTICLE.systems[27];
                            iconArtSource = new Rectangle(64 * 10, 64, 64, 64);
                        }
                        armType = 1;
                        flashLength = 12.0f;
                        flashWidth = 8.0f;
                        break;
                }
            }

            // Runs even without rendering, so movement speed depends only on category, from 0.9
            // for pistols and SMGs down to 0.3 for mini guns and railguns.
            switch (category)
            {
                case CrewGunType.hand_gun:
                    moveSpeedMultiplier = 0.9f;
                    break;
                case CrewGunType.smg:
                    moveSpeedMultiplier = 0.9f;
                    break;
                case CrewGunType.shotgun:
                    moveSpeedMultiplier = 0.8f;
                    break;
                case CrewGunType.auto_shotgun:
                    moveSpeedMultiplier = 0.6f;
                    break;
                case CrewGunType.repeater_rifle:
                    moveSpeedMultiplier = 0.7f;
                    break;
                case CrewGunType.assault_rifle:
                    moveSpeedMultiplier = 0.7f;
                    break;
                case CrewGunType.heavy_rifle:
                    moveSpeedMultiplier = 0.5f;
                    break;
                case CrewGunType.mini_gun:
                    moveSpeedMultiplier = 0.3f;
                    break;
                case CrewGunType.railgun:
                    moveSpeedMultiplier = 0.3f;
                    break;
            }


            // armType is assigned only in the rendering branch. Without rendering it keeps its
            // earlier value, 0 on a new gun, so the first offset is used.
            switch (armType)
            {
                case 0:
                    barrel = new Vector2(3, -22);
                    break;
                case 1:
                    barrel = new Vector2(0, -22);
                    break;
                case 2:
                    barrel = new Vector2(8, -22);
                break;

            }
        }
        /// <summary>
        /// Builds a fresh tooltip from the final stats when rendering is on. It reads
        /// moveSpeedMultiplier, so it must run after setIcon.
        /// </summary>
        void makeTip()
        {
            if (CONFIG.rendering)
            {

                
                    toolTip = new ToolTip();
                    switch (this.category)
                    {
                        case CrewGunType.shotgun:
                            toolTip.tip = "Shotgun";
                            break;
                        case CrewGunType.auto_shotgun:

                            toolTip.tip = "Auto Shotgun";
                            break;
                        case CrewGunType.assault_rifle:
                            toolTip.tip = "Assault Rifle";
                            break;
                        case CrewGunType.heavy_rifle:
                            toolTip.tip = "Rifle";
                            break;
                        case CrewGunType.repeater_rifle:
                            toolTip.tip = "Repeater Rifle";
                            break;
                        case CrewGunType.smg:
                            toolTip.tip = "Submachine Gun";
                            break;
                        case CrewGunType.mini_gun:
                            toolTip.tip = "Mini Gun";
                            break;
                        case CrewGunType.railgun:
                            toolTip.tip = "Railgun";
                            break;
                        case CrewGunType.hand_gun:
                            toolTip.tip = "Pistol";
                            break;
                    }
                    toolTip.cost = SCREEN_MANAGER.formatCreditString(refineValue);
                    toolTip.description = "An energy weapon with self recharging capability.";

                    // Per-pellet damage divided by the interval, times pellets: a quality 20
                    // shotgun with 37 damage, a 0.9 s interval and 6 pellets shows about 246.7.
                    toolTip.addStat("DPS", ((damage / fireRate) * pellets).ToString(), true);
                    toolTip.addStat("Damage", damage.ToString(), false);
                    toolTip.addStat("Bullets per Shot", pellets.ToString(), false);
                    toolTip.addStat("Fire Rate", Math.Round(1 / fireRate, 1).ToString() + "/s", false);
                    // Shots are truncated, so storage 7.5 at cost 1 reads 7, and a railgun with
                    // 200 storage at cost 100 reads 2.
                    toolTip.addStat("Magazine Size", ((int)(storage / cost)).ToString() + " shots", false);
                    toolTip.addStat("Accuracy", Math.Round(minAngle, 2).ToString() + " rad", false);
                    toolTip.addStat("Range", range.ToString("F0"), false);
                    toolTip.addStat("Recoil", Math.Round(anglePerShot, 2).ToString() + " rad", false);

                    // Reload guns show reloadTime; recharge guns show storage / recharge, the time
                    // to fill from empty.
                    if (reqReload)
                    {
                        toolTip.addStat("Reload time", Math.Round(reloadTime, 2).ToString() + "s", false);
                    }
                    else
                    {
                        toolTip.addStat("Recharge time", Math.Round(storage / recharge, 2).ToString() + "s", false);
                    }

                    // A multiplier of 0.7 reads as a 30% penalty.
                    toolTip.addStat("Movement penalty", ((1 - moveSpeedMultiplier) * 100).ToString() + "%", false);
                
            }
        }

        /// <summary>
        /// Per-frame step for the gun carried by source: spread recovers toward minAngle, idle time
        /// can refill energy, the pool reloads or recharges, and shotTimer advances. elapsed is
        /// compared with reloadTime and multiplies the per-second rates, so it is in seconds.
        /// </summary>
        public override void update(float elapsed, Crew source, int slot)
        {
            //Updating Aiming
            if (currentAngle > minAngle)
            {
                // With anglePerSecond 0.05 and elapsed 0.1, a spread of 0.2 falls to 0.195. A
                // spread below minAngle is lifted straight to it.
                float decreaseAmount = anglePerSecond * elapsed;

                //Check if would pass minAngle with subtraction. Avoids floating point error.
                if (currentAngle - minAngle <= decreaseAmount)
                {
                    currentAngle = minAngle;
                }
                else
                {
                    currentAngle -= decreaseAmount;
                }
            }
            else if (currentAngle < minAngle)
            {
                currentAngle = minAngle;
            }

            //Recharge free reloading.
            if (source.bodyPointing)
            {
                // Pointing resets the idle timer, so the free refill needs more than reloadTime
                // seconds without pointing.
                freeReloadTimer = 0;
            }
            else
            {
                freeReloadTimer += elapsed;
            }


            // The free refill ignores reqReload: a pistol refills after 1.6 s idle, while a
            // railgun, with reloadTime 1000, needs over 1000 s.
            if (freeReloadTimer > reloadTime)
            {
                energy = storage;
                freeReloadTimer = 0;
            }

            // Once energy cannot pay for one more shot, the remainder is discarded and reloadTimer
            // counts up; at reloadTime the pool refills and the timer resets. For example, a
            // pistol with 0.5 energy and cost 1 refills after 1.6 s.
            if (reqReload)
            {
                if (energy < cost)
                {
                    energy = 0;
                    reloadTimer += elapsed;
                    if (reloadTimer >= reloadTime)
                    {
                        energy = storage;
                        reloadTimer = 0;
                    }
                }
            }
            else
            {
                // Recharge guns refill continuously and stop exactly at storage: a quality 20
                // railgun at 20 per second goes from 0 to 200 in 10 s.
                if (energy < storage)
                {
                    float rechargeAmount = recharge * elapsed;
                    if (storage - energy <= rechargeAmount)
                    {
                        energy = storage;
                    }
                    else
                    {
                        energy += rechargeAmount;
                    }
                }
            }
            //Increment shot timer
            if (shotTimer < fireRate * 2)
            {
                // shotTimer stops growing at 2 * fireRate. Until then the frame ends here and the
                // extra recovery below is skipped.
                shotTimer += elapsed;
                return;
            }

            // Once the gun has been quiet for 2 * fireRate, spread recovers a second time in the
            // frame, falling at twice anglePerSecond: the 0.2 example above reaches 0.19 instead
            // of 0.195.
            if (shotTimer >= fireRate * 2 && currentAngle > minAngle)
            {
                float decreaseAmount = anglePerSecond * elapsed;

                //Check if would pass minAngle with subtraction. Avoids floating point error.
                if (currentAngle - minAngle <= decreaseAmount)
                {
                    currentAngle = minAngle;
                }
                else
                {
                    currentAngle -= decreaseAmount;
                }


            }
        }
        /// <summary>
        /// Packs bullet art, origin, duration, radius, damage, hit sound and color into a new
        /// ShipShot. Velocity, range, penetration and pellets are not set by this method.
        /// </summary>
        public ShipShot getShot()
        {
            return new ShipShot()
            {
                art = bulletArt,
                artOrigin = this.artOrigin,
                duration = this.duration,
                damageRadius = this.radius,
                damage = this.damage,
                hitSound = this.hitSound,
                color = this.color
            };
        }
    }
}
