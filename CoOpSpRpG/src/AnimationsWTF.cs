/*
 * Holds several animation types that run once per frame in a battle session or inside a ship
 * interior, each hiding itself by clearing visible when its work is done. HailAnimation first
 * builds a score of the two ships' relative strength, one stage per step. After five seconds it
 * waits until no dialogue is open, then builds a conversation whose chosen actions are queued in a
 * list and run when the conversation ends. The mine, penetration and text animations move or count
 * down each step and draw their own sprites. The blue biome spawner hands the missile's position
 * to a newly queued asteroid infestation animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Runs a hail from sourceShip to targetShip in two phases. While the timer is under five
    /// seconds it fills the assessment fields one stage per step. After that it opens a
    /// conversation that depends on which ship the player is flying.
    /// </summary>
    public class HailAnimation : Animation
    {
        /// <summary>
        /// Seconds spent in the assessment phase. Once it reaches 5, step stops calling assess and
        /// tries to open the conversation instead.
        /// </summary>
        private float timer;

        public Ship sourceShip;
        public Ship targetShip;

        /// <summary>
        /// Crew member who speaks for the target. For a Station it is a new Crew given the
        /// station's faction. Otherwise it is a living crew member found aboard the target. If it
        /// stays null, setupPlayerHailSend uses the "nobody there" greeting.
        /// </summary>
        private Crew representative;
        /// <summary>
        /// Stays null unless the target is a Station. Whether it is null, not its contents, decides
        /// between the station greeting with repairs and the small-talk greeting.
        /// </summary>
        private List<StationServices> stationServices;

        /// <summary>
        /// Copy of CHARACTER_DATA.credits taken just before setupConvo. The repair offer is built
        /// against this copy, and accepting a repair deducts the cost from both this copy and the
        /// global balance.
        /// </summary>
        private ulong availableCredits;

        /// <summary>
        /// Cargo type found in the target's bays by stage 5. It stays at its default when no run of
        /// at least two matching items is found.
        /// </summary>
        private InventoryItemType cargoType;
        /*
            * Relative Status Evaluation
            */
        private int assessStage;

        /// <summary>
        /// Weighted turret and launcher totals, computed in stages 0 and 1.
        /// </summary>
        private float sourceWeaponScore;
        private float targetWeaponScore;
        /// <summary>
        /// Share of remaining alpha over the counted damage-map pixels, from stages 2 and 3. 1.0
        /// means no alpha has been lost.
        /// </summary>
        private float sourceDamagePercentage;
        private float targetDamagePercentage;
        /// <summary>
        /// Counts of damage-map entries, one per index of botD, used as the mass in stage 4.
        /// </summary>
        private uint sourceMass;
        private uint targetMass;
        private bool sourceOnFire;
        private bool targetOnFire;
        /// <summary>
        /// Set by checkFighting when a source crew team lists the target as a threat. Nothing in
        /// this class sets it back to false.
        /// </summary>
        private Boolean currentlyFighting;

        /// <summary>
        /// Positive values favour the source ship and negative values the target. Stage 4 resets it
        /// and fills it, and stage 6 then adds to it.
        /// </summary>
        private float intimidationLevel;

        /// <summary>
        /// Number of exceptions thrown by assess. Once it passes 3, step hides the animation
        /// without ever opening a conversation.
        /// </summary>
        private int errorCount;

        /// <summary>
        /// Actions that processResults runs in insertion order when the conversation ends. The
        /// unpause action is always queued first.
        /// </summary>
        private List<ResponseImmediateAction> results = new List<ResponseImmediateAction>();

        public HailAnimation(Ship source, Ship target)
        {
            sourceShip = source;
            targetShip = target;
            visible = true;
            timer = 0;
        }

        /// <summary>
        /// Assesses for up to five seconds of game time, then opens the conversation once, when no
        /// other dialogue is showing.
        /// </summary>
        public override void step(float elapsed, BattleSession session)
        {
            // On the fourth failed stage the hail is dropped for good, because visible is cleared
            // on every later step.
            if (errorCount > 3)
            {
                visible = false;
                return;
            }
            // With one stage per call, the seven stages finish in the first seven steps if none
            // throw. The remaining steps until five seconds only advance the timer.
            if (timer < 5f)
            {
                timer += elapsed;
                try
                {
                    // Any exception is counted rather than passed on, so one bad ship state cannot
                    // stop the battle step.
                    assess(session);
                }
                catch
                {
                    errorCount++;
                }
            }
            else
            {
                // If a dialogue is already open, this branch does nothing and the check repeats on
                // the next step. Clearing visible after setupConvo stops a second conversation
                // from being built.
                if (SCREEN_MANAGER.dialogue == null)
                {
                    availableCredits = CHARACTER_DATA.credits;
                    setupConvo();
                    visible = false;
                }
            }
        }

        /// <summary>
        /// Performs one assessment stage per call, selected by assessStage. Stage 6 reads
        /// intimidationLevel after stage 4 has reset it, so the stages must run in this order.
        /// </summary>
        private void assess(BattleSession session)
        {
            switch (assessStage)
            {

                case 0: // Source Weapon Score

                    // Stage 0 is the only place checkFighting is called, so currentlyFighting is
                    // fixed for the small talk built later.
                    checkFighting();

                    if (sourceShip.turrets != null)
                    {
                        for (int i = 0; i < sourceShip.turrets.Length; i++)
                        {
                            if (sourceShip.turrets[i] != null)
                            {
                                // The turret type's name is matched against each substring
                                // separately. A name containing more than one of them adds every
                                // matching weight, so a name with both "f_" and "h_" adds 7.
                                string t = sourceShip.turrets[i].type.ToString();
                                if (t.Contains("f_"))
                                    sourceWeaponScore += 1.0f;
                                if (t.Contains("t_"))
                                    sourceWeaponScore += 2.0f;
                                if (t.Contains("s_"))
                                    sourceWeaponScore += 3.0f;
                                if (t.Contains("m_"))
                                    sourceWeaponScore += 4.0f;
                                if (t.Contains("l_"))
                                    sourceWeaponScore += 5.0f;
                                if (t.Contains("h_"))
                                    sourceWeaponScore += 6.0f;
                            }
                        }
                    }
                    // Each launcher entry adds 3 whether or not it is null, so the loop adds 3
                    // times the array length. For example, four launchers add 12.
                    if (sourceShip.launchers != null && sourceShip.launchers.Length > 0)
                    {
                        for (int i = 0; i < sourceShip.launchers.Length; i++)
                        {
                            sourceWeaponScore += 3.0f;
                        }
                    }

                    break;

                // Same weighting as stage 0, applied to the target ship.
                case 1: // Target Weapon Score

                    if (targetShip.turrets != null)
                    {
                        for (int i = 0; i < targetShip.turrets.Length; i++)
                        {
                            if (targetShip.turrets[i] != null)
                            {
                                string t = targetShip.turrets[i].type.ToString();
                                if (t.Contains("f_"))
                                    targetWeaponScore += 1.0f;
                                if (t.Contains("t_"))
                                    targetWeaponScore += 2.0f;
                                if (t.Contains("s_"))
                                    targetWeaponScore += 3.0f;
                                if (t.Contains("m_"))
                                    targetWeaponScore += 4.0f;
                                if (t.Contains("l_"))
                                    targetWeaponScore += 5.0f;
                                if (t.Contains("h_"))
                                    targetWeaponScore += 6.0f;
                            }
                        }
                    }
                    if (targetShip.launchers != null && targetShip.launchers.Length > 0)
                    {
                        for (int i = 0; i < targetShip.launchers.Length; i++)
                        {
                            targetWeaponScore += 3.0f;
                        }
                    }

                    break;

                // For each entry the alphas of topD and botD are added to the sum, but only where
                // the botD colour sum is non-zero, and each such entry adds 2 × 255 to the
                // maximum. For example, two counted entries with alphas (255, 255) and (128, 127)
                // give 765 / 1020 = 0.75. topD must be at least as long as botD.
                case 2: // Source Damage Status

                    float S_sourceMaxPerPixel = 0.0f;
                    float S_sourceSumHp = 0.0f;

                    for (int i = 0; i < sourceShip.botD.Length; i++)
                    {
                        // Mass rises for every index, including entries skipped by the colour test
                        // below.
                        sourceMass++;
                        Color t = sourceShip.topD[i];
                        Color b = sourceShip.botD[i];
                        if (b.R + b.G + b.G > 0)
                        {
                            S_sourceMaxPerPixel += 2 * 255;
                            S_sourceSumHp += t.A;
                            S_sourceSumHp += b.A;

                        }
                    }
                    // If no entry passed the colour test, this is 0/0, which gives NaN in float
                    // arithmetic. Every later comparison with NaN is false.
                    sourceDamagePercentage = S_sourceSumHp / S_sourceMaxPerPixel;

                    break;


                // Same calculation as stage 2, applied to the target ship.
                case 3: // Target Damage Status

                    float H_sourceMaxPerPixel = 0.0f;
                    float H_sourceSumHp = 0.0f;

                    for (int i = 0; i < targetShip.botD.Length; i++)
                    {
                        targetMass++;
                        Color t = targetShip.topD[i];
                        Color b = targetShip.botD[i];
                        if (b.R + b.G + b.G > 0)
                        {
                            H_sourceMaxPerPixel += 2 * 255;
                            H_sourceSumHp += t.A;
                            H_sourceSumHp += b.A;

                        }
                    }
                    targetDamagePercentage = H_sourceSumHp / H_sourceMaxPerPixel;

                    break;

                // Combines damage share, weapon score, a shield modifier and a mass modifier into
                // one figure per side. The side with the larger shield reserve or mass gets a 1.5
                // multiplier and the other side gets 0.5. Equal values, or a gap too small to pass
                // the test, leave both multipliers at 1.
                case 4: // Calculate Delta-V and Effect

                    float sourceShields = sourceShip.shieldReserve;
                    float targetShields = targetShip.shieldReserve;
                    float F_shieldMod = 1;
                    float A_shieldMod = 1;

                    float F_ShieldDiff = sourceShields - targetShields;
                    F_ShieldDiff = Math.Abs(F_ShieldDiff);
                    // The gap is multiplied by 10 before the test below, so a gap larger than one
                    // tenth of the smaller reserve switches the modifiers on. For example, with
                    // source 100 and target 90 the gap becomes 100, which exceeds 90, so the
                    // source gets 1.5 and the target gets 0.5.
                    F_ShieldDiff = F_ShieldDiff * 10;

                    if (F_ShieldDiff > targetShields || F_ShieldDiff > sourceShields)
                    {
                        if (targetShields > sourceShields)
                        {
                            F_shieldMod = 1.5f;
                            A_shieldMod = 0.5f;
                        }
                        else if (sourceShields > targetShields)
                        {
                            A_shieldMod = 1.5f;
                            F_shieldMod = 0.5f;
                        }
                    }



                    float H_massMod = 1;
                    float S_massMod = 1;

                    // The counts are cast to float before subtracting so the difference can go
                    // negative instead of wrapping around as unsigned.
                    float massDiff = (float)sourceMass - (float)targetMass;
                    massDiff = Math.Abs(massDiff);
                    massDiff = massDiff * 10;

                    if (massDiff > sourceMass || massDiff > targetMass)
                    {
                        if (targetMass > sourceMass)
                        {
                            H_massMod = 1.5f;
                            S_massMod = 0.5f;
                        }
                        else if (sourceMass > targetMass)
                        {
                            S_massMod = 1.5f;
                            H_massMod = 0.5f;
                        }
                    }

                    // The target's figure uses F_shieldMod and the source's uses A_shieldMod. For
                    // example, the target at 0.5 × 10 × 0.5 × 1 = 2.5 and the source at 1.0 × 6 ×
                    // 1.5 × 1 = 9 gives +1 for S > H and another +1 because 4.5 > 2.5, so the
                    // level is 2.
                    var H_dV = targetDamagePercentage * targetWeaponScore * F_shieldMod * H_massMod;
                    var S_dV = sourceDamagePercentage * sourceWeaponScore * A_shieldMod * S_massMod;

                    intimidationLevel = 0.0f;

                    // The result after this stage lies between -3 and +3. A side at zero against a
                    // non-zero opponent collects all three steps: the zero test, the greater-than
                    // test and the halving test.
                    if (S_dV != H_dV)
                    {
                        if (S_dV == 0)
                            intimidationLevel -= 1.0f;
                        if (H_dV == 0)
                            intimidationLevel += 1.0f;
                        if (S_dV > H_dV)
                        {
                            intimidationLevel += 1;
                            if (S_dV / 2 > H_dV)
                            {
                                intimidationLevel += 1;
                            }
                        }
                        if (H_dV > S_dV)
                        {
                            intimidationLevel -= 1;
                            if (H_dV / 2 > S_dV)
                            {
                                intimidationLevel -= 1;
                            }
                        }
                    }

                    break;

                // Walks the items of every bay in order, tracking the current run of identical
                // consecutive item types. Null items are skipped without breaking the run.
                case 5: // Cargo Status

                    if (targetShip.cosm != null && targetShip.cosm.cargoBays.Count > 0)
                    {
                        int cargoTypeCounter = 0;
                        // The run starts as none, so leading items of that type count as a run
                        // like any other.
                        InventoryItemType testCargo = InventoryItemType.none;

                        foreach (CargoBay bay in targetShip.cosm.cargoBays)
                        {
                            // foreach item in cargobay inventory
                            if (bay.storage != null && bay.storage.inventory != null)
                            {
                                foreach (InventoryItem check in bay.storage.inventory)
                                {
                                    if (check != null)
                                    {
                                        //past item
                                        if (check.type != testCargo)
                                        {
                                            testCargo = check.type;
                                            cargoTypeCounter = 0;
                                        }
                                        //current item
                                        else
                                        {
                                            cargoTypeCounter++;
                                            if (cargoTypeCounter > 2)
                                            {
                                                // This break leaves only the current bay's item
                                                // loop. Later bays continue to change testCargo and
                                                // the counter.
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        // Only the last run seen counts, and a counter above zero means at least
                        // two matching items in a row. For example, items A, A set cargoType to A,
                        // but items A, B leave it unchanged.
                        if (cargoTypeCounter > 0)
                        {
                            cargoType = testCargo;
                        }
                    }

                    break;

                // Counts other ships of the source's faction within 10000 units, armed or not, and
                // armed ships of the target's faction within 5000 units. Each side with at least
                // one ship shifts intimidation by exactly 1, however many ships there are.
                case 6: // Squadron Status

                    int sourceSquadronPower = 0;
                    int targetSquadronPower = 0;

                    foreach (Ship shipRef in session.allShips.Values)
                    {
                        if (shipRef.faction == sourceShip.faction && shipRef != sourceShip && Vector2.Distance(shipRef.position, sourceShip.position) < 10000)
                            sourceSquadronPower++;
                        if (shipRef.faction == targetShip.faction && shipRef != targetShip && Vector2.Distance(shipRef.position, targetShip.position) < 5000)
                        {
                            bool isArmed = false;
                            if (shipRef.turrets != null)
                            {
                                for (int i = 0; i < shipRef.turrets.Length; i++)
                                {
                                    if (shipRef.turrets[i] != null)
                                    {
                                        isArmed = true;
                                        break;
                                    }
                                }
                            }
                            // A launcher array with any entries counts as armed, even if all of
                            // its entries are null.
                            if (shipRef.launchers != null && shipRef.launchers.Length > 0)
                            {
                                for (int i = 0; i < shipRef.launchers.Length; i++)
                                {
                                    isArmed = true;
                                    break;
                                }
                            }
                            if (isArmed)
                                targetSquadronPower++;
                        }
                    }

                    if (sourceSquadronPower > 0)
                        intimidationLevel = intimidationLevel + 1;
                    if (targetSquadronPower > 0)
                        intimidationLevel = intimidationLevel - 1;

                    break;

            }
            assessStage++;
        }

        /// <summary>
        /// Sets currentlyFighting when a crew member at one of the source's consoles has a team
        /// whose threat list holds the target's faction or id. The player's avatar and crew without
        /// a team are ignored. It returns as soon as one match is found and does nothing once the
        /// flag is already set.
        /// </summary>
        private void checkFighting()
        {
            if (!(currentlyFighting))
            {
                if (sourceShip != null)
                {
                    foreach (Console ord in sourceShip.consoles.Values)
                    {
                        if (ord.crew != null && ord.crew != PLAYER.avatar && ord.crew.team != null)
                        {
                            if (ord.crew.team.threats.Contains(targetShip.faction) || ord.crew.team.threats.Contains(targetShip.id))
                            {
                                currentlyFighting = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens nothing for a source with no interior or one in the dead-ship faction. Otherwise
        /// it branches on whether the player's ship is the hailer, the one being hailed, or
        /// neither.
        /// </summary>
        private void setupConvo()
        {
            if (sourceShip.cosm != null && sourceShip.faction != CONFIG.deadShipFaction)
            {
                if (sourceShip == PLAYER.currentShip)
                {
                    // The exact-type test means only Station itself takes the station path, not
                    // any type derived from it.
                    if (targetShip.GetType() == typeof(Station))
                    {
                        representative = new Crew();
                        representative.faction = targetShip.faction;
                        assessServices(targetShip);
                    }
                    else
                    {
                        if (targetShip.cosm != null && targetShip.cosm.crew != null)
                        {
                            // Prefers the first living crew member of the target's own faction and
                            // stops there. Otherwise it keeps the first living crew member of any
                            // faction. For example, if the crew list holds a living member of
                            // another faction followed by one of the target's faction, the first
                            // is taken, then replaced by the second, and the loop breaks.
                            foreach (Crew crew in targetShip.cosm.crew.Values)
                            {
                                if (crew.state != CrewState.dead)
                                {
                                    if (representative == null || crew.faction == targetShip.faction)
                                        representative = crew;
                                    if (crew.faction == targetShip.faction)
                                        break;
                                }
                            }
                        }
                    }

                    setupPlayerHailSend();
                }
                else
                {
                    if (targetShip == PLAYER.currentShip)
                    {
                        setupPlayerHailReceive();
                    }
                    else
                    {
                        setupNPCtalk();
                    }

                }

            }
        }

        /// <summary>
        /// Reads every colour in the ship's botD as a module through TILEBAG.getModule. Repair is
        /// listed once if any module is a drone launcher with spellID 32. The list is created even
        /// when nothing matches, which is enough to select the station greeting.
        /// </summary>
        private void assessServices(Ship ship)
        {
            stationServices = new List<StationServices>();
            foreach (Color c in ship.botD)
            {
                var module = TILEBAG.getModule(c);
                if (module != null && module.type == ModuleType.drone_launcher && (module as DroneLauncher).spellID == 32)
                {
                    if (!(stationServices.Contains(StationServices.repair)))
                    {
                        stationServices.Add(StationServices.repair);
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the session and builds the conversation tree from a lobby node. The goodbye
        /// node's action runs processResults, and that only happens when the player picks goodbye.
        /// unpause is queued before any repair action, so the session resumes before a repair quest
        /// is added.
        /// </summary>
        private void setupPlayerHailSend()
        {
            PLAYER.currentSession.pause();
            DialogueTree lobby = new DialogueTree();
            DialogueTree goodbye = new DialogueTree();
            goodbye.action = new ResponseImmediateAction(processResults);
            results.Add(new ResponseImmediateAction(unpause));

            // The speaker name is passed to the agent tracker to pick the portrait or agent for
            // the dialogue. The literal name below is used instead when no representative was
            // found.
            String initialSpeaker = representative != null ? representative.name : null;
            if (representative != null)
            {
                // Station representatives of factions 5, 8 and 3 get the repair branch, while
                // other station factions get a greeting with no options besides goodbye.
                if (stationServices != null)
                {
                    if (representative.faction == 5)
                    {
                        lobby.text = "Hello! How can I help you?";
                        addRepairLoop(lobby);
                    }
                    else if (representative.faction == 8)
                    {
                        lobby.text = "Ahoy thar! How can I help ye?";
                        addRepairLoop(lobby);
                    }
                    else if (representative.faction == 3)
                    {
                        lobby.text = "State your business.";
                        addRepairLoop(lobby);
                    }
                    else
                    {
                        lobby.text = "Go away we hate you.";
                    }
                }
                else
                {
                    // Ship crews of every faction get the small-talk branch. Only the greeting
                    // text differs.
                    if (representative.faction == 5)
                    {
                        lobby.text = "Well hello fellow space citizen. Something I could do for you?";
                        smallTalkLoop(lobby);
                    }
                    else if (representative.faction == 8)
                    {
                        lobby.text = "Arr, 'tis a fellow space denizen. Somethin' I could be doin fer ye?";
                        smallTalkLoop(lobby);
                    }
                    else if (representative.faction == 3)
                    {
                        lobby.text = "Move along citizen, nothing to see here.";
                        smallTalkLoop(lobby);
                    }
                    else
                    {
                        lobby.text = "BEEP BOOP I'M NOT SURE WHAT TO SAY BECAUSE I'M A DUMB ROBOT AND MY PROGRAMMING HAS GONE MISSING.";
                        smallTalkLoop(lobby);
                    }
                }
            }
            else
            {
                initialSpeaker = "One";
                lobby.text = "There doesn't seem to be anyone there...";
            }

            // Goodbye is attached to the lobby in every case, and every other branch loops back to
            // the lobby, so each path through the tree can still reach the node that runs the
            // queued results.
            lobby.addOption("goodbye", goodbye);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent(initialSpeaker), lobby);

        }

        private void setupPlayerHailReceive()
        {
            // Pauses and queues the unpause in results. No dialogue is opened here, so
            // processResults runs straight away to release the pause.
            PLAYER.currentSession.pause();
            results.Add(new ResponseImmediateAction(unpause));
            processResults();
        }

        private void setupNPCtalk()
        {

        }


        /// <summary>
        /// Adds a loop of lobby, then question, then answer, then back to lobby. The answer text is
        /// fixed when the tree is built, from currentlyFighting and the representative's faction.
        /// </summary>
        private void smallTalkLoop(DialogueTree lobby)
        {
            DialogueTree reason = new DialogueTree();
            lobby.addOption("Hey let me ask you something.", reason);

            // RANDOM.Next(3) returns 0, 1 or 2, so one of the three prompts is always chosen.
            switch (RANDOM.Next(3))
            {
                case 0:
                    reason.text = "What's that?";
                    break;
                case 1:
                    reason.text = "Sure, what's going on?";
                    break;
                case 2:
                    reason.text = "What do you want to know?";
                    break;
            }

            DialogueTree response = new DialogueTree();
            reason.addOption("What'cha doin?", response);


            if (currentlyFighting)
            {
                response.text = "I am very busy attempting to destroy your ship.";
            }
            else
            {
                if (representative.faction == 5)
                {
                    // Searches the world's faction controllers for faction 5, which must be a
                    // FreelancerFactionRev2. A trade job keyed by the target's id takes precedence
                    // over the traders list, the despawning miners list and the team's goal.
                    foreach (FactionControllerRev2 fR in (PLAYER.currentWorld as WorldRev3).factions)
                    {
                        if (fR.faction == 5)
                        {
                            FreelancerFactionRev2 fFR = fR as FreelancerFactionRev2;
                            if (fFR.jobs.ContainsKey(targetShip.id))
                            {
                                TradeJob tJ = fFR.jobs[targetShip.id];

                                ToolTip tip = null;
                                string targetItem;
                                // When there is no default tooltip for the product, the enum name
                                // is shown instead.
                                ITEMBAG.defaultTip.TryGetValue(tJ.product, out tip);

                                if (tip == null)
                                    targetItem = tJ.product.ToString();
                                else
                                    targetItem = tip.tip;

                                response.text = "We're hauling " + targetItem + " from the " + tJ.source.description() + " in " + tJ.source.grid.ToString() + " to a" + tJ.destination.description() + " in " + tJ.destination.grid.ToString();
                            }
                            else if (fFR.traders.Contains(targetShip.id))
                            {
                                response.text = "Just searching for the next job.";
                            }
                            else if (fFR.despawningMiners.Contains(targetShip.id))
                            {
                                response.text = "Just heading home after a long mining operation";
                            }
                            else if (representative.team.goalType == ConsoleGoalType.mine_deposit)
                            {
                                response.text = "Collect rocks, sell rocks. It ain't glamorous but it's a living.";
                            }
                            else
                            {
                                response.text = "I have no idea!";
                            }
                        }
                    }
                }
                else if (representative.faction == 3)
                {
                    response.text = "Just doing the rounds, protecting civilized space from pirate scum.";
                }
                else if (representative.faction == 8)
                {
                    response.text = "We're all just trying to survive out here.";
                }
                else if (representative.faction == 4)
                {
                    response.text = "Yarr I be a piratin'";
                }
                else if (representative.faction == 2)
                {
                    response.text = "I usually just ambush anyone who gets too close to my space fort.";
                }
                else
                {
                    response.text = "I'm not sure! I may have been spawned by a mod that you installed. My faction is " + representative.faction.ToString() + " and I am currently doing: " + representative.team.goalType.ToString();

                }

            }

            // Both the answer and the "Nevermind" option lead back to the lobby, so the player can
            // ask again or leave.
            response.addOption("Neat.", lobby);

            reason.addOption("Nevermind", lobby);



        }

        /// <summary>
        /// Adds the repair option under the lobby. Nothing is added while a quest named
        /// "repairing_at_station" is active, so no second repair can be ordered while one is
        /// running.
        /// </summary>
        private void addRepairLoop(DialogueTree lobby)
        {
            foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
            {
                if (quest.name == "repairing_at_station")
                {
                    return;
                }
            }
            DialogueTree availability = new DialogueTree();
            DialogueTree offer = new DialogueTree();
            DialogueTree acceptance = new DialogueTree();
            lobby.addOption("I could use some repairs", availability);

            // When repair is offered, the nodes chain as availability, then offer, then
            // acceptance. Whether the player can pay is decided here, once, from the
            // availableCredits copy.
            if (stationServices.Contains(StationServices.repair))
            {
                availability.text = "Sure thing! That's what we're here for.";
                availability.addOption("What's it going to cost me?", offer);
                availability.action = new ResponseImmediateAction(() =>
                {
                    lobby.text = "Anything else I can help you with?";
                });
                // Fixed price. The offer text and the deduction both use this value, so they
                // always agree.
                ulong cost = 1000;
                offer.text = "We will deploy repair drones for " + cost.ToString() + " credits to repair your entire ship. You will need to remain within 5000m during the procedure or your contract will be cancelled. Would you like to purchase this service?";
                offer.addOption("Yes please, repair my ship", acceptance);
                offer.addOption("No thank you", lobby);

                // If the player cannot pay, acceptance has no action and only options back to the
                // lobby, so nothing is deducted and no quest is queued.
                if (availableCredits < cost)
                {
                    acceptance.text = "I'm sorry, it seems your credits account was declined due to insufficient funds";
                    acceptance.addOption("Wow, rude...", lobby);
                    acceptance.addOption("Oh, sorry. Nevermind then.", lobby);
                    acceptance.addOption("I knew that! I was just testing your system.", lobby);
                    return;
                }
                acceptance.text = "Alright, we will deduct " + cost.ToString() + " credits from your account and begin repairs immediately. Please remember to remain within 5000m of the station until all repairs are completed.";
                acceptance.addOption("Thank you.", lobby);

                // Accepting removes the availability option so the repair cannot be bought twice
                // in one conversation. It deducts from both the global and the copied balance,
                // which stays at or above cost because of the check above. It also queues the
                // quest to start when the conversation ends.
                acceptance.action = new ResponseImmediateAction(() =>
                {
                    lobby.text = "Repair has been scheduled. Is there anything else I can help you with?";
                    lobby.removeOption(availability);
                    CHARACTER_DATA.credits -= cost;
                    availableCredits -= cost;
                    results.Add(new ResponseImmediateAction(repairServiceActivate));
                });


            }
            else
            {
                // Without the repair service, availability becomes a dead end whose options all
                // return to the lobby.
                availability.text = "I'm sorry, we aren't equipped for providing repair services here";
                availability.addOption("Oh, well thanks anyways", lobby);
                availability.addOption("Pffft...lazy", lobby);
                availability.action = new ResponseImmediateAction(() =>
                {
                    lobby.removeOption(offer);
                });
            }
        }

        private void addDropCargoDemandLoop(DialogueTree lobby)
        {
        }

        /// <summary>
        /// Runs every queued action in insertion order, so unpause always runs before any repair
        /// quest is added.
        /// </summary>
        private void processResults()
        {
            foreach (ResponseImmediateAction result in results)
            {
                result.Invoke();
            }
        }

        private void unpause()
        {
            PLAYER.currentSession.unpause();
        }

        /// <summary>
        /// Dumps every item of each bay on the representative's current interior, then clears each
        /// bay after its items have been dumped. Nothing happens without a representative or when
        /// it has no current interior.
        /// </summary>
        private void dropCargo()
        {
            if ((representative != null) && (representative.currentCosm != null))
            {
                foreach (CargoBay cargoBay in representative.currentCosm.cargoBays)
                {
                    if (cargoBay.storage != null)
                    {
                        foreach (InventoryItem item in cargoBay.storage.inventory)
                        {
                            representative.currentCosm.threadDumpCargo(item);
                        }
                        cargoBay.storage.clear();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the repair as a quest with the target, the station, as the repairer and the
        /// source as the ship being repaired. Its presence in activeQuests is what addRepairLoop
        /// checks for.
        /// </summary>
        private void repairServiceActivate()
        {
            StationShipRepairQuest quest = new StationShipRepairQuest(targetShip, sourceShip);
            PLAYER.currentGame.activeQuests.Add(quest);

        }

        private void turnHostile()
        {

        }

        private void turnFriendly()
        {

        }


    }


    /// <summary>
    /// Stationary mine with a pulsing flash. When its target ship comes within the activation
    /// radius, it fires a mine missile from its own position and then hides.
    /// </summary>
    public class InactiveMineAnim : Animation
    {
        private Vector2 origin;
        /// <summary>
        /// 128 × 128 region of texture 138 used as the flash. Its centre is the (64, 64) origin in
        /// drawAdd.
        /// </summary>
        private Rectangle sourceFlash = new Rectangle(384, 128, 128, 128);
        float timer;
        float flashScale;
        Vector2 pos;
        Ship tar;
        float rad;

        public InactiveMineAnim(Vector2 position, Ship target, float activationRadius)
        {
            pos = position;
            tar = target;
            rad = activationRadius;
            // Centre of texture 101, so the mine sprite is drawn centred on pos. The division is
            // done in integers.
            origin = new Vector2(SCREEN_MANAGER.GameArt[101].Width / 2, SCREEN_MANAGER.GameArt[101].Height / 2);
            visible = true;
        }

        public override void step(float elapsed, BattleSession session)
        {
            // The mine only acts while its session is the player's current one. In any other
            // session it stays visible but frozen.
            if(session != PLAYER.currentSession)
            {
                return;
            }

            if (visible)
            {
                timer += elapsed;

                // The sine is clamped at zero, so the flash shows for half of each period of 2π/5
                // ≈ 1.26 s and peaks at scale 0.16. For example, at timer ≈ 0.314 the sine is 1,
                // giving 0.16.
                flashScale = (float)Math.Max(0, Math.Sin(timer * 5)) * 0.16f;

                // Hiding here does not end this step, so the distance check below still runs once
                // more.
                if (tar.grid != session.grid || tar.faction == CONFIG.deadShipFaction)
                {
                    visible = false;
                }

                // Triggers once, because visible is cleared after firing and the whole body is
                // skipped when not visible.
                if (Vector2.Distance(tar.position, pos) < rad)
                {
                    Missile m = MISSILEBAG.createMissile(MissileType.mine);
                    m.target = tar;
                    m.position = pos;
                    m.grid = session.grid;
                    // The missile starts at the mine's position, aimed along the vector from the
                    // mine to the target.
                    m.rotationAngle = SCREEN_MANAGER.VectorToAngle(tar.position - pos);
                    m.sourceFaction = 3;

                    session.localFireShot(m);
                    visible = false;
                }


            }
        }
        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[101], //texture
            pos, //position of sprite on the screen
            default(Rectangle?), //rectangle of the source
            Color.White, //coloring
            0, //rotation
            origin, //origin of rotation
            1, //scale
            SpriteEffects.None, //effects
            1); //z-level of the texture
        }

        /// <summary>
        /// Draws the flash in red in the additive pass. At scale 0 it has no visible size.
        /// </summary>
        public override void drawAdd(SpriteBatch batch)
        {
            Vector2 flashOrigin = new Vector2(64,64);
            batch.Draw(SCREEN_MANAGER.GameArt[138], //texture
            pos, //position of sprite on the screen
            sourceFlash, //rectangle of the source
            new Color(255,50,50), //coloring
            0, //rotation
            flashOrigin, //origin of rotation
            1 * flashScale, //scale
            SpriteEffects.None, //effects
            1); //z-level of the texture
        }
    }

    /// <summary>
    /// Shell that moves through a ship interior's tiles, spending energy on each solid tile it
    /// enters. It slows to 25 units per second in armour, moves at 50 through other solid tiles and
    /// at 400 through empty space. When its energy runs out it explodes at its last position.
    /// </summary>
    public class WDRPenetrationAnim : Animation
    {
        private float energy;
        private float rotation;
        private Vector2 position;
        private Vector2 velocity;
        private Vector2 origin;
        private Vector2 direction;
        private SheetAnimation sheet;
        private int index;
        public ExplosionType explosionType;

        private float speedArmor = 25f;
        private float speedNormal = 50f;
        private float speedEmpty = 400f;

        /// <summary>
        /// The shell starts at normal speed along the firing angle. The rotation used for drawing
        /// never changes after this.
        /// </summary>
        public WDRPenetrationAnim(float kineticEnergy, float speed, float angle, Vector2 initialPos){
            rotation = angle;
            energy = kineticEnergy;
            origin = new Vector2(SCREEN_MANAGER.GameArt[55].Width / 2f, SCREEN_MANAGER.GameArt[55].Height / 2f);
            visible = true;

            position = initialPos;
            direction = SCREEN_MANAGER.AngleToVector(angle);
            velocity = direction * speedNormal;
            explosionType = ExplosionType.quarkSmall;
            sheet = new SheetAnimation(40, 26, 12, 0, 0.0333333351f, 12, true);
        }

        /// <summary>
        /// Moves along this step's displacement in sub-steps of at most 8 units, half a 16-unit
        /// tile, so no tile is jumped over. The sub-step size and direction are fixed at the start
        /// of the step, so a speed change caused by a tile takes effect on the next step.
        /// </summary>
        public override void stepInterior(float elapsed, MicroCosm cosm)
        {
            sheet.update(elapsed);

            Vector2 tickVel = velocity * elapsed;
            float tickSpeed = tickVel.Length();

            // For example, at 400 units per second and elapsed 0.05 the displacement is 20.
            // Sub-steps of 8 land at 8, 16 and 24, stopping once 24 ≥ 20, so movement comes in
            // whole sub-steps and can overshoot by up to one.
            float speedPerOp = Math.Min(tickSpeed, 8);
            Vector2 nudge = Vector2.Normalize(tickVel) * speedPerOp;
            // tickChecking
            float tickCheckPos = 0;
            // Records the last tile handled this step, so a tile spanning several sub-steps is
            // damaged only once.
            int previousTileObliterated = 0;

            SpriteUpdate update = null;

            Boolean player = (cosm.ship == PLAYER.currentShip);
            Matrix shipRot = Matrix.CreateRotationZ(cosm.ship.rotationAngle);
            // When the displacement is zero, tickSpeed is 0 and the loop body never runs.
            while (tickCheckPos < tickSpeed && energy > 0)
            {
                position += nudge;
                tickCheckPos += speedPerOp;
                // Row-major tile index from position divided by 16. For example, position (40, 20)
                // with width 10 gives 2 + 1 × 10 = 12.
                index = (int)(position.X / 16f) + (int)(position.Y / 16f) * cosm.width;
                if (index >= 0 && index < cosm.tiles.Length)
                {
                    if (index != previousTileObliterated)
                    {
                        previousTileObliterated = index;
                        ModTile attacked;
                        attacked = cosm.tiles[index];

                        // Only air-blocking tiles with alpha left absorb energy. Every other tile
                        // sets the empty-space speed.
                        if (attacked != null && attacked.airBlocking && attacked.A > 0)
                        {
                            // Debris gets random spread of ±10 and is thrown back against the
                            // shell's direction.
                            var debrisVelocity = new Vector3(
                                (((float)RANDOM.NextDouble() - 0.5f) * 20) - (direction.X * 40),
                                (((float)RANDOM.NextDouble() - 0.5f) * 20) - (direction.Y * 40),
                                0
                                );

                            // Converts interior coordinates to world coordinates. The art origin,
                            // in tiles, is subtracted, the result is rotated by the ship's angle,
                            // divided by 16 and offset by the ship's world position. The velocity
                            // is rotated the same way.
                            Vector3 particlePosition = new Vector3(
                                position.X - (cosm.ship.artOrigin.X * 16f),
                                position.Y - (cosm.ship.artOrigin.Y * 16f),
                                0
                                );

                            particlePosition = Vector3.Transform(particlePosition, shipRot);
                            debrisVelocity = Vector3.Transform(debrisVelocity, shipRot);

                            particlePosition /= 16f;

                            particlePosition.X += (cosm.ship.position.X);
                            particlePosition.Y += (cosm.ship.position.Y);
                            // Sparks in interior coordinates, 80 units ahead of the shell, are
                            // added only when this interior is the player's ship.
                            if (player) {
                                PARTICLE.systems[15].addParticle(
                                new Vector3(
                                    position.X + (direction.X * 80),
                                    position.Y + (direction.Y * 80),
                                    0
                                ),
                                new Vector3(
                                    (((float)RANDOM.NextDouble() - 0.5f) * 80f) - (direction.X * 140),
                                    (((float)RANDOM.NextDouble() - 0.5f) * 80f) - (direction.Y * 140),
                                    0
                                ), 0.1f, 8
                                );
                            }

                            PARTICLE.systems[28].scheduleParticle(particlePosition, debrisVelocity * 0.75f, new Vector3(255, 80, 20), 2, 1.15f);

                            float integrity = 0;

                            // Armour absorbs up to 128 energy per tile, other tiles up to 64. For
                            // example, energy 300 through two armour tiles and one normal tile
                            // goes 300 to 172 to 44 to 0, and the loop ends.
                            if (TILEBAG.isAnyArmorTileColor(ref cosm.bot[index]))
                            {
                                integrity = Math.Min(128, energy);
                                velocity = direction * speedArmor;
                            }
                            else
                            {
                                velocity = direction * speedNormal;
                                integrity = Math.Min(64, energy);
                            }

                            energy -= integrity;

                            if (update == null)
                            {
                                update = SpriteUpdate.newPooled();
                            }

                            // The damage sent is capped at the tile's remaining alpha, but the
                            // energy spent above is still the full integrity value.
                            if (integrity > attacked.A)
                            {
                                update.add(attacked.X, false, true, attacked.A);
                            }
                            else
                            {
                                update.add(attacked.X, false, true, (byte)integrity);
                            }

                            // hurt crew
                        } else
                        {
                            velocity = direction * speedEmpty;
                        }
                        // Crew within 30 units of the current point take 800 damage each time a
                        // new tile is entered, so someone near the path can be hit several times
                        // in one step.
                        foreach (Crew crew in cosm.crew.Values)
                        {
                            if (Vector2.Distance(crew.position, position) < 30f)
                            {
                                crew.applyDamage(8000 / 10, position, nudge);
                            }
                        }
                    }
                } else
                {
                    // Each sub-step outside the tile array drains 512 energy. A shell with 512 or
                    // less therefore ends on its first sub-step outside the interior.
                    energy -= 8 * 64;
                }
            }
            // All tile damage from this step goes out in one pooled update, and only when at least
            // one tile was hit.
            if (update != null)
            {
                cosm.publisher.publishServer(update);
            }

            // The explosion uses the last computed tile index as its location and the explosion
            // type set in the constructor.
            if (energy <= 0)
            {
                visible = false;

                ExplosionMessage eM = new ExplosionMessage();
                InteriorExplosion.emitQuark(new Vector3(position.X, position.Y, 0), 14 * 10f);
                eM.location = (uint)index;
                eM.type = explosionType;
                cosm.makeExplosion(eM);
            }


        }

        /// <summary>
        /// Draws the shell body from the left half of texture 204 and a spinning sheet frame over
        /// it, both at scale 0.75 and rotated by the firing angle.
        /// </summary>
        public override void draw(SpriteBatch batch)
        {

            // shell sprite
            batch.Draw(SCREEN_MANAGER.GameArt[204], //texture
            position, //position of sprite on the screen
            new Rectangle(0, 0, 64, 192), //rectangle of the source
            Color.White, //coloring
            rotation, //rotation
            new Vector2(32f, 96f), //origin of rotation
            0.75f, //scale
            SpriteEffects.None, //effects
            0); //z-level of the texture

            // rotating thingie
            batch.Draw(SCREEN_MANAGER.AnimSheets[49], //texture
            position, //position of sprite on the screen
            sheet.source, //rectangle of the source
            Color.White, //coloring
            rotation, //rotation
            new Vector2(13f, 100f), //origin of rotation
            0.75f, //scale
            SpriteEffects.None, //effects
            0); //z-level of the texture

        }
        /// <summary>
        /// The right half of texture 204 is drawn in the additive pass over the same spot.
        /// </summary>
        public override void drawAdd(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[204], //texture
            position, //position of sprite on the screen
            new Rectangle(64, 0, 64, 192), //rectangle of the source
            Color.White, //coloring
            rotation, //rotation
            new Vector2(32f, 96f), //origin of rotation
            0.75f, //scale
            SpriteEffects.None, //effects
            0); //z-level of the texture
        }
    }

    /// <summary>
    /// Simpler interior projectile. It moves at the velocity given by the angle alone, never
    /// changes speed and disappears without exploding when its energy is spent.
    /// </summary>
    public class PenetrationBullet : Animation
    {

        private float energy;
        private float rotation;
        private Vector2 position;
        private Vector2 velocity;
        private Vector2 origin;

        public PenetrationBullet(float kineticEnergy, float speed, float angle, Vector2 initialPos)
        {
            rotation = angle;
            energy = kineticEnergy;
            origin = new Vector2(SCREEN_MANAGER.GameArt[55].Width / 2f, SCREEN_MANAGER.GameArt[55].Height / 2f);
            visible = true;

            position = initialPos;
            // Velocity is exactly the vector AngleToVector returns and stays the same for the
            // projectile's whole life.
            velocity = SCREEN_MANAGER.AngleToVector(angle);
        }

        /// <summary>
        /// Same tile walk as WDRPenetrationAnim, but the sub-step is always 8. Even a displacement
        /// of 3 moves the bullet one full sub-step of 8 on that step.
        /// </summary>
        public override void stepInterior(float elapsed, MicroCosm cosm)
        {

            Vector2 tickVel = velocity * elapsed;
            float tickSpeed = tickVel.Length();

            float speedPerOp = 8;
            Vector2 nudge = Vector2.Normalize(tickVel) * speedPerOp;
            // tickChecking
            float tickCheckPos = 0;
            int previousTileObliterated = 0;

            SpriteUpdate update = null;

            while (tickCheckPos < tickSpeed && energy > 0)
            {
                position += nudge;
                tickCheckPos += speedPerOp;
                int index = (int)(position.X / 16f) + (int)(position.Y / 16f) * cosm.width;
                if (index >= 0 && index < cosm.tiles.Length)
                {
                    if (index != previousTileObliterated)
                    {
                        previousTileObliterated = index;
                        ModTile attacked;
                        attacked = cosm.tiles[index];
                        if (attacked != null && attacked.airBlocking && attacked.A > 0)
                        {
                            float integrity;
                            if (TILEBAG.isAnyArmorTileColor(ref cosm.bot[index]))
                            {
                                // Armour absorbs up to 0xFE energy per tile, other solid tiles up
                                // to 64.
                                integrity = Math.Min(0xFE, energy);
                            }
                            else
                            {
                                integrity = Math.Min(64, energy);
                            }
                            energy -= integrity;

                            if (update == null)
                            {
                                update = SpriteUpdate.newPooled();
                            }

                            if (integrity > attacked.A)
                            {
                                update.add(attacked.X, false, true, attacked.A);
                            }
                            else
                            {
                                update.add(attacked.X, false, true, (byte)integrity);
                            }

                            // hurt crew
                        }
                        // Crew within 30 units take 300 damage each time a new tile is entered.
                        foreach (Crew crew in cosm.crew.Values)
                        {
                            if (Vector2.Distance(crew.position, position) < 30f)
                            {
                                crew.applyDamage(300, position, nudge);
                            }
                        }
                    }
                }
                else
                {
                    energy -= 8 * 64;
                }
            }
            if (update != null)
            {
                cosm.publisher.publishServer(update);
            }

            if (energy <= 0)
            {
                visible = false;
            }
        }
        public override void draw(SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.GameArt[55], //texture
            position, //position of sprite on the screen
            default(Rectangle?), //rectangle of the source
            Color.White, //coloring
            rotation, //rotation
            origin, //origin of rotation
            4f, //scale
            SpriteEffects.None, //effects
            0); //z-level of the texture
        }
    }

    /// <summary>
    /// Text drawn at a fixed position for a number of seconds. step counts duration down from 10 by
    /// default, and the text is drawn in both the normal and additive passes.
    /// </summary>
    public class InWorldText : Animation
    {
        public float duration;
        public Color color = Color.White;
        public String text;
        public Vector2 position;
        public SpriteFont font;
        public InWorldText(SpriteFont f) {
            font = f;
            visible = true;
            duration = 10f;
        }
        public override void step(float elapsed, BattleSession session)
        {
            duration -= elapsed;
            if (duration <= 0)
            {
                visible = false;
            }
        }
        public override void draw(SpriteBatch batch)
        {
            batch.DrawString(font, text, position, color);
        }
        public override void drawAdd(SpriteBatch batch)
        {
            batch.DrawString(font, text, position, color);
        }
    }

    /// <summary>
    /// Missile controller that becomes visible when fired. On its first fiddleWith call it queues a
    /// blue asteroid infestation animation at the missile's position and grid, then hides.
    /// </summary>
    public class BlueBiomeVisualSpawner : DroneControlAnim
    {

        public override void fire(Missile missile)
        {
            visible = true;
        }

        public override Boolean fiddleWith(Missile missile, float elapsed, BattleSession session)
        {
            // The infestation is queued only when the session is the player's current one. The
            // controller hides and returns true either way.
            if (session != null && session == PLAYER.currentSession)
            {
                session.newAnims.Enqueue(new AsteroidInfestationBlue(missile.position, missile.grid));
            }
            visible = false;
            return true;
        }
    }
}
