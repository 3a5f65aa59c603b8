/*
 * Keeps one character's talent choices in three forms: boolean flags, a list of chosen ids, and a
 * list of TalentDescriptor nodes for the talent tree screen. setBuild turns an id list into flags.
 * getBuild goes the other way, gathering the active nodes into a fresh id list and passing it to
 * setBuild. When the tree opens, buildDescriptors marks nodes active from talentBuild and calls
 * checkAvailable, which decides for each node whether its category depth, prerequisite and
 * exclusion rules hold. readData loads the stored build from CHARACTER_DATA, and setBuild writes
 * it back only when CONFIG.rendering is set. The tuning fields are formatted into tooltip text
 * once, in the constructor, so the tree shows the values they held at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoOpSpRpG
{
    /// <summary>
    /// Holds the talent flags and tuning values that drive ship bonuses, plus the descriptor nodes
    /// shown in the talent tree. setBuild fills the flags from a list of ids, and checkAvailable
    /// applies the depth, prerequisite and exclusion rules to the nodes.
    /// </summary>
    public class Talents
    {
        /// <summary>
        /// Each flag below is switched on by an id in setBuild's switch. setBuild first resets
        /// every one of them to false, so no flag carries over from an earlier build. For example,
        /// seatOfPants is id 34, naniteLattice is 33 and unibody is 37.
        /// </summary>
        public bool seatOfPants;
        public bool naniteLattice;
        public bool unibody;
        public bool heightenedReflexes;

        /// <summary>
        /// holdTogether is id 30, fortified is 36 and nimble is 31. In the tree, fortified and
        /// unibody name each other in excludedBy, so checkAvailable blocks whichever one is not
        /// picked.
        /// </summary>
        public bool holdTogether;
        public bool fortified;
        public bool nimble;

        /// <summary>
        /// moreViolence and moreNoise are Ammo ids 10 and 11. Among the beam flags that follow,
        /// staticCharge is 42, elmoFire is 44, electricOverload is 45, enhancedArcs is 43 and
        /// heavyIons is 39.
        /// </summary>
        public bool moreViolence;
        public bool moreNoise;
        public bool staticCharge;
        public bool tunedPolarity;
        public bool elmoFire;
        public bool electricOverload;
        public bool enhancedArcs;
        public bool heavyIons;

        /// <summary>
        /// These are Energy ids 20, 28 and 29. Ids 28 and 29 sit at depth 6, the deepest row of
        /// that category, so checkAvailable needs six active Energy talents before they open.
        /// </summary>
        public bool fluxResonance;
        public bool energyReverb;
        public bool fluxCrescendo;

        /// <summary>
        /// These are Ammo ids 19, 16 and 13, in that order.
        /// </summary>
        public bool hotSwap;
        public bool flurry;
        public bool freeDoubles;

        /// <summary>
        /// ammoRange is id 12, ammoSpeed 17, ammoTracking 18 and energyTracking 24. Only
        /// energyTracking belongs to the Energy category.
        /// </summary>
        public bool ammoRange;
        public bool ammoSpeed;
        public bool ammoTracking;
        public bool energyTracking;

        /// <summary>
        /// ammoEfficient and bigMagazines are Ammo ids 14 and 15, and id 15 has id 14 as its
        /// prerequisite. The six energy flags after them are ids 21 to 23 and 25 to 27.
        /// </summary>
        public bool ammoEfficient;
        public bool bigMagazines;
        public bool energyIncreasedAccuracy;
        public bool energyRange;
        public bool efficientEnergyStacks;
        public bool energyCapacity;
        public bool energyDamageCost;
        public bool energyMountCharging;

        /// <summary>
        /// bonusMaxSpeed is id 32 and lessExploding is 35, both in Construction. beamCapAdd is 40
        /// and beamCapMult is 41, and the tree makes those two exclude each other.
        /// </summary>
        public bool bonusMaxSpeed;
        public bool lessExploding;
        public bool beamCapAdd;
        public bool beamCapMult;

        /// <summary>
        /// Construction id 38, the deepest Construction node at depth 5.
        /// </summary>
        public bool highQ;

        /// <summary>
        /// Missile ids run 46 to 56 in the order declared here. missileAgilityAgain (48) lists
        /// missileAgility (47) as its prerequisite, and missileConservation (54) and
        /// missileEfficiency (55) exclude each other.
        /// </summary>
        public bool missileAccel;
        public bool missileAgility;
        public bool missileAgilityAgain;
        public bool missileSpeed;
        public bool missileSigniture;
        public bool missileDuration;
        public bool missileSmartLaunch;
        public bool missileReloadSpeed;
        public bool missileConservation;
        public bool missileEfficiency;
        public bool missileSecondaryBonus;

        /// <summary>
        /// Id 57, the highest id the switch in setBuild handles.
        /// </summary>
        public bool noMagazineExplode;

        // Other stuff
        public float dodgeChance = 0.2f;
        /// <summary>
        /// turnInertiaExpAdd is printed raw in talent 34's tooltip, while dodgeChance beside it is
        /// scaled by 100 and shown as a percent.
        /// </summary>
        public float turnInertiaExpAdd = 0.1f;
        public float turnRateMult = 3f;

        /// <summary>
        /// integrityAdded is printed as a plain number for talent 37, integritySubtracted is
        /// printed negated for talent 36, and integrityMultiplier is shown scaled by 100 for talent
        /// 30. The two counts are uint, so they cannot hold a negative value themselves.
        /// </summary>
        public uint integrityAdded = 200000;
        public uint integritySubtracted = 100000;
        public float integrityMultiplier = 1.2f;

        /// <summary>
        /// doubleShotChance feeds talent 10's tooltip and turretFireRateMod feeds talent 11's. Both
        /// are shown scaled by 100.
        /// </summary>
        public float doubleShotChance = 0.05f;
        public float turretFireRateMod = 1.1f;

        /// <summary>
        /// These four feed the beam tooltips. beamChargeAdded is printed raw for 42.
        /// beamZapRatioBonus is scaled for 43, so 2 reads as 200. beamFireChance is a percent for
        /// 44. beamRateMod is the time ratio for 39, so 0.8 reads as 80.
        /// </summary>
        public float beamChargeAdded = 0.5f;
        public float beamZapRatioBonus = 2f;
        public float beamFireChance = 0.1f;
        public float beamRateMod = 0.8f;

        /// <summary>
        /// playerAccelBonusRatio is the value shown, scaled by 100, as talent 32's acceleration
        /// multiplier.
        /// </summary>
        public float playerMaxSpeedDefaultRatio = 1.2f;
        public float playerAccelBonusRatio = 1.2f;

        /// <summary>
        /// Shown without scaling as talent 28's "Energy returned", so 20 reads as 20.
        /// </summary>
        public float energyReverbAmt = 20;

        /// <summary>
        /// Two of these values are shared across trees. ammoBulletDuration is shown by both talent
        /// 12 and talent 22, and turTracking by both 18 and 24, so changing either field changes
        /// two tooltips. saveAmmoChance is a double, and its 0.1 shows as 10 percent for talent 14.
        /// </summary>
        public float ammoBulletSpeed = 1.2f;
        public float ammoBulletDuration = 1.2f;
        public float turTracking = 1.2f;
        public double saveAmmoChance = 0.1;
        public float magazineSize = 1.2f;

        /// <summary>
        /// energyInccuracyRatio is the cone width shown for talent 21, and the next three feed
        /// talents 25, 26 and 27 as percentages. overloadAmount is stored negative and is negated
        /// when talent 45 displays it.
        /// </summary>
        public float energyInccuracyRatio = 0.8f; //20% is all it takes
        public float energyCapacityIncrease = 1.5f;
        public float energyDamageCostRatio = 1.2f;
        public float energyChargeRatio = 1.5f;
        public float overloadAmount = -10f;

        /// <summary>
        /// The two chances are shown for talent 35, where 0.5 becomes 50 percent. emitterAddCap is
        /// printed raw for talent 40, and emitterMultCap is scaled by 100 for talent 41.
        /// </summary>
        public float reducedFireChance = 0.5f;
        public float reducedSplodeChance = 0.5f;
        public float emitterAddCap = 50f;
        public float emitterMultCap = 1.5f;

        /// <summary>
        /// Talent 38 shows this value times 100, followed by the text "% max heat/s".
        /// </summary>
        public float reactMaxHeatLost = 0.08f;

        /// <summary>
        /// Most of these multipliers are printed raw, not scaled, so a missile tooltip shows 1.2
        /// rather than 120. missileConservationChance is the exception: talent 54 scales it by 100.
        /// missileEfficiencyRate is printed raw for talent 55.
        /// </summary>
        public float missileAccelAmt = 1.2f;
        public float missileAgilityAmt = 1.2f;
        public float missileSpeedAmt = 1.2f;
        public float missileSignitureAmt = 0.5f;
        public float missileDurationAmt = 1.5f;
        public float missileConservationChance = 0.1f;
        public float missileEfficiencyRate = 1.5f;

        // Count of all unspent talent points
        public uint talentPoints { get { return CHARACTER_DATA.level; } set { } }
        
        // The current list of talents this character has
        public List<uint> talentBuild = new List<uint>();

        // Talent descriptors to display
        public List<TalentDescriptor> descriptors;

        /// <summary>
        /// talentBuild starts empty, and every flag keeps its C# default of false until setBuild or
        /// readData runs. Only the descriptor list is ready after construction.
        /// </summary>
        public Talents()
        {
            // Descriptors are built in the constructor, so the tree nodes exist before any build
            // is loaded or applied.
            makeDescriptors();            
        }

        // Clear build data
        public void clear()
        {
            // Only the id list is emptied. The flags keep their current values, and nothing is
            // sent to CHARACTER_DATA, until setBuild runs again.
            talentBuild.Clear();
        }

        // Read from Dat file
        public void readData(System.IO.BinaryReader r)
        {
            // Count of unspent talent points
            uint talentPoints = r.ReadUInt32();
            // Count of talents
            int count = r.ReadInt32();
            // Reset talentBuild for assignment
            talentBuild.Clear();
            // Skip each stored talent id
            for (int i = 0; i < count; i++)
            {
                // Each ReadUInt32 moves the stream four bytes, and the value is thrown away.
                // writeData stores the talentPoints getter, which returns CHARACTER_DATA.level,
                // followed by an int count of zero. So a record written by this class gives this
                // loop nothing to skip, and only a stream carrying a nonzero count makes it
                // iterate.
                uint id = r.ReadUInt32();
            }
            // The build is taken from CHARACTER_DATA, not from the stream. The ids above are read
            // only to move the reader past them, so whatever follows in the file stays aligned.
            talentBuild = CHARACTER_DATA.getTalent();
            // Assign character stats
            setBuild(talentBuild);
        }

        // Write to data file
        public void writeData(System.IO.BinaryWriter w)
        {
            // How many unspent talent points
            w.Write(talentPoints);
            // How many talents
            w.Write(0);
        }

        // Set up this character according to the build
        public void setBuild(List<uint> build)
        {
            // Reset all talents to default values
            seatOfPants = false;
            // Resetting before the switch makes each call a full replacement. An id dropped from
            // the list turns its flag off, and an empty list leaves every flag false.
            naniteLattice = false;
            unibody = false;
            heightenedReflexes = false;

            holdTogether = false;
            fortified = false;
            nimble = false;

            moreViolence = false;
            moreNoise = false;
            staticCharge = false;
            tunedPolarity = false;
            elmoFire = false;
            electricOverload = false;
            enhancedArcs = false;
            heavyIons = false;

            fluxResonance = false;
            energyReverb = false;
            fluxCrescendo = false;

            hotSwap = false;
            flurry = false;
            freeDoubles = false;
            ammoRange = false;
            ammoSpeed = false;
            ammoTracking = false;
            energyTracking = false;

            ammoEfficient = false;
            bigMagazines = false;
            energyIncreasedAccuracy = false;
            energyRange = false;
            efficientEnergyStacks = false;
            energyCapacity = false;
            energyDamageCost = false;
            energyMountCharging = false;

            bonusMaxSpeed = false;
            lessExploding = false;
            beamCapAdd = false;
            beamCapMult = false;

            highQ = false;

            missileAccel = false;
            missileAgility = false;
            missileAgilityAgain = false;
            missileSpeed = false;
            missileSigniture = false;
            missileDuration = false;
            missileSmartLaunch = false;
            missileReloadSpeed = false;
            missileConservation = false;
            missileEfficiency = false;
            missileSecondaryBonus = false;

            noMagazineExplode = false;

            // Foreach id, flip the corresponding typed talent to true
            foreach (uint t in build)
            {
                // Set these talents
                switch (t)
                {

                    // There is no default case, so an id with no case here, such as anything below
                    // 10 or above 57, leaves every flag unchanged. A repeated id just sets the
                    // same flag again, so duplicates in the build are harmless.
                    case 10:
                        moreViolence = true; break;
                    case 11:
                        moreNoise = true; break;
                    case 12:
                        ammoRange = true; break;
                    case 13:
                        freeDoubles = true; break;

                    // Ids 10 to 19 match the Ammo weapons descriptors, one flag per id. The build
                    // list can come from getBuild or from CHARACTER_DATA, so the numbering here
                    // must stay in step with makeDescriptors.
                    case 14:
                        ammoEfficient = true; break;
                    case 15:
                        bigMagazines = true; break;
                    case 16:
                        flurry = true; break;
                    case 17:
                        ammoSpeed = true; break;
                    case 18:
                        ammoTracking = true; break;
                    case 19:
                        hotSwap = true; break;

                    // Ids 20 to 29 match the Energy weapons descriptors in the same order they are
                    // created.
                    case 20:
                        fluxResonance = true; break;
                    case 21:
                        energyIncreasedAccuracy = true; break;
                    case 22:
                        energyRange = true; break;
                    case 23:
                        efficientEnergyStacks = true; break;
                    case 24:
                        energyTracking = true; break;
                    case 25:
                        energyCapacity = true; break;
                    case 26:
                        energyDamageCost = true; break;
                    case 27:
                        energyMountCharging = true; break;

                    case 28:
                        energyReverb = true; break;
                    case 29:
                        fluxCrescendo = true; break;

                    // Ids 30 to 38 match the Construction descriptors. Note that 34 sets
                    // seatOfPants, the talent whose tooltip shows dodgeChance.
                    case 30:
                        holdTogether = true; break;

                    case 31:
                        nimble = true; break;
                    case 32:
                        bonusMaxSpeed = true; break;
                    case 33:
                        naniteLattice = true; break;
                    case 34:
                        seatOfPants = true; break;

                    case 35:
                        lessExploding = true; break;
                    case 36:
                        fortified = true; break;
                    case 37:
                        unibody = true; break;

                    case 38:
                        highQ = true; break;
                    // Id 38 closes Construction, and ids 39 to 45 match the beams category.
                    case 39:
                        heavyIons = true; break;
                    case 40:
                        beamCapAdd = true; break;
                    case 41:
                        beamCapMult = true; break;
                    case 42:
                        staticCharge = true; break;
                    case 43:
                        enhancedArcs = true; break;
                    case 44:
                        elmoFire = true; break;
                    case 45:
                        electricOverload = true; break;

                    // Ids 46 to 57 belong to the missiles category.
                    case 46:
                        missileAccel = true; break;
                    case 47:
                        missileAgility = true; break;
                    case 48:
                        missileAgilityAgain = true; break;
                    case 49:
                        missileSpeed = true; break;
                    case 50:
                        missileSigniture = true; break;
                    case 51:
                        missileDuration = true; break;
                    case 52:
                        missileSmartLaunch = true; break;
                    case 53:
                        missileReloadSpeed = true; break;

                    case 54:
                        missileConservation = true; break;
                    case 55:
                        missileEfficiency = true; break;
                    case 56:
                        missileSecondaryBonus = true; break;
                    case 57:
                        noMagazineExplode = true; break;
                }
            }
            // Save the build as for ourselves as well~
            if (CONFIG.rendering)
            {
                // The build is written to CHARACTER_DATA only when CONFIG.rendering is set.
                // Otherwise only the flags on this object change.
                CHARACTER_DATA.writeTalent(build);
            }
        }

        // make talent descriptors
        public void makeDescriptors()
        {
            // initialize descriptors
            descriptors = new List<TalentDescriptor>();

            // AMMO WEAPONS

            // More Violence
            TalentDescriptor t = new TalentDescriptor(10, "Ammo weapons", "micon_bal_doubleshot", gridSpot(1, 0));
            // Every node is built the same way. It gets an id, a category, an icon name and a grid
            // position, then a depth, an optional preReq or excludedBy, and finally a ToolTip with
            // a name, a description and stats. The id must equal the matching case in setBuild.
            // The category string must be spelled the same within a group, because checkAvailable
            // counts active nodes per exact string. Depth is the number of active talents in that
            // category needed before the node opens.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "More Violence";
            t.tip.description = "All of your turrets gain a chance to proc a double shot. On a double shot ammo based turrets reset their fire timer so they can instantly fire again from their magazine and energy based turrets use half of the normal energy so their next shot will be available sooner.";
            // Ratios are shown as percentages. For example, 0.05 shows as 5%.
            t.tip.addStat("Double shot", (doubleShotChance * 100).ToString() + "%", false);
            // List order matters. getBuild emits ids in this order, and checkAvailable scans nodes
            // in it.
            descriptors.Add(t);

            // More Noise
            t = new TalentDescriptor(11, "Ammo weapons", "micon_bal_firerate", gridSpot(0, 1));
            // Nodes 11 and 12 both sit at depth 1. With only talent 10 active, the Ammo count is
            // 1, so both open. With nothing in Ammo active, the category has no entry in depths
            // and neither opens.
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "More Noise";
            t.tip.description = "Passive increase to the fire rate of all ammo based turrets.";
            // A multiplier of 1.1 shows as 110%.
            t.tip.addStat("Multiplier", (turretFireRateMod * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More Range
            t = new TalentDescriptor(12, "Ammo weapons", "micon_bal_range", gridSpot(2, 1));
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "More range";
            t.tip.description = "Your ammo based bullets travel for a longer duration before despawning.";
            t.tip.addStat("Multiplier", (ammoBulletDuration * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More Chaos
            t = new TalentDescriptor(13, "Ammo weapons", "micon_bal_freedouble", gridSpot(1, 2));
            // Depth 2. For example, with 10 and 11 active the Ammo count is 2, which is enough to
            // open 13.
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "More chaos";
            t.tip.description = "Your ammo based double shots no longer use ammo.";
            descriptors.Add(t);

            // More efficiency
            t = new TalentDescriptor(14, "Ammo weapons", "micon_bal_freeshot", gridSpot(0, 3));
            // Depth 3 needs three active Ammo talents. For example, 10, 11 and 12 open this node.
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "More efficiency";
            t.tip.description = "Every shot with an ammo based weapon has a chance to not consume ammo.";
            t.tip.addStat("Chance", (saveAmmoChance * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More bullets
            t = new TalentDescriptor(15, "Ammo weapons", "micon_bal_capacity", gridSpot(0, 4));
            // Node 15 needs two things: at least four active Ammo talents, and talent 14 itself
            // active. With 10, 11, 12 and 14 active, the count is 4 and the prerequisite is met,
            // so 15 opens.
            t.depth = 4;
            // Available only while talent 14 is active.
            t.preReq = 14;
            t.tip = new ToolTip();
            t.tip.tip = "More bullets";
            t.tip.description = "Your ammo magazines come with a few extra bullets for free. You don't even have to spent more time charging!";
            t.tip.addStat("Magazine capacity", (magazineSize * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Flurry
            t = new TalentDescriptor(16, "Ammo weapons", "micon_bal_reloaddouble", gridSpot(1, 4));
            // Node 16 shares depth 4 with 15 but has no prerequisite, so the category count alone
            // decides whether it opens.
            t.depth = 4;
            t.tip = new ToolTip();
            t.tip.tip = "Flurry";
            t.tip.description = "Double shots from your ammo based turrets will increase the fire rate of all turrets by 10% for 30 * <shot delay> / <turret count> seconds.";
            descriptors.Add(t);

            // More speed
            t = new TalentDescriptor(17, "Ammo weapons", "micon_bal_speed", gridSpot(0, 5));
            t.depth = 5;
            t.tip = new ToolTip();
            t.tip.tip = "More speed";
            t.tip.description = "Increased veclocity of ammo based projectiles. This also increases range.";
            // The velocity multiplier is ammoBulletSpeed. This is a separate field from the
            // duration multiplier that talent 12 shows.
            t.tip.addStat("Multiplier", (ammoBulletSpeed * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More Tracking
            t = new TalentDescriptor(18, "Ammo weapons", "micon_bal_rotation", gridSpot(2, 5));
            t.depth = 5;
            t.tip = new ToolTip();
            t.tip.tip = "More tracking";
            t.tip.description = "Increased tracking speed of ammo based turrets.";
            t.tip.addStat("Multiplier", (turTracking * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Hot swap
            t = new TalentDescriptor(19, "Ammo weapons", "micon_bal_manreload", gridSpot(1, 6));
            // Depth 6 is the deepest Ammo node. There are ten Ammo nodes, so six of the other nine
            // must be active for this one to open.
            t.depth = 6;
            t.tip = new ToolTip();
            t.tip.tip = "Hot swap";
            t.tip.description = "Manually reloading your turrets returns any unspent energy from the magazines into your ships capacitors and skips the reload timer. Also doubles the duration of flurry.";
            descriptors.Add(t);


            // ENERGY WEAPONS

            // Flux resonance
            t = new TalentDescriptor(20, "Energy weapons", "micon_ene_buildup", gridSpot(5, 0));
            // The Energy tree fills grid columns 4 to 6. This depth-0 node has no prerequisite and
            // no exclusion, so checkAvailable always marks it available. Its tooltip adds no
            // stats, so only the description is shown.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Flux resonance";
            t.tip.description = "Your energy turrets build up fields of high energy flux. By tuning the output of your weapons to resonate with this flux you can increase the damage of your weapons by a portion of the energy that you spend on shooting. For every 10 energy spent firing energy turrets gain a stack of Flux resonance which increases the damage of energy turrets but makes subsequent stacks harder to gain. Stacks drop off at a constant rate.";
            descriptors.Add(t);

            // Increased Accuracy
            t = new TalentDescriptor(21, "Energy weapons", "micon_ene_accuracy", gridSpot(4, 1));
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "Noise cancellation";
            t.tip.description = "Increase the accuracy of your energy turrets.";
            t.tip.addStat("Accuracy cone width", (energyInccuracyRatio * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Energy range
            t = new TalentDescriptor(22, "Energy weapons", "micon_ene_range", gridSpot(6, 1));
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "Enhanced wave propogation";
            t.tip.description = "Your energy based bullets travel for a longer duration before despawning. Attacks with no travel time instead have their range increased.";
            // The value comes from ammoBulletDuration, the same field talent 12 displays, so both
            // tooltips always show the same number.
            t.tip.addStat("Multiplier", (ammoBulletDuration * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Harmonic coupling
            t = new TalentDescriptor(23, "Energy weapons", "micon_ene_ress", gridSpot(5, 2));
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "Harmonic coupling";
            // The tooltip adds no stat line here, because the change is written into the
            // description text.
            t.tip.description = "The additional cost of gaining flux resonance stacks is reduced from 2 energy per stack to 1 energy per stack.";
            descriptors.Add(t);

            // More Tracking
            t = new TalentDescriptor(24, "Energy weapons", "micon_ene_rotation", gridSpot(4, 3));
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "Magnetic actuators";
            t.tip.description = "Increased tracking speed of energy based turrets.";
            // turTracking is shared with Ammo talent 18, so both tracking tooltips show the same
            // multiplier.
            t.tip.addStat("Multiplier", (turTracking * 100).ToString() + "%", false);
            descriptors.Add(t);            

            // More capacity
            t = new TalentDescriptor(25, "Energy weapons", "micon_ene_capacity", gridSpot(6, 3));
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "Secondary field coils";
            t.tip.description = "Increases the storage capacity of energy turrets.";
            t.tip.addStat("Multiplier", (energyCapacityIncrease * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More power
            t = new TalentDescriptor(26, "Energy weapons", "micon_ene_power", gridSpot(5, 4));
            // Depth 4 in Energy. For example, 20, 21, 22 and 23 active give a count of 4.
            t.depth = 4;
            t.tip = new ToolTip();
            t.tip.tip = "Heat sheilding";
            t.tip.description = "Allows you to turn your energy turrets up to 11 increasing both their damage and their energy cost. What's the bonus? The extra energy spent generates flux resonance stacks.";
            t.tip.addStat("Multiplier", (energyDamageCostRatio * 100).ToString() + "%", false);
            descriptors.Add(t);

            // More efficiency
            t = new TalentDescriptor(27, "Energy weapons", "micon_ene_secondary", gridSpot(5, 5));
            t.depth = 5;
            t.tip = new ToolTip();
            t.tip.tip = "Superfluid plasma";
            t.tip.description = "Increase the maximum rate that energy can move through your turret mounts allowing you to make use of more parallel conduit connections to charge energy turrets faster.";
            t.tip.addStat("Multiplier", (energyChargeRatio * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Reverb
            t = new TalentDescriptor(28, "Energy weapons", "micon_ene_drain", gridSpot(4, 6));
            // Nodes 28 and 29 both sit at depth 6 without excluding each other. Once six Energy
            // talents are active, both can be taken.
            t.depth = 6;
            t.tip = new ToolTip();
            t.tip.tip = "Energetic reverberation";
            t.tip.description = "In order to sustain damage output longer in situations where energy is limited, you tap into the energy flux built up by previous attacks to recharge your capacitors. Gaining a stack of flux resonance returns a bit of energy to a random capacitor in your ship.";
            t.tip.addStat("Energy returned", energyReverbAmt.ToString(), false);
            descriptors.Add(t);

            // More focus
            t = new TalentDescriptor(29, "Energy weapons", "micon_ene_focus", gridSpot(6, 6));
            t.depth = 6;
            t.tip = new ToolTip();
            t.tip.tip = "Flux crescendo";
            t.tip.description = "In order to increase damage output in situations where energy is not limited, you use energy directly from your capacitors to help maintain the Flux resonance created by your energy turrets. Flux resonance stacks gained after 100 stacks remove (stacks - 100) energy from your capacitors and prevent stacks from dropping off for a while";
            descriptors.Add(t);


            // CONSTRUCTION

            // More integrity
            t = new TalentDescriptor(30, "Construction", "micon_str_integrity", gridSpot(16, 0));
            // Construction fills columns 16 to 18, so gridSpot(16, 0) places this node at (1003,
            // 0), well to the right of the weapon trees.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Hold together";
            t.tip.description = "Structure modules provide more structural integrity.";
            t.tip.addStat("Multiplier", (integrityMultiplier * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Movement
            t = new TalentDescriptor(31, "Construction", "micon_str_side", gridSpot(18, 0));
            // Nodes 30 and 31 are both depth 0, so either can be the first Construction pick. Each
            // one then counts toward the depth of the rest.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Nimble navigator";
            t.tip.description = "A maneuverability talent that benefits small ships. This talent improves lateral acceleration, and is beneficial on platforms that are more maneuverable than substantive. It allows thrusters to contribute towards top speed and forward acceleration. Also your thrusters will act as if they are further from the center than they actually are.";
            // These three stats use fixed literals instead of tuning fields, so changing a field
            // above does not change them. 150d prints as 150 and 10 as 10.
            t.tip.addStat("Lateral acceleration multiplier", 150d.ToString() + "%", false);
            t.tip.addStat("Thrusters contrib -> accel", 50d.ToString() + "%", false);
            t.tip.addStat("Thruster lever arm increase", 10.ToString() + " pix", false);
            descriptors.Add(t);

            // Aux Power
            t = new TalentDescriptor(32, "Construction", "micon_str_travel", gridSpot(17, 1));
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "Load balancing";
            t.tip.description = "Designing starships is confusing and hard. With this talent we learn that it matters where we place our engines and can retool them to be a little less wrong. This way the computer has an easier time balancing forward thrust and our top speed can be increased.";
            t.tip.addStat("Acceleration multiplier", (playerAccelBonusRatio * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Naniite Lattice
            t = new TalentDescriptor(33, "Construction", "micon_str_repair", gridSpot(16, 2));
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "Nanite lattice";
            t.tip.description = "Your armor is filled with an intricate network of passages that small robots can move through constantly repairing any damage they may find. The down side is that robots are easily disoriented by heavy G forces. For every 4 seconds that you don't turn your ship, gain a buff that quickly repairs armor tiles.";
            descriptors.Add(t);

            // Heightened reflexes
            t = new TalentDescriptor(34, "Construction", "micon_str_dodge", gridSpot(18, 2));
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "Fly by the seat of your pants";
            t.tip.description = "You become twitchy, always reacting to the slightest stimulus with extreme and sometimes unreasonable actions. You have found it enables you to dodge bullets when flying small ships, but you no longer have the attention span for long arduous maneuvers, causing complicated maneuvers in large ships to take unreasonably long. (ships size has a more drastic effect on turn rate)";
            t.tip.addStat("Dodge chance", (dodgeChance * 100).ToString() + "%", false);
            // The exponent increase is printed without scaling or a percent sign, so 0.1 reads as
            // 0.1.
            t.tip.addStat("Inertia exponent increase", (turnInertiaExpAdd).ToString(), false);
            descriptors.Add(t);

            // Reactor Radiatos
            t = new TalentDescriptor(35, "Construction", "micon_str_safereactor", gridSpot(17, 3));
            // Depth 3 needs three active Construction talents. For example, 30, 31 and 32 open it.
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "OSHA compliance";
            t.tip.description = "Pesky future space laws say you aren't allowed to design ships that explode, or set on fire. You had been ignoring those laws until you found out that this talent could implement their requirements for you at no added cost. Reduces the chance for your reactors to explode and your capacitors to catch fire.";
            t.tip.addStat("Reactor explosion chance", (reducedSplodeChance * 100).ToString() + "%", false);
            t.tip.addStat("Capacitor fire chance", (reducedFireChance * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Fortified
            t = new TalentDescriptor(36, "Construction", "micon_str_bulkhead", gridSpot(16, 4));
            t.depth = 4;
            // Paired with 37, which names 36 in turn.
            t.excludedBy = 37;
            t.tip = new ToolTip();
            t.tip.tip = "Fortified bulkheads";
            t.tip.description = "Armor is your style and you have learned to pile it on thick. Sacrifice a bit of structural integrity to drastically increase the energy threshold needed to damage your armor and the maximum amount that incoming damage can be reduced. This talent will significantly improve the properties of ships with thick armor.";
            // Cast to long before negating, because negating the uint directly would not give a
            // negative number. This shows -100000.
            t.tip.addStat("Structural integrity", (-(long)integritySubtracted).ToString(), false);
            // This line and the next give fixed text rather than values taken from a tuning field.
            t.tip.addStat("Armor damage nullification", "+100%", false);
            t.tip.addStat("Minimum damage reduced from 8 to 2", "", false);
            descriptors.Add(t);

            // Unibody
            t = new TalentDescriptor(37, "Construction", "micon_str_nimble", gridSpot(18, 4));
            // Node 37 names 36 as its excluder, which completes the pair. If a loaded build holds
            // both, each finds its partner active, both become unavailable, and buildDescriptors
            // switches both off.
            t.depth = 4;
            t.excludedBy = 36;
            t.tip = new ToolTip();
            t.tip.tip = "Unibody design";
            t.tip.description = "You like a ship with a rigid structure that can distribute the energy from large blasts. Your ships gain structural integrity and all incoming damage is reduced by a percentage, but your armor hardness is drastically reduced making it harder to completely absorb the damage from small attacks.";
            t.tip.addStat("Structural integrity", (integrityAdded).ToString(), false);
            t.tip.addStat("Global damage mitigation", (30).ToString() + "%", false);
            t.tip.addStat("Minimum damage increased from 8 to 16", "", false);
            descriptors.Add(t);

            // Fanciful fluids
            t = new TalentDescriptor(38, "Construction", "micon_str_cooling", gridSpot(17, 5));
            // Depth 5 needs five active Construction talents, the most that any node in this
            // category requires.
            t.depth = 5;
            t.tip = new ToolTip();
            t.tip.tip = "High Q fields";
            t.tip.description = "You polish your reactor's magnetic containment fields, completely disregarding how absurd that would be. The result is a Q value for generation efficiencies that is actually above 1, you generate more energy than negative energy! You suspect you might be polluting some alternate dimension with negative energy but who cares! Your reactors can now run even when they aren't connected to a single radiator, although the effect is too weak to abandon radiators entirely.";
            t.tip.addStat("Passive radiation", (reactMaxHeatLost * 100).ToString() + "% max heat/s", false);
            descriptors.Add(t);


            // PARTICLE BEAMS

            // Heavy ions
            t = new TalentDescriptor(39, "beams", "micon_beam_empower", gridSpot(9, 0));
            // Beams fill columns 8 to 10, and their category is spelled in lower case. That exact
            // spelling is what checkAvailable counts.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Heavy ions";
            t.tip.description = "Beam weapons apply their damage more frequently. This increases the rate they deal damage and enhances the rate at which they apply any special on hit effects.";
            t.tip.addStat("Time between applications", (beamRateMod * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Flat capacitor upgrade
            t = new TalentDescriptor(40, "beams", "micon_beam_flat", gridSpot(8, 1));
            t.depth = 1;
            // Paired with 41. Only one capacitor upgrade can be taken.
            t.excludedBy = 41;
            t.tip = new ToolTip();
            t.tip.tip = "Extra capacitor";
            t.tip.description = "You build your beam emitters with an extra capacitor that you found lying around. It adds a fixed amount of capacity to every beam emitter regardless of size. Never hurts to have more capacity. Some people say \"this isn't mathematically superior\" or \"it wastes space\", but can mathematicians explain why more capacity wouldn't be better? I think not.";
            t.tip.addStat("Capacity added", emitterAddCap.ToString(), false);
            descriptors.Add(t);

            // Mult capacitor upgrade
            t = new TalentDescriptor(41, "beams", "micon_beam_capacity", gridSpot(10, 1));
            // Nodes 40 and 41 share depth 1, so one active beam talent, such as 39, opens both.
            // Picking either one then closes the other.
            t.depth = 1;
            t.excludedBy = 40;
            t.tip = new ToolTip();
            t.tip.tip = "Improved capacitors";
            t.tip.description = "Why would you waste that last bit of space putting in a single capacitor when your emitter already has so many capacitors? Use the space to improve all capacitors and gain a percentage increase to the capacity of all emitters. Way smarter than that other talent.";
            t.tip.addStat("Capacity multiplied", (emitterMultCap * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Electric charge buildup
            t = new TalentDescriptor(42, "beams", "micon_beam_static", gridSpot(10, 2));
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "Static charge";
            t.tip.description = "It has been found that firing a beam of particles at someone tends to get them covered in particles. So why not send charged particles? By Ionizing your particle streams you can build up static charge on your enemy which you will see as glowing points on their hull. Hit those points with a direct attack and lightning will arc through their hull causing random damage.";
            // Printed raw, so 0.5 reads as 0.5 with no percent.
            t.tip.addStat("Charge added per tick", beamChargeAdded.ToString(), false);
            descriptors.Add(t);

            // Bigger zaps
            t = new TalentDescriptor(43, "beams", "micon_beam_multi", gridSpot(10, 3));
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "Only the best ions";
            t.tip.description = "Filter your ions to ensure that only the best quality particles reach your target. This ensures that you can cause twice as many lightning arcs.";
            // Scaled by 100, so the ratio of 2 reads as 200.
            t.tip.addStat("Quantity of arcs", (beamZapRatioBonus * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Le ball of fire
            t = new TalentDescriptor(44, "beams", "micon_beam_flame", gridSpot(9, 4));
            // Depth 3, but placed on grid row 4. Position and depth are set independently.
            t.depth = 3;
            // Nodes 44 and 45 exclude each other. For example, with 39, 40 and 42 active the beam
            // count is 3 and both open. Activating 44 then makes 45 unavailable on the next check.
            t.excludedBy = 45;
            t.tip = new ToolTip();
            t.tip.tip = "St Elmo's fire";
            t.tip.description = "Named after St. Erasmus of Formia. The phenomenon sometimes appeared on ships at sea during thunderstorms and was regarded by sailors with religious awe for its glowing ball of light. Sailors may have considered St. Elmo's fire as a good omen until they realized their space ship was on fire and they were going to die horrible deaths burned alive in the oven-like metal death trap of their burning ships. Adds a chance for lightning arcs to start fires.";
            t.tip.addStat("Chance per arc", (beamFireChance * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Electric overload
            t = new TalentDescriptor(45, "beams", "micon_beam_drain", gridSpot(10, 4));
            // Same depth as 44 and in the same grid row. Only the column differs.
            t.depth = 3;
            t.excludedBy = 44;
            t.tip = new ToolTip();
            t.tip.tip = "Electric overload";
            t.tip.description = "For no good reason at all, your lightning arcs now seem to get into power systems and reap havok. Lightning arcs remove a little energy from a random module every time they jump to a new location.";
            // overloadAmount is stored as -10 and negated here, so the tooltip shows 10.
            t.tip.addStat("Energy removed per arc", ((-overloadAmount)).ToString(), false);
            descriptors.Add(t);


            // MISSILES

            // More acceleration
            t = new TalentDescriptor(46, "missiles", "micon_mis_acceleration", gridSpot(12, 0));
            // Missiles fill columns 12 to 14. Nodes 46 and 47 are both depth 0, so either can
            // start the category.
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Missile Acceleration";
            t.tip.description = "Your missiles accelerate more during flight increasing their maximum range and making them harder to shoot.";
            t.tip.addStat("Multiplier", (missileAccelAmt).ToString(), false);
            descriptors.Add(t);

            // More agility
            t = new TalentDescriptor(47, "missiles", "micon_mis_turnrate", gridSpot(14, 0));
            t.depth = 0;
            t.tip = new ToolTip();
            t.tip.tip = "Missile Agility";
            t.tip.description = "Increases the turn rate of all missiles.";
            t.tip.addStat("Multiplier", (missileAgilityAmt).ToString(), false);
            descriptors.Add(t);

            // More agility again
            t = new TalentDescriptor(48, "missiles", "micon_mis_turnrate", gridSpot(14, 1));
            // If only 47 is active, the missile count of 1 meets depth 1 and the prerequisite
            // holds, so 48 opens. If only 46 is active instead, the count still meets 1, but the
            // prerequisite fails and 48 stays closed.
            t.depth = 1;
            // Available only while talent 47 is active.
            t.preReq = 47;
            t.tip = new ToolTip();
            t.tip.tip = "Missile Agility again";
            t.tip.description = "Increases the turn rate of all missiles even more.";
            t.tip.addStat("Multiplier", (missileAgilityAmt).ToString(), false);
            descriptors.Add(t);

            // Faster missiles
            t = new TalentDescriptor(49, "missiles", "micon_mis_initialspeed", gridSpot(12, 1));
            t.depth = 1;
            t.tip = new ToolTip();
            t.tip.tip = "Missile Speed";
            t.tip.description = "Increases the base speed of missiles.";
            t.tip.addStat("Multiplier", (missileSpeedAmt).ToString(), false);
            descriptors.Add(t);

            // Evasion
            t = new TalentDescriptor(50, "missiles", "micon_mis_evasion", gridSpot(13, 2));
            t.depth = 2;
            t.tip = new ToolTip();
            t.tip.tip = "Missile survivability";
            t.tip.description = "With the invention of affordable quantum computing, producing sentient software has become trivially easy. As such, with this mastery we can grant all missiles a soul, free will, and a healthy fear of death, drastically reducing the chance that they will be shot down by enemy point defense. Just make certain your ordinance never finds out what happens when they reach their target.";
            // Fixed text, not taken from missileSignitureAmt.
            t.tip.addStat("Collision radius reduction", "50%", false);
            descriptors.Add(t);

            // Fuel savings
            t = new TalentDescriptor(51, "missiles", "micon_mis_fuel", gridSpot(12, 3));
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "Fuel efficiency";
            t.tip.description = "Your missiles will take longer to run out of fuel.";
            t.tip.addStat("Duration multiplier", (missileDurationAmt).ToString(), false);
            descriptors.Add(t);

            // Faster launcher
            t = new TalentDescriptor(52, "missiles", "micon_mis_turnfirst", gridSpot(14, 3));
            t.depth = 3;
            t.tip = new ToolTip();
            t.tip.tip = "Smart launch";
            t.tip.description = "Missiles now orient themselves towards their target before starting their engines.";
            descriptors.Add(t);

            // Faster loading
            t = new TalentDescriptor(53, "missiles", "micon_mis_reloadtime", gridSpot(13, 4));
            // Depth 4 needs four active missile talents, for example 46, 47, 48 and 49.
            t.depth = 4;
            t.tip = new ToolTip();
            t.tip.tip = "Fast loading";
            t.tip.description = "Missile tubes reload faster.";
            t.tip.addStat("Reload time reduced", "50%", false);
            descriptors.Add(t);

            // Don't eject
            t = new TalentDescriptor(54, "missiles", "micon_mis_storage", gridSpot(14, 6));
            // Placed on grid row 6 but set to depth 5. The row only decides the screen position.
            t.depth = 5;
            // Paired with 55.
            t.excludedBy = 55;
            t.tip = new ToolTip();
            t.tip.tip = "Ordinance overload";
            t.tip.description = "You just love warheads so much the things are lying around everywhere. Sometimes you fire a missile only to find out there is still a missile in the tube ready to launch. It seems kind of unsafe to be honest but hey, whatever works.";
            t.tip.addStat("Chance to not consume ammo", (missileConservationChance * 100).ToString() + "%", false);
            descriptors.Add(t);

            // Faster production
            t = new TalentDescriptor(55, "missiles", "micon_mis_fabrication", gridSpot(12, 6));
            // Same depth as 54. Once five missile talents are active, both 54 and 55 open until
            // one of them is picked.
            t.depth = 5;
            t.excludedBy = 54;
            t.tip = new ToolTip();
            t.tip.tip = "Skilled manufacturing";
            t.tip.description = "Your missile factories produce missiles much more efficiently costing less energy per missile and taking less time to build.";
            t.tip.addStat("Construction multiplier", (missileEfficiencyRate).ToString(), false);
            descriptors.Add(t);

            // No detonate ammo clips
            t = new TalentDescriptor(57, "missiles", "micon_mis_clipexplosion", gridSpot(13, 5));
            // Depth 5 with no prerequisite and no exclusion, so five active missile talents are
            // enough to open it.
            t.depth = 5;
            t.tip = new ToolTip();
            t.tip.tip = "Unarmed warheads";
            t.tip.description = "In the future it is totally impossible for a warhead to detonate accidentally...Well unless you store them all armed all the time. Realizing your mistake, you now disarm warheads for storage and as a result magazines can no longer detonate when damaged.";
            descriptors.Add(t);
        }

        // Return the position of a talent node on the tree grid
        Microsoft.Xna.Framework.Vector2 gridSpot(int x, int y)
        {
            // Spacings
            float spaceX = 59f;
            // Spacing is the same on both axes, so nodes form a square lattice. Only x gets the
            // offset of 59 through e, and s leaves y starting at zero.
            float spaceY = 59f;

            float e = 59f;
            float s = 0f;

            // With a 59 spacing and a 59 x offset, gridSpot(1, 0) gives (118, 0) and gridSpot(16,
            // 4) gives (1003, 236).
            return new Microsoft.Xna.Framework.Vector2(e + (x * spaceX), s + (y * spaceY));
        }

        // When hitting done, get the descriptors and save that as the current build
        public void getBuild()
        {
            // A fresh list in descriptor order, not click order. Only active nodes are kept.
            talentBuild = new List<uint>();
            // Iterating the descriptors rather than the old talentBuild means any id without a
            // node, or any node not active now, drops out of the new build.
            foreach (TalentDescriptor t in descriptors)
            {
                if (t.active)
                {
                    // Only the id is copied. The descriptor's availability is not checked here, so
                    // whatever is active when the tree closes becomes the build.
                    talentBuild.Add(t.id);
                }
            }
            // Recompute stats and save the choice
            setBuild(talentBuild);
        }

        // when opening the talent tree
        public void buildDescriptors()
        {
            // reset depth
            depths = new Dictionary<string, int>();

            // Clear node states left over from an earlier session
            foreach (TalentDescriptor td in descriptors)
                td.active = false;

            // Foreach loaded talent
            foreach (uint id in talentBuild)
            {
                // Find and set that id
                foreach (TalentDescriptor td in descriptors)
                {
                    // Linear search over all descriptors for each loaded id. An id with no
                    // descriptor is skipped silently.
                    if (td.id == id)
                    {
                        td.active = true;    
                        // This tally counts a duplicated id in talentBuild twice. checkAvailable
                        // replaces the dictionary with its own count over the active flags, where
                        // each node counts once however often its id appears.
                        if (depths.ContainsKey(td.category))
                            depths[td.category]++;
                        else
                            depths[td.category] = 1;
                    }
                }
            }

            // Availability is computed from the activations restored above. Loaded talents that
            // fail the rules are then switched off below.
            checkAvailable();

            // Switching off happens in a single pass, and checkAvailable is not run again here.
            // The available flags therefore still describe the state before these nodes were
            // turned off, until the next call.
            foreach (TalentDescriptor td in descriptors)
            {
                if (!td.available)
                {
                    // For example, a build holding both 54 and 55 loses both here, because each
                    // one blocked the other during the check.
                    td.active = false;
                }
            }
        }

        /// <summary>
        /// Shared by buildDescriptors and checkAvailable, and reassigned by each.
        /// </summary>
        Dictionary<string, int> depths;
        /// <summary>
        /// Recomputes the available flag of every descriptor from the current active flags, and
        /// never changes active itself, which is left to callers such as buildDescriptors. A node
        /// passes when its category count reaches its depth and its prerequisite, if any, is
        /// active. Even then, an active partner named in excludedBy blocks it.
        /// </summary>
        public void checkAvailable()
        {
            // reset depth
            depths = new Dictionary<string, int>();

            // Find and count
            foreach (TalentDescriptor td in descriptors)
            {
                // A category with no active node gets no entry in the dictionary, and the depth
                // test below treats that as failing.
                if (td.active)
                {
                    if (depths.ContainsKey(td.category))
                        depths[td.category]++;
                    else
                        depths[td.category] = 1;
                }
            }

            // Now make sure all active tiles are available
            foreach (TalentDescriptor td in descriptors)
            {
                // Every node starts out unavailable on each pass, so a result from an earlier call
                // never carries over.
                td.available = false;
                if (td.depth > 0)
                {
                    // A node at depth d needs at least d active talents in its own category. The
                    // count includes the node itself when it is active. For example, a lone active
                    // depth-1 node counts 1, which meets 1, so it stays available.
                    if (depths.ContainsKey(td.category) && depths[td.category] >= td.depth)
                    {
                        // For example, node 15 at depth 4 fails here if 14 is inactive, even when
                        // four other Ammo nodes are active.
                        if (td.preReq > 0)
                        {
                            // A prerequisite counts only while the prerequisite node is active.
                            // Just being available is not enough.
                            foreach (TalentDescriptor act in descriptors)
                            {
                                // The scan keeps going after a match. Ids are unique in this
                                // descriptor list, so the outcome is the same.
                                if (act.id == td.preReq && act.active)
                                    td.available = true;
                            }
                        }
                        else
                        {
                            td.available = true;
                        }
                    }
                }
                else
                {
                    // Depth-0 nodes skip the category count and only need their prerequisite, if
                    // they have one.
                    if (td.preReq > 0)
                    {
                        // None of the depth-0 nodes built in makeDescriptors has a prerequisite,
                        // so with this tree they all reach the else branch and are available.
                        foreach (TalentDescriptor act in descriptors)
                        {
                            if (act.id == td.preReq && act.active)
                                td.available = true;
                        }
                    }
                    else
                    {
                        // A depth-0 node is still subject to the exclusion test that follows.
                        td.available = true;
                    }
                }
                // Exclusion is checked after the depth and prerequisite tests, so an active
                // excluding talent always wins. Each pair of mutually exclusive talents names the
                // other in excludedBy, so whichever is picked blocks its partner.
                if (td.excludedBy > 0)
                {
                    // For example, with 54 active and 55 inactive, node 55 fails here. Node 54
                    // stays available for as long as 55 remains inactive.
                    foreach (TalentDescriptor act in descriptors)
                    {
                        if (act.id == td.excludedBy && act.active)
                            td.available = false;
                    }
                }

            }
        }
    }
}
