/*
 * Runs a staged tutorial fight. Once the player's ship has a turret and is away from home, a
 * conversation sends the player back. On arrival near home, two enemy ships are spawned and the
 * player must destroy both. test is polled with elapsed time and moves the inherited stage from 0
 * to 8. Stages 1, 4 and 8 wait for a conversation to close and unpause the session that
 * conversation paused. Stage 6 shows timed hints by jumping back to stage 4, so stages 4 and 5 run
 * again after each hint. writeData saves only checkpoint stages, and the reading constructor
 * restores fields in the same order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using System.Linq;

namespace CoOpSpRpG
{
    public class FirstBattleQuest : TriggerEvent
    {
        private DialogueSelectRev2 dialogue = null;
        /// <summary>
        /// Ids of the two spawned enemy ships; stage 6 looks them up in the session's ship table.
        /// </summary>
        private ulong sid1 = 0;
        private ulong sid2 = 0;
        /// <summary>
        /// Each flag is set once its enemy is gone or belongs to the dead-ship faction. Both must
        /// be set to leave stage 6.
        /// </summary>
        private bool cloneA = false;
        private bool cloneB = false;
        /// <summary>
        /// Set by the targetSelected event or when the targeting hint is shown, so that hint
        /// appears at most once.
        /// </summary>
        private bool targeted = false;
        /// <summary>
        /// Set when the rotation hint is shown, so it appears at most once.
        /// </summary>
        private bool rotated = false;
        /// <summary>
        /// Adds up the elapsed value passed to test. It is shared by the hint waits in stage 6 and
        /// the short delay in stage 7.
        /// </summary>
        private float timer;
        /// <summary>
        /// Becomes true once the current ship has a turret. It is not saved, so a load at stage 0
        /// checks the turrets again.
        /// </summary>
        private bool goTime = false;
        public FirstBattleQuest()
        {
            name = "first_battle";
        }
        public FirstBattleQuest(BinaryReader r)
        {
            name = "first_battle";
            sid1 = r.ReadUInt64();
            sid2 = r.ReadUInt64();
            cloneA = r.ReadBoolean();
            cloneB = r.ReadBoolean();
            targeted = r.ReadBoolean();
            rotated = r.ReadBoolean();
            // Stage is read last, matching writeData, and is always one of the checkpoints 0, 2 or
            // 5.
            stage = r.ReadUInt32();

        }
        public override void writeData(BinaryWriter w)
        {
            // The stage is rounded down to the nearest checkpoint, so no saved stage depends on an
            // open dialogue, a running timer or the targetSelected subscription. For example,
            // stage 4 steps down through 3 to 2 and saves 2. Stages 6, 7 and 8 save 5, and stage 1
            // saves 0.
            uint[] checkpoints = new uint[] { 0, 2, 5};
            uint checkpoint = stage;
            while (!checkpoints.Contains(checkpoint))
            {
                checkpoint--;
            }
            w.Write(sid1);
            w.Write(sid2);
            w.Write(cloneA);
            w.Write(cloneB);
            w.Write(targeted);
            w.Write(rotated);
            w.Write(checkpoint);
        }
        public override void clearEventSubscriptions()
        {
            // Stage 5 adds this subscription. Removing a handler that is not attached is ignored.
            EVENTS.targetSelected -= targetSelected;
        }
        public void targetSelected(ulong id)
        {
            // Any selected target counts; the id is not checked.
            targeted = true;
        }
        public override bool test(float elapsed)
        {
            switch (stage)
            {
                case 0:
                    // Once goTime is true, it is not computed again.
                    if (goTime)
                    {
                        // Waits until a console is active, the ship is off the home grid or more
                        // than 10000 units from the game's position, and no other dialogue is on
                        // screen.
                        if (PLAYER.currentConsole != null && (PLAYER.currentShip.grid != CONFIG.spHomeGrid || Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentGame.position) > 10000) && SCREEN_MANAGER.dialogue == null)
                        {
                            doBreadcrumbConvo();
                            stage++;
                        }
                    }
                    else
                    {
                        // goTime becomes true if any turret slot holds a non-null entry.
                        if (PLAYER.currentShip != null && PLAYER.currentShip.turrets.Length > 0)
                        {
                            goTime = false;
                            for (int i = 0; i < PLAYER.currentShip.turrets.Length; i++)
                            {
                                if (PLAYER.currentShip.turrets[i] != null)
                                {
                                    goTime = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    if (dialogue != null && dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        dialogue = null;
                        stage++;
                    }
                    break;
                // Stage 2 sets the tooltip once and returns true to report it.
                case 2:
                    tip = new ToolTip();
                    tip.tip = "Stop by the base";
                    tip.setDescription("Fly back to the home station to see what One wants from you. It's super duper important.");
                    stage++;
                    return true;
                case 3:
                    // Near home means on the home grid and less than 800 units from the game's
                    // position. Being aboard a Station does not count.
                    if (PLAYER.currentShip != null && PLAYER.currentShip.grid == CONFIG.spHomeGrid && Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentGame.position) < 800)
                    {
                        if (PLAYER.currentShip.GetType() != typeof(Station))
                        {
                            // Each pirate faction spawns two ships at random offsets around the
                            // game's position. If there is more than one such faction, the ids
                            // from the last one are kept. The conversation opens even if no pirate
                            // faction is found.
                            foreach (FactionControllerRev2 f in PLAYER.currentWorld.factions)
                            {
                                if (f.GetType() == typeof(PirateFactionRev2))
                                {
                                    PirateFactionRev2 pirates = (PirateFactionRev2)f;
                                    sid1 = pirates.spawnBadguy(99, CONFIG.spHomeGrid, PLAYER.currentGame.position + RANDOM.squareVector(200), 2000);
                                    sid2 = pirates.spawnBadguy(99, CONFIG.spHomeGrid, PLAYER.currentGame.position + RANDOM.squareVector(200), 2000);
                                }
                            }
                            doSurpriseConvo();
                            stage++;
                        }
                    }
                    break;
                case 4:
                    if (dialogue != null && dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        dialogue = null;
                        stage++;
                    }
                    break;
                // Reached after the surprise conversation and again after each hint. Each time it
                // resets the timer and subscribes targetSelected again.
                case 5:
                    tip = new ToolTip();
                    tip.tip = "BATTLE!";
                    tip.setDescription("Kill the target drones outside of your home base.");
                    stage++;
                    timer = 0;
                    EVENTS.targetSelected += targetSelected;
                    return true;
                case 6:
                    // Nothing in stage 6 moves forward while the session is on another grid.
                    if (PLAYER.currentSession.grid == CONFIG.spHomeGrid)
                    {
                        // The targeting hint comes first: it shows when no target has been picked
                        // and the timer exceeds 15. The timer then restarts for the rotation hint.
                        // If the player picks a target first, the timer keeps its count; a target
                        // picked at 10 brings the rotation hint after 5 more.
                        if (!targeted)
                        {
                            timer += elapsed;
                            if (timer > 15)
                            {
                                // Going back to stage 4 reuses its wait for the dialogue to close.
                                // Stage 5 then restores the battle tooltip.
                                stage = 4;
                                timer = 0;
                                targeted = true;
                                doTargetDialogue();
                                // Returning here skips the kill checks for this call.
                                return false;
                            }
                        }
                        else if (!rotated)
                        {
                            timer += elapsed;
                            if (timer > 15)
                            {
                                stage = 4;
                                timer = 0;
                                rotated = true;
                                doRotateDialogue();
                                return false;
                            }
                        }
                        if (!cloneA)
                        {
                            // An enemy counts as destroyed when its id is no longer in allShips or
                            // its faction is the dead-ship faction.
                            if (!PLAYER.currentSession.allShips.ContainsKey(sid1) || PLAYER.currentSession.allShips[sid1].faction == CONFIG.deadShipFaction)
                            {
                                cloneA = true;
                            }
                        }
                        if (!cloneB)
                        {
                            if (!PLAYER.currentSession.allShips.ContainsKey(sid2) || PLAYER.currentSession.allShips[sid2].faction == CONFIG.deadShipFaction)
                            {
                                cloneB = true;
                            }
                        }
                        // Both flags must be set, possibly on different calls, before the quest
                        // moves to stage 7.
                        if (cloneA && cloneB)
                        {
                            stage++;
                            timer = 0;
                        }
                    }
                    break;
                case 7:
                    // Waits until the timer exceeds 1 before opening the closing conversation.
                    timer += elapsed;
                    if (timer > 1)
                    {
                        doFinishedConvo();
                        stage++;
                    }
                    break;
                case 8:
                    if (dialogue != null && dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        dialogue = null;
                        // Research 98 is given only once. A player who already has it excluded
                        // gets 10000 credits instead.
                        if (!CHARACTER_DATA.hasResearchExclusion(98))
                        {
                            CHARACTER_DATA.addResearch(new ResearchProgress(98));
                            CHARACTER_DATA.excludeResearch(98);
                            SCREEN_MANAGER.alerts.Enqueue("Ship research added");
                        }
                        else
                        {
                            SCREEN_MANAGER.alerts.Enqueue("Duplicate research found, giving credits instead");
                            CHARACTER_DATA.credits += 10000;
                        }
                        // The next quest is added before this one is completed.
                        PLAYER.currentGame.activeQuests.Add(new FirstSignalRelay());
                        PLAYER.currentGame.completeQuest(this);
                        return true;
                    }
                    break;
            }
            return false;
        }
        public void doBreadcrumbConvo()
        {
            // Each conversation method pauses the session. test unpauses it in stage 1, 4 or 8
            // once the dialogue is removed.
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            t1.text = "Oh hey, I just thought of something I want to show you back at the home base. Would you stop by when you get a chance?";
            // Both replies lead to t2, which gets no text or options here.
            t1.addOption("When I get around to it.", t2);
            t1.addOption("Maybe later.", t2);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        public void doTargetDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            // The current key binding for autoTarget is inserted into the text, so the hint names
            // whatever key is bound.
            t1.text = "If you press " + CONFIG.keyBindings[(int)InputAction.autoTarget].tip + " with your mouse over a drone, your targeting computer will attempt to assist you with aiming your weapons at it.";
            t1.addOption("Neat!", t2);
            t1.addOption("I aim just fine.", t2);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        public void doRotateDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            t1.text = "If your weapons only point forwards, you might consider holding the left mouse button to aim your entire ship at the enemy";
            t1.addOption("Stop interrupting me!", t2);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        public void doSurpriseConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            DialogueTree t7 = new DialogueTree();
            DialogueTree t8 = new DialogueTree();
            // The first node is built with setCameraPanText and the game's position, and each
            // reply node uses resetCameraPanText. All four replies lead to t7.
            t1.setCameraPanText("SURPRISE COMBAT!", PLAYER.currentGame.position);
            t1.addOption("Whaa?", t2);
            t2.text = "THESE UNMANNED TARGET DRONES WANT YOU DEAD WHAT ARE YOU GONNA DO?";
            t2.addOption("Run and hide?", t3);
            t2.addOption("Blow them up!", t4);
            t2.addOption("demand a reward!", t5);
            t2.addOption("I don't know I'm scared please help me!", t6);
            t3.resetCameraPanText("That's silly. They're just little drone ships, they can barely hurt you. If you blow them up I'll give you a reward.");
            t3.addOption("What type of reward?", t7);
            t4.resetCameraPanText("There's the spirit! I've made these ones extra easy to blow up for you. Get them both and I'll give you something nice.");
            t4.addOption("What? Something nice? Tell me what!", t7);
            t5.resetCameraPanText("Ahh, a wise choice. Well I did have one in mind, so I think that can be arranged.");
            t5.addOption("What is it?", t7);
            t6.resetCameraPanText("Aww that's adorable. How about this, do your best and if you fail I'll help by resurrecting you. If you don't fail, I'll give you a shiny new toy. Sound fair?");
            t6.addOption("What type of toy?", t7);
            t7.text = "I've just found this actually, it is a research blueprint for a ship design that's a bit better for space combat. Complete the challenge and it's all yours.";
            t7.addOption("Huh...seems like you could give it to me before the challenge but whatever.", t8);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        public void doFinishedConvo()
        {
            PLAYER.currentSession.pause();
            DialogueTree t1 = new DialogueTree();
            DialogueTree t2 = new DialogueTree();
            DialogueTree t3 = new DialogueTree();
            DialogueTree t4 = new DialogueTree();
            DialogueTree t5 = new DialogueTree();
            DialogueTree t6 = new DialogueTree();
            DialogueTree t7 = new DialogueTree();
            DialogueTree t8 = new DialogueTree();
            // t19 gets no text or options. t1 leads either straight to t2 or through t3 to t6 back
            // to t2, then on to t7, t8 and t19.
            DialogueTree t19 = new DialogueTree();
            t1.text = "Great job! You have completed the brief combat portion of our tutorial. You really showed those unmanned target drones who was boss.";
            t1.addOption("Wow, go me!.", t2);
            t1.addOption("Did I see a corpse flying out of one of those drones?", t3);
            t3.text = "Nope. Those were unmanned target drones. Hey look, I'm adding this reward to your research list! isn't that exciting?";
            t3.addOption("You just had me blow up 2 people...were those clones of me?", t4);
            t4.text = "You must be mistaken, probably you saw some scrap metal and mistook it for a human figure. Your brain is so good at recognizing patterns, you should be proud.";
            t4.addOption("My screen pointed a red line at them and said \"unknown\" as if it was a person and the computer didn't know what their name was.", t5);
            t5.text = "Haha, that's silly. You're such a good pilot, I'm sure you would never have defeated them if they were human pilots like yourself. Nope, just simple minded AI ships, piloted by unfeeling AI just like myself. You know, doesn't matter if you kill an AI, they have no feelings and all that business, so no reason to worry.";
            t5.addOption("...I'm going to take my reward now.", t6);
            t6.text = "An excellent choice! Please remember to remove all cargo before switching ships to ensure you don't lose anything of value.";
            t6.addOption("This interface needs a suspicious look emoji option", t2);
            t2.text = "Anyhow, I've added your reward to the research queue. Please remember to remove all cargo before switching ships to ensure you don't lose anything of value.";
            t2.addOption("Thanks!", t7);
            // The current toggleCargoScoop binding is inserted into the text.
            t7.text = "Oh also look, those ships dropped some cargo. If you fly next to the cargo pods and open your cargo scoop with " + CONFIG.keyBindings[(int)InputAction.toggleCargoScoop].tip + " it will put them into your cargo hold. Unless it's a currency item in which case it just gives you currency.";
            t7.addOption("Hmm.", t8);
            t8.text = "But don't leave your cargo scoop open all the time, it slows you down.";
            t8.addOption("Okay.", t19);
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), t1);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
