/*
 * Advances one MicroCosm through a simulation tick, one step per method. Damage queued in
 * structureDamage goes to structures, or into the randDamage pool that applyRandomDamage spends on
 * tile armour. Propulsion, sensors, shields, power and heat recompute `.data` fields such as
 * accelerations, scan range and shield reserve. Engine use, shield cost and heat are added into
 * the current sigHist slot, which applySignitureRadius sums into the signature before moving to a
 * fresh slot. Bullets and line traces damage tiles, crew and monsters, and breached tiles vent air
 * through spreadVaccume. updateCrew also decides when the cosm stops being alive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
namespace CoOpSpRpG
{
    public partial class MicroCosm : Process, UpdateRoot
    {
        /// <summary>
        /// Drains every queued structure damage entry. When integrity is below moment, the whole
        /// entry is added to randDamage for applyRandomDamage to spend on tiles. Otherwise the
        /// entry is cut into portions of 64 to 127 and each portion is dealt to one structure. For
        /// example, 150 damage whose first draw is 100 becomes portions of 100 and 50.
        /// </summary>
        public void applyStructureDamage()
        {
            int damage;
            while (structureDamage.TryDequeue(out damage))
            {
                // This branch defers the entry rather than splitting it, so the damage reaches
                // tiles only when applyRandomDamage runs later.
                if (integrity < moment)
                {
                    randDamage += damage;
                }
                else
                {
                    int remainingTicks = damage;
                    while (remainingTicks > 0)
                    {
                        // RANDOM.Next(64) yields 0 to 63, so a portion starts at 64 to 127.
                        // Math.Min lets the last portion take only what remains.
                        int portion = 64 + RANDOM.Next(64);
                        portion = Math.Min(portion, remainingTicks);
                        remainingTicks -= portion;
                        // With no structures left, the method returns at once. The rest of the
                        // current entry is not applied, and entries still in the queue wait for
                        // the next call.
                        if (structures.Count == 0)
                        {
                            return;
                        }
                        else
                        {
                            // A random structure is the first choice. It takes the portion
                            // directly only while it is functioning.
                            Structure s = structures[RANDOM.Next(structures.Count)];
                            if (s.functioning)
                            {
                                s.damageWhole((uint)portion);
                            }
                            else
                            {
                                // The flag ends false when some other functioning structure took
                                // the portion. It stays true only when no structure is
                                // functioning, and that case falls through to the hitpoints
                                // fallback below.
                                bool applied = true;
                                foreach (Structure other in structures)
                                {
                                    if (other.functioning)
                                    {
                                        other.damageWhole((uint)portion);
                                        applied = false;
                                        break;
                                    }
                                }
                                if (applied)
                                {
                                    // If nothing is functioning, the randomly picked structure
                                    // still takes the portion while it has hitpoints left.
                                    if (s.hitpoints > 0)
                                    {
                                        s.damageWhole((uint)portion);
                                    }
                                    else
                                    {
                                        // Otherwise the portion goes to the first structure in
                                        // list order that still has hitpoints. If none has any,
                                        // the portion is not applied anywhere.
                                        foreach (Structure other in structures)
                                        {
                                            if (other.hitpoints > 0)
                                            {
                                                other.damageWhole((uint)portion);
                                                applied = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Spends the randDamage pool on tile armour in chunks of 64 to 127. Each chunk goes to one
        /// tile index, found by stepping the persistent pointer forward past a random number of
        /// qualifying tiles. Every chunk publishes its own SpriteUpdate. A chosen index always has
        /// armour above zero on at least one layer, so each pass lowers randDamage by at least 1
        /// and the loop ends.
        /// </summary>
        public void applyRandomDamage()
        {
            bool atLeastOne = false;
            while (randDamage > 0)
            {
                atLeastOne = true;
                int skip;
                byte chunk;
                bool found;
                SpriteUpdate update = SpriteUpdate.newPooled();
                // skip ranges from 0 to half − 1. The chosen tile therefore lands up to half the
                // grid's qualifying-tile count past the previous hit.
                int half = tiles.Length / 2;
                found = false;
                // 64 + Next(64) is at most 127, so it fits in a byte. Capping it at randDamage
                // keeps the chunk no larger than the pool.
                chunk = (byte)(64 + RANDOM.Next(64));
                chunk = (byte)Math.Min((int)chunk, randDamage);
                skip = RANDOM.Next(half);
                // steps counts every index visited in this search. It is checked only when the
                // pointer wraps to 0, and a wrap after more than tiles.Length steps ends the
                // search.
                uint steps = 0;
                while (!found)
                {
                    steps++;
                    // pointer is a field, so each search begins just after the tile hit last time
                    // and damage walks across the grid over successive calls.
                    pointer++;
                    if (pointer >= tiles.Length)
                    {
                        pointer = 0;
                        if (steps > tiles.Length)
                        {
                            // Giving up publishes the empty update, still runs tryBreak and raises
                            // healthCheckUrgency, and discards whatever is left in the pool.
                            publisher.publishCosm(update);
                            tryBreak();
                            healthCheckUrgency++;
                            randDamage = 0;
                            return;
                        }
                    }
                    // A tile qualifies when either layer has armour left and its U value is not 5.
                    // Only qualifying tiles reduce skip.
                    if (top[pointer].A > 0 || tiles[pointer].A > 0)
                    {
                        if (tiles[pointer].U != 5)
                        {
                            if (skip == 0)
                                found = true;
                            else
                                skip--;
                        }
                    }
                }
                // The lower layer absorbs the chunk first. When it can take all of it, chunk
                // becomes 0 and the top layer at this index is left untouched.
                if (tiles[pointer].A >= chunk)
                {
                    randDamage -= chunk;
                    tiles[pointer].A -= chunk;
                    update.add(pointer, false, true, chunk);
                    chunk = 0;
                    manager.registerTask(pointer);
                    tiles[pointer].checkHealth();
                }
                else if (tiles[pointer].A > 0)
                {
                    // The lower layer had some armour but less than the chunk. It is zeroed, air
                    // is vented from this tile, and the rest of the chunk is carried to the top
                    // layer. Example: chunk 100 against A 30 leaves 70 for the top layer.
                    randDamage -= tiles[pointer].A;
                    chunk -= tiles[pointer].A;
                    update.add(pointer, false, true, tiles[pointer].A);
                    tiles[pointer].A = 0;
                    tiles[pointer].checkHealth();
                    spreadVaccume((uint)pointer);
                    manager.registerTask(pointer);
                }
                // Damage taken by the top layer is also subtracted from randDamage, so both
                // layers drain the pool.
                if (chunk > 0)
                {
                    // Continuing the example, a top layer with A 50 goes to 0 and only 50 more
                    // leaves the pool. The unspent 20 stays in randDamage for the next pass.
                    if (top[pointer].A >= chunk)
                    {
                        randDamage -= chunk;
                        top[pointer].A -= chunk;
                        update.add(pointer, true, true, chunk);
                    }
                    else if (top[pointer].A > 0)
                    {
                        randDamage -= top[pointer].A;
                        update.add(pointer, true, true, top[pointer].A);
                        top[pointer].A = 0;
                    }
                }
                publisher.publishCosm(update);
            }
            // tryBreak and the urgency bump run once per batch, not once per chunk. They are
            // skipped when the pool was already empty on entry.
            if (atLeastOne)
            {
                tryBreak();
                healthCheckUrgency++;
            }
        }
        /// <summary>
        /// Called every update, it flushes the aggregated floaty text on every fifth call. When the
        /// same text was announced several times, " xN" is appended. floatyPriority resets to −1 so
        /// that any non-negative priority can claim the next window. When the flush conditions
        /// fail, the count, text and priority carry over to a later window.
        /// </summary>
        private void processFloatyText()
        {
            aggregateCounter++;
            if (aggregateCounter >= 5)
            {
                aggregateCounter = 0;
                if (floatyCount > 0 && ship != null && !isStation && CONFIG.floatyNumbers)
                {
                    if (manyFloaty > 1)
                        floatyTextOut = floatyTextOut + " x" + manyFloaty.ToString();
                    ship.floatyText.Enqueue(floatyTextOut);
                    floatyPriority = -1;
                    floatyCount = 0;
                    manyFloaty = 1;
                }
            }
        }
        /// <summary>
        /// Collects floaty text between flushes. Priority 100 skips aggregation and is queued
        /// straight onto the ship, but only when a ship exists and this is not a station; otherwise
        /// it falls through like any other priority. Example after a flush: "A" (priority 1) twice,
        /// then "B" (priority 1), shows "A x2", because B's priority is not higher than A's.
        /// </summary>
        public void announce(String t, int priority = 1)
        {
            if (CONFIG.floatyNumbers && CONFIG.rendering)
            {
                if (priority == 100 && ship != null && !isStation)
                {
                    ship.floatyText.Enqueue(t);
                    return;
                }
                floatyCount++;
                // Text identical to the current text only raises the repeat counter, whatever
                // priority it carries.
                if (t == floatyTextOut)
                {
                    manyFloaty++;
                    return;
                }
                // Different text replaces the current text only at strictly higher priority. Lower
                // or equal priority still counts toward floatyCount but is not shown.
                if (priority > floatyPriority)
                {
                    manyFloaty = 1;
                    floatyTextOut = t;
                    floatyPriority = priority;
                }
            }
        }
        /// <summary>
        /// Callers only enqueue here. updateCargo places the item later, during this cosm's own
        /// update.
        /// </summary>
        public void threadDumpCargo(InventoryItem cargo)
        {
            threadCargo.Enqueue(cargo);
        }
        /// <summary>
        /// Drains threadCargo and tries each item in turn: the cargo bays first. If this is the
        /// player's current cosm and the avatar exists, the avatar's first free slot comes next,
        /// then the ship's cargo queue. Otherwise, with openMP set, the first player crew member
        /// that accepts it gets it; without openMP it goes to the ship. If every option refuses,
        /// the item is not placed anywhere.
        /// </summary>
        private void updateCargo()
        {
            InventoryItem item;
            while (threadCargo.TryDequeue(out item))
            {

                if (!placeCargoItem(item))
                {
                    if (this == PROCESS_REGISTER.currentCosm && PLAYER.avatar != null)
                    {
                        if (!PLAYER.avatar.placeInFirstSlot(item))
                        {
                            if (ship != null)
                            {
                                ship.threadDumpCargo(item);
                            }
                        }
                    }
                    else
                    {
                        if (CONFIG.openMP)
                        {
                            foreach (Crew c in crew.Values)
                            {
                                if (c.isPlayer)
                                {
                                    if (c.placeInFirstSlot(item))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (ship != null)
                            {
                                ship.threadDumpCargo(item);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads a manifest into the cargo bays, but only while the cosm is not alive. Each entry
        /// is placed as one stack capped at the item type's stack size. A partly placed entry is
        /// re-added at the end of the list with the remainder. Example with a stack size of 100:
        /// (type, 250) places 100 and re-adds 150, then 100 again with 50 re-added, then 50. The
        /// first failed placement stops the loop and leaves the unplaced entries in the caller's
        /// list.
        /// </summary>
        public void provision(ref List<Tuple<InventoryItemType, int>> manifest)
        {
            if (alive)
            {
                return;
            }
            bool done = true;
            // done turns false on the first stack no bay accepts, so later entries are not tried
            // in this call.
            while (done && manifest.Count > 0)
            {
                Tuple<InventoryItemType, int> first = manifest.First();
                InventoryItem nextItem = new InventoryItem(first.Item1);
                uint stackSize = ITEMBAG.getStackSize(first.Item1);
                if (stackSize > first.Item2)
                {
                    nextItem.stackSize = (uint)first.Item2;
                }
                else
                {
                    nextItem.stackSize = stackSize;
                }
                if (placeCargoItem(nextItem))
                {
                    manifest.Remove(first);
                    if (first.Item2 != nextItem.stackSize)
                    {
                        Tuple<InventoryItemType, int> downsize = new Tuple<InventoryItemType, int>(first.Item1, first.Item2 - (int)nextItem.stackSize);
                        manifest.Add(downsize);
                    }
                }
                else
                {
                    done = false;
                }
            }
        }
        /// <summary>
        /// Bays are tried in list order and the first one that accepts wins. An empty cargoBays
        /// list returns false.
        /// </summary>
        private bool placeCargoItem(InventoryItem item)
        {
            foreach (CargoBay bay in cargoBays)
            {
                if (bay.storage.placeInFirstSlot(item))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes up to request grey_goo across the bays in list order and returns the amount
        /// actually taken, which can be less when stock runs out. Bays without storage are skipped.
        /// Example: request 30 with bays holding 10 and 50 takes all 10 from the first bay, 20 from
        /// the second, and returns 30.
        /// </summary>
        public int requestTakeGoo(int request)
        {
            int requestLeft = request;
            int taken = 0;
            foreach (CargoBay bay in cargoBays)
            {
                if (bay.storage != null)
                {
                    int avail = bay.storage.countItemByType(InventoryItemType.grey_goo);
                    if (avail >= requestLeft)
                    {
                        bay.storage.deleteByType(InventoryItemType.grey_goo, requestLeft);
                        taken += requestLeft;
                        requestLeft = 0;
                    }
                    else if (avail > 0)
                    {
                        requestLeft -= avail;
                        bay.storage.deleteByType(InventoryItemType.grey_goo, avail);
                        taken += avail;
                    }
                    if (requestLeft <= 0)
                    {
                        break;
                    }
                }
            }
            return taken;
        }
        /// <summary>
        /// Every interdictor updates each call. The shared timer advances only while interdictors
        /// exist. Once it reaches 6.0, the summed output of all interdictors is sent to the ship as
        /// a single pulse effect, and only when that sum is positive.
        /// </summary>
        private void updateInhibitors(float elapsed)
        {
            if (interdictors.Count > 0)
            {
                interdictTimer += elapsed;
                foreach (InterdictorModule inter in interdictors)
                {
                    inter.update(elapsed);
                }
                if (interdictTimer >= 6.0f)
                {
                    // The timer resets to 0 instead of subtracting 6, so any overshoot past 6.0 is
                    // not carried into the next interval.
                    interdictTimer = 0;
                    float totalOutput = 0;
                    foreach (InterdictorModule inter in interdictors)
                    {
                        totalOutput += inter.output;
                    }
                    if (totalOutput > 0 && ship != null)
                    {
                        InterdictPulseEffect ipe = new InterdictPulseEffect(totalOutput);
                        ship.newEffects.Enqueue(ipe);
                    }
                }
            }
        }
        /// <summary>
        /// Full propulsion step. It consumes the turn, strafe and boost input time gathered since
        /// the last call and updates every thruster and engine. It adds their use into the current
        /// signature slot and sets animation states. Torque, strafe, forward, top-speed and energy
        /// figures are written to their `.data` fields. warpCapable is left false by this step;
        /// updateEnginesLite sets it from the coil count.
        /// </summary>
        private void updateEngines(float elapsed)
        {
            warpCapable = false;
            foreach (WarpCoil coil in warpCoils)
            {
                coil.update(elapsed);
            }
            float totalAccelX = 0;
            // Mass is divided by 16 to get the weight that strafe, forward acceleration and top
            // speed are scaled against. Example: mass 1600 gives 100.
            float precalculatedWeight = (float)mass / 16;
            double precalculated = moment;
            float MAGIC_COEFFICIENT = 1.38f;
            // The accumulated input times are read and then zeroed, so each second of input is
            // spent exactly once by the thrusters.
            float rotateElapsedTemp = rotateElapsed.data;
            float strafeElapsedTemp = strafeElapsed.data;
            rotateElapsed.data = 0;
            strafeElapsed.data = 0;
            float torque = 0;
            float forwardPower = 0;
            float strafePower = 0;
            // The nimble talent counts only for the player's current cosm. It adds 10 to every
            // lever length and also lets thrusters add half their output to forward power.
            if (this == PROCESS_REGISTER.currentCosm && PLAYER.talents.nimble)
            {
                foreach (Thruster thr in thrusters)
                {
                    thr.used(rotateElapsedTemp);
                    // The rotate input time is added once per thruster, so the signature from
                    // turning grows with the number of thrusters.
                    sigHist[sigRot] += rotateElapsedTemp;
                    thr.usedStrafe(strafeElapsedTemp);
                    thr.update(elapsed);
                    lever = thr.offset - centerOfMass;
                    // Torque is output times distance from the centre of mass, plus 10 with
                    // nimble. Example: output 2 at lever length 30 gives 60, or 80 with nimble.
                    torque += thr.output * (lever.Length() + 10);
                    forwardPower += thr.output / 2;
                    strafePower += thr.outputStrafe;
                    // A thruster animates only while it works and its stored power covers its use
                    // cost.
                    publisher.animStates[thr.location] = thr.functioning && thr.currentPower >= thr.useCost;
                    totalAccelX += thr.currentPower;
                }
            }
            else
            {
                foreach (Thruster thr in thrusters)
                {
                    thr.used(rotateElapsedTemp);
                    sigHist[sigRot] += rotateElapsedTemp;
                    thr.usedStrafe(strafeElapsedTemp);
                    thr.update(elapsed);
                    lever = thr.offset - centerOfMass;
                    torque += thr.output * lever.Length();
                    strafePower += thr.outputStrafe;
                    publisher.animStates[thr.location] = thr.functioning && thr.currentPower >= thr.useCost;
                    totalAccelX += thr.currentPower;
                }
            }
            thrusterEnergy.data = totalAccelX;
            float clockWiseAcceleration;
            // Turn acceleration is torque divided by moment raised to 1.38. seatOfPants, again
            // only for the current cosm, scales the torque and adds to that exponent.
            if (this == PROCESS_REGISTER.currentCosm && PLAYER.talents.seatOfPants)
            {
                clockWiseAcceleration = torque * PLAYER.talents.turnRateMult / (float)Math.Pow(precalculated, MAGIC_COEFFICIENT + PLAYER.talents.turnInertiaExpAdd);
            }
            else
            {
                clockWiseAcceleration = torque / (float)Math.Pow(precalculated, MAGIC_COEFFICIENT);
            }
            clockWiseAccel.data = clockWiseAcceleration;
            if (this == PROCESS_REGISTER.currentCosm && PLAYER.talents.nimble)
            {
                strafePower *= 1.50f;
            }
            // Example: strafe power 50 with weight 100 gives 6 × 0.5 = 3, or 4.5 with nimble's 1.5
            // factor.
            straffAccel.data = 6f * (strafePower / precalculatedWeight);
            totalAccelX = 0;
            // The rotate variable is reused to hold the boost input time for the engine loop.
            rotateElapsedTemp = boostElapsed.data;
            boostElapsed.data = 0;
            // Only functioning engines consume boost time, update and add output. A broken
            // engine's animation is forced off.
            foreach (Engine eng in engines)
            {
                if (eng.functioning)
                {
                    eng.used(rotateElapsedTemp);
                    sigHist[sigRot] += rotateElapsedTemp;
                    eng.update(elapsed);
                    forwardPower += eng.output;
                    publisher.animStates[eng.location] = eng.currentPower >= eng.useCost;
                    totalAccelX += eng.currentPower;
                }
                else
                {
                    publisher.animStates[eng.location] = false;
                }
            }
            engineEnergy.data = totalAccelX;
            // Forward acceleration is plain power over weight, while top speed uses the 1.38 power
            // law. Example: power 500 over weight 100 gives 5.
            forwardAccel.data = forwardPower / precalculatedWeight;
            topSpeed.data = calculateTopSpeed(forwardPower, precalculatedWeight, MAGIC_COEFFICIENT);
        }
        /// <summary>
        /// Steps every turret with a fixed 0.2 instead of a measured elapsed time.
        /// </summary>
        public void updateGunsLite()
        {
            foreach (PoweredTurretMount turret in mounts)
            {
                turret.update(0.2f);
            }
        }
        /// <summary>
        /// Reduced propulsion step with a fixed 0.2 time step. It reads no control input and
        /// applies no talents. It writes nothing to the signature or animation states, and it
        /// updates every thruster and engine whether functioning or not. Strafe uses summed
        /// thruster output against weight raised to 1.38, and forward acceleration comes from
        /// calculateForwardAcceleration.
        /// </summary>
        public void updateEnginesLite()
        {
            warpCapable = warpCoils.Count > 0;
            float precalculatedWeight = (float)mass / 16;
            double precalculated = moment;
            float MAGIC_COEFFICIENT = 1.38f;
            float totalAccelX = 0;
            float totalStrafe = 0;
            foreach (Thruster thr in thrusters)
            {
                thr.update(0.2f);
                lever = thr.offset - centerOfMass;
                totalAccelX += thr.output * lever.Length();
                totalStrafe += thr.output;
            }
            float clockWiseAcceleration = totalAccelX / (float)Math.Pow(precalculated, MAGIC_COEFFICIENT);
            clockWiseAccel.data = clockWiseAcceleration;
            straffAccel.data = 24f * (totalStrafe / (float)Math.Pow(precalculatedWeight, MAGIC_COEFFICIENT));
            totalAccelX = 0;
            foreach (Engine eng in engines)
            {
                eng.update(0.2f);
                totalAccelX += eng.output;
            }
            forwardAccel.data = calculateForwardAcceleration(totalAccelX, precalculatedWeight, MAGIC_COEFFICIENT);
            topSpeed.data = calculateTopSpeed(totalAccelX, precalculatedWeight, MAGIC_COEFFICIENT);
        }
        /// <summary>
        /// The result is 25 plus torque over pixelMass raised to the coefficient, so zero torque
        /// gives 25. A pixelMass of 0 makes the divisor 0, which in float arithmetic yields
        /// infinity, or NaN when torque is also 0.
        /// </summary>
        public static float calculateForwardAcceleration(float torque, float pixelMass, float magicCoefficient = 1.38f)
        {
            return (25 + torque / (float)Math.Pow(pixelMass, magicCoefficient));
        }
        /// <summary>
        /// The result is 25 plus eight times torque over pixelMass raised to the coefficient.
        /// Example: torque 500 and pixelMass 100 give 100^1.38 ≈ 575.4, then 500 / 575.4 ≈ 0.869,
        /// times 8 ≈ 6.95, so about 31.95.
        /// </summary>
        public static float calculateTopSpeed(float torque, float pixelMass, float magicCoefficient = 1.38f)
        {
            return 25f + 8f * (torque / (float)Math.Pow(pixelMass, magicCoefficient));
        }
        /// <summary>
        /// Updates every scanner, then builds the scan range category by category. Each working
        /// scanner in a category adds that category's reference range. Any range at all earns a
        /// 50000 bonus, and 30000 is always added on top.
        /// </summary>
        private void updateSensors(float elapsed)
        {
            foreach (Scanner scan in scanners)
            {
                scan.update(elapsed);
            }
            double newRange = 0;
            for(int c = 0; c < scannerCategories.Length; c++){
                int size = scannerCategories[c];
                int count = 0;
                double max = 0;
                foreach (Scanner scan in scanners)
                {
                    // count includes scanners that are not working. max ends as the radius of the
                    // last matching scanner in list order.
                    if (scan.sizeCategory == size)
                    {
                        count++;
                        max = scan.radius;
                    }
                }
                if (count == 0)
                {
                    continue;
                }
                double refRange = max;
                // With five or more scanners the reference range is max × 3 / count; with fewer it
                // drops by a tenth of max per extra scanner. Example at radius 1000: three working
                // scanners give 800 each, 2400 in all, so the final range is 82400. Six give 500
                // each, 3000 in all.
                if (count >= 5)
                {
                    refRange = max * 3 / count;
                }
                else
                {
                    refRange = max - (count - 1) * (max / 10);
                }
                foreach (Scanner scan in scanners)
                {
                    if (scan.sizeCategory == size && scan.working)
                    {
                        newRange += refRange;
                    }
                }
            }
            if (newRange > 0)
            {
                newRange += 50000;
            }
            scanRange.data = (float)(newRange + 30000);
        }
        /// <summary>
        /// While shieldDisableTimer is above zero, emitters are not updated and the reserve is
        /// reported as 0. This step never lowers that timer.
        /// </summary>
        private void updateShields(float elapsed)
        {
            if (shieldDisableTimer <= 0)
            {
                float shieldCostThisStep = 0;
                float totalStore = 0;
                foreach (ShieldEmitter em in emitters)
                {
                    // Temporary store and cost values are pushed into each emitter before its
                    // update so that the update uses them.
                    em.tempStore = tempShieldStore;
                    em.tempCost = tempShieldCost;
                    if (em.shields.Length == 0)
                    {
                        // The loop stops at the first emitter with no shields, so emitters after
                        // it are neither updated nor counted in the reserve this step.
                        break;
                    }
                    float energyBefore = em.shieldEnergy;
                    em.update(elapsed);
                    if (em.changes != null)
                    {
                        // Pending changes are published once and then cleared, so the same update
                        // is not sent again next step.
                        publisher.publishCosm(em.changes);
                        em.changes = null;
                    }
                    totalStore += em.shieldEnergy;
                    // Lost shield energy counts twenty times as much toward the signature as
                    // gained energy. Example: dropping from 100 to 90 adds 200; rising from 90 to
                    // 95 adds 5.
                    if (em.shieldEnergy > energyBefore)
                    {//gained energy
                        shieldCostThisStep += (em.shieldEnergy - energyBefore);
                    }
                    else if (em.shieldEnergy < energyBefore)
                    {//lost energy
                        shieldCostThisStep += (energyBefore - em.shieldEnergy) * 20;
                    }
                }
                shieldReserve.data = totalStore;
                sigHist[sigRot] += shieldCostThisStep;
            }
            else
            {
                shieldReserve.data = 0;
            }
        }
        /// <summary>
        /// Runs the power network for one step. Capacitors and reactors receive their temporary
        /// limits before reactors update. Turrets and beam emitters update next. The demand of all
        /// powered modules is summed into globalGoal, each power user draws, and gun chargers run
        /// only while a turret is below capacity. The reactors then work through globalGoal one
        /// after another. An active engineering route is settled last.
        /// </summary>
        public void updatePower(float elapsed)
        {
            int route_n = 0;
            EngineeringRoom effectiveEngRoom = null;
            // route is a 1-based number counted across the routes of all engineering rooms in list
            // order. Example: rooms with 2 and 3 routes make route 4 the second route of the
            // second room. A route number of 0 means no route is active.
            if (route > 0 && routes > 0)
            {
                int routeId = 1;
                foreach (EngineeringRoom engRoom in engineeringRooms)
                {
                    for (int c = 0; c < engRoom.routeCount; c++)
                    {
                        if (routeId == route)
                        {
                            // Matching a room that is not functioning, or whose module list for
                            // that route is missing, clears route to 0.
                            if (engRoom.functioning && engRoom.moduleLists != null && engRoom.moduleLists.Count > c && engRoom.moduleLists[c] != null)
                            {
                                effectiveEngRoom = engRoom;
                                route_n = c;
                            }
                            else
                            {
                                route = 0;
                            }
                        }
                        routeId++;
                    }
                }
            }
            else
            {
                route = 0;
            }
            if (effectiveEngRoom != null)
            {
                // Modules in the route's third list are disabled while normal power is shared out,
                // so they draw nothing in this pass. They are re-enabled after the reactors
                // finish.
                foreach (Module mod in effectiveEngRoom.moduleLists[route_n][2])
                {
                    mod.disabled = true;
                }
            }
            else
            {
                route = 0;
                effectiveEngRoom = null;
            }
            foreach (Capacitor cap in capacitors)
            {
                cap.tempCapacity = tempCapacitorCapacity;
            }
            foreach (Reactor reac in reactors)
            {
                reac.tempHeatCap = tempHeatCap;
                reac.tempMaxOut = tempReactMax;
                reac.tempEfficient = tempReactEff;
                if (!reac.disabled)
                    reac.update(elapsed);
            }
            foreach (PoweredTurretMount turret in mounts)
            {
                turret.update(elapsed);
            }
            foreach (BeamEmitter emit in beamEmitters)
            {
                emit.update(elapsed);
            }
            globalGoal = 0;
            // reset returns each module's demand. The sum becomes the goal that the reactors work
            // through.
            foreach (Powered powered in power)
            {
                globalGoal += powered.reset();
            }
            foreach (PowerUser poweruser in powerUsers)
            {
                poweruser.takePower();
            }
            // The sort uses PowerUser's own ordering, and runs after this step's takePower calls.
            powerUsers.Sort();
            bool chargeGuns = false;
            foreach (PoweredTurretMount turret in mounts)
            {
                if (turret.currentPower < turret.capacity)
                {
                    chargeGuns = true;
                    break;
                }
            }
            if (chargeGuns)
            {
                foreach (GunCharger charger in chargers)
                {
                    if (!charger.disabled)
                        charger.chargeGuns();
                }
            }
            foreach (Reactor reac in reactors)
            {
                // Each running reactor receives the goal left by the previous one and returns what
                // is still unmet.
                if (!reac.disabled)
                    globalGoal = reac.givePower(globalGoal);
            }
            if (effectiveEngRoom != null)
            {
                foreach (Module mod in effectiveEngRoom.moduleLists[route_n][2])
                {
                    mod.disabled = false;
                }
                // The route's room charges like a power user. Once it is exactly full it empties,
                // and each module in the route's second list draws power at the room's bonusRate,
                // with the first list passed along.
                effectiveEngRoom.takePower();
                if (effectiveEngRoom.currentPower == effectiveEngRoom.capacity)
                {
                    effectiveEngRoom.currentPower = 0;
                    foreach (Module engMod in effectiveEngRoom.moduleLists[route_n][1])
                    {
                        (engMod as PowerUser).takePower(effectiveEngRoom.bonusRate, effectiveEngRoom.moduleLists[route_n][0]);
                    }
                    // After a discharge, each power user's parent is set back to itself.
                    foreach (PowerUser poweruser in powerUsers)
                    {
                        poweruser.parent = poweruser;
                    }
                }
            }
        }
        /// <summary>
        /// Adds radiator output × 200 to the current signature slot. Each hot reactor cools by a
        /// fraction of its heat capacity per unit of elapsed time, clamped at 0, and the heat left
        /// over is also added to the signature. Example at the default 1% rate: capacity 1000,
        /// elapsed 0.5 and heat 20 cool by 5, leaving 15, which is added.
        /// </summary>
        public void dissopateHeat(float elapsed)
        {
            float sigHeat = 0;
            foreach (HeatRemover radiator in radiators)
            {
                sigHeat += radiator.removeHeat() * 200;
            }
            // A non-zero tempHeatDelet switches the cooling rate from the fixed 1% to the player
            // talent's reactMaxHeatLost.
            if (tempHeatDelet != 0)
            {
                foreach (Reactor reac in reactors)
                {
                    if (reac.heat > 0)
                    {
                        reac.heat = Math.Max(0, reac.heat - reac.heatCapacity * PLAYER.talents.reactMaxHeatLost * elapsed);
                        sigHeat += reac.heat;
                    }
                }
            }
            else
            {
                foreach (Reactor reac in reactors)
                {
                    if (reac.heat > 0)
                    {
                        reac.heat = Math.Max(0, reac.heat - reac.heatCapacity * 0.01f * elapsed);
                        sigHeat += reac.heat;
                    }
                }
            }
            sigHist[sigRot] += sigHeat;
        }
        /// <summary>
        /// Sets the signature radius to minViewDist plus the sum of every sigHist slot, then moves
        /// to the next slot and zeroes it. sigHist thus works as a rolling window of sigHist.Length
        /// steps. Whatever is added to a slot stays in the sum until the rotation comes back round
        /// and clears it.
        /// </summary>
        private void applySignitureRadius()
        {
            signitureRadius.data = CONFIG.minViewDist + getSig();
            sigRot++;
            if (sigRot >= sigHist.Length)
            {
                sigRot = 0;
            }
            sigHist[sigRot] = 0;
        }
        private float getSig()
        {
            float total = 0;
            for (int o = 0; o < sigHist.Length; o++)
            {
                total += sigHist[o];
            }
            return total;
        }
        /// <summary>
        /// Moves every shot and sweeps its path from its last position in 8-unit steps. A final
        /// check lands exactly on the new position. Example: a move of 20 checks at 8, at 16, then
        /// at the end, since only 4 remain. The first hit ends the sweep. Hit shots and expired
        /// shots are collected in bulletTrash and removed after the loop, because bullets cannot
        /// change while it is being enumerated.
        /// </summary>
        private void updateBullets(float elapsed)
        {
            bulletTrash.Clear();
            bool hitFlesh = false;
            bool hitMetal = false;
            Vector2 lastHit = Vector2.Zero;
            try
            {
                foreach (ShipShot shot in bullets)
                {
                    bool removeIt = false;
                    shot.lastPos = shot.position;
                    shot.position += shot.velocity * elapsed;
                    shot.duration -= elapsed;
                    // An expired shot is still swept this step, so it can land a hit on its final
                    // move.
                    if (shot.duration <= 0)
                    {
                        removeIt = true;
                        bulletTrash.Add(shot);
                    }
                    bool hitSomething = false;
                    float discovered = 0;
                    float distBetween = Vector2.Distance(shot.position, shot.lastPos);
                    // With zero velocity or zero elapsed time, distBetween is 0 and no collision
                    // check runs at all.
                    Vector2 velocity8 = Vector2.Normalize(shot.velocity) * 8;
                    Vector2 checkPosition = shot.lastPos;
                    while (discovered < distBetween && !hitSomething)
                    {
                        if (distBetween - discovered < 8)
                        {
                            discovered = distBetween;
                            // Positions map to 16-unit tiles, indexed as x + y × width. Points
                            // outside the grid hit nothing.
                            int tileX = (int)(shot.position.X / 16);
                            int tileY = (int)(shot.position.Y / 16);
                            if (tileX >= 0 && tileX < width && tileY >= 0 && tileY < height)
                            {
                                int currTile = tileX + tileY * width;
                                if (tiles[currTile].airBlocking && tiles[currTile].A > 0)
                                {
                                    hitMetal = true;
                                    hitSomething = true;
                                    lastHit = shot.position;
                                    // On non-stations, damage above 155 erodes the tile's armour
                                    // by (damage − 155) / 2, capped at 255 and at the armour left.
                                    // Example: damage 255 removes 50.
                                    if (!isStation && shot.damage > 155)
                                    {
                                        byte metaldamage = (byte)Math.Min((shot.damage - 155) / 2, 255);
                                        SpriteUpdate update = SpriteUpdate.newPooled();
                                        if (metaldamage >= tiles[currTile].A)
                                        {
                                            update.add(currTile, false, true, tiles[currTile].A);
                                            tiles[currTile].A = 0;
                                        }
                                        else
                                        {
                                            update.add(currTile, false, true, metaldamage);
                                            tiles[currTile].A -= metaldamage;
                                        }
                                        // Armour below 25 after the hit vents air from this tile.
                                        if (tiles[currTile].A < 25)
                                        {
                                            spreadVaccume((uint)currTile);
                                        }
                                        publisher.publishCosm(update);
                                        healthCheckUrgency++;
                                        tiles[currTile].checkHealth();
                                    }
                                    // A tile hit still deals splash damage to crew and monsters
                                    // within damageRadius of the impact. With radius 0, only
                                    // someone standing exactly on the point is affected.
                                    foreach (Crew crewed in crew.Values)
                                    {
                                        if (Vector2.Distance(crewed.position, shot.position) <= shot.damageRadius)
                                        {
                                            crewed.applyDamage(shot.damage, crewed.position, crewed.position - shot.position);
                                            hitFlesh = true;
                                        }
                                    }
                                    foreach (Monster mon in monsters)
                                    {
                                        if (Vector2.Distance(mon.position, shot.position) <= shot.damageRadius)
                                        {
                                            mon.applyDamage(this, shot.damage, mon.position, mon.position - shot.position);
                                            hitFlesh = true;
                                        }
                                    }
                                    // removeIt makes sure a shot is added to bulletTrash only
                                    // once, even when it both expired and hit.
                                    if (!removeIt)
                                    {
                                        removeIt = true;
                                        bulletTrash.Add(shot);
                                    }
                                }
                                else
                                {
                                    bulletCollide.X = (int)shot.position.X;
                                    bulletCollide.Y = (int)shot.position.Y;
                                    foreach (Crew crewed in crew.Values)
                                    {
                                        // The shooter and dead crew are ignored. A zero radius
                                        // hurts only the crew member struck; a positive radius
                                        // damages everyone in range.
                                        if (!Object.ReferenceEquals(crewed, shot.source) && crewed.state != CrewState.dead && crewed.bbox.Intersects(bulletCollide))
                                        {
                                            hitSomething = true;
                                            lastHit = shot.position;
                                            if (!removeIt)
                                            {
                                                removeIt = true;
                                                bulletTrash.Add(shot);
                                            }
                                            if (shot.damageRadius == 0)
                                            {
                                                crewed.applyDamage(shot.damage, shot.position, shot.velocity);
                                                hitFlesh = true;
                                            }
                                            else
                                            {
                                                foreach (Crew area in crew.Values)
                                                {
                                                    if (Vector2.Distance(area.position, shot.position) <= shot.damageRadius)
                                                    {
                                                        area.applyDamage(shot.damage, area.position, area.position - shot.position);
                                                        hitFlesh = true;
                                                    }
                                                }
                                                foreach (Monster mon in monsters)
                                                {
                                                    if (Vector2.Distance(mon.position, shot.position) <= shot.damageRadius)
                                                    {
                                                        mon.applyDamage(this, shot.damage, mon.position, mon.position - shot.position);
                                                        hitFlesh = true;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    // Monsters are tested only when no crew member was struck at
                                    // this point.
                                    if (!hitSomething)
                                    {
                                        foreach (Monster mon in monsters)
                                        {
                                            if (mon.bbox.Intersects(bulletCollide))
                                            {
                                                hitSomething = true;
                                                lastHit = shot.position;
                                                if (!removeIt)
                                                {
                                                    removeIt = true;
                                                    bulletTrash.Add(shot);
                                                }
                                                if (shot.damageRadius == 0)
                                                {
                                                    mon.applyDamage(this, shot.damage, shot.position, shot.velocity);
                                                    hitFlesh = true;
                                                }
                                                else
                                                {
                                                    foreach (Crew area in crew.Values)
                                                    {
                                                        if (Vector2.Distance(area.position, shot.position) <= shot.damageRadius)
                                                        {
                                                            area.applyDamage(shot.damage, area.position, area.position - shot.position);
                                                            hitFlesh = true;
                                                        }
                                                    }
                                                    foreach (Monster echo in monsters)
                                                    {
                                                        if (Vector2.Distance(echo.position, shot.position) <= shot.damageRadius)
                                                        {
                                                            echo.applyDamage(this, shot.damage, echo.position, echo.position - shot.position);
                                                            hitFlesh = true;
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Intermediate step. Unlike the final step, this branch splashes only
                            // crew on a tile hit and tests only crew bounding boxes.
                            checkPosition += velocity8;
                            discovered += 8;
                            int tileX = (int)(checkPosition.X / 16);
                            int tileY = (int)(checkPosition.Y / 16);
                            if (tileX >= 0 && tileX < width && tileY >= 0 && tileY < height)
                            {
                                int currTile = tileX + tileY * width;
                                if (tiles[currTile].airBlocking && tiles[currTile].A > 0)
                                {
                                    hitMetal = true;
                                    hitSomething = true;
                                    lastHit = shot.position;
                                    if (!isStation && shot.damage > 155)
                                    {
                                        byte metaldamage = (byte)Math.Min((shot.damage - 155) / 2, 255);
                                        SpriteUpdate update = SpriteUpdate.newPooled();
                                        if (metaldamage >= tiles[currTile].A)
                                        {
                                            update.add(currTile, false, true, tiles[currTile].A);
                                            tiles[currTile].A = 0;
                                        }
                                        else
                                        {
                                            update.add(currTile, false, true, metaldamage);
                                            tiles[currTile].A -= metaldamage;
                                        }
                                        if (tiles[currTile].A < 25)
                                        {
                                            spreadVaccume((uint)currTile);
                                        }
                                        publisher.publishCosm(update);
                                        healthCheckUrgency++;
                                        tiles[currTile].checkHealth();
                                    }
                                    foreach (Crew crewed in crew.Values)
                                    {
                                        if (Vector2.Distance(crewed.position, checkPosition) <= shot.damageRadius)
                                        {
                                            crewed.applyDamage(shot.damage, crewed.position, crewed.position - checkPosition);
                                            hitFlesh = true;
                                        }
                                    }
                                    if (!removeIt)
                                    {
                                        removeIt = true;
                                        bulletTrash.Add(shot);
                                    }
                                }
                                else
                                {
                                    bulletCollide.X = (int)checkPosition.X;
                                    bulletCollide.Y = (int)checkPosition.Y;
                                    foreach (Crew crewed in crew.Values)
                                    {
                                        if (!Object.ReferenceEquals(crewed, shot.source) && crewed.state != CrewState.dead && crewed.bbox.Intersects(bulletCollide))
                                        {
                                            hitSomething = true;
                                            lastHit = shot.position;
                                            if (!removeIt)
                                            {
                                                removeIt = true;
                                                bulletTrash.Add(shot);
                                            }
                                            if (shot.damageRadius == 0)
                                            {
                                                crewed.applyDamage(shot.damage, checkPosition, shot.velocity);
                                                hitFlesh = true;
                                            }
                                            else
                                            {
                                                foreach (Crew area in crew.Values)
                                                {
                                                    if (Vector2.Distance(area.position, checkPosition) <= shot.damageRadius)
                                                    {
                                                        area.applyDamage(shot.damage, area.position, area.position - checkPosition);
                                                        hitFlesh = true;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (ShipShot shot in bulletTrash)
                {
                    bullets.Remove(shot);
                }
                // Impact sounds play only for the cosm currently shown, at the last hit position.
                // One flesh sound and one metal sound at most per step.
                if (this == PROCESS_REGISTER.currentCosm)
                {
                    if (hitFlesh)
                    {
                        SCREEN_MANAGER.GameSounds[29].playInsideAt(lastHit);
                    }
                    if (hitMetal)
                    {
                        SCREEN_MANAGER.GameSounds[30].playInsideAt(lastHit);
                    }
                }
            }
            catch
            {
                //collection modified while iterating, move on
            }
        }
        /// <summary>
        /// Converts the angle to a direction vector with SCREEN_MANAGER.AngleToVector and traces
        /// the same line as the vector overload.
        /// </summary>
        public Vector2 lineDamage(Vector2 start, float direction, int damage, int penetration, float range, UInt64 faction)
        {
            return lineDamage(start, SCREEN_MANAGER.AngleToVector(direction), damage, penetration, range, faction);
        }
        /// <summary>
        /// Traces a 2×2 box along the direction in steps of 2 up to range, and returns the point
        /// where the trace stopped. Damage is used up by the health of each target struck. The
        /// trace stops when damage runs out, when penetration is reached, or on a crystal of size
        /// 20 or more. A null tile or an air-blocking tile also stops it, as does reaching range.
        /// </summary>
        public Vector2 lineDamage(Vector2 start, Vector2 direction, int damage, int penetration, float range, UInt64 faction)
        {
            Vector2 velocity2 = Vector2.Normalize(direction) * 2;
            Vector2 check = start;
            Rectangle checkPos = new Rectangle((int)start.X, (int)start.Y, 2, 2);
            float dist = 0;
            int remainingDamage = damage;
            int monstersHit = 0;
            while (dist < range)
            {
                foreach (Monster mon in monsters)
                {
                    if ((!mon.dead) && mon.animState != MonsterState.dying && checkPos.Intersects(mon.bbox))
                    {
                        // A target with enough health takes all remaining damage. Otherwise it
                        // takes exactly its health, and its thickness counts toward penetration.
                        // Example: 100 damage and penetration 2 against two monsters of thickness
                        // 1 with health 40 and 30 leave 30 damage, and the trace stops at the
                        // second.
                        if (mon.health >= remainingDamage)
                        {
                            mon.applyDamage(this, remainingDamage, check, velocity2);
                            remainingDamage = 0;
                        }
                        else
                        {
                            remainingDamage -= mon.health;
                            monstersHit += mon.thickness;
                            mon.applyDamage(this, mon.health, check, velocity2);
                        }
                        if (remainingDamage <= 0 || monstersHit >= penetration)
                            return check;
                    }
                }
                foreach (CrystalMonster cmon in crystals)
                {
                    if (cmon.size >= 20 && checkPos.Intersects(cmon.bbox))
                    {
                        return check;
                    }
                }
                foreach (Crew c in crew.Values)
                {
                    // Crew of the given faction, and dead crew, are passed through without damage.
                    // Each crew member fully consumed counts 1 toward penetration.
                    if (c.state != CrewState.dead && c.faction != faction && checkPos.Intersects(c.bbox))
                    {
                        if (c.health >= remainingDamage)
                        {
                            c.applyDamage(remainingDamage, check, velocity2);
                            remainingDamage = 0;
                        }
                        else
                        {
                            remainingDamage -= c.health;
                            monstersHit += 1;
                            c.applyDamage(c.health, check, velocity2);
                        }
                        if (remainingDamage <= 0 || monstersHit >= penetration)
                            return check;
                    }
                }
                // An index outside the tile array does not stop the trace, so it can continue past
                // the grid edge until range runs out.
                int currTile = checkPos.X / 16 + checkPos.Y / 16 * width;
                if (currTile >= 0 && currTile < tiles.Length)
                {
                    if (tiles[currTile] == null || tiles[currTile].airBlocking)
                    {
                        return check;
                    }
                }
                dist += 2;
                check += velocity2;
                checkPos.X = (int)check.X;
                checkPos.Y = (int)check.Y;
            }
            return check;
        }
        /// <summary>
        /// Updates crew, animations, crystals and monsters, then decides whether the cosm stays
        /// alive. It stops being alive after 5 accumulated idle time with no living crew and no
        /// animations, and at once when it is a station with no player presence. It can also
        /// self-destruct when its detonation faction has no living member left.
        /// </summary>
        public void updateCrew(float elapsed)
        {
            bool shuttingDown = true;
            playerIsHere = false;
            uint numAlive = 0;
            bool moppedAll = true;
            // detonateOnDeath of 0 turns self-destruct off. Otherwise any living crew member of
            // that faction keeps moppedAll false.
            if (detonateOnDeath == 0)
            {
                moppedAll = false;
            }
            foreach (Crew c in crew.Values)
            {
                // Crew whose current cosm is another one are removed here instead of being
                // updated.
                if (ReferenceEquals(c.currentCosm, this))
                {
                    c.update(elapsed);
                    if(c.state != CrewState.dead){
                        if (c.faction == detonateOnDeath)
                            moppedAll = false;
                        numAlive++;
                        shuttingDown = false;
                    }
                    // Player presence includes the player, the player's current team and any crew
                    // member flagged to hold the cosm open.
                    if (c.isPlayer || ReferenceEquals(c.team, PLAYER.currentTeam) || c.holdsCosmOpen)
                    {
                        playerIsHere = true;
                    }
                }
                else
                {
                    Crew trash;
                    crew.TryRemove(c.id, out trash);
                }
            }
            crewCounter.data = numAlive;
            // Newly queued animations join the active list. Queued or running animations keep the
            // cosm from counting as idle.
            while (newAnims.Count > 0)
            {
                animations.Add(newAnims.Dequeue());
                shuttingDown = false;
            }
            foreach (Animation anim in animations)
            {
                shuttingDown = false;
                anim.stepInterior(elapsed, this);
                if (!anim.visible)
                {
                    animationTrash.Add(anim);
                }
            }
            foreach (Animation anim in animationTrash)
            {
                animations.Remove(anim);
            }
            animationTrash.Clear();
            if (crystals.Count > 0)
            {
                crystalTimer += elapsed;
                // Crystals are ticked one at a time in rotation, every tickRate / count, so each
                // one is ticked about once per tickRate. Example: tickRate 8, 4 crystals and 5
                // elapsed give two ticks and leave 1 on the timer.
                float tickrate = CONFIG.tickRate / crystals.Count;
                while (crystalTimer > tickrate)
                {
                    // Wrapping before the index is used keeps the rotation in range when the
                    // crystal list has shrunk.
                    if (crystalRotation >= crystals.Count)
                        crystalRotation = 0;
                    crystals[crystalRotation].tick(this);
                    tickrate = CONFIG.tickRate / crystals.Count;
                    crystalTimer -= tickrate;
                    crystalRotation++;
                }
            }
            try
            {
                Monster newIt;
                while(true){
                    // Each queued monster is marked spawned and placed at a random walkable tile.
                    // When no walkable tile is found (−1), the monster is not added.
                    if(!newMonsters.TryDequeue(out newIt)){
                        break;
                    }
                    newIt.spawned = true;
                    int spawnTile = randomWalkableTile();
                    if (spawnTile != -1)
                    {
                        newIt.position = walkingLocation(tiles[spawnTile].botRight.index);
                        newIt.spawnLocation = newIt.position;
                        monsters.Add(newIt);
                    }
                }
                // The global flow field is passed to monsters only when it belongs to this ship.
                // Otherwise they update with null.
                if (monsters.Count > 0 && ship != null && PROCESS_REGISTER.flowField.id == ship.id)
                {
                    // The count is read before the loop, so monsters added during an update wait
                    // until the next call.
                    int count = monsters.Count;
                    for (int o = 0; o < count; o++)
                    {
                        Monster mon = monsters[o];
                        // Dying monsters only animate. Dead ones are skipped entirely.
                        if (mon.animState == MonsterState.dying)
                        {
                            mon.animate(elapsed, this);
                        }
                        else if (!mon.dead)
                        {
                            mon.update(elapsed, this, PROCESS_REGISTER.flowField);
                            mon.animate(elapsed, this);
                        }
                    }
                }
                else
                {
                    int count = monsters.Count;
                    for (int o = 0; o < count; o++)
                    {
                        Monster mon = monsters[o];
                        if (mon.animState == MonsterState.dying)
                        {
                            mon.animate(elapsed, this);
                        }
                        else if (!mon.dead)
                        {
                            mon.update(elapsed, this, null);
                            mon.animate(elapsed, this);
                        }
                    }
                }
            }
            catch
            {

            }
            // At most one dead monster is removed per call. The break is needed because
            // enumeration cannot continue after the list has changed.
            foreach (Monster mon in monsters)
            {
                if (mon.dead)
                {
                    monsters.Remove(mon);
                    break;
                }
            }
            if (moppedAll)
            {
                selfDestruct(true);
            }
            // Any sign of activity resets the shutdown timer, so the 5.0 has to pass
            // uninterrupted.
            if (shuttingDown)
            {
                shutdownTimer += elapsed;
                if (shutdownTimer >= 5.0f)
                    alive = false;
            }
            else
            {
                shutdownTimer = 0;
            }
            if (isStation && !playerIsHere)
                alive = false;
        }
        public void spreadVaccume(uint startTile)
        {
            _spreadVaccume(startTile);
        }
        /// <summary>
        /// Vents air breadth-first from the start tile. The start tile is cleared whatever its
        /// airBlocking state. The flood then spreads through neighbour slots 1, 3, 4 and 6 into
        /// tiles that exist, do not block air and still hold air. Each cleared tile plays the
        /// decompress sound.
        /// </summary>
        public void _spreadVaccume(uint startTile)
        {
            ModTile t = tiles[startTile];
            Queue<ModTile> queue = new Queue<ModTile>();
            queue.Enqueue(t);
            while (queue.Count > 0)
            {
                ModTile current = queue.Dequeue();
                // A tile can be queued twice. The second visit finds its air already at 0 and does
                // nothing, so each tile is cleared only once.
                if (current.air > 0)
                {
                    current.air = 0;
                    playDecompress();
                    if (current.neighbors[1] != null && !current.neighbors[1].airBlocking && current.neighbors[1].air > 0)
                    {
                        queue.Enqueue(current.neighbors[1]);
                    }
                    if (current.neighbors[3] != null && !current.neighbors[3].airBlocking && current.neighbors[3].air > 0)
                    {
                        queue.Enqueue(current.neighbors[3]);
                    }
                    if (current.neighbors[4] != null && !current.neighbors[4].airBlocking && current.neighbors[4].air > 0)
                    {
                        queue.Enqueue(current.neighbors[4]);
                    }
                    if (current.neighbors[6] != null && !current.neighbors[6].airBlocking && current.neighbors[6].air > 0)
                    {
                        queue.Enqueue(current.neighbors[6]);
                    }
                }
            }
        }
    }
}
