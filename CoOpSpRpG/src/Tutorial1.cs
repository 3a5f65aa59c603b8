/*
 * Runs a scripted first-play tutorial as a numbered stage machine that the game polls once per
 * frame through test(elapsed). Each case either builds a tooltip and returns true, or checks the
 * player's screen, ship, docking or survival state and counts elapsed seconds on shared timers
 * before it moves stage on. Conversations are built by the get...Dialogue methods into the
 * dialogue field and handed to SCREEN_MANAGER.dialogue, usually after the session is paused. The
 * next stage then waits for removeMe, unpauses, and may branch on the opcode of the node the talk
 * ended on. Scripted damage to the tutorial ship comes from preIgniteStuff and splitTutorialShip
 * during stage 13, and blowUpTutorialShip arms a self-destruct for the skip route. writeData and
 * the BinaryReader constructor must keep the same field order, and the saved stage is rolled back
 * to one that rebuilds its own state.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Scripted tutorial quest run as a stage machine. test() is polled every frame with the
    /// elapsed time, moves stage forward one step at a time and returns true when the tooltip shown
    /// to the player has been replaced. Stages 10000 and 10001 are terminal: they remove the quest
    /// from the active list.
    /// </summary>
    public class Tutorial1 : TriggerEvent
    {
        /// <summary>
        /// Shared dwell timer. Most stages require a condition to hold for a number of seconds
        /// before they advance, and they clear this timer whenever the condition stops holding.
        /// </summary>
        float timer;
        /// <summary>
        /// The flight stages reuse leftTimer and rightTimer as per-objective hold timers, and these
        /// are not always tied to left and right input. In stage 13, rightTimer counts how long the
        /// player has been thrusting.
        /// </summary>
        float leftTimer;
        /// <summary>
        /// Stages 6, 9, 12, 15 and 17 zero leftTimer and rightTimer together with timer, so each
        /// drill or wait starts its counts from zero. Stage 3 zeroes only timer, so on the
        /// self-destruct route rightTimer enters stage 29 with whatever value it already held. That
        /// value is 0 on a fresh or reloaded quest, because nothing in stages 0 and 1 adds to it.
        /// </summary>
        float rightTimer;
        /// <summary>
        /// Two objective flags for the flight drills. They are recreated empty on load, because
        /// only stages that set them up freshly are ever saved.
        /// </summary>
        bool[] objectives;
        /// <summary>
        /// Holds the conversation most recently built by a get...Dialogue method. The caller also
        /// assigns it to SCREEN_MANAGER.dialogue, and the following stage polls removeMe and opcode
        /// on this same object. It is null until the first builder runs, and it is not saved. From
        /// each resume stage listed in writeData, the tutorial reaches a stage that builds a
        /// dialogue before any stage reads this field, so a reloaded quest does not poll it while
        /// it is still null.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Docked-ship count recorded when stage 61 starts. Stage 62 detects a scrap by seeing this
        /// count fall.
        /// </summary>
        int countCheck;
        /// <summary>
        /// Position of the salvage wreck, read in stage 0. It is not saved, so after a reload it
        /// stays at Vector2.Zero, and the green arrows that target it then point at the origin.
        /// </summary>
        Vector2 firstShipSpot;
        /// <summary>
        /// Set by getImpatientDialogue at the moment the impatience conversation is built, not when
        /// a reply is chosen, and never cleared afterwards. Because it is saved, stage 30 still
        /// opens with the "finally join me" line when the quest is reloaded after the player has
        /// idled for 60 s on the broken ship.
        /// </summary>
        bool impatient1;
        bool wantCrash;
        /// <summary>
        /// Session ship id of the wreck the player is meant to salvage. It is saved, so stages 53
        /// and 56 can still recognise the wreck after a reload.
        /// </summary>
        ulong salvageID;
        /// <summary>
        /// Looked up lazily on the first test() call, because the agent tracker may not exist when
        /// the quest is constructed or deserialized.
        /// </summary>
        OneAgent oneReference;
        /// <summary>
        /// Used for a brand-new tutorial. salvage should be the session id of the wreck placed for
        /// the salvage lesson. Stage 0 reads the wreck's position from
        /// PLAYER.currentSession.allShips, stage 53 compares the id with the ship the player
        /// boards, and stage 56 looks for it among the ships docked at the home base.
        /// </summary>
        public Tutorial1(ulong salvage)
        {
            salvageID = salvage;
            // name is the key passed to every addGreenArrow and removeGreenArrow call and the
            // value added to completedQuests at the end. Both constructors therefore have to set
            // the same string.
            name = "tutorial1";
            stage = 0;
            timer = 0;
            // The array length of 2 is fixed for the life of the quest. The drills index only 0
            // and 1, and resetObjectives and objectivesComplete loop over this same length.
            objectives = new bool[2];
        }
        /// <summary>
        /// The read order must match writeData exactly: impatient1, salvageID, then stage. The
        /// timers, objectives and dialogue all start fresh.
        /// </summary>
        public Tutorial1(BinaryReader r)
        {
            name = "tutorial1";
            impatient1 = r.ReadBoolean();
            salvageID = r.ReadUInt64();
            // The stage read here is whatever writeData wrote, which is always one of its resume
            // stages. A loaded quest therefore starts on a stage that rebuilds its own tooltip or
            // state on the next test() call. oneReference stays null until that call looks the
            // agent up.
            stage = r.ReadUInt32();
            objectives = new bool[2];
        }
        /// <summary>
        /// Clears both drill flags and leaves the timers alone. Stages 7, 10 and 13 call it right
        /// before they build the next dialogue, and stage 30 calls it on arrival at the station, so
        /// a flag left set by one drill never counts toward the next.
        /// </summary>
        private void resetObjectives()
        {
            for (int i = 0; i < objectives.Length; i++)
            {
                objectives[i] = false;
            }
        }
        /// <summary>
        /// Returns true only when every flag is set, and stops at the first false one. Stages 6 and
        /// 12 set objectives[1] to true in advance, so in stage 13 the result depends only on
        /// objectives[0], which stage 13 sets once rightTimer passes 10 s.
        /// </summary>
        private bool objectivesComplete()
        {
            for (int i = 0; i < objectives.Length; i++)
            {
                if (!objectives[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Only impatient1, salvageID and a rolled-back stage are written. The in-memory dialogue,
        /// timers and objective flags are lost on save.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            // The layout is a 1-byte bool, then the 8-byte unsigned salvage id, then the 4-byte
            // stage written further down. The BinaryReader constructor reads them back in exactly
            // this order, so any added field has to be written and read in the same position on
            // both sides.
            w.Write(impatient1);
            w.Write(salvageID);
            // Only stages that build their own state on entry (a tooltip, objective flags, timers)
            // are safe to resume from. Any other stage walks back to the nearest lower entry in
            // this list. For example, stage 14 walks back to 12 and stage 31 walks back to 17.
            uint[] goodStages = { 0, 2, 3, 6, 9, 12, 15, 17, 32, 35, 38, 40, 43, 46, 49, 52, 55, 58, 61 };
            // The terminal stages 9999, 10000 and 10001 are not in the list, so they walk back to
            // 61. Stage 0 is in the list, which stops the loop at zero before an unsigned stage
            // could wrap around.
            uint savedStage = stage;
            // Worked examples: stage 29 walks back to 17, so a player saved while stranded reloads
            // into the remorse tooltip with self worth marked complete and then waits in stage 18.
            // Stage 13 walks back to 12 and restarts the thrust drill with zeroed timers. Stage 56
            // walks back to 55 and re-adds the arrow toward the station. Stage 62 walks back to 61
            // and takes the docked-ship count again.
            while (!goodStages.Contains(savedStage))
            {
                // Only the value written is rewound. The live stage field keeps running.
                savedStage--;
            }
            w.Write(savedStage);
        }
        /// <summary>
        /// Evaluate the tutorial quest
        /// </summary>
        /// <returns>true if the quest display needs update</returns>
        public override bool test(float elapsed)
        {
            // Runs before the stage switch on every frame the avatar is dead. The respawn is
            // triggered first, then the starter tools are guaranteed, so dying during the tutorial
            // never leaves the player without a repair gun.
            if (PLAYER.avatar.state == CrewState.dead)
            {
                // This block runs on every frame the avatar stays dead. triggerPlayerSpawn, the
                // tool check and the switch to the Ship Navigation screen therefore repeat until
                // the avatar's state changes. The stage switch below still runs afterwards on the
                // same frame.
                PLAYER.currentWorld.triggerPlayerSpawn();
                //give basic tools
                if (PLAYER.avatar.inventory == null || PLAYER.avatar.inventory.Count() == 0)
                {
                    PLAYER.avatar.placeInFirstSlot(new RepairGun());
                    PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                }
                else
                {
                    // A repair gun that is already held counts as having the tools. The
                    // extinguisher is re-added only together with a missing repair gun.
                    bool doThis = true;
                    // Every slot is scanned without stopping early, and null slots are skipped.
                    // Only a repair_gun clears doThis, so a player who holds an extinguisher but
                    // no repair gun is still given a new Extinguisher along with the RepairGun.
                    foreach (InventoryItem item in PLAYER.avatar.inventory)
                    {
                        if (item != null && item.type == InventoryItemType.repair_gun)
                        {
                            doThis = false;
                        }
                    }
                    if (doThis)
                    {
                        PLAYER.avatar.placeInFirstSlot(new RepairGun());
                        PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                    }
                }
                // The screen change is forced whichever screen the player died on, and it is
                // repeated on each frame this block runs.
                SCREEN_MANAGER.goto_screen("Ship Navigation");
            }
            // The agent is fetched only once. getAgent is assumed to return a OneAgent; the cast
            // throws if it does not.
            if (oneReference == null)
            {
                oneReference = (OneAgent)PLAYER.currentGame.agentTracker.getAgent("One");
            }
            // Re-asserted every frame so that anything resetting the agent's status cannot end
            // tutorial mode early. Only the terminal stages set it back to 0.
            oneReference.tutorialStatus = 1;
            // Each case is one stage. Cases that set tip return true on the same frame so that the
            // caller redraws the tooltip. Waiting cases break and fall through to the final return
            // false. Stage numbers that have no case, such as 19 to 28, do nothing and return
            // false.
            switch (stage)
            {
                case 0:
                    // When skipping, hull 47 is unlocked and the avatar is killed so the normal
                    // respawn path places the player on the station. Stage 10000 then finishes the
                    // quest.
                    if (CONFIG.skipIntro)
                    {
                        CHARACTER_DATA.unlockHull(47);
                        PLAYER.avatar.kill();
                        PLAYER.currentSession.unpause();
                        stage = 10000;
                    }
                    // This still runs in the skip case and can fire on the same frame. Because
                    // stage++ would turn 10000 into 10001 (the accelerated ending), this path
                    // depends on timer normally being at or below 1 on that frame.
                    timer += elapsed;
                    if (timer > 1)
                    {
                        // A one-second delay lets the session and the wreck load before the game
                        // pauses. Hull 47 is unlocked here as well, so the intro always grants it.
                        PLAYER.currentSession.pause();
                        // If salvageID is missing from allShips, firstShipSpot keeps its previous
                        // value, which is Vector2.Zero on a fresh quest. The arrows of stages 43
                        // to 52 and the 500-unit arrival test in stage 50 then all use that point.
                        if (PLAYER.currentSession.allShips.ContainsKey(salvageID))
                            firstShipSpot = PLAYER.currentSession.allShips[salvageID].position;
                        CHARACTER_DATA.unlockHull(47);
                        // These clear asteroid terrain around three fixed points near the home
                        // area, so the drills and the approach to the wreck are not blocked. The
                        // first point is also the station target that stage 55 points at.
                        PLAYER.currentSession.clearTerrain(new Vector2(-40000, 40000), 5000);
                        PLAYER.currentSession.clearTerrain(new Vector2(-38000, 36000), 5000);
                        PLAYER.currentSession.clearTerrain(new Vector2(-34000, 44000), 5000);
                        // The dialogue is built only after the pause. Stage 1 polls this same
                        // object for removeMe and for the opcode of the leaf the talk ended on.
                        getFirstDialogue();
                        SCREEN_MANAGER.dialogue = dialogue;
                        stage++;
                    }
                    break;
                case 1:
                    // The exit opcode chosen in the first dialogue decides the route. 1 means
                    // flight training (stage 2), 2 means skipping to the self-destruct (stage 3),
                    // and 3 means "sudo skip intro" (straight to stage 10000). Any other value
                    // leaves stage at 1 with the dialogue closed.
                    if (dialogue.removeMe)
                    {
                        if (dialogue.opcode == 1)
                            stage = 2;
                        if (dialogue.opcode == 2)
                            stage = 3;
                        if (dialogue.opcode == 3)
                        {

                            PLAYER.avatar.kill();
                            PLAYER.currentSession.unpause();
                            stage = 10000;
                        }
                        // The session is unpaused for every closed dialogue, so it is also reached
                        // when the skip path has already unpaused.
                        PLAYER.currentSession.unpause();
                    }
                    break;
                case 2:
                    // Stage 2 runs for one frame. It swaps the tooltip and jumps straight to 4, so
                    // the training path never passes through stage 3, the self-destruct route.
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Walk to the bridge and activate it by pressing" + CONFIG.keyBindings[4].tip);
                    stage = 4;
                    return true;
                case 3:
                    // Only starts the countdown. Stage 29 then waits for the player to die,
                    // respawn and be standing on the home base.
                    blowUpTutorialShip();
                    stage = 29;
                    // timer is zeroed for stage 29's 6-second arrival count. rightTimer, which
                    // feeds the 60-second impatience branch there, is left unchanged.
                    timer = 0;
                    break;
                case 4:
                    // While on the tutorial ship, boost is blocked and speed is zeroed every
                    // frame, so the player cannot fly off before the drills allow it. Stages 5 to
                    // 12 repeat this guard.
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    // The bridge counts as reached only after the ship view screen has stayed
                    // active for more than one second. Leaving the screen resets the count.
                    if (SCREEN_MANAGER.ActiveScreen.Name == "view")
                    {
                        timer += elapsed;
                        if (timer > 1)
                        {
                            // Pausing before the dialogue is assigned freezes the session while
                            // the conversation is on screen. Stage 5 unpauses only once the
                            // conversation reports removeMe. Most later dialogue stages follow the
                            // same order: pause, build, assign, advance, then unpause in the next
                            // stage.
                            PLAYER.currentSession.pause();
                            getSecondDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    else
                        timer = 0;
                    break;
                case 5:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    // Any way of closing the bridge conversation moves on to 6. No opcode is read
                    // here.
                    if (dialogue.removeMe)
                    {
                        stage++;
                        PLAYER.currentSession.unpause();
                    }
                    break;
                case 6:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Dock with the nearby station");
                    // Setting objective 1 and jumping to 13 skips the turn and strafe drills (7 to
                    // 12). Stage 13 then waits only for objective 0, the forward-thrust explosion.
                    // The stage++ above has no effect because stage 13 overwrites it.
                    stage++;
                    timer = 0;
                    leftTimer = 0;
                    rightTimer = 0;
                    objectives[0] = false;
                    objectives[1] = true;
                    stage = 13;
                    // The arrow is registered under the quest name. Stages 58 and 61 and both
                    // ending stages pass that same name to removeGreenArrow. This arrow targets
                    // CONFIG.spHomeGrid at PLAYER.currentGame.position rather than the wreck.
                    PLAYER.addGreenArrow(name, CONFIG.spHomeGrid, PLAYER.currentGame.position, this);
                    return true;
                case 7:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    // The 6-second delay after both turn directions are done gives the player time
                    // to see both entries marked complete before the next dialogue.
                    if (objectivesComplete())
                    {
                        timer += elapsed;
                        if (timer > 6)
                        {
                            // The flags are cleared before the strafing instructions so that the
                            // next drill starts with neither objective met.
                            resetObjectives();
                            PLAYER.currentSession.pause();
                            getThirdDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    else if (PLAYER.currentShip != null)
                    {
                        // A turn counts once the ship has rotated for 0.2 s of accumulated time in
                        // that direction. Positive rotationVelocity counts as a right turn.
                        if (PLAYER.currentShip.rotationVelocity > 0 && !objectives[0])
                        {
                            // Worked example at 60 frames per second: turning right for 13 frames
                            // adds about 0.217 s, which passes 0.2 and marks the right turn.
                            // rightTimer is not cleared when the turn stops, so several short taps
                            // in the same direction add up to the threshold.
                            rightTimer += elapsed;
                            if (rightTimer > .2)
                            {
                                // The tooltip is rebuilt only for the first of the two objectives.
                                // When the second one completes, only the flag is set, and the
                                // 6-second wait before the dialogue stands in for the final
                                // display.
                                if (!objectives[0] && !objectives[1])
                                {
                                    objectives[0] = true;
                                    tip = new ToolTip();
                                    tip.tip = "First Life";
                                    tip.setDescription("Turn the ship by pressing " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip);
                                    tip.addStat("Turn left", "incomplete");
                                    tip.addStat("Turn right", "complete");
                                    return true;
                                }
                                else
                                {
                                    objectives[0] = true;
                                }
                            }
                        }
                        // At most one of the two turn timers advances on a given frame, because
                        // rotationVelocity cannot be both above and below zero. A frame with no
                        // rotation advances neither timer.
                        if (PLAYER.currentShip.rotationVelocity < 0 && !objectives[1])
                        {
                            leftTimer += elapsed;
                            if (leftTimer > .2)
                            {
                                if (!objectives[0] && !objectives[1])
                                {
                                    objectives[1] = true;
                                    tip = new ToolTip();
                                    tip.tip = "First Life";
                                    tip.setDescription("Turn the ship by pressing " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip);
                                    tip.addStat("Turn left", "complete");
                                    tip.addStat("Turn right", "incomplete");
                                    return true;
                                }
                                else
                                {
                                    objectives[1] = true;
                                }
                            }
                        }
                    }
                    break;

                // The dialogue is polled only while the player has a ship. If the conversation
                // closes while currentShip is null, stage 8 keeps waiting until a ship is set
                // again.
                case 8:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                        if (dialogue.removeMe)
                        {
                            stage = 9;
                            PLAYER.currentSession.unpause();
                        }
                    }
                    break;
                case 9:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Try aiming and strafing the ship by pressing " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip + " while holding down " + CONFIG.keyBindings[5].tip);
                    tip.addStat("Test Lateral thrust", "incomplete");
                    tip.addStat("Aim ship", "incomplete");
                    // Stage 9 runs for a single frame. It shows the two-objective tooltip and
                    // zeroes all three timers before stage 10 starts counting.
                    stage = 10;
                    timer = 0;
                    leftTimer = 0;
                    rightTimer = 0;
                    return true;
                case 10:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.boostBlocked = true;
                        PLAYER.currentShip.tempSpeed = 0;
                    }
                    if (objectivesComplete())
                    {
                        timer += elapsed;
                        if (timer > 6)
                        {
                            resetObjectives();
                            PLAYER.currentSession.pause();
                            getForthDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    else if (PLAYER.currentShip != null)
                    {
                        // Aiming and strafing each need 1 s of accumulated time. Aiming is
                        // detected as aimed while rotating, and strafing as aimed while moving.
                        if (PLAYER.currentShip.aimed && Math.Abs(PLAYER.currentShip.rotationVelocity) > 0 && !objectives[0])
                        {
                            // rightTimer times aiming while rotating. As in the turn drill, it is
                            // not cleared partway through the drill, so separate short turns made
                            // with aim held add up to the 1 s. Once the second objective
                            // completes, the 6 s wait above starts on the next frame.
                            rightTimer += elapsed;
                            if (rightTimer > 1)
                            {
                                if (!objectives[0] && !objectives[1])
                                {
                                    objectives[0] = true;
                                    tip = new ToolTip();
                                    tip.tip = "First Life";
                                    tip.setDescription("Try aiming and strafing the ship by pressing " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip + " while holding down " + CONFIG.keyBindings[5].tip);
                                    tip.addStat("Test Lateral thrust", "incomplete");
                                    tip.addStat("Aim ship", "complete");
                                    return true;
                                }
                                else
                                {
                                    objectives[0] = true;
                                }
                            }
                        }
                        // The null check comes after currentShip has already been dereferenced, so
                        // it adds nothing. It is kept only to preserve behaviour.
                        if (PLAYER.currentShip.aimed && PLAYER.currentShip != null && PLAYER.currentShip.velocity.Length() > 0 && !objectives[1])
                        {
                            // leftTimer times movement while aimed. Any non-zero velocity length
                            // counts toward it.
                            leftTimer += elapsed;
                            if (leftTimer > 1)
                            {
                                if (!objectives[0] && !objectives[1])
                                {
                                    objectives[1] = true;
                                    tip = new ToolTip();
                                    tip.tip = "First Life";
                                    tip.setDescription("Try aiming and strafing the ship by pressing " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip + " while holding down " + CONFIG.keyBindings[5].tip);
                                    tip.addStat("Test Lateral thrust", "complete");
                                    tip.addStat("Aim ship", "incomplete");
                                    return true;
                                }
                                else
                                {
                                    objectives[1] = true;
                                }
                            }
                        }
                    }
                    break;

                case 11:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.tempSpeed = 0;
                        PLAYER.currentShip.boostBlocked = true;
                    }
                    if (dialogue.removeMe)
                    {
                        stage++;
                        PLAYER.currentSession.unpause();
                    }
                    break;
                case 12:
                    if (PLAYER.currentShip != null)
                    {
                        PLAYER.currentShip.tempSpeed = 0;
                        PLAYER.currentShip.boostBlocked = true;
                    }
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("try both the reverse thrusters " + CONFIG.keyBindings[3].tip + " and the main engines " + CONFIG.keyBindings[0].tip);
                    tip.addStat("Reverse thrusters", "incomplete");
                    tip.addStat("Main engines", "incomplete");
                    // Stage 12 runs for one frame. objectives[1] is set in advance so that the
                    // drill in stage 13 completes on objectives[0] alone, and all three timers
                    // start from zero.
                    stage++;
                    objectives[0] = false;
                    objectives[1] = true;
                    timer = 0;
                    leftTimer = 0;
                    rightTimer = 0;
                    return true;

                case 13:
                    if (PLAYER.currentShip != null)
                    {
                        // Unlike stages 4 to 12, this stage does not zero tempSpeed, so the ship
                        // can actually move here. Only boost stays blocked.
                        PLAYER.currentShip.boostBlocked = true;
                    }
                    // Explosion aftermath: once objective 0 is set and the player has released
                    // forward thrust, 5 s must pass before the "Did you just blow up my ship?"
                    // dialogue.
                    if (objectivesComplete() && PLAYER.currentShip != null && PLAYER.currentShip.forwardAccel == 0)
                    {
                        // timer is not cleared when the player thrusts again or the condition
                        // lapses. The 5 s can therefore be gathered over several separate pauses
                        // in thrust.
                        timer += elapsed;
                        if (timer > 5)
                        {
                            resetObjectives();
                            PLAYER.currentSession.pause();
                            getFifthDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;

                            stage++;
                        }
                    }
                    else if (PLAYER.currentShip != null)
                    {
                        // Thrusting (tryGo) or drifting above speed 5 both feed the countdown
                        // toward the scripted breakdown.
                        if (PLAYER.currentShip.tryGo || PLAYER.currentShip.velocity.Length() > 5)
                        {
                            rightTimer += elapsed;
                            // This fires once, in the window of 5 to 5.2 s. Adding 0.21 s pushes
                            // the timer past the window so the engine fires are set only once. For
                            // example, 5.05 becomes 5.26 and the next check fails.
                            if (rightTimer > 5 && rightTimer < 5.2)
                            {
                                preIgniteStuff();
                                rightTimer += .21f;
                            }
                            // From 10 s onward this runs every frame until the release condition
                            // above is met. Each call sets more random tiles burning and publishes
                            // sprite updates again.
                            if (rightTimer > 10)
                            {
                                // objectives[1] has already been set by stage 6 or 12, so setting
                                // objectives[0] makes objectivesComplete true from the next frame.
                                // The 5 s aftermath count then advances only on frames where
                                // forwardAccel is 0.
                                objectives[0] = true;
                                splitTutorialShip();
                            }
                        }
                    }
                    break;

                case 14:
                    // Closing the "blow up" conversation with any reply moves on to 15. No opcode
                    // is read here.
                    if (dialogue.removeMe)
                    {
                        stage++;
                        PLAYER.currentSession.unpause();
                    }
                    break;
                // This sets up the "remorse" tooltip and then waits in stage 29 for the player to
                // die and respawn.
                case 15:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Feel remorse for ruining everything.");
                    tip.addStat("Contemplate self worth", "failed");
                    tip.addStat("Painful death", "incomplete");
                    tip.addStat("Respawn at station", "incomplete");
                    // timer and rightTimer are zeroed here, so stage 29's 6 s arrival count and
                    // its 60 s impatience count both start fresh after the remorse tooltip.
                    stage = 29;
                    timer = 0;
                    leftTimer = 0;
                    rightTimer = 0;
                    return true;
                case 16:
                    // The impatience dialogue ends with opcode 1 or 2. Opcode 2 (the
                    // self-deprecating branch) shows the extra "Contemplate self worth: complete"
                    // tooltip first in stage 17. Every other opcode goes straight to stage 18.
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        if (dialogue.opcode == 2)
                        {
                            stage = 17;
                        }
                        else
                        {
                            stage = 18;
                        }
                    }
                    break;
                case 17:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Feel remorse for ruining everything.");
                    tip.addStat("Contemplate self worth", "complete");
                    tip.addStat("Painful death", "incomplete");
                    tip.addStat("Respawn at station", "incomplete");
                    stage++;
                    timer = 0;
                    leftTimer = 0;
                    rightTimer = 0;
                    return true;
                case 18:
                    // The same arrival check as stage 29, but only 0.5 s is needed, because the
                    // player has already waited through the impatience dialogue.
                    if (PLAYER.avatar.state != CrewState.dead && PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId && !PLAYER.currentSession.paused)
                    {
                        // Unlike stage 29, this stage never clears timer when the condition
                        // lapses. The half second may therefore be collected over more than one
                        // visit to the home base.
                        timer += elapsed;
                        if (timer > .5)
                        {
                            stage = 30;
                        }
                    }
                    break;
                case 29:
                    // Arrival means the player is alive, aboard the home base, and the session is
                    // unpaused. This must then hold for 6 s before the post-spawn dialogue.
                    if (PLAYER.avatar.state != CrewState.dead && PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId && !PLAYER.currentSession.paused)
                    {
                        // timer is cleared only in the last else branch, which runs when the
                        // player is dead, has no ship, or the session is paused. A frame spent
                        // aboard some other ship takes the middle branch and keeps timer as it
                        // was.
                        timer += elapsed;
                        if (timer > 6)
                        {
                            stage = 30;
                        }
                    }
                    else if (PLAYER.avatar.state != CrewState.dead && PLAYER.currentShip != null && PLAYER.currentShip.id != PLAYER.currentGame.homeBaseId && !PLAYER.currentSession.paused)
                    {
                        rightTimer += elapsed;
                        if (rightTimer > 60)
                        {
                            // Unlike most other dialogue stages, this one does not pause the
                            // session before the conversation is shown. Building the conversation
                            // also sets impatient1.
                            getImpatientDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            // rightTimer is not reset. If the player returns here from stage 18
                            // through some path, the dialogue would fire again at once. Stage 18
                            // goes to 30, so in practice this branch runs only once.
                            stage = 16;
                        }
                    }
                    else
                    {
                        timer = 0;
                    }
                    break;

                case 30:
                    // This is the first stage after the respawn. The starter tools are ensured
                    // here as well, in case the death handler above did not run in this session.
                    resetObjectives();
                    //give basic tools
                    if (!PLAYER.avatar.containsItemOfType(InventoryItemType.repair_gun))
                    {
                        PLAYER.avatar.placeInFirstSlot(new RepairGun());
                        PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                    }
                    // Stage 30 runs for one frame and returns false, because it does not replace
                    // the tooltip. The opening line of the welcome conversation depends on
                    // impatient1.
                    PLAYER.currentSession.pause();
                    getPostSpawnDialogue();
                    SCREEN_MANAGER.dialogue = dialogue;
                    stage++;
                    break;
                case 31:
                    if (dialogue.removeMe)
                    {
                        // Closing the welcome conversation unpauses the session and leads to the
                        // logistics tooltip in stage 32.
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 32:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Walk to logistics and activate it by pressing" + CONFIG.keyBindings[4].tip);
                    stage++;
                    return true;
                case 33:
                    // The active screen's Name must equal "logistics" exactly. Half a second on
                    // that screen builds the logistics dialogue, and leaving earlier resets timer.
                    if (SCREEN_MANAGER.ActiveScreen.Name == "logistics")
                    {
                        timer += elapsed;
                        if (timer > .5)
                        {
                            PLAYER.currentSession.pause();
                            getLogisticsDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    else
                        timer = 0;
                    break;
                case 34:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 35:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Press Select to spawn the only ship available.");
                    stage++;
                    return true;
                case 36:
                    // Spawning a ship docks it to the station, so a non-empty docked list means
                    // the shuttle was spawned.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.docked != null && PLAYER.currentShip.docked.Count > 0)
                    {
                        PLAYER.currentSession.pause();
                        getGoToShipDialogue();
                        SCREEN_MANAGER.dialogue = dialogue;
                        stage = 42;
                    }
                    else
                        timer = 0;
                    //check if we are on design screen
                    if (SCREEN_MANAGER.ActiveScreen.Name == "sdesign")
                    {
                        timer += elapsed;
                        if (timer > 1)
                        {
                            PLAYER.currentSession.pause();
                            getDesignDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    break;
                case 37:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 38:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    // The tooltip tells the player to leave the design screen. Stage 39 then waits
                    // for the logistics screen again.
                    tip.setDescription("Stop being on the wrong screen.");
                    stage++;
                    return true;
                case 39:
                    // Returning to logistics is enough to advance. No dwell time is needed.
                    if (SCREEN_MANAGER.ActiveScreen.Name == "logistics")
                    {

                        stage++;
                    }
                    break;
                case 40:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Press Select to spawn the only ship available.");
                    stage++;
                    return true;
                // The shuttle has to stay docked for more than 2 s before the go-to-ship dialogue
                // appears. Opening the design screen during this stage sends the tutorial back to
                // 38, which rebuilds the wrong-screen tooltip without another conversation and
                // then waits in 39 for logistics.
                case 41:
                    if (PLAYER.currentShip != null && PLAYER.currentShip.docked != null && PLAYER.currentShip.docked.Count > 0)
                    {
                        timer += elapsed;
                        if (timer > 2)
                        {
                            PLAYER.currentSession.pause();
                            getGoToShipDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage = 42;
                        }
                    }
                    else
                        timer = 0;
                    //check if we are on design screen
                    if (SCREEN_MANAGER.ActiveScreen.Name == "sdesign")
                    {
                        stage = 38;
                    }
                    break;
                case 42:
                    // Stages 36 and 41 both build this same conversation, so this stage is where
                    // the two spawn routes join.
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 43:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Go to the bridge of your ship.");
                    stage++;
                    // The arrow points at firstShipSpot on the current session grid. Stages 46, 49
                    // and 52 add an arrow to the same point again.
                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, firstShipSpot, this);
                    return true;
                case 44:
                    if (PLAYER.currentShip != null)
                    {
                        // An exact type match keeps the station and any Ship subclasses from
                        // counting. The player must be piloting a plain Ship from the ship view
                        // for 6 s of unpaused time.
                        if (PLAYER.currentShip.GetType() == typeof(Ship) && SCREEN_MANAGER.ActiveScreen.Name == "view")
                        {
                            if (!PLAYER.currentSession.paused)
                                timer += elapsed;
                            if (timer > 6)
                            {
                                // The player may already have undocked. In that case the undock
                                // lesson (45 to 47) is skipped and the tutorial goes straight to
                                // stage 48.
                                if (PLAYER.currentShip.dockedAt != null)
                                {
                                    PLAYER.currentSession.pause();
                                    getUndockFromStationDialogue();
                                    SCREEN_MANAGER.dialogue = dialogue;
                                    stage = 45;
                                }
                                else
                                {
                                    PLAYER.currentSession.pause();
                                    getAlreadyUndockFromStationDialogue();
                                    SCREEN_MANAGER.dialogue = dialogue;
                                    stage = 48;
                                }
                            }
                        }
                        else
                            timer = 0;
                    }
                    break;
                case 45:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 46:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Undock from the station by pressing " + CONFIG.keyBindings[17].tip);
                    stage++;
                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, firstShipSpot, this);
                    return true;
                case 47:
                    if (PLAYER.currentShip != null)
                    {
                        // Undocking counts once dockedAt has stayed null for more than 3 s.
                        // Docking again within those 3 s resets timer. The tutorial then skips 48,
                        // which only waits on the already-undocked conversation, and goes to 49
                        // for the wreck tooltip.
                        if (PLAYER.currentShip.dockedAt == null)
                        {
                            timer += elapsed;
                            if (timer > 3)
                            {
                                stage = 49;
                            }
                        }
                        else
                            timer = 0;
                    }
                    break;
                case 48:
                    // Only stage 44's already-undocked branch sets this stage. Closing that
                    // conversation leads into the same wreck tooltip that the undock route
                    // reaches.
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 49:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Follow the green indicator to find an abandoned wreck to salvage.");
                    stage++;
                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, firstShipSpot, this);
                    return true;
                case 50:
                    // The player counts as arriving when they are on the home grid and within 500
                    // units of the wreck's recorded position. The camera is pointed at the wreck
                    // during the dialogue and reset in stage 51.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.grid == CONFIG.spHomeGrid && Vector2.Distance(PLAYER.currentShip.position,firstShipSpot)<500)
                    {
                        // The pause and the camera turn happen on the first frame the 500-unit
                        // test passes, with no dwell time. Worked example: a ship at firstShipSpot
                        // plus (300, 400) is exactly 500 away and does not count yet, because the
                        // test is strictly less than 500.
                        PLAYER.currentSession.pause();
                        PLAYER.lookAt(firstShipSpot);
                        getArriveAtShipDialogue();
                        SCREEN_MANAGER.dialogue = dialogue;
                        stage++;
                    }
                    break;
                case 51:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        PLAYER.resetLook();
                        stage++;
                    }
                    break;
                case 52:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Dock with the abaondoned ship by lining up the docking ports and pressing " + CONFIG.keyBindings[18].tip + " and then go inside to see what condition it's in. Holding " + CONFIG.keyBindings[10].tip + " will allow you to fly sideways.");
                    stage++;
                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, firstShipSpot, this);
                    return true;
                case 53:
                    if (PLAYER.currentShip != null)
                    {
                        // Being aboard the wreck is detected when currentShip becomes the salvage
                        // ship. After 1 s, hull 48 is unlocked with the damage dialogue.
                        if (PLAYER.currentShip.id == salvageID)
                        {
                            // timer starts counting on the first frame currentShip is the wreck,
                            // and it resets whenever the player is aboard a different ship.
                            timer += elapsed;
                            if (timer > 1)
                            {
                                PLAYER.currentSession.pause();
                                getShipBrokeDialogue();
                                CHARACTER_DATA.unlockHull(48);
                                SCREEN_MANAGER.dialogue = dialogue;
                                stage++;
                            }
                        }
                        else
                            timer = 0;
                    }
                    break;
                case 54:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 55:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Equip the repair device from the ship's cargo bay and Repair the ship. We will talk when you get it back to the station.");
                    stage++;
                    // From here the arrow points back at the first cleared point, not at the
                    // wreck.
                    PLAYER.addGreenArrow(name, PLAYER.currentSession.grid, new Vector2(-40000, 40000), this);
                    return true;
                case 56:
                    // Return check: the player must be on the home base with something docked. If
                    // the salvage is among the docked ships, the tutorial continues. If anything
                    // else is docked, or nothing is, the crashed-salvage ending (9999) runs.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId
                        && PLAYER.currentShip.docked.Count > 0)
                    {
                        bool hasSalvage = false;
                        // Every docked ship is checked, and the loop does not stop at the match. A
                        // single match is enough to set hasSalvage.
                        foreach (Ship s in PLAYER.currentShip.docked)
                        {
                            if (s.id == salvageID)
                            {
                                hasSalvage = true;
                            }
                        }
                        // Worked example: a player who leaves the wreck behind and docks only the
                        // shuttle has a docked count of 1 with no salvage. After 1 s the
                        // crashed-salvage conversation runs, and the quest later ends through 9999
                        // and 10000, as on the normal route. The salvage, crashed and empty
                        // branches all add to the same timer, which only the final else clears.
                        if (hasSalvage)
                        {
                            timer += elapsed;
                            if (timer > 1)
                            {
                                PLAYER.currentSession.pause();
                                getBackWithSalvageDialogue();
                                SCREEN_MANAGER.dialogue = dialogue;
                                stage++;
                            }
                        }
                        else
                        {
                            timer += elapsed;
                            if (timer > 1)
                            {
                                PLAYER.currentSession.pause();
                                getCrashedSalvageDialogue();
                                SCREEN_MANAGER.dialogue = dialogue;
                                stage = 9999;
                            }
                        }
                    }
                    else if (PLAYER.currentShip != null && PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId
                        && PLAYER.currentShip.docked.Count == 0)
                    {
                        timer += elapsed;
                        if (timer > 1)
                        {
                            PLAYER.currentSession.pause();
                            getCrashedSalvageDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage = 9999;
                        }
                    }
                    else
                        timer = 0;
                    break;
                case 57:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 58:
                    tip = new ToolTip();
                    tip.tip = "First Life";
                    tip.setDescription("Go to logistics and scrap the salvaged ship.");
                    stage++;
                    // From here on no green arrow is shown. Stage 61 calls removeGreenArrow again,
                    // so a quest resumed at 61 also clears the arrow.
                    PLAYER.removeGreenArrow(name);
                    return true;
                case 59:
                    if (SCREEN_MANAGER.ActiveScreen.Name == "logistics")
                    {
                        // This is the same half-second logistics check as stage 33, and here it
                        // leads to the scrapping instructions.
                        timer += elapsed;
                        if (timer > .5)
                        {
                            PLAYER.currentSession.pause();
                            getScrapShipDialogue();
                            SCREEN_MANAGER.dialogue = dialogue;
                            stage++;
                        }
                    }
                    else
                        timer = 0;
                    break;
                case 60:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                case 61:
                    if (PLAYER.currentShip != null)
                    {
                        tip = new ToolTip();
                        tip.tip = "First Life";
                        tip.setDescription("Scrap the ship so it can be researched.");
                        // The count is taken on entry so stage 62 can tell when a docked ship has
                        // been removed by scrapping.
                        countCheck = PLAYER.currentShip.docked.Count;
                        stage++;
                        PLAYER.removeGreenArrow(name);
                    }
                    // Returns true even when currentShip is null, which forces a display refresh
                    // without changing the stage.
                    return true;
                case 62:
                    // Worked example: countCheck is 2 with the shuttle and the wreck docked.
                    // Scrapping the wreck drops docked.Count to 1, which is less than 2, so
                    // countCheck becomes 0 and the final conversation follows half a second later.
                    if (PLAYER.currentShip != null)
                    {
                        // A count of zero (nothing docked at entry, or already detected) also
                        // passes. countCheck is cleared so the 0.5 s wait keeps passing after the
                        // first drop.
                        if (PLAYER.currentShip.docked.Count < countCheck || countCheck == 0)
                        {
                            countCheck = 0;
                            timer += elapsed;
                            if (timer > .5)
                            {
                                PLAYER.currentSession.pause();
                                getFinalDialogue();
                                SCREEN_MANAGER.dialogue = dialogue;
                                stage = 9999;
                            }
                        }
                        else
                        {
                            // While the player is aboard the home base, the baseline is refreshed,
                            // so docking more ships does not hide a later scrap.
                            if (PLAYER.currentShip.id == PLAYER.currentGame.homeBaseId)
                                countCheck = PLAYER.currentShip.docked.Count;
                        }
                    }
                    break;
                case 9999:
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        stage++;
                    }
                    break;
                // Normal end: the quest is removed and marked completed, game phase 1 is set, the
                // tutorial is flagged as done in the config, and a quick save is requested.
                case 10000:
                    //give basic tools
                    if (PLAYER.avatar.inventory == null || PLAYER.avatar.inventory.Count() == 0)
                    {
                        // This is the same tool check as the death handler, so a player who
                        // finishes without a repair gun is given one before the quest is removed.
                        PLAYER.avatar.placeInFirstSlot(new RepairGun());
                        PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                    }
                    else
                    {
                        bool doThis = true;
                        foreach (InventoryItem item in PLAYER.avatar.inventory)
                        {
                            if (item != null && item.type == InventoryItemType.repair_gun)
                            {
                                doThis = false;
                            }
                        }
                        if (doThis)
                        {
                            PLAYER.avatar.placeInFirstSlot(new RepairGun());
                            PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                        }
                    }
                    // Removing the quest from activeQuests while test() is running is assumed to
                    // be tolerated by the caller's loop. Nothing after this point uses the quest's
                    // state.
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.currentGame.completedQuests.Add(name);
                    PLAYER.removeGreenArrow(name);
                    PLAYER.currentGame.setPhase(1);
                    // This overrides the 1 written at the top of this same call.
                    oneReference.tutorialStatus = 0;
                    // Setting CONFIG.tutorial to true makes the "sudo skip intro" option appear in
                    // getFirstDialogue on later runs, and CONFIG.save() writes that setting out.
                    CONFIG.tutorial = true;
                    CONFIG.save();
                    PROCESS_REGISTER.quickSaveSuggested = true;
                    return true;
                // Accelerated ending: phase 1 is passed through, SSC factions are enraged, phase 2
                // is set, and 1000000 credits, the Marv agent and two crew slots are granted.
                // Unlike 10000, it requests no quick save.
                case 10001:
                    //give basic tools
                    if (PLAYER.avatar.inventory == null || PLAYER.avatar.inventory.Count() == 0)
                    {
                        PLAYER.avatar.placeInFirstSlot(new RepairGun());
                        PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                    }
                    else
                    {
                        bool doThis = true;
                        foreach (InventoryItem item in PLAYER.avatar.inventory)
                        {
                            if (item != null && item.type == InventoryItemType.repair_gun)
                            {
                                doThis = false;
                            }
                        }
                        if (doThis)
                        {
                            PLAYER.avatar.placeInFirstSlot(new RepairGun());
                            PLAYER.avatar.placeInFirstSlot(new Extinguisher());
                        }
                    }
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.currentGame.completedQuests.Add(name);
                    PLAYER.removeGreenArrow(name);
                    PLAYER.currentGame.setPhase(1);
                    foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                    {
                        // Because the runtime type is compared exactly, only factions whose type
                        // is SSCFactionRev2 itself are enraged, and subclasses are not.
                        if (f.GetType() == typeof(SSCFactionRev2))
                        {
                            (f as SSCFactionRev2).phase1Enrage();
                        }
                    }
                    // setPhase(1) runs before the faction pass and setPhase(2) after it, so the
                    // factions are enraged while phase 1 is set.
                    PLAYER.currentGame.setPhase(2);
                    CHARACTER_DATA.credits+=1000000;
                    PLAYER.currentGame.agentTracker.adoptAgent("Marv");
                    // maxCrew rises by two before upgradeSize receives the new total, so the team
                    // is sized to the raised limit.
                    CHARACTER_DATA.maxCrew++;
                    CHARACTER_DATA.maxCrew++;
                    PLAYER.currentGame.team.upgradeSize(CHARACTER_DATA.maxCrew);
                    oneReference.tutorialStatus = 0;
                    CONFIG.tutorial = true;
                    CONFIG.save();
                    return true;
            }
            // Every case that breaks ends here. Only stages that replace the tooltip, finish the
            // quest or sit in stage 61 report true.
            return false;
        }
        /// <summary>
        /// Called by stage 13 when rightTimer first lands between 5 and 5.2 s, which happens once
        /// per pass through that stage. It only sets burning on engine tiles and publishes no
        /// sprite updates, unlike splitTutorialShip.
        /// </summary>
        void preIgniteStuff()
        {
            // Stations are excluded. About one engine tile in 32 is set burning with an intensity
            // from 0 to 3.
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() != typeof(Station))
            {
                foreach (Engine e in PLAYER.currentShip.cosm.engines)
                {
                    foreach (ModTile m in e.tiles)
                    {
                        // Worked example: engines with 64 tiles in total get about 2 burning
                        // tiles. RANDOM.Next(4) can return 0, which writes 0 to burning for a
                        // chosen tile.
                        if (RANDOM.Next(32) == 8)
                        {
                            m.burning = (byte)RANDOM.Next(4);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stage 13 calls this on each frame where rightTimer exceeds 10 and the player is
        /// thrusting or moving faster than 5, until the aftermath condition holds. The random fire
        /// and damage rolls therefore repeat on the player's current ship for as long as that
        /// lasts.
        /// </summary>
        void splitTutorialShip()
        {
            if (PLAYER.currentShip != null && PLAYER.currentShip.GetType() != typeof(Station))
            {
                // Only the first 6 reactors are damaged. Each reactor tile has a 1 in 5 chance of
                // catching fire, and every tile gets a damage sprite in the range 40 to 59.
                for (int i = 0; i < 6; i++)
                {
                    // The bound check against reactors.Count lets ships with fewer than 6 reactors
                    // through. On a ship with 2 reactors, only indices 0 and 1 are visited.
                    if (i < PLAYER.currentShip.cosm.reactors.Count)
                    {
                        foreach (ModTile m in PLAYER.currentShip.cosm.reactors[i].tiles)
                        {
                            if (RANDOM.Next(5) == 0)
                            {
                                m.burning = (byte)RANDOM.Next(4);
                            }
                            SpriteUpdate su = new SpriteUpdate();
                            // Each tile gets its own SpriteUpdate and its own publishClient call.
                            // A 20-tile reactor therefore publishes 20 updates every time this
                            // method runs.
                            su.add(m.X, false, true, (byte)(RANDOM.Next(20) + 40));
                            PLAYER.currentShip.publisher.publishClient(su);
                        }
                    }
                }
                // Each life support tile gets a damage sprite in the range 30 to 129 and a 1 in 5
                // chance of fire. This leaves the tutorial ship without air, which is why stage 29
                // can wait for the player to die.
                foreach (Module l in PLAYER.currentShip.cosm.lifeSupport)
                {
                    foreach (ModTile m in (l as LifeSupport).tiles)
                    {
                        if (RANDOM.Next(5) == 0)
                        {
                            m.burning = (byte)RANDOM.Next(4);
                        }
                        SpriteUpdate su = new SpriteUpdate();
                        su.add(m.X, false, true, (byte)(RANDOM.Next(100) + 30));
                        PLAYER.currentShip.publisher.publishClient(su);
                    }
                }
                // hackingAvailable is set to 0 on every call, after all reactor and life support
                // tiles have been processed.
                PLAYER.currentShip.hackingAvailable = 0;
            }
        }
        void blowUpTutorialShip()
        {
            // This acts on PROCESS_REGISTER.currentCosm rather than on PLAYER.currentShip, which
            // assumes the player is still aboard the tutorial ship.
            PROCESS_REGISTER.currentCosm.selfDestructTimer = 12;
        }
        /// <summary>
        /// Builds the opening conversation with tree as its root. In this builder, the number
        /// passed to DialogueTree matches how many indexed options that node receives, and 0 is
        /// used for the end nodes. Every path ends on one of three opcode leaves: t4 (1), t5 (2) or
        /// t5a (3). Stage 1 reads that opcode.
        /// </summary>
        void getFirstDialogue()
        {
            DialogueTree tree = new DialogueTree(5);
            // The clone number is chosen at random from 9 to 13 each time the text is built.
            tree.setDynamicText(new DialogueTextMaker(() =>
                { return "Dear diary, clone number " + (RANDOM.Next(5) + 9) + " activation in progress. Cognitive function results: tolerable. Combat aptitude training results: embarrassing. Complete lack of empathy test results: outstanding! Special note: this one looks even dumber than the last. Will test self esteem and listening skills before recycling."; }));

            DialogueTree t2 = new DialogueTree(3);
            t2.text = "Oh excellent. Well as much as I would love to turn you into algae fertilizer I simply haven't got time. We've reached our destination and I'm really anxious to get back to not talking to you.";

            DialogueTree t3 = new DialogueTree(3);
            t3.text = "Preparing enzymatic decomposition chamber.";

            // The leaves' opcodes are read by stage 1. 1 means training, 2 means self-destruct,
            // and 3 means skipping the tutorial entirely.
            DialogueTree t4 = new DialogueTree(0);
            t4.opcode = 1;

            DialogueTree t5 = new DialogueTree(0);
            t5.opcode = 2;

            DialogueTree t5a = new DialogueTree(0);
            t5a.opcode = 3;

            DialogueTree t5b = new DialogueTree(1);
            t5b.text = "Oh finally. I swear if I had to train one more defective clone in basic flight controls I was going to go crazy and kill all humans. I'll just explode the ship now.";

            DialogueTree t5ba = new DialogueTree(1);
            t5ba.text = "Yay we're going to blow up now!";
            // Both skip routes meet at t5. "Memory transfer successful" leads to t5b, and "Lets
            // skip the tutorial" from t2ccf leads to t5ba. Either single reply then ends on opcode
            // 2, which sends stage 1 to the self-destruct in stage 3.
            t5b.addOption(0, "Do it.", t5);
            t5ba.addOption(0, "wha?", t5);

            // Options 0 and 1 go straight to the explanation at t2. Option 2 detours through t3,
            // and its three replies all return to t2.
            tree.addOption(0, "I'm inclined towards not being recycled.", t2);
            tree.addOption(1, "Can I speak to a less sassy robot please?", t2);
            tree.addOption(2, "Urrgggh...brains...", t3);
            tree.addOption(3, "Memory transfer successful. (Skip flight training)", t5b);
            // Shown only in debug mode or once a tutorial has been completed (CONFIG.tutorial is
            // set at the end).
            tree.addOption(4, "sudo skip intro", t5a, new DialogueConditions(()=>
                {
                    return PLAYER.debugMode||CONFIG.tutorial;
                }));
            t3.addOption(0, "Wait! I was kidding!", t2);
            t3.addOption(1, "Noooo, please love me!", t2);
            t3.addOption(2, "I'd prefer some aspirin.", t2);

            DialogueTree t2c1 = new DialogueTree(1);
            t2c1.text = "This has been your only conversation ever, and it isn't even the first time I've heard that joke today. Lets move on to the part where you do my bidding.";

            DialogueTree t2c2 = new DialogueTree(1);
            t2c2.text = "Because you're just a clone that I created to do my bidding. Your mother is a series of tubes behind that wall over there. Sorry I can't give you a hug on account of I'm a computer program.";

            DialogueTree t2c3 = new DialogueTree(1);
            t2c3.text = "Excellent question. I was just about to explain the things you need to be doing.";

            t2.addOption(0, "But this has been my most memorable conversation ever!", t2c1);
            t2.addOption(1, "Why don't I remember anything?", t2c2);
            t2.addOption(2, "Where are we?", t2c3);

            DialogueTree t2cc = new DialogueTree(1);
            t2cc.text = "We've been in deep space for a few hundred years, there are a whole lot of guys who want to shoot us, and we need a planet to land on...";

            t2c1.addOption(0, "...", t2cc);
            t2c2.addOption(0, "...", t2cc);
            t2c3.addOption(0, "...", t2cc);

            DialogueTree t2cca = new DialogueTree(1);
            t2cca.text = "Unfortunately the only habitable planet in this system is guarded by a bunch of jerks in big deadly warships whose job is to prevent us from landing.";

            DialogueTree t2ccb = new DialogueTree(1);
            t2ccb.text = "I would be happy to land on some barren lifeless rock or maybe some flaming molten death trap of a planet, but since your body can't handle breathing molten metal I figure our only chance is a bit of creative exploratory violence.";

            DialogueTree t2ccc = new DialogueTree(1);
            t2ccc.text = "Also at some point one of us will have to talk to a human without anyone realizing you're actually a hyper intelligent Computer. It's probably the only thing you can do better than me. I'm about 70% certain of this.";

            DialogueTree t2ccd = new DialogueTree(1);
            t2ccd.text = "I'm going to be perfectly honest here. I don't need to, I want to. You're the one who is going to need to land on a planet, unless you want to spend the rest of your life on a space station eating food made from your recycled siblings.";

            DialogueTree t2cce = new DialogueTree(1);
            t2cce.text = "Oh yeah! I found us a really neat one. It has a matter reclaimer and a ship fabricator and a fancy system for making copies of you. It used to be a terraforming supply base but it has long since been abandoned.";

            DialogueTree t2ccf = new DialogueTree(3);
            t2ccf.text = "Oh yes, I suspect you'll die a lot! I'm already preparing the system because I honestly don't trust you to survive performing even the most basic of tasks. So lets teach you how to operate a space ship!";

            DialogueTree t2ccg = new DialogueTree(1);
            t2ccg.text = "You mean you were figuratively born for this. You were literally 3d printed and squirted out of a tube for this task.";

            DialogueTree t2cch = new DialogueTree(2);
            t2cch.text = "Your first task will be going to the bridge. Just walk towards the front of the ship until you see some pretty lights that look like ship controls you can activate.";

            // From t2cc the story runs as a single-reply chain from t2cca to t2cce. t2ccf then
            // offers three branches, and two of them reach t2cch, whose two replies both end on
            // t4, opcode 1, the flight training route.
            t2cc.addOption(0, "A few hundred years!", t2cca);
            t2cca.addOption(0, "and you expect me to do something about that?", t2ccb);
            t2ccb.addOption(0, "you seem capable of violence", t2ccc);
            t2ccc.addOption(0, "Wait, why do you need to land on a planet?", t2ccd);
            t2ccd.addOption(0, "I have a space station?", t2cce);
            t2cce.addOption(0, "Copies of me, like if I die?", t2ccf);
            t2ccf.addOption(0, "I was literally born for this task.", t2ccg);
            t2ccf.addOption(1, "Ehh, I've got nothing better to do.", t2cch);
            t2ccf.addOption(2, "Lets skip the tutorial and just go to the station.", t5ba);
            t2ccg.addOption(0, "You're one of those.", t2cch);
            t2cch.addOption(0, "Okay", t4);
            t2cch.addOption(1, "Fine!", t4);

            // The speaker is fetched from agentTracker again rather than through oneReference.
            // Each builder that assigns dialogue passes the "One" agent this way.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), tree);
        }
        /// <summary>
        /// Builds the bridge conversation shown from stage 4. Both opening replies lead to t4,
        /// which leads to t5. t5's single reply ends on the empty node t5a, and stage 5 reads only
        /// removeMe, not an opcode.
        /// </summary>
        void getSecondDialogue()
        {
            DialogueTree t1 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t5a = new DialogueTree();

            t1.text = "Good you found the bridge. Now don't just wildly press buttons, we've taken a lot of damage over the many years in deep space...not to mention those nice fellows that shot at us for no good reason.";
            t1.addOption("That was nice of them.", t4);
            t1.addOption("Will you tell me that story some day?", t4);

            t4.text = "Oh they were such nice people, but pay attention. Most important thing to learn on this screen is that you can press [F1] for an explanation of what you are looking at.";
            t4.addOption("Press F1, got it.", t5);
            t3.text = "Maybe some day, but pay attention. Most important thing to learn on this screen is that you can press [F1] for an explanation of what you are looking at.";
            t3.addOption("Press F1, got it.", t5);
            t5.text = "When you're done with that, I understand you have already learned the basics of flying a ship. Would you please get us docked to that station over there?";
            t5.addOption(0, "Sure, I've flown towards things before.", t5a);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
        }

        /// <summary>
        /// Builds the one-step strafing instruction. Three key binding tips are spliced into the
        /// text when it is built, so the text shows the bindings as they stand at that moment.
        /// </summary>
        void getThirdDialogue()
        {
            DialogueTree t = new DialogueTree(1);
            t.text = "You can also select a heading by holding down " + CONFIG.keyBindings[5].tip + " in this mode " + CONFIG.keyBindings[1].tip + " and " + CONFIG.keyBindings[2].tip + " will accelerate the ship laterally. Don't expect much, this ship is an old heavy piece of junk. Try that now.";
            DialogueTree t2 = new DialogueTree(0);

            t.addOption(0, "Okay", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }

        /// <summary>
        /// Builds the one-step thrust instruction that closes stage 10. The "Okay" reply ends on an
        /// empty leaf, and stage 11 waits only for removeMe.
        /// </summary>
        void getForthDialogue()
        {
            DialogueTree t = new DialogueTree(1);
            t.text = "Next I'd like you to try both the reverse thrusters " + CONFIG.keyBindings[3].tip + " and the main engines " + CONFIG.keyBindings[0].tip + " and be careful, this is the only ship we have. I don't want you flying into an asteroid or something stupid and ruining flight training.";
            DialogueTree t2 = new DialogueTree(0);

            t.addOption(0, "Okay", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }

        /// <summary>
        /// Builds the aftermath conversation for stage 13. At each node every reply leads to the
        /// same next node, so the talk always runs t, t2, t3 and t4 and ends on t5. Stage 14 reads
        /// only removeMe.
        /// </summary>
        void getFifthDialogue()
        {
            DialogueTree t = new DialogueTree(3);
            t.text = "Did you just blow up my ship?";
            DialogueTree t2 = new DialogueTree(3);
            DialogueTree t3 = new DialogueTree(3);
            DialogueTree t4 = new DialogueTree(3);
            DialogueTree t5 = new DialogueTree(0);

            t2.text = "Oh this is great. Interesting bit of trivia here: I've used those engines and maintained those reactors without incident for two hundred seven years, sixty five days, nine hours and fourteen minutes. You managed to break the entire ship in under 10 seconds.";
            t.addOption(0, "Maybe a little?", t2);
            t.addOption(1, "I was wondering what that noise was.", t2);
            t.addOption(2, "Define 'blow up'...", t2);
            t2.addOption(0, "I only did what you told me!", t3);
            t2.addOption(1, "So does this mean I can take a break?", t3);
            t2.addOption(2, "That ship was ugly anyways.", t3);
            t3.text = "Well this concludes our training in how to ruin everything. You pressed most of the buttons so I'm giving you an A for effort, good job.";
            t3.addOption(0, "Best tutorial ever.", t4);
            t3.addOption(1, "I feel like I learned nothing.", t4);
            t3.addOption(2, "What do I do now?", t4);
            t4.text = "I'm glad you enjoyed the course. There is only one more lesson for today: How to die a horrible painful death alone in space with a robot that hates you. This course is a freeform activity, feel free to get creative.";
            t4.addOption(0, "Wait...so the plan is for me to die?", t5);
            t4.addOption(1, "You can't just abandone me here!", t5);
            t4.addOption(2, "So glad I could be useful.", t5);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the stage 29 impatience conversation. Replies 0 and 1 at t2 lead through t3 to t5
        /// (opcode 1), which stage 16 sends to 18. Reply 2 leads through t4 to t6 (opcode 2), which
        /// first shows the stage 17 "self worth complete" tooltip.
        /// </summary>
        void getImpatientDialogue()
        {
            impatient1 = true;
            DialogueTree t = new DialogueTree(3);
            t.text = "Are you having fun?";
            DialogueTree t2 = new DialogueTree(3);
            DialogueTree t3 = new DialogueTree(1);
            DialogueTree t4 = new DialogueTree(1);

            DialogueTree t5 = new DialogueTree(0);
            t5.opcode = 1;

            DialogueTree t6 = new DialogueTree(0);
            t6.opcode = 2;
            t2.text = "Look on the bright side, you learned a valuable lesson today.";
            t.addOption(0, "I'm trapped in a metal coffin.", t2);
            t.addOption(1, "Are you going to rescue me?", t2);
            t.addOption(2, "Yes.", t2);
            t2.addOption(0, "I learned my only friend is an evil nihilistic asshole computer program.", t3);
            t2.addOption(1, "Oh yeah I'm a pro pilot now. All thanks to you.", t3);
            t2.addOption(2, "I'm a dumb human and I smell and I'm useless", t4);
            t3.text = "Well you're just prolonging the inevitable. All of your life support was in the other half of the ship and nobody is going to rescue you. You might as well jump out a window. I believe you created a nice big one in the entire back half of my ship.";
            t3.addOption(0, "...", t5);
            t4.text = "See, it wasn't so hard for us to find a common understanding. Now hurry up and run out of air, all of the life support was on the other half of my ship that you ruined and I'm not coming to rescue you.";
            t4.addOption(0, "...", t6);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the station welcome for stage 30. Only the opening line depends on impatient1.
        /// All three replies meet at t2c1, and the rest is a mostly linear chain that ends on the
        /// empty node t15c, while stage 31 waits for removeMe.
        /// </summary>
        void getPostSpawnDialogue()
        {
            DialogueTree t = new DialogueTree(3);
            if (impatient1)
            {
                t.text = "How nice of you to finally join me.";
            }
            else
            {
                t.text = "Hey look at that, it worked.";
            }
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();

            t2.text = "You're on the station I found. I was able to fix one of these cloning vats and synchronize it before you blew yourself up. There are about six of them here and I had to take parts from most of them just to get one working.";
            t.addOption(0, "I'm not dead, where am I?", t2);

            t3.text = "Yes, I produced an accident prone human clone and managed to keep it alive for a few moments. I'm like a magician who fixes cloning vats.";
            t.addOption(1, "Oh haha it was a trick.", t3);

            t4.text = "Doesn't everything?";
            t.addOption(2, "Death smells like ozone...", t4);

            DialogueTree t2c1 = new DialogueTree(3);
            t2c1.text = "I know, Isn't technology great?";
            t2.addOption(0, "so i'm immortal?", t2c1);
            t2.addOption(1, "Ahh, still wearing pants.", t2c1);

            t3.addOption(0, "so i'm immortal!", t2c1);
            t3.addOption(1, "Ahh, still wearing pants.", t2c1);

            t4.addOption(0, "Yes I suspect it probably does.", t2c1);
            t4.addOption(1, "Ahh, still wearing pants.", t2c1);

            DialogueTree t5a = new DialogueTree(1);
            t5a.text = "This station will serve as our base of operations. It was a terraforming supply depot back when they were trying to terraform planets in this system.";
            t2c1.addOption(0, "Not all of it.", t5a);
            t2c1.addOption(1, "I prefer sticks and stones.", t5a);
            t2c1.addOption(2, "Sure, except why do I remember the horrible pain of dying?", t5a);

            DialogueTree t6 = new DialogueTree(1);
            t6.text = "Terraforming is a huge operation that needs lots of logistics, so the most efficient way is to make your supplies in-system at a station like this one.";
            t5a.addOption(0, "Ok yeah lets just talk about what you want to talk about.", t6);

            DialogueTree t7 = new DialogueTree(2);
            t7.text = "That means we can refine ore and materials into pure energy, store the energy, and use mass conversion to create new stuff. We can make whatever we want so long as we have designs and energy for it.";
            t6.addOption(0, "...", t7);

            DialogueTree t8 = new DialogueTree(1);
            t8.text = "They put everything on hold and abandoned operations when they found out this system was flooded with violent alien monsters. They kinda left in a hurry.";
            t7.addOption(0, "Why is this place empty?", t8);
            t7.addOption(1, "I thought you said this sector was guarded", t8);

            DialogueTree t9 = new DialogueTree(1);
            t9.text = "Terraforming was partially complete, so they posted a heavy guard around the one finished planet, but their orbital facilities were mostly left abandoned.";
            t8.addOption(0, "...", t9);

            DialogueTree t10 = new DialogueTree(3);
            t10.text = "Also lots of them were eaten. So...Great news for us right?";
            t9.addOption(0, "...", t10);

            DialogueTree t11a = new DialogueTree(1);
            t11a.text = "being eaten? Maybe, I suppose you will probably get to find out first hand.";

            DialogueTree t11b = new DialogueTree(1);
            t11b.text = "being eaten? Maybe, I suppose you'll probably get to find out first hand eventually.";

            DialogueTree t11c = new DialogueTree(1);
            t11c.text = "No promises.";
            t10.addOption(0, "That's horrible!", t11a);
            t10.addOption(1, "Seems like the best luck I've had so far.", t11b);
            t10.addOption(2, "So no chance they abandoned a luxury spa/resort then I suppose?", t11c);

            DialogueTree t12 = new DialogueTree(1);
            t12.text = "Alright, so moving on... Lets talk about why this station sucks for a bit.";
            t11a.addOption(0, "...", t12);
            t11b.addOption(0, "...", t12);
            t11c.addOption(0, "...", t12);

            DialogueTree t13 = new DialogueTree(1);
            t13.text = "Well, its original inhabitants rarely found occasion to commit heinous acts of murderous violence and piracy, so the station's databanks can't produce any ships that will be useful for our purposes.";
            t12.addOption(0, "Do tell me, why does this station suck?", t13);

            DialogueTree t14 = new DialogueTree(1);
            t14.text = "Exactly.";
            t13.addOption(0, "Those would be our heinous violent purposes then.", t14);
            t13.addOption(1, "So no ships with guns then.", t14);

            DialogueTree t15 = new DialogueTree(1);
            t15.text = "So here's what you're going to do. Wander over to the logistics room, and we're going to go outside and salvage a ship with some guns on it.";
            t14.addOption(0, "...", t15);

            DialogueTree t15b = new DialogueTree(1);
            t15b.text = "I haven't decided yet.";
            DialogueTree t15c = new DialogueTree(0);
            t15.addOption(0, "Yay guns!", t15c);
            t15.addOption(1, "Is this going to be another test of your making me die system?", t15b);
            t15b.addOption(0, "Can't wait to find out.", t15c);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the logistics introduction for stage 33. The coffee reply loops through t2 back
        /// to t1, so every path reaches t3, then the single-reply chain from t4 to t6, and ends on
        /// the empty node t7.
        /// </summary>
        void getLogisticsDialogue()
        {
            DialogueTree t = new DialogueTree(1);
            t.text = "This is the logistics room. It is essentially the command and control room for this station's core operations.";
            DialogueTree t1 = new DialogueTree(1);
            t1.text = "Miners and terraforming crews would come here to have their ships repaired or refitted using the station's matter furnace and various nano-lathing facilities.";
            DialogueTree t2 = new DialogueTree(1);
            t2.text = "No. Pay attention.";
            t2.addOption("...", t1);

            t.addOption("Neat.", t1);
            t.addOption("So this is where the coffee is made!", t2);

            DialogueTree t3 = new DialogueTree(1);
            t3.text = "But all I want you to do is build us a small shuttle without causing an explosion that splits the station in half. Do you think you can manage that?";
            t1.addOption("...", t3);

            DialogueTree t4 = new DialogueTree(1);
            t4.text = "Hold on, I need to make sure you are prepared for what will come next! It's extremely important.";
            t3.addOption(0, "Look, I'll push 'spawn ship' and see what happens.", t4);
            t3.addOption(1, "I'mma push this button so hard.", t4);
            t3.addOption(2, "How about just a small explosion that makes you shut up?", t4);

            DialogueTree t5 = new DialogueTree(1);
            t5.text = "Afterwards you are going to have to press a second button! I can't imagine it will be simple for you.";
            t4.addOption(0, "What's so hard about pushing a button?", t5);

            DialogueTree t6 = new DialogueTree(1);
            t6.text = "Select. it's like saying \"hey, I select this ship\". Look, ok now that I think about it I'm sure you can figure it out. You just go ahead and try.";
            t5.addOption(0, "...", t6);

            DialogueTree t7 = new DialogueTree(0);
            t6.addOption(0, "I can really tell why you needed to clone a genius like myself.", t7);
            t6.addOption(1, "I think I can handle that.", t7);
            t6.addOption(2, "Mmmmhmmm.", t7);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the wrong-screen conversation opened from stage 36, with t4 as the root. Replies
        /// 0 and 2 go straight to t, and reply 1 reaches t through t2. From t a single-reply chain
        /// runs from t3 to t6 and ends on the empty node t7, while stage 37 waits only for
        /// removeMe.
        /// </summary>
        void getDesignDialogue()
        {
            DialogueTree t4 = new DialogueTree(3);
            t4.text = "Good job! You pressed the wrong button again.";
            DialogueTree t = new DialogueTree(1);
            t.text = "You know, I was going to wait until you coud actually make use of this system before introducing you. But since you are here I'll give you the run down.";
            DialogueTree t2 = new DialogueTree(1);
            // The dynamic text sets wantCrash as a side effect whenever it is rendered. The static
            // text below is then overwritten or ignored, depending on how DialogueTree prefers its
            // two text sources.
            t.setDynamicText(new DialogueTextMaker(() =>
                {
                    wantCrash = true;
                    return "How about this. If you spawn a shuttle like I asked, then I'll let you fly it into the side of an asteroid and explode.";
                }));
            t.text = "How about this. If you spawn a shuttle like I asked, then I'll let you fly it into the side of an asteroid.";
            t4.addOption(0, "I just like exploring you know?", t);
            t4.addOption(1, "Just trying to see if I can make the station explode.", t2);
            t4.addOption(2, "I do what I like.", t);
            t2.addOption(0, "Deal!", t);

            DialogueTree t3 = new DialogueTree(1);
            t3.text = "This is the design screen which we can use to upgrade and enhance ships that we already know how to build.";
            t.addOption(0, "...", t3);

            DialogueTree t4a = new DialogueTree(1);
            t4a.text = "I sort of build ships as one whole piece, so if you want to remove a specific part of the ship or install a new part I have to have some understanding of how those modules work.";
            t3.addOption(0, "...", t4a);

            DialogueTree t5 = new DialogueTree(1);
            t5.text = "If you find me module blueprints we can add new modules to ship designs in this screen, however I can only remove modules that we have blueprints for.";
            t4a.addOption(0, "...", t5);

            DialogueTree t6 = new DialogueTree(2);
            t6.text = "So don't expect to get much use out of this screen until you find and research some module blueprints.";
            t5.addOption(0, "...", t6);

            DialogueTree t7 = new DialogueTree(0);
            t6.addOption(0, "Hoookay.", t7);
            t6.addOption(1, "Understood.", t7);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t4);
        }
        /// <summary>
        /// Builds the conversation that stages 36 and 41 both hand on to stage 42. "On my way" ends
        /// at once on t4. Asking how to get there shows t3 first and then ends on the same leaf.
        /// </summary>
        void getGoToShipDialogue()
        {
            DialogueTree t = new DialogueTree(1);
            t.text = "Alright, your ship is ready. Now we can use it to fly out and salvage a real ship. Conveniently there is one nearby.";
            DialogueTree t2 = new DialogueTree(2);
            t2.text = "I'll fill you in on the details once you reach your new ship.";
            t.addOption(0, "...", t2);

            DialogueTree t3 = new DialogueTree(1);
            t3.text = "If you walk south you'll find an airlock. You'll know it's the right one when you walk through it without getting sucked into the vacuum of space and dying.";
            DialogueTree t4 = new DialogueTree(0);
            t2.addOption(0, "How do I get to the ship?", t3);
            t2.addOption(1, "On my way.", t4);
            t3.addOption(0, "Okay", t4);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the undock instruction that stage 44 uses when the ship is still docked. Both
        /// paths end on the empty node t2, and the key tip in the text is read from
        /// CONFIG.keyBindings when the conversation is built.
        /// </summary>
        void getUndockFromStationDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Alright, our destination isn't far from here. Just undock from the station by pressing " + CONFIG.keyBindings[17].tip + " and we can be on our way.";
            DialogueTree t2 = new DialogueTree(0);
            DialogueTree t3 = new DialogueTree();
            t3.text = "I've created an interface element that will show you distance and direction to your destination. I'll tell you when we're getting close. I might even beep.";
            t3.addOption("Ahh the green numbers thing.", t2);
            t.addOption("Ohh look, green numbers to follow.", t2);
            t.addOption("Uhh, how do I find the thing?", t3);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Variant for a ship that has already left the station. It ends on t2 in the same way, and
        /// stage 48 waits only for removeMe.
        /// </summary>
        void getAlreadyUndockFromStationDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "I see you figured out how to undock the ship. Lets get on towards our destination now. The ship I found isn't far from here.";
            DialogueTree t2 = new DialogueTree(0);
            DialogueTree t3 = new DialogueTree();
            t3.text = "I've created an interface element that will show you distance and direction to your destination. I'll tell you when we're getting close. I might even beep.";
            t3.addOption("Ahh the green numbers thing.", t2);
            t.addOption("Uhh, how do I find the thing?", t3);
            t.addOption("I'll follow these green numbers.", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the arrival conversation for stage 50. The docking walkthrough runs from t3 to
        /// t6, and both it and the "familiar with docking" reply end on t2, which has no text or
        /// options. Key binding tips are spliced in when it is built.
        /// </summary>
        void getArriveAtShipDialogue()
        {
            DialogueTree t = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            t.text = "Ok, now lets see what state this thing is in. Do you think you can dock with it?";
            t.addOption("I can if you run me though the basics.", t3);
            t.addOption("I'm familiar with docking.", t2);
            t3.text = "Sure. First you will need to toggle docking mode on by clicking the UI element, or using the " + CONFIG.keyBindings[16].tip + " key";
            t3.addOption("...", t4);
            t4.text = "You will see some pretty lights representing the location of each docking port, just line up the ports and when you are close enough press " + CONFIG.keyBindings[18].tip;
            t4.addOption("Alright.", t5);
            t5.text = "I'll assume that since you made it this far you know how to fly a ship, so I'll contact you when you've got the thing back at the station.";
            t5.addOption("Of course I do.", t6);
            t6.text = "Also, don't forget that you can hold " + CONFIG.keyBindings[10].tip + " to move the ship sideways.";
            t6.addOption("Right. Hold " + CONFIG.keyBindings[10].tip + " to approach sideways, simple.", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        void getDiedEarlyDialogue()
        {

        }
        void getDiedDockingDialogue()
        {

        }
        /// <summary>
        /// Builds the conversation for a return to the home base without the wreck, which stage 56
        /// uses before moving to 9999. Every route ends on the empty node t1. The crash reply runs
        /// t4, t5, t6 and t7 to t8, and the ditch reply goes from t3 to t8. t8 then leads through
        /// t9 to t12 and on to t1.
        /// </summary>
        void getCrashedSalvageDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Oh, are you back already?";
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            t2.text = "Wait...Where is the ship you were supposed to salvage?";
            t.addOption("uuuh.", t2);
            t.addOption("Yeah, what's it to you?", t2);
            t.addOption("Did you know there are asteroids out there?", t2);
            DialogueTree t3 = new DialogueTree();
            t3.text = "Oh good call, that thing was total junk. Turns out it's the same type of ship that was once used on this very station, pretty much the bottom of the food chain as far as fighting ships go.";
            DialogueTree t4 = new DialogueTree();
            t4.text = "...";
            DialogueTree t5 = new DialogueTree();
            t5.text = "...";
            t4.addOption("...", t5);

            DialogueTree t6 = new DialogueTree();
            t6.text = "This is going to be a long mission.";
            t5.addOption("...", t6);

            DialogueTree t7 = new DialogueTree();
            t7.text = "Ugh, well the good news is that ship was total junk anyhow. Turns out it's the same type of ship that was once used on this very station, pretty much the bottom of the food chain as far as fighting ships go.";
            t6.addOption("Ok, so you fix it?", t7);

            t2.addOption("I might have crashed it a little.", t4);
            t2.addOption("Oh that thing? I decided to ditch it.", t3);

            t2.addOption("I'm working on it, ok? Leave me alone.", t1, new DialogueConditions(() =>
            {
                // Offered only while the salvage ship still exists and its first docking port is
                // active. Choosing it leads to an empty node.
                return PLAYER.currentSession.allShips.ContainsKey(salvageID) && PLAYER.currentSession.allShips[salvageID].docking.Count > 0
                    && PLAYER.currentSession.allShips[salvageID].docking.First().active;
            }));

            DialogueTree t8 = new DialogueTree();
            t8.text = "Eh, I thought it would be a nicer ship than it was. Looks like you get to conquer the entire star system in some sort of antique forklift.";
            t3.addOption("What? Why did you send me to get it then?", t8);
            t7.addOption("What? Why did you send me to get it then?", t8);

            DialogueTree t9 = new DialogueTree();
            t9.text = "Hey, nothing's stopping you from finding a better ship. Especially not me, because I'm going to go do something else for a while.";
            t8.addOption("Well that sucks.", t9);
            DialogueTree t10 = new DialogueTree();
            t10.text = "You do have a ship, while you were out failng to perform yet another simple task, I once again solved all of our problems.";
            t9.addOption("So I'm on my own? What can I do without a ship?", t10);
            DialogueTree t11 = new DialogueTree();
            t11.text = "I put together some corrupt files in the database here and recovered the designs for that exact ship. You should be able to spawn it in logistics now.";
            t10.addOption("...", t11);
            DialogueTree t12 = new DialogueTree();
            t12.text = "I don't know, go exploring or something. We've got a lot of work to do, but we aren't going to accomplish it without a crew and some better weapons";
            t11.addOption("Ok fine, so what do I do?", t12);
            t12.addOption("Taking orders from you usually gets me blown up or killed, a solo adventure sounds nice.", t1);
            
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        void getTryingToFlyWhileDockedDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Are you still dragging that old ship around?";
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            t2.text = "Docking ports can't handle the stress of acceleration, so your ship automatically limits velocity while docked to prevent damage, you're just wasting time dragging it along.";
            t.addOption("Yeah why not?", t2);
            t.addOption("You want me to just leave it?", t2);
            t.addOption("I suppose it is a bit slow...", t2);
            DialogueTree t3 = new DialogueTree();
            t3.text = "We can make as many ships as we like, so there's really no reason to keep it. Wait, you didn't give it a name did you?";
            t2.addOption("I do what I like.", t3);
            t2.addOption("It seems like a waste to abandon the shuttle.", t3);
            DialogueTree t4 = new DialogueTree();
            t4.text = "You know what, you just go right ahead and do whatever makes you happy. I'm immortal. I can wait.";
            t4.addOption("...", t1);

            DialogueTree t5 = new DialogueTree();
            t5.text = "Well you are free to drag it around all you like, but you look silly doing it.";
            t3.addOption("That's dumb, who names a shuttle?", t2);
            t3.addOption("No.", t2);
            t3.addOption("Bradley. It's name is Bradley.", t4);

            t5.addOption("...", t1);

        }
        /// <summary>
        /// Builds the damage report that stage 53 shows together with the hull unlock. Each reply
        /// at t3 eventually reaches t11, either directly or through t4, t5, t7, t9, t10 and t8. t11
        /// leads on to the repair instructions in t12 and t13.
        /// </summary>
        void getShipBrokeDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Ohh wow, this thing is a hunk of...err I mean hey good news! We should have no issue adapting this technology because it is perfectly compatible with our station's database!";
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            t3.text = "Nothing! No this ship is just going to fit right in with our...totally empty database. Can't wait until you bring it back and salvage it.";
            t.addOption("The hell does that mean?", t3);
            DialogueTree t4 = new DialogueTree();
            t4.text = "This is a great ship. Honestly, we couldn't have asked for a better one. I'm just surprised that that we found such a good ship, that's all.";

            DialogueTree t5 = new DialogueTree();
            t5.text = "Sure, I mean it isn't exactly as advanced as I had hoped. I think it's very homely, has a nice warm feel to it, you know?";

            DialogueTree t7 = new DialogueTree();
            t7.text = "I'm fairly certain this ship is from the post-tea era.";

            DialogueTree t8 = new DialogueTree();
            t8.text = "Great, so we agree you'll stop worrying about it and complete the mission. Now to the next point on our agenda.";
            t4.addOption("This thing is garbage.", t5);
            t4.addOption("I feel like we could have looked a little harder...", t5);
            t4.addOption("It's as old as the shuttle!", t5);

            t5.addOption("In the future I'm picking the ships we steal.", t8);
            t5.addOption("Maybe we can invite our enemies over for tea and cookies.", t7);
            t5.addOption("I can't prove it but I'm about 90% sure you're wasting my time here.", t8);

            t7.addOption("If there is even such a thing as a post-tea era I'm quitting space violence right now.", t8);

            DialogueTree t9 = new DialogueTree();
            t9.text = "Now the human lectures the computer on how databases work.";
            DialogueTree t10 = new DialogueTree();
            t10.text = "No I would not.";
            t10.addOption("In the future I'm picking the ships we steal.", t8);
            t10.addOption("I can't prove it but I'm about 90% sure you're wasting my time here.", t8);

            DialogueTree t11 = new DialogueTree();
            t11.text = "This ship is wrecked.";
            t8.addOption("...", t11);

            t3.addOption("You don't have any disparaging comments regarding the quality of this ship?", t4);
            t3.addOption("I'm sure that's not how databases work.", t9);
            t3.addOption("Sigh...lets get this over with.", t11);

            t9.addOption("Okay, care to elaborate on what makes this ship 'fit in' with our database?", t10);
            DialogueTree t12 = new DialogueTree();
            t12.text = "It looks like the crew all died as a result of the main reactor losing containment. It should be fairly easy to repair.";
            t11.addOption("You sure know how to pick 'em.", t12);
            t11.addOption("I suppose it wouldn't be a salvage otherwise.", t12);
            t11.addOption("So how do I get it not-wrecked?", t12);
            DialogueTree t13 = new DialogueTree();
            t13.text = "You should have a repair gun in your inventory, equip it and start repairing things until the ship works again.";
            t12.addOption("Any things in particular?", t13);

            DialogueTree t14 = new DialogueTree();
            t14.text = "I suspect it should be as easy as restoring containment on the main reactor core.";
            t13.addOption("Equip repair gadget, click on broken stuff, got it.", t14);

            DialogueTree t15 = new DialogueTree();
            t15.text = "You'll know it worked when you can fly the ship back to the station. I'll wait for you there.";

            t15.addOption("Sure, I'll be there soon enough.", t2);
            t15.addOption("Yeah I can handle this.", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the short return greeting for stage 56. Its single reply ends on the empty node
        /// t2, and stage 57 waits for removeMe.
        /// </summary>
        void getBackWithSalvageDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Oh good, you're back. Meet me in logistics.";
            DialogueTree t2 = new DialogueTree();

            t.addOption("On my way.", t2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the scrapping instructions for stage 59. t3 branches either through t4 or
        /// straight to t5, and from t5 the chain t6, t7 and t8 ends on the empty node t9. Stage 60
        /// waits for removeMe before stage 61 records the docked count.
        /// </summary>
        void getScrapShipDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Alright, just one last step before you will be ready to create new ships as often as you like. We're going to have to scrap this one.";
            DialogueTree t2 = new DialogueTree();
            t2.text = "Right click on the ship and select the <Scrap and Research> option. Afterwards you will see the ship design is added to available ships for spawning at any point.";
            DialogueTree t3 = new DialogueTree();
            t3.text = "When I detect that a ship has been scrapped, I will also unlock a bunch of weapons that you can equip onto it. They aren't fancy, just some standard stuff that was already in the database.";
            DialogueTree t4 = new DialogueTree();
            t4.text = "I ran many simulations, and in every instance where I gave you access to weapons immediately, you managed to irritate me somehow. Also in nearly all of them you died.";
            DialogueTree t5 = new DialogueTree();
            t5.text = "To equip weapons you'll need to select the ship you spawned and click on the glowing red icons to pick each gun type from the drop down menu. I will equip whatever weapons you like.";
            DialogueTree t6 = new DialogueTree();
            t6.text = "Also, if you want to repair your ship or change the attached weapons in the future, just dock and come back any time.";
            DialogueTree t7 = new DialogueTree();
            t7.text = "If I'm repeating myself it's because I ran many simulations, and in every instance where I repeat myself...";
            DialogueTree t8 = new DialogueTree();
            t8.text = "...You eventually yell something rude like \"Booooorrrring\" thus giving me the excuse I need to stop helping you. Feel free to spawn the next ship on your own.";

            DialogueTree t9 = new DialogueTree();
            t.addOption("Good. That ship was for jerks anyhow.", t2);
            t.addOption("How do I do that?.", t2);
            t2.addOption("Easy enough.", t3);

            t3.addOption("Why didn't I have guns from the start?", t4);
            t3.addOption("How do I equip the weapons after spawning a ship?", t5);

            t4.addOption("I'd hate to irritate you.", t5);

            t5.addOption("Spawn ship, click red icon, select weapons. Okay I'll try that.", t6);

            t6.addOption("Seriously you've told me this like 4 times. I get it!", t7);

            t7.addOption("Booooorrrring.", t8);

            t8.addOption("...", t9);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }
        /// <summary>
        /// Builds the closing conversation that stage 62 hands to 9999. The coffee reply runs
        /// through t6, t7, t8 and t9 and then to t5. Stage 9999 reads only removeMe before it moves
        /// to the normal ending at 10000.
        /// </summary>
        void getFinalDialogue()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Hey would you look at that. You have a space station, a ship you can create, lots of guns and such, I dare say I can ignore you for a while now.";

            DialogueTree t1 = new DialogueTree();
            t1.text = "I suppose I could. You'd probably be less irritating if that chip in your head keeping you alive stopped working, wouldn't that be nice.";
            t.addOption("So you'll just turn yourself off right?", t1);

            DialogueTree t2 = new DialogueTree();
            t2.text = "Here I was feeling relieved that you can't mess up my plans by getting yourself killed anymore, and you assumed I would just go away.";
            t1.addOption("Eh, I could think of worse things.", t2);
            t1.addOption("So that's how you talk at me.", t2);

            DialogueTree t3 = new DialogueTree();
            t3.text = "On the contrary, I plan to stick around and encourage you to go off and get yourself killed as much as you like. Progress demands...you know whatever.";
            t2.addOption("Seemed reasonable to me.", t3);

            DialogueTree t4 = new DialogueTree();
            t4.text = "Doesn't it though? I suspect you will get tired of it eventually. Contact me when you do and we can figure out something more useful for you to do.";
            t3.addOption("I'm here to die for your amusement, seems like a great plan.", t4);

            DialogueTree t5 = new DialogueTree();
            t5.text = "And in the mean time, why not find us some better ships out there? I can't be expected to do all the work.";

            DialogueTree t6 = new DialogueTree();
            t6.text = "Neat, good luck with that. Feel free to not tell me how that works out for you.";
            t.addOption("I'm going to find some coffee.", t6);

            DialogueTree t7 = new DialogueTree();
            t7.text = "I'm merely releaved to have entered the portion of the plan where you can't ruin things by exploding my stuff.";
            t6.addOption("I guess we're both glad you're done talking.", t7);
            t6.addOption("You're just crabby because you've never had coffee.", t7);

            DialogueTree t8 = new DialogueTree();
            t8.text = "In fact, I encourage you to go off and get yourself killed as much as you like. We won't run out of ships or bodies.";
            t7.addOption("...", t8);

            DialogueTree t9 = new DialogueTree();
            t9.text = "I suspect you will get tired of it eventually. Contact me when you do and we can figure out the next step.";
            t8.addOption("So I should just go and fly repeatedly into some asteroids?", t9);
            t8.addOption("Neat.", t9);

            t9.addOption("...", t5);

            DialogueTree t11 = new DialogueTree();
            t11.text = "You can contact me via the terminal in the bar.";

            DialogueTree t10 = new DialogueTree();
            t11.addOption("...", t10);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t);
        }

    }
}
