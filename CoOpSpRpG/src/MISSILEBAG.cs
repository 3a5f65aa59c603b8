
/*
 * Maps each MissileType to game data through two static lookups: constructionCost gives a build
 * price, and createMissile returns a new Missile whose art, collision box, explosion, effect,
 * flight numbers and, for drones and fighters, controller are set per type. createMissile reads
 * shared state at call time, so SCREEN_MANAGER.GameArt, BULLETBAG.splodelist and CONFIG.maxSpeed
 * must already hold the entries indexed here when it runs. Every call constructs a fresh Missile
 * and, where one is set, a fresh controller object. The two methods are independent, and neither
 * calls the other.
 */
namespace CoOpSpRpG
{
    public static class MISSILEBAG
    {

        /// <summary>
        /// Build cost per missile type. Only the two siege types listed cost 1800; every other
        /// type, drones included, falls to the 600 default.
        /// </summary>
        public static int constructionCost(MissileType type)
        {
            // Each case returns straight away, so the switch needs no breaks and exactly one
            // return runs for any input.
            switch (type)
            {
                // This case returns the same 600 as the default, so removing it would not change
                // the cost of a standard missile.
                case MissileType.standard:
                    return 600;
                // red_siege costs 1800 here, three times a standard missile, yet createMissile
                // below has no red_siege case and returns null for it.
                case MissileType.red_siege:
                    return 1800;
                case MissileType.antimatter_siege:
                    return 1800;

                // The default also prices every type that createMissile has no case for, as well
                // as the drone and goliath types that it does build.
                default:
                    return 600;
            }
        }


        /// <summary>
        /// Builds a configured Missile for the given type. A type without a case here returns null,
        /// so callers must check the result. Fields a case leaves unset keep whatever the Missile
        /// constructor gives them.
        /// </summary>
        public static Missile createMissile(MissileType type)
        {
            Missile m = null;
            switch (type)
            {
                case MissileType.standard:
                    {
                        // Art 86 is the texture for most types here; only antimatter_siege (128),
                        // mine (101), goliath_fighter_t2 (205) and goliath_support_t2 (206) use
                        // other entries.
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // splodelist[14] is shared by standard, armorpiercing, graviton,
                        // seeker_siege, mirv_siege, fission_siege and mine, so changing that entry
                        // changes all of them.
                        m.collisionData = BULLETBAG.splodelist[14];
                        // A 28 by 28 square collision box, while radius below is 6; the two are
                        // set separately and nothing here ties one to the other.
                        m.collisionHeight = 28;
                        m.collisionWidth = 28;
                        m.explosion = ExplosionType.small_missile;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 44;
                        m.rotationSpeed = 0.5f;
                        // topSpeed 600 is shared by standard, drill_bore, armorpiercing and
                        // graviton.
                        m.topSpeed = 600;
                        m.launchSpeed = 60;
                        m.acceleration = 60;
                        m.radius = 6;
                        // hp 1 is the lowest hp any case sets; interdict, drill_bore and the
                        // repair, machinegun and supply drones set no hp and keep the
                        // constructor's value.
                        m.hp = 1;
                        break;
                    }

                case MissileType.interdict:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // splodelist[1] is used by this case only, and interdict sets no hp and no
                        // trailType.
                        m.collisionData = BULLETBAG.splodelist[1];
                        m.collisionHeight = 3;
                        m.collisionWidth = 3;
                        m.explosion = ExplosionType.small_missile;
                        m.effect = WeaponEffectType.interdict_missile;
                        // fuel 180 against the standard 44, about four times as much.
                        m.fuel = 180;
                        // rotationSpeed 4.9 is almost ten times the standard 0.5.
                        m.rotationSpeed = 4.9f;
                        // This top speed is about 167 times the standard missile's 600. Its launch
                        // speed and acceleration of 200 are also the highest in this table.
                        m.topSpeed = 100000;
                        m.launchSpeed = 200;
                        m.acceleration = 200;
                        m.radius = 10;
                        break;
                    }

                case MissileType.antimatter_siege:
                    {
                        // Art 128 and splodelist[13] are used by this case only, and its 48 by 48
                        // collision box is the largest in the table.
                        m = new Missile(SCREEN_MANAGER.GameArt[128]);
                        m.collisionData = BULLETBAG.splodelist[13];
                        m.collisionHeight = 48;
                        m.collisionWidth = 48;
                        m.explosion = ExplosionType.antimatter_large;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 52;
                        // rotationSpeed 0.2 is the lowest non-zero turn rate here, and topSpeed
                        // 300 is half the standard's 600.
                        m.rotationSpeed = 0.2f;
                        m.topSpeed = 300;
                        m.launchSpeed = 70;
                        m.acceleration = 40;
                        m.radius = 12;
                        m.hp = 5;
                        // trailType 1 appears only here; armorpiercing uses 4, seeker_siege 5, and
                        // the remaining types that set a trail use 3. standard sets none.
                        m.trailType = 1;
                        break;
                    }

                case MissileType.drill_bore:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // No collision data and no explosion, and collision size is left unset.
                        m.collisionData = null;

                        // The effect is the only hit handling set here, since collision data is
                        // null and the explosion is none.
                        m.effect = WeaponEffectType.drill_bore;
                        // fuel 4000 is the largest in the table, about 91 times the standard's 44.
                        // No acceleration is set, so it keeps the constructor's value.
                        m.fuel = 4000;
                        m.rotationSpeed = 5;
                        m.topSpeed = 600;
                        // launchSpeed 1 is the lowest non-zero launch speed in the table.
                        m.launchSpeed = 1;
                        m.explosion = ExplosionType.none;
                        break;
                    }

