/*
 * Feeds a mounted turret with energy through two concurrent queues that configure takes from that
 * turret. In energy mode, update subtracts the shot costs found in energyUsed and puts the current
 * charge into energyReports whenever it changes, and at least every two seconds. In ammo mode,
 * update spends goo and a full charge per batch, and reports the spent charge only after the
 * previous report has been taken off the queue. configure also sets capacity from the turret,
 * finds its pivot tile and measures the firing arc from nearby turret-track tiles. Player talents
 * are checked on the first update and then every 6001 updates, and they stop being checked once
 * any of them is applied.
 */
namespace CoOpSpRpG
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    /** Supplies energy to mounted turret. */
    public class PoweredTurretMount : PowerUser
    {
        public Turret mounted;
        public TurretTrackLocator[] track;
        public float arc;
        public float direction;
        public bool fullCircle;
        public bool xPieBarrier;
        public int pivotX;
        public int pivotY;
        public Vector2 offset;
        /// <summary>
        /// Same queue object as the turret's energyUsed once configure has run; update takes every
        /// entry out and subtracts it as a shot cost.
        /// </summary>
        public ConcurrentQueue<float> energyUsed;
        /// <summary>
        /// Same queue object as the turret's energyReports once configure has run. It carries
        /// charge levels in energy mode and the spent charge of each batch in ammo mode.
        /// </summary>
        public ConcurrentQueue<float> energyReports;
        public MountType mountType;
        public float gooUse = 0.1F;  // for manufacturing ammo
        private bool gooAlert = true;
        private bool talentsSet;
        public bool usesAmmo;
        /// <summary>
        /// Starts above the 6000 threshold, so the first update already checks talents.
        /// </summary>
        private int talentChecker = 10000;
        private float lastPower;
        private float periodicSyncTimer;

        public PoweredTurretMount(ModTile[] list) : base(list) 
        {
            this.type = ModuleType.powered_mount;
            this.capacity = 0;
        }

        public PoweredTurretMount() 
        {
            this.type = ModuleType.powered_mount;
            this.capacity = 1;
            this.currentPower = 0;
        }

        /// <summary>
        /// Announces the loss unless the break comes from shard removal; the base whenBroken is not
        /// called.
        /// </summary>
        public override void whenBroken(bool shardRemoval)
        {
            if (shardRemoval == false && this.cosm != null)
            {
                this.cosm.announce("-turret", 1);
            }
        }

        /// <summary>
        /// Unlike PowerUser.tryAttach, this lets a plain PowerUser instance in, and refuses only
        /// subclasses of PowerUser.
        /// </summary>
        public override void tryAttach(Module mod)
        {
            if ((mod.GetType() == typeof(Powered) || (mod.GetType().IsSubclassOf(typeof(Powered)) && 
                !mod.GetType().IsSubclassOf(typeof(PowerUser)))))
            {
                Powered localMod = mod as Powered;
                if (!this.attached.Contains(localMod))
                {
                    this.attached.Add(localMod);
                }
            }
        }

        public override void whenRepaired()
        {
            base.whenRepaired();
        }

        public override void update(float elapsed)
        {
            if (!this.talentsSet)
            {
                // Talents are tried only for a mount on the player's current cosm that uses energy
                // rather than ammo.
                this.talentChecker++;
                if (this.talentChecker > 6000)
                {
                    this.talentChecker = 0;

                    if (this.cosm == PROCESS_REGISTER.currentCosm && !this.usesAmmo)
                    {
                        // Every talent that applies sets talentsSet, so all talents active at this
                        // moment are applied together, and later checks are skipped. Example with
                        // made-up ratios 0.8 and 1.25: capacity 100 becomes 80, then 100.
                        if (PLAYER.talents.energyDamageCost)
                        {
                            this.capacity *= PLAYER.talents.energyDamageCostRatio;
                            if (this.mounted != null)
                            {
                                this.mounted.maxEnergy = this.mounted.maxEnergy * PLAYER.talents.energyDamageCostRatio;
                                this.mounted.shotCost = this.mounted.shotCost * PLAYER.talents.energyDamageCostRatio;
                            }
                            this.talentsSet = true;
                        }
                        if (PLAYER.talents.energyCapacity)
                        {
                            this.capacity = this.capacity * PLAYER.talents.energyCapacityIncrease;
                            if (this.mounted != null)
                            {
                                this.mounted.maxEnergy = this.mounted.maxEnergy * PLAYER.talents.energyCapacityIncrease;
                            }
                            this.talentsSet = true;
                        }
                        if (PLAYER.talents.energyMountCharging)
                        {
                            this.rate *= PLAYER.talents.energyChargeRatio;
                            this.talentsSet = true;
                        }
                    }
                }
            }

            // ammo production.
            if (this.usesAmmo)
            {
                // A report still in the queue means the previous batch has not been taken yet, so
                // no goo or power is spent.
                if (this.energyReports.Count < 1)  // hold back if objects haven't processed previous ammo batch.
                {
                    // attempt to get more goo if we are out.
                    if (this.goo < this.gooUse)
                    {
                        // Asks the cosm for goo with argument 1 and adds whatever it returns.
                        this.goo += this.cosm.requestTakeGoo(1);
                        if (this.goo < this.gooUse)  // announce failure.
                        {
                            // gooAlert limits the warning to once per shortage; a later successful
                            // draw turns it back on.
                            if (this.gooAlert)
                            {
                                this.cosm.announce("-insufficient goo", 50);
                                if (this.cosm == PROCESS_REGISTER.currentCosm)
                                {
                                    SCREEN_MANAGER.widgetChat.AddMessage(
                                        "A weapon mount failed to find sufficient grey goo in ship cargo to manufacture its ammo",
                                        MessageTarget.Blue_Screen);
                                }
                                this.gooAlert = false;
                            }
                        }
                        else  // success
                        {
                            this.gooAlert = true;
                        }
                    }
                    else if (this.currentPower >= this.capacity)
                    {
                        // deplete energy for building ammunition and report count periodically.
                        this.goo -= this.gooUse;
                        // A batch needs a full charge. The whole charge is queued and zeroed, so
                        // the next batch waits until takePower has refilled the mount to capacity.
                        this.energyReports.Enqueue(this.currentPower);
                        this.currentPower = 0;
                    }
                }
            }
            else
            {
                // deplete energy for shooting.
                float shotCost;
                // Takes out, in one go, every shot cost queued since the last update.
                while (this.energyUsed.TryDequeue(out shotCost))
                {
                    this.currentPower -= shotCost;
                }

                // report status to turret.
                if (this.currentPower != this.lastPower)
                {
                    // Reports only on change, and restarts the periodic timer so the two-second
                    // resend counts from the last report.
                    this.energyReports.Enqueue(this.currentPower);
                    this.lastPower = this.currentPower;
                    this.periodicSyncTimer = 0;
                }
            }

            this.periodicSyncTimer += elapsed;
            // Sends a report every two seconds even with no change, so the turret's copy stays in
            // step. This applies only in energy mode.
            if (this.periodicSyncTimer > 2.0F && !this.usesAmmo)  // periodically also report power regardless.
            {
                this.energyReports.Enqueue(this.currentPower);
                this.lastPower = this.currentPower;
                this.periodicSyncTimer = 0;
            }
        }

        public override void gotPower()
        {
            base.gotPower();
        }

        /// <summary>
        /// Run after mounted is set. Without a turret it only makes empty queues, so update still
        /// has queues to use.
        /// </summary>
        public void configure(ModTile[] allTiles, int width)
        {
            if (this.mounted != null)  // in case we don't have a mount
            {
                // let mount write to our queue.
                this.energyReports = this.mounted.energyReports;
                this.energyUsed = this.mounted.energyUsed;

                // power values based on mount.
                this.capacity = this.mounted.maxEnergy + 0.001F;  // give a little extra room to compensate for floating point errors.
                // The mount starts full. In energy mode rate equals capacity, so the mount's own
                // rate never limits a refill to less than a full charge.
                this.currentPower = this.capacity;
                if (!this.usesAmmo)
                {
                    this.rate = this.capacity;
                }

                // determine tile mount is pivoting on.
                int tile = this.tiles[0].X + this.pivotX + this.pivotY * width;
                // tiles[0].X is used as a flat tile index. Example: X 130, pivotX 1, pivotY 2 and
                // width 20 give 130 + 1 + 40 = 171.
                this.mounted.pivotTile = (uint)tile;

                // determine arc for output.
                if (this.track == null)
                {
                    // no turret track, use entire circle.
                    this.direction = 0;
                    this.arc = 0;
                    // Returns before the block that sends values to the turret, so the turret's
                    // direction, arc and useAmmo are not set on this path.
                    return;
                }
                else
                {
                    // make sure our track is in a viable location.
                    bool goAhead = false;
                    int firstRemovedIndex = -1;
                    // Checks each track entry. goAhead is set if any entry sits on a Turret_Track
                    // tile. firstRemovedIndex ends as the last entry that does not: one that is
                    // out of range, empty, or owned by another module.
                    for (int i = 0; i < this.track.Count(); i++)
                    {
                        int location = this.location + this.track[i].Y * width + this.track[i].X;
                        if (location < allTiles.Count() && location >= 0 && allTiles[location] != null && allTiles[location].owner != null)
                        {
                            if (allTiles[location].owner.type == ModuleType.Turret_Track)
                            {
                                goAhead = true;
                            }
                            else
                            {
                                firstRemovedIndex = i;
                            }
                        }
                        else
                        {
                            firstRemovedIndex = i;
                        }
                    }

                    // No track piece in place leaves a zero arc, the same result as having no
                    // track.
                    if (goAhead == false)  // nope.
                    {
                        this.direction = 0;
                        this.arc = 0;
                    }
                    else if (firstRemovedIndex == -1)  // 360 full circle
                    {
                        // With every entry on track, arc is set to π and both fullCircle and
                        // xPieBarrier are set.
                        this.direction = 0;
                        this.arc = (float)Math.PI;
                        this.fullCircle = true;
                        this.xPieBarrier = true;
                    }
                    else  // find arc size and direction.
                    {
                        // start at index after missing piece and go through array until find another missing piece.
                        float dir = 0;
                        int counter = 0;
                        bool done = false;
                        bool started = false;
                        while (done == false)
                        {
                            // Moves forward cyclically from a gap: it skips to the first track
                            // piece, takes that piece's U as the start direction, counts
                            // consecutive pieces and stops at the next gap. A gap and at least one
                            // piece both exist here, so the loop ends within one full cycle.
                            firstRemovedIndex++;
                            if (firstRemovedIndex >= this.track.Count())
                            {
                                firstRemovedIndex = 0;
                            }
                            int location = this.location + this.track[firstRemovedIndex].Y * width + this.track[firstRemovedIndex].X;
                            if (location < allTiles.Count() && location >= 0 && allTiles[location] != null && allTiles[location].owner != null)
                            {
                                if (allTiles[location].owner.type == ModuleType.Turret_Track)
                                {
                                    counter++;
                                    if (started == false)
                                    {
                                        dir = this.track[firstRemovedIndex].U;
                                    }
                                    started = true;
                                }
                                else if (started)
                                {
                                    done = true;  // end of a run.
                                }
                            }
                            else if (started)  // end of a run
                            {
                                done = true;  // finish on a missing piece.
                            }
                        }
                        // Each piece counts as π/16. Example: a run that starts at U 0.5 and
                        // counts 4 gives arc = π/4 ≈ 0.785 and direction = 0.5 + 0.785 ≈ 1.285.
                        this.direction = dir + (float)counter * (float)Math.PI / 16;
                        this.arc = (float)counter * (float)Math.PI / 16;  // 16ths because there are 16 possible pieces.
                    }
                }

                // send to mount.
                this.mounted.direction = this.direction;
                this.mounted.fullCircle = this.fullCircle;
                this.mounted.arc = this.arc;
                this.mounted.useAmmo = this.usesAmmo;
            }
            else
            {
                // initialize anyway.
                this.energyReports = new ConcurrentQueue<float>();
                this.energyUsed = new ConcurrentQueue<float>();
            }
        }
    }
}
