/*
 * Quest and story triggers built on TriggerEvent, each driven by repeated test calls that step
 * through stages, show One's dialogue trees, create a quest tooltip and finally take the quest off
 * the active list. Classes that react to game events subscribe in both constructors and
 * unsubscribe on completion or in clearEventSubscriptions. Classes that persist progress write
 * their fields in writeData in the same order their BinaryReader constructor reads them; the rest
 * rebuild a fixed starting state on load. test commonly returns true on the call that creates the
 * tooltip or ends the quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;
using Microsoft.Xna.Framework;
using System.IO;
using System.Security.AccessControl;

namespace CoOpSpRpG
{
    #region MAIN TUTORIAL
    /// <summary>
    /// Tutorial that, once triggered is set, pauses the game for One's remarks about a destroyed
    /// airlock and completes when that dialogue closes.
    /// </summary>
    public class AirlockTutorial : TriggerEvent
    {
        #region Members
        /// <summary>
        /// Public and never set inside this class; test does nothing until something else sets it.
        /// </summary>
        public bool triggered;
        DialogueSelectRev2 dialogue;

        #endregion
        #region Methods
        public AirlockTutorial()
        {
            this.name = "airlocks_r_hard";
        }

        /// <summary>
        /// Reads nothing from the stream, so a loaded tutorial starts untriggered with no dialogue.
        /// </summary>
        public AirlockTutorial(BinaryReader r)
        {
            this.name = "airlocks_r_hard";
        }

        public override bool test(float elapsed)
        {
            if (triggered)
            {
                // With a dialogue already shown, the tutorial waits for it to close, then resumes
                // the session and moves itself from active to completed quests.
                if (dialogue != null)
                {
                    if (dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        PLAYER.currentGame.activeQuests.Remove(this);
                        PLAYER.currentGame.completedQuests.Add(name);
                        return true;
                    }
                }
                else
                {
                    // First triggered call: pauses, then builds the chain d0 → d1 → d2 → dEnd,
                    // where every answer on a node leads to the same next node.
                    PLAYER.currentSession.pause();

                    DialogueTree d0 = new DialogueTree(1);
                    d0.text = "I see that in your infinite wisdom you have chosen to fly away without disconnecting your airlock and now it's destroyed. This is going to make it harder to dock with things in the future.";

                    DialogueTree d1 = new DialogueTree(1);
                    // Inserts the display tip of key binding 17 into the advice.
                    d1.text = "It's no big deal, airlocks are easily repaired. In the future, try undocking first with the " + CONFIG.keyBindings[17].tip + " key.";

                    DialogueTree d2 = new DialogueTree(0);
                    d2.text = "Well if you're so smart, use your repair gun to fix the airlock you broke. I can't do everything around here.";

                    DialogueTree dEnd = new DialogueTree(0);

                    d0.addOption(0, "Oops...", d1);
                    d0.addOption(1, "I did what now?", d1);

                    d1.addOption(0, "I know these things already!", d2);
                    d1.addOption(1, "It's not my fault, that other ship moved.", d2);

                    d2.addOption(0, "You don't do anything!", dEnd);

                    // Keeping the reference lets later test calls watch removeMe.
                    dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
                    SCREEN_MANAGER.dialogue = dialogue;
                }
            }
            return false;
        }
        #endregion
    }
    #endregion
    #region SHADY DEALERS
    /// <summary>
    /// Bounty quest: spawns a flotilla for the named target, points the player at it, and pays
    /// rewardValue credits once a crew member named targetName dies.
    /// </summary>
    public class AssasinationQuest : TriggerEvent
    {
        #region Members
        private string targetName;
        /// <summary>
        /// Id of the spawned target ship; 0 means no ship has been spawned yet.
        /// </summary>
        private ulong targetShipId;
        private uint rewardValue;
        private bool completed;
        private int agentSweep;
        #endregion
        #region Methods
        public AssasinationQuest(string n)
        {
            targetName = n;
            name = "Assassinate target";
            EVENTS.crewDied += new CrewDied(crewDied);
            // Default bounty, shown in the tip and added to credits on completion.
            rewardValue = 4000;
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.crewDied -= crewDied;
        }

        /// <summary>
        /// Reads in writeData order: target name, ship id, reward. completed is not saved, so a
        /// loaded quest waits for a new death event.
        /// </summary>
        public AssasinationQuest(BinaryReader r)
        {
            name = "Assassinate target";
            targetName = r.ReadString();
            targetShipId = r.ReadUInt64();
            rewardValue = r.ReadUInt32();
            EVENTS.crewDied += new CrewDied(crewDied);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(targetName);
            w.Write(targetShipId);
            w.Write(rewardValue);
        }

        /// <summary>
        /// Matches on name only, so the death of any crew member with that name completes the
        /// quest.
        /// </summary>
        public void crewDied(Crew c)
        {
            if (c.name == targetName)
            {
                completed = true;
            }
        }

        private void trackAgent()
        {
            Puppet puppet;
            // Only a ship found in the world's puppet table gets an arrow; otherwise nothing is
            // drawn this call. The arrow's position is moved by RANDOM.squareVector(30000f), in
            // line with the tip's description of a best-guess location.
            if((PLAYER.currentWorld as WorldRev3).puppets.TryGetValue(targetShipId, out puppet))
            {
                PLAYER.addGreenArrow(this.name, puppet.grid, puppet.position + RANDOM.squareVector(30000f), this);
            }
        }

        public override bool test(float elapsed)
        {
            // Spawning is tried at most twice. If both calls return 0, the quest aborts, removing
            // its arrow, list entry and event subscription, and returns true. A loaded quest with
            // a saved nonzero id skips this block.
            if (targetShipId == 0)
            {
                WorldRev3 world = (PLAYER.currentWorld as WorldRev3);
                targetShipId = world.spawnFlotillaForAssasin(targetName); //get the asset
                if (targetShipId == 0)
                {
                    targetShipId = world.spawnFlotillaForAssasin(targetName); //get the asset
                    if (targetShipId == 0)
                    {
                        PLAYER.removeGreenArrow(name);
                        PLAYER.currentGame.activeQuests.Remove(this);
                        EVENTS.crewDied -= crewDied;
                        SCREEN_MANAGER.alerts.Enqueue("Assasin quest aborted - could not spawn valid flotilla");
                        return true;
                    }
                }
                // stage is advanced once per successful spawn.
                stage++;
            }
            // The tip is built on its own call, which returns before the completion check, so
            // completion is handled no earlier than the next call.
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Kill " + targetName;
                tip.setDescription("You have been tasked with hunting down and killing this target. Tracking position updates periodically and represents a best guess at the target's location.");
                tip.cost = SCREEN_MANAGER.formatCreditString((ulong)rewardValue);
                return true;
            }
            // On completion, pays out and records the hit on the agent named Shady Dealer:
            // hitsPerformed goes up and the target is removed from its targetNames list.
            if (completed)
            {
                PLAYER.removeGreenArrow(name);
                PLAYER.currentGame.activeQuests.Remove(this);
                CHARACTER_DATA.credits += rewardValue;
                SCREEN_MANAGER.alerts.Enqueue("Target Killed - Mission complete");
                EVENTS.crewDied -= crewDied;
                ShadyDealer d = PLAYER.currentGame.agentTracker.getAgent("Shady Dealer") as ShadyDealer;
                d.hitsPerformed++;
                d.targetNames.Remove(targetName);
                return true;
            }

            // Refreshes the arrow on every call while the target has not died.
            trackAgent();
            return false;
        }
        #endregion
    }
    #endregion
    #region CARTOGRAPHY ROOM
    /// <summary>
    /// Open-ended quest that reveals one unseen economic station on the map each time the player
    /// opens the map screen aboard a station not visited before.
    /// </summary>
    public class CartographyRoomsQuest : TriggerEvent
    {
        #region Members
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Ids of stations already used for a reveal; saved with a count prefix.
        /// </summary>
        List<ulong> visited = new List<ulong>();
        #endregion
        #region Methods
        public CartographyRoomsQuest()
        {
            this.name = "cartography_unlocks";
            this.stage = 0;
            EVENTS.screenSwitched += new ScreeSwitchModActivate(roomTrigger);
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.screenSwitched -= roomTrigger;
        }

        /// <summary>
        /// Reads stage, then the visited count and that many ids, matching writeData.
        /// </summary>
        public CartographyRoomsQuest(BinaryReader r)
        {
            this.name = "cartography_unlocks";
            this.stage = r.ReadUInt32();
            int visitedCount = r.ReadInt32();
            for (int i = 0; i < visitedCount; i++)
            {
                visited.Add(r.ReadUInt64());
            }

            EVENTS.screenSwitched += new ScreeSwitchModActivate(roomTrigger);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(visited.Count);
            foreach (ulong id in visited)
            {
                w.Write(id);
            }
        }

        /// <summary>
        /// The player has entered the map room, this either triggers a conversation or just displays the next location
        /// </summary>
        /// <param name="name"></param>
        private void roomTrigger(string name)
        {
            // Requires the map screen, a current ship whose exact runtime type is Station (a
            // subclass does not match), and an id not yet in visited.
            if (name == "map" &&
                PLAYER.currentShip != null && PLAYER.currentShip.GetType() == typeof(Station) &&
                !visited.Contains(PLAYER.currentShip.id))
            {
                // Only the first station ever recorded plays the explanation dialogue.
                if (visited.Count == 0)
                {
                    getDialogue();
                }
                // The id is recorded before the search, so the station counts as used even if no
                // icon is found or the search throws.
                visited.Add(PLAYER.currentShip.id);

                /// Requirement 1 - got to be in this solar system
                /// Requirement 2 - it shouldn't be one that we know about already
                /// Requirement 3 - it must be a station (at least I think/hope)
                WorldRev3 world = (PLAYER.currentWorld as WorldRev3);
                try
                {
                    bool first = true;
                    // Up to 30 tries at a random cell offset by Next(7) - 3 on each axis from the
                    // player's grid cell. In that cell, the first icon that is unseen and whose
                    // flag contains "econ_" is revealed, which ends the loop.
                    int attempts = 30;
                    while (first && attempts > 0)
                    {
                        attempts--;
                        Point p = new Point(RANDOM.Next(7) - 3, RANDOM.Next(7) - 3);
                        p += PLAYER.currentSession.grid;
                        List<POEIcon> icons;
                        if (PLAYER.currentWorld != null && world.icons.TryGetValue(p, out icons))
                        {
                            for (int i = 0; i < icons.Count; i++)
                            {
                                POEIcon icon = icons[i];
                                if (!icon.seen && icon.flag.Contains("econ_"))
                                {
                                    SCREEN_MANAGER.alerts.Enqueue("Economic Station Revealed");
                                    icon.seen = true;
                                    // Writes the modified icon back into the list, which is what
                                    // keeps the change if POEIcon is a value type and the local is
                                    // a copy.
                                    icons[i] = icon;
                                    first = false;
                                    break;
                                }
                            }
                        }
                    }
                    // If every random try missed, the first unseen economic icon anywhere in the
                    // world is revealed instead. With none left, nothing changes and no alert is
                    // shown.
                    if (first)
                    {
                        foreach (List<POEIcon> list in world.icons.Values)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                POEIcon icon = list[i];
                                if (!icon.seen && icon.flag.Contains("econ_"))
                                {
                                    SCREEN_MANAGER.alerts.Enqueue("Economic Station Revealed");
                                    icon.seen = true;
                                    list[i] = icon;
                                    return;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only drops the dialogue reference after it closes; this quest never completes through
        /// test.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (dialogue != null && dialogue.removeMe)
            {
                dialogue = null;
            }
            return false;
        }


        /// <summary>
        /// Builds a two-step chat ending on the empty d2 and shows it without pausing the session.
        /// </summary>
        private void getDialogue()
        {
            DialogueTree d0 = new DialogueTree();
            DialogueTree d1 = new DialogueTree();
            DialogueTree d2 = new DialogueTree();

            d0.text = "This cartography room has information about local trade hubs. I've updated your map with what I found.";
            d0.addOption(0, "Local as in this star system?", d1);

            d1.text = "Yup, I've added the coordinates for a single station to your map. I'll add more every time you find me a new cartography room.";
            d1.addOption(0, "Great.", d2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        #endregion
    }
    #endregion
    #region CLONING REMINDER
    /// <summary>
    /// Stage machine around recruiting Marv before a cloning vat exists. Stages: 0 picks a
    /// conversation, 1 waits for it, 2 shows a waiting tip, 3 waits for research exclusion 300101,
    /// 4 completes.
    /// </summary>
    public class CloningReminder : TriggerEvent
    {
        #region Members
        DialogueSelectRev2 dialogue;
        bool talkedToMe;
        #endregion
        #region Methods
        /// <summary>
        /// found is stored as talkedToMe, which selects the shorter reminder over the first-time
        /// explanation when the research is not yet present.
        /// </summary>
        public CloningReminder(bool found)
        {
            this.name = "Clone_reminder";
            talkedToMe = found;
        }

        /// <summary>
        /// Reads nothing and starts at stage 2, so a loaded reminder rebuilds its tip and waits for
        /// the research.
        /// </summary>
        public CloningReminder(BinaryReader r)
        {
            this.name = "Clone_reminder";
            stage = 2;
        }

        public override bool test(float elapsed)
        {
            switch (stage)
            {
                // Stage 0 chooses the conversation: the research version if exclusion 300101 is
                // present, else the reminder if talkedToMe, else the full explanation. The full
                // explanation also sets One's nextConversation to 1, which is what ComeTalkToMe
                // waits for, and returns true.
                case 0:
                    if (CHARACTER_DATA.hasResearchExclusion(300101))
                    {
                        remindDialogue2();
                        stage++;
                    }
                    else if (talkedToMe)
                    {
                        remindDialogue();
                        stage++;
                    }
                    else
                    {
                        (PLAYER.currentGame.agentTracker.getAgent("One") as OneAgent).nextConversation = 1;
                        talkMeDialogue();
                        stage++;
                        return true;
                    }
                    break;
                // Stage 1 waits for the dialogue to close and unpauses. Opcode 0, set on the end
                // nodes of talkMeDialogue and remindDialogue, leads to the tip at stage 2. Any
                // other value, such as the 4 on remindDialogue2's end node, jumps straight to
                // completion at stage 4.
                case 1:
                    if (dialogue != null && dialogue.removeMe)
                    {
                        PLAYER.currentSession.unpause();
                        if (dialogue.opcode == 0)
                        {
                            stage++;
                        }
                        else
                        {
                            stage = 4;
                        }
                    }
                    break;
                // Builds a new tip each time stage 2 is reached, including right after loading.
                case 2:
                    tip = new ToolTip();
                    tip.tip = "Building a team";
                    tip.setDescription("You need a cloning vat before marv can join your crew, fly around space and I'll keep an eye out for places where we might find one.");
                    stage++;
                    return true;
                // Stage 3 checks on every call until the research exclusion appears, then stage 4
                // completes on the next call.
                case 3:
                    if (CHARACTER_DATA.hasResearchExclusion(300101))
                    {
                        stage++;
                    }
                    break;
                case 4:
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.currentGame.completedQuests.Add(name);
                    return true;
            }
            return false;
        }

        private void talkMeDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree d0 = new DialogueTree();
            DialogueTree d1 = new DialogueTree();
            DialogueTree d2 = new DialogueTree();
            DialogueTree d3 = new DialogueTree();
            DialogueTree d4 = new DialogueTree();
            DialogueTree d5 = new DialogueTree();
            d5.opcode = 0;

            d0.text = "I see you found a new friend. Good for you. If you had bothered to look at your quest log I would have explained the deal with cloning vats, but hey that's fine do what you like.";
            d0.addOption("The deal with what?", d1);

            d1.text = "See I had this whole speech planned about how you're always getting yourself killed etc. Look, none of that matters now.";
            d1.addOption("Darn, really bummed I missed that one.", d2);
            d1.addOption("Tell me how you really feel.", d2);

            d2.text = "Well, the short version of it is if your friend here gets on your ship and then you fly into an asteroid, we'll lose him forever. Thus, he isn't getting onto your ship.";
            d2.addOption("Uhh...please?", d3);

            d3.text = "No. I'm sure Marv can find his way to our station on his own where he will wait patiently for us to figure out a solution that doesn't get him dead. We need a cloning vat for him.";
            d3.addOption("So what then? I go looking for a cloning vat?", d4);

            d4.text = "Yes? I don't know, I'm working on it. You should just try and make some cash or commit some sensless violence or something. I'll tell you if I get a lead.";
            d4.addOption("Explore randomly forever hoping to be saved by a machine, sounds frustrating.", d5);
            d4.addOption("I'll check random abandoned stations then.", d5);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void remindDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree d0 = new DialogueTree();
            DialogueTree d1 = new DialogueTree();
            DialogueTree d2 = new DialogueTree();
            DialogueTree d3 = new DialogueTree();
            d3.opcode = 0;

            d0.text = "Hey, so I see you found a new friend. Good for you. I'm absolutely not letting him onto your ship until we solve our cloning problem.";
            d0.addOption("Uhh, please?", d1);
            d0.addOption("How do we solve that?", d2);

            d1.text = "No. I'm sure Marv can find his way to our station on his own. A shuttle service won't get him killed like you will.";
            d1.addOption("So solve my cloning problem already!", d2);
            d1.addOption("How can I fix this?", d2);

            bool remindVat = false;
            // d2's text depends on whether an active quest named "find_a_vat" already has a tip.
            foreach (TriggerEvent t in PLAYER.currentGame.activeQuests)
            {
                if (t.name == "find_a_vat" && t.tip != null)
                {
                    remindVat = true;
                }
            }

            if (remindVat)
            {
                d2.text = "Remember that station we passed where I told you to go exploring and looking for a cloning vat? Go do that, that's how we get a cloning vat.";
                d2.addOption("I do somewhat remember that.", d3);
                d2.addOption("I was not paying attention.", d3);
            }
            else
            {
                d2.text = "Well, I'm still looking for a solution. I suggest you go about your daily life of violence and nose picking until we stumble into one. I'll keep an eye out for parts while you fly around.";
                d2.addOption("You designed this nose!", d3);
                d2.addOption("Explore randomly forever hoping to be saved by a machine, sounds frustrating.", d3);
                d2.addOption("I'll check random abandoned stations then.", d3);
            }

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        private void remindDialogue2()
        {
            PLAYER.currentSession.pause();

            DialogueTree d0 = new DialogueTree();
            DialogueTree d1 = new DialogueTree();
            DialogueTree d2 = new DialogueTree();
            d2.opcode = 4;

            d0.text = "Hey, so I see you found a new friend. Good for you. I'm absolutely not letting him onto your ship until you complete that cloning research we found.";
            d0.addOption("Yeah yeah.", d1);
            d0.addOption("I'll look into it.", d1);

            d1.text = "Good. I'm sure Marv is a big boy and can find his way to our station on his own if you need to leave him here. A shuttle service won't get him killed like you will.";
            d1.addOption("I'm clicking the research tab now, leave me alone!", d2);
            d1.addOption("Great, maybe he can make some coffee while he waits.", d2);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        #endregion
    }
    #endregion
    #region BAR
    /// <summary>
    /// Asks the player to visit the bar and completes once One's nextConversation is above 0.
    /// </summary>
    public class ComeTalkToMe : TriggerEvent
    {
        #region Members
        OneAgent agentRef;
        #endregion
        #region Methods
        public ComeTalkToMe()
        {
            this.name = "ComeTalkToMe";
            this.stage = 0;
        }

        /// <summary>
        /// Reads nothing and restarts at stage 0, so the tip is rebuilt after loading.
        /// </summary>
        public ComeTalkToMe(BinaryReader r)
        {
            this.name = "ComeTalkToMe";
            this.stage = 0;
        }

        public override bool test(float elapsed)
        {
            if(agentRef == null)
            {
                // Fetched lazily on each call until found; stays null when the result is not a
                // OneAgent, and then the quest cannot complete.
                agentRef = PLAYER.currentGame.agentTracker.getAgent("One") as OneAgent;
            }
            if (this.stage == 0)
            {
                tip = new ToolTip();
                tip.tip = "Return for conversation";
                tip.setDescription("Go to the bar in your space station to chat with your over-bearing robot companion.");
                stage++;
                return true;
            }
            else
            {
                // nextConversation is set outside this class, for example to 1 by
                // CloningReminder's first-time explanation.
                if (agentRef != null && agentRef.nextConversation > 0)
                {
                    PLAYER.currentGame.activeQuests.Remove(this);
                    PLAYER.currentGame.completedQuests.Add(name);
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
    #endregion
    #region BLOCKADES
    /// <summary>
    /// Blockade quest, introduced by dialogue when the player enters a cell whose valuesOfInterest
    /// include "ssc_blockade". It counts blockadeBust events up to goal and pays 100000 credits and
    /// 1000 experience.
    /// </summary>
    public class DestroyBlockadeQuest : TriggerEvent
    {
        #region Members
        DialogueSelectRev2 dialogue;
        public bool triggered;
        /// <summary>
        /// Busts counted so far; saved together with triggered.
        /// </summary>
        private int progress;
        /// <summary>
        /// Set on each bust so updateTip rewrites the progress stat once.
        /// </summary>
        private bool updateProgress;
        private TipStatLarge progressDisplay;
        private const int goal = 10;
        /// <summary>
        /// Last grid cell checked for the blockade; the check runs only when the player's cell
        /// differs from it.
        /// </summary>
        private Point lastCheck = Point.Zero;
        #endregion
        #region Methods
        public DestroyBlockadeQuest()
        {
            this.name = "bust_blockade";
            // Subscribed from construction, so busts before the introduction also count toward
            // progress.
            EVENTS.blockadeBust += assetDeath;
        }

        public override void clearEventSubscriptions()
        {
            EVENTS.blockadeBust -= assetDeath;
        }

        public DestroyBlockadeQuest(BinaryReader r)
        {
            this.name = "bust_blockade";
            EVENTS.blockadeBust += assetDeath;
            triggered = r.ReadBoolean();
            progress = r.ReadInt32();
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(triggered);
            w.Write(progress);
        }

        private void assetDeath()
        {
            progress++;
            updateProgress = true;
        }

        /// <summary>
        /// The first call builds the tip with the reward and a progress stat such as "3/10", then
        /// returns true. Later calls rewrite that stat only when updateProgress is set, and return
        /// false.
        /// </summary>
        private bool updateTip()
        {
            if (tip == null)
            {
                tip = new ToolTip();
                tip.tip = "Break the blockade";
                tip.setDescription("Destroy stations and turrets in the SSC blockade around the red sector of space.");
                tip.addStat("Reward", "$100000", false);
                progressDisplay = tip.addStat("Progress", this.progress.ToString() + "/" + goal.ToString(), true) as TipStatLarge;
                return true;
            }
            if (updateProgress && progressDisplay != null)
            {
                this.updateProgress = false;
                this.progressDisplay.updateStat(this.progress.ToString() + "/" + goal.ToString());
            }
            return false;
        }

        public override bool test(float elapsed)
        {
            if (triggered)
            {
                // Checked before updateTip, so once progress reaches 10 the quest completes even
                // if the tip was never built. Progress above goal also completes it.
                if (progress >= goal)
                {
                    CHARACTER_DATA.credits += 100000;
                    CHARACTER_DATA.exp += 1000;
                    EVENTS.blockadeBust -= assetDeath;
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
                return updateTip();
            }
            else
            {
                if (dialogue == null)
                {
                    // Before the introduction, the cell lookup runs once per cell change. Once a
                    // dialogue exists, no new introduction is opened.
                    if (PLAYER.currentSession.grid != lastCheck)
                    {
                        this.lastCheck = PLAYER.currentSession.grid;
                        if (PLAYER.currentSession.valuesOfInterest != null && PLAYER.currentSession.valuesOfInterest.Contains("ssc_blockade"))
                        {
                            introduceObjective1();
                        }
                    }
                }
                else if (dialogue.removeMe)
                {
                    // Closing the introduction enables the completion branch above and resumes the
                    // session paused by introduceObjective1.
                    triggered = true;
                    PLAYER.currentSession.unpause();
                }
            }

            return false;
        }

        /// <summary>
        /// Builds One's long explanation of the blockade and pauses the session; test resumes it
        /// once the dialogue closes.
        /// </summary>
        private void introduceObjective1()
        {
            PLAYER.currentSession.pause();

            DialogueTree d0 = new DialogueTree();
            DialogueTree d1 = new DialogueTree();
            DialogueTree d2 = new DialogueTree();
            DialogueTree d3 = new DialogueTree();
            DialogueTree d4 = new DialogueTree();
            DialogueTree d5 = new DialogueTree();
            DialogueTree d6 = new DialogueTree();
            DialogueTree d7 = new DialogueTree();
            DialogueTree d8 = new DialogueTree();
            DialogueTree d9 = new DialogueTree();
            DialogueTree d10 = new DialogueTree();
            DialogueTree d11 = new DialogueTree();
            DialogueTree d12 = new DialogueTree();
            DialogueTree d13 = new DialogueTree();
            DialogueTree d14 = new DialogueTree();
            DialogueTree d15 = new DialogueTree();
            DialogueTree d16 = new DialogueTree();
            DialogueTree d17 = new DialogueTree();
            DialogueTree d18 = new DialogueTree();

            d0.text = "I guess this explains the local piracy situation.";
            d0.addOption("What is this exactly?", d1);
            d0.addOption("You mean all these things out here?", d1);
            d0.addOption("How does a blockade cause piracy?", d2);

            d1.text = "This is a massive blockade around an entire quadrant of the star system that seems to have been put in place by the SSC.";
            d1.addOption("How does a blockade cause piracy?", d2);

            d2.text = "I'm aware that after the system was abandoned, many of the workers and their families were left behind for...economic reasons.";
            d2.addOption("Too expensive to ship them home?", d3);

            d3.text = "SSC was granted a temporary guardianship of the system, likely because that was the least expensive way to protect the money invested in terraforming.";
            d3.addOption("Terraforming must be very profitable.", d4);

            d4.text = "SSC gets to loot and tax the local economy, in exchange they act as a policing force with a simple mandate: protect our expensive planet from premature colonization.";
            d4.addOption("So why a blockade?", d5);

            d5.text = "The issue, it seems, is that SSC was forced to deal with a whole lot of newly unemployed people who had nowhere else to go.";
            d5.addOption("So they just built a wall around them?", d6);

            d6.text = "I'm sure the initial construction of the blockade provided employment for a while. Now that those on the far side of the wall have been branded as pirates and terrorists, the people on this side are content to not think about them.";
            d6.addOption("But how does that create piracy?", d7);

            d7.text = "Well it seems like they have built a wall around the worst part of the solar system. You probably can't grow much food out there, and the wall is designed to keep people in. Imagine what it's like for those who escape.";
            d7.addOption("I suppose they'd be looking for stuff to steal.", d8);
            // d8's line depends on whether the game is in phase 2.
            if (PLAYER.currentGame.phase == 2)
            {
                d8.text = "It's not like they'd be allowed to buy supplies on an SSC station. This also explains why they helped us disable the SSC trade network encryption. We probably helped them get access to food and weapons.";
            }
            else
            {
                d8.text = "It's not like they'd be allowed to buy supplies on an SSC station. They're probably starving on the other side of this blockade.";
            }
            d7.addOption("So I guess it's time to turn around.", d9);
            d7.addOption("So how do we get past this blockade?", d10);

            d9.text = "Where's the fun in that? I say we punch a hole through the blockade!";
            d9.addOption("Wow...uuh, they're pretty entrenched.", d11);
            d9.addOption("That sounds like a lot of work.", d11);

            d10.text = "The same way we solve all of our other problems, we blow them up!";
            d10.addOption("Wow...uuh, they're pretty entrenched.", d11);
            d10.addOption("That sounds like a lot of work.", d11);

            d11.text = "We don't need to destroy all of them, we just need to make a hole. Even without a hole our unique relationship with mortality will allow us to slip past the defenses without too much trouble, so this can be a long term project";
            d11.addOption("Yay we can be brave liberators of the weak and needful!", d12);
            d11.addOption("Wait...so are we doing this because we're the good guys now?", d13);
            d11.addOption("Explain to me again why we care about these people?", d14);

            d12.text = "Yeah, why not. Hey, get me a postcard of an emaciated child when you're in there...I've got a bit of a collection going.";
            d12.addOption("Do you only help people ironically, or out of malice?", d14);

            d13.text = "Oh heavens no. Morality is a tired concept. Neiter side has the high ground and if everyone died there'd be nobody left to shed a tear. We're doing this because it benefits us.";
            d13.addOption("That's a bit dark.", d14);

            d14.text = "These people have been victimised by the evil faceless bureaucracy that currently stands between us and our goals. I suspect they will help us as much as we will help them.";
            d14.addOption("I'm a bit young to be building an army.", d15);

            d15.text = "Don't worry, I'm sure these people won't follow any orders from you. I'm going to put an objective tracker for you. Destroy enough of the blockade defense infastructure and we can present our work to the bunch of rabid angry rabble rousers on the other side at a later date.";
            d15.addOption("What, like now?", d16);

            d16.text = "I don't care. Take your time. I suggest you go exploring beyond the blockade as soon as possible, like you said this will be a lot of work without a better ship and I'm guessing the poor saps behind this wall will pay us for our worthless space crystals.";
            d16.addOption("Yeah...I'll get right on that...", d17);

            // Uses goal so the number spoken matches the tracker's target.
            d17.text = "I'll give you credits if you destroy " + goal + " of these things.";
            d17.addOption("Sold!", d18);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), d0);
            SCREEN_MANAGER.dialogue = dialogue;
        }
        #endregion
    }
    #endregion
}