                // The repair, machinegun and supply drone cases are identical apart from their
                // controller class: fuel 120, topSpeed 1.5 times CONFIG.maxSpeed and a
                // small_missile explosion, with collision data, effect, hp and turn rate left at
                // constructor values.
                case MissileType.repair_drone_t1:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.fuel = 120;
                        // Each call builds a new controller, so every drone gets its own instance
                        // rather than sharing one.
                        m.controller = new RepairDroneMissileController();
                        // Drone top speeds scale from CONFIG.maxSpeed, so changing that setting
                        // changes every drone's speed. Here it is 1.5 times maxSpeed.
                        m.topSpeed = CONFIG.maxSpeed * 1.5f;
                        m.explosion = ExplosionType.small_missile;
                        break;
                    }

                case MissileType.machinegun_drone_t1:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.fuel = 120;
                        m.controller = new BulletDroneMissileController();
                        m.topSpeed = CONFIG.maxSpeed * 1.5f;
                        m.explosion = ExplosionType.small_missile;
                        break;
                    }

                case MissileType.supply_drone:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.fuel = 120;
                        m.controller = new SupplyDroneControllerAnim();
                        m.topSpeed = CONFIG.maxSpeed * 1.5f;
                        m.explosion = ExplosionType.small_missile;
                        break;

                    }

                case MissileType.railarray_drone_t2:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.fuel = 120;
                        // This case adds hp 3 to the tier 1 drone values; the supply and tier 1
                        // drones set no hp.
                        m.hp = 3;
                        m.controller = new RailDroneMissileController();
                        m.topSpeed = CONFIG.maxSpeed * 1.5f;
                        m.explosion = ExplosionType.small_missile;
                        break;
                    }

                case MissileType.antimatter_drone_t2:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.fuel = 120;
                        m.hp = 3;
                        // Apart from this controller and its lower topSpeed, this case matches the
                        // railarray drone above.
                        m.controller = new BombDroneMissileController();
                        // 0.0145 * 60 = 0.87, so this drone tops out at 0.87 times maxSpeed. That
                        // is slower than the 1.5 times used by the tier 1 drones.
                        m.topSpeed = CONFIG.maxSpeed * 0.0145f * 60f;
                        m.explosion = ExplosionType.small_missile;
                        break;
                    }

                case MissileType.goliath_fighter_t2:
                    {

                        // Art 205 is used by this case only, and drawNormal is set only by the two
                        // goliath cases.
                        m = new Missile(SCREEN_MANAGER.GameArt[205]);
                        m.drawNormal = true;
                        m.fuel = 800;
                        // hp 50 is the highest any case sets, twice the locust drone's 25, and
                        // fuel 800 is second only to drill_bore's 4000.
                        m.hp = 50;
                        // The controller is given its own missile type, so one controller class
                        // serves both goliath variants.
                        m.controller = new FighterMissileController(MissileType.goliath_fighter_t2);
                        m.explosion = ExplosionType.small_missile;

                        // Fixed origin (11, 33). The support variant below instead centres its
                        // origin horizontally on its texture.
                        m.artOrigin = new Microsoft.Xna.Framework.Vector2(11, 33);
                        // scale 0.8 is set only in the two goliath cases; every other type keeps
                        // the constructor's scale.
                        m.scale = 0.8f;
                        break;
                    }

                case MissileType.goliath_support_t2:
                    {

                        // Entry 206 is read again below for its width, so the origin follows
                        // whatever texture this entry holds.
                        m = new Missile(SCREEN_MANAGER.GameArt[206]);
                        m.drawNormal = true;
                        m.fuel = 800;
                        m.hp = 50;
                        // Passing goliath_support_t2 is the only difference from the fighter's
                        // controller construction.
                        m.controller = new FighterMissileController(MissileType.goliath_support_t2);
                        m.explosion = ExplosionType.small_missile;

                        // Origin x is half the texture width, e.g. 20 for a 40 pixel wide texture.
                        // y stays at 33, as for the fighter.
                        m.artOrigin = new Microsoft.Xna.Framework.Vector2(SCREEN_MANAGER.GameArt[206].Width / 2, 33);
                        m.scale = 0.8f;
                        break;
                    }

                case MissileType.locust_drone_t3:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // fuel 220 and hp 25 are both higher than any other drone on art 86, whose
                        // fuel is 120 and whose hp is at most 3.
                        m.fuel = 220;
                        m.hp = 25;
                        m.controller = new SwarmDroneMissileController();
                        // Without the * 60 used for the antimatter drone, this is 1/60 of that
                        // speed. For a maxSpeed of 1000, that gives 14.5 against 870.
                        m.topSpeed = CONFIG.maxSpeed * 0.0145f;
                        m.explosion = ExplosionType.small_missile;
                        break;
                    }

                case MissileType.armorpiercing:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.collisionData = BULLETBAG.splodelist[14];
                        // A 12 wide, 42 tall box, the tallest in the table after
                        // antimatter_siege's 48, against a radius of 5.6.
                        m.collisionHeight = 42;
                        m.collisionWidth = 12;
                        m.explosion = ExplosionType.ap_missile;
                        m.effect = WeaponEffectType.none;
                        // Less fuel than the standard (32 against 44) but faster acceleration (90
                        // against 60) and launch (70 against 60).
                        m.fuel = 32;
                        m.rotationSpeed = 0.45f;
                        m.topSpeed = 600;
                        m.launchSpeed = 70;
                        m.acceleration = 90;
                        m.radius = 5.6f;
                        m.hp = 2;
                        m.trailType = 4;
                        break;
                    }

                case MissileType.graviton:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // Flight numbers, radius and hp match armorpiercing exactly; only the box,
                        // explosion, effect and trail differ.
                        m.collisionData = BULLETBAG.splodelist[14];
                        m.collisionHeight = 25;
                        m.collisionWidth = 25;
                        m.explosion = ExplosionType.graviton_missile;
                        m.effect = WeaponEffectType.graviton_eplosion_missile;
                        m.fuel = 32;
                        m.rotationSpeed = 0.45f;
                        m.topSpeed = 600;
                        m.launchSpeed = 70;
                        m.acceleration = 90;
                        m.radius = 5.6f;
                        m.hp = 2;
                        m.trailType = 3;
                        break;
                    }

                case MissileType.seeker_siege:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.collisionData = BULLETBAG.splodelist[14];
                        m.collisionHeight = 38;
                        m.collisionWidth = 20;
                        m.explosion = ExplosionType.small_missile;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 92;
                        // With rotationSpeed 1.35, fuel 92 and hp 12, this is the longest burning
                        // and toughest of the seven types on splodelist[14]; only the mine turns
                        // faster.
                        m.rotationSpeed = 1.35f;
                        m.topSpeed = 400;
                        m.launchSpeed = 100;
                        m.acceleration = 120;
                        m.radius = 5.6f;
                        m.hp = 12;
                        m.trailType = 5;
                        break;
                    }

                // Flight numbers match armorpiercing except topSpeed 300, and the 20 by 38 box
                // matches seeker_siege.
                case MissileType.mirv_siege:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.collisionData = BULLETBAG.splodelist[14];
                        m.collisionHeight = 38;
                        m.collisionWidth = 20;
                        m.explosion = ExplosionType.small_missile;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 32;
                        m.rotationSpeed = 0.45f;
                        m.topSpeed = 300;
                        m.launchSpeed = 70;
                        m.acceleration = 90;
                        m.radius = 5.6f;
                        m.hp = 2;
                        m.trailType = 3;
                        break;
                    }

                case MissileType.blue_spore:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        // splodelist[10] and the 3 by 3 box are shared only with
                        // blue_biome_visuals.
                        m.collisionData = BULLETBAG.splodelist[10];
                        m.collisionHeight = 3;
                        m.collisionWidth = 3;
                        // No explosion is set here; the hit is carried by the add_monster_spawner
                        // effect.
                        m.explosion = ExplosionType.none;
                        m.effect = WeaponEffectType.add_monster_spawner;
                        m.fuel = 32;
                        m.rotationSpeed = 1.45f;
                        m.topSpeed = 420;
                        m.launchSpeed = 55;
                        m.acceleration = 0;
                        m.radius = 5.6f;
                        m.hp = 5;
                        m.trailType = 3;
                        break;
                    }

                case MissileType.blue_biome_visuals:
                    {
                        // Apart from its controller, its fuel of 16, its zero speeds and its
                        // effect of none, this case copies blue_spore's values.
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.collisionData = BULLETBAG.splodelist[10];
                        m.collisionHeight = 3;
                        m.collisionWidth = 3;
                        m.explosion = ExplosionType.none;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 16;
                        m.rotationSpeed = 1.45f;
                        // 00 is plain 0. Top speed, launch speed and acceleration are all 0 here.
                        m.topSpeed = 00;
                        m.launchSpeed = 0;
                        m.acceleration = 0;
                        m.radius = 5.6f;
                        m.hp = 5;
                        m.trailType = 3;
                        // This is the only type outside the drones and goliaths that gets a
                        // controller.
                        m.controller = new CoOpSpRpG.BlueBiomeVisualSpawner();

                        break;
                    }

                case MissileType.fission_siege:
                    {
                        m = new Missile(SCREEN_MANAGER.GameArt[86]);
                        m.collisionData = BULLETBAG.splodelist[14];
                        m.collisionHeight = 38;
                        m.collisionWidth = 20;
                        m.explosion = ExplosionType.fission_torpedo;
                        m.effect = WeaponEffectType.none;
                        // fuel 16 is the lowest in the table, shared with blue_biome_visuals and
                        // mine.
                        m.fuel = 16;
                        // rotationSpeed is 0 here, where the other siege types use 0.45 to 1.35.
                        m.rotationSpeed = 0;
                        // topSpeed 70 is the lowest non-zero fixed top speed here; the drone
                        // speeds depend on CONFIG.maxSpeed instead.
                        m.topSpeed = 70;
                        m.launchSpeed = 20;
                        m.acceleration = 30;
                        // radius 7.6 is shared only with mine.
                        m.radius = 7.6f;
                        m.hp = 4;
                        m.trailType = 3;
                        break;
                    }

                case MissileType.mine:
                    {
                        // The mine shares the fission torpedo's explosion and its 20 by 38
                        // collision box, but uses art 101 and a rotationSpeed of 5.
                        m = new Missile(SCREEN_MANAGER.GameArt[101]);
                        m.collisionData = BULLETBAG.splodelist[14];
                        m.collisionHeight = 38;
                        m.collisionWidth = 20;
                        m.explosion = ExplosionType.fission_torpedo;
                        m.effect = WeaponEffectType.none;
                        m.fuel = 16;
                        m.rotationSpeed = 5f;
                        // topSpeed 120 is the one other value that differs from fission_siege's
                        // 70.
                        m.topSpeed = 120;
                        m.launchSpeed = 20;
                        m.acceleration = 30;
                        m.radius = 7.6f;
                        m.hp = 4;
                        m.trailType = 3;
                        break;
                    }

            }
            // The type is set once here so the cases need not set it. The null check covers types
            // that have no case.
            if (m != null)
                m.type = type;
            return m;
        }

    }
}
