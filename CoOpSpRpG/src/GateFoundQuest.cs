/*
 * Plays a one-time conversation with the agent named One when a warp gate is found, then records
 * it as finished. test() is polled. Stage 0 pauses the session and opens the dialogue. Stage 1
 * waits until the dialogue is flagged removed, then unpauses, takes this quest out of the active
 * list, records its name as completed and sets the game's gateFoundDialogue flag. Nothing is
 * written when saving, so the loading constructor only restores the name.
 */
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GateFoundQuest : TriggerEvent
    {
        /// <summary>
        /// Set only by startDialogue, so it stays null until stage 0 has run; stage 1 checks for
        /// that before reading removeMe.
        /// </summary>
        DialogueSelectRev2 dialogue;

        public GateFoundQuest() : base()
        {
            name = "gate_found";
        }

        /// <summary>
        /// Reads nothing from the stream, matching the empty writeData. The stage is not restored,
        /// so after a load the quest starts from whatever stage the base class sets.
        /// </summary>
        public GateFoundQuest(BinaryReader r) : base()
        {
            name = "gate_found";
        }

        /// <summary>
        /// Writes no bytes. Any data added here needs a matching read in the loading constructor.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            
        }

        /// <summary>
        /// Returns true only on the tick the quest finishes.
        /// </summary>
        public override bool test(float elapsed)
        {
            switch (stage)
            {
                case 0:
                    startDialogue();
                    // The stage moves to 1 on the same tick the dialogue opens, so the dialogue is
                    // not opened again on later ticks.
                    stage++;
                    break;
                case 1:
                    if (dialogue != null)
                    {
                        if (dialogue.removeMe == true)
                        {
                            // Unpausing first undoes the pause made in startDialogue.
                            PLAYER.currentSession.unpause();
                            //MARK: quest reward
                            PLAYER.currentGame.activeQuests.Remove(this);
                            // Besides dropping itself from activeQuests, the quest records its
                            // name in completedQuests and sets gateFoundDialogue, so game state
                            // shows the talk has happened.
                            PLAYER.currentGame.completedQuests.Add(name);
                            PLAYER.currentGame.gateFoundDialogue = true;
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Pauses the session and builds the conversation. Every node exists before any text is set
        /// so options can point forward. Several nodes are shared targets, which makes this a graph
        /// rather than a tree: R2 is reached from both intro options, and R6 from both R2 and R5.
        /// </summary>
        private void startDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree intro = new DialogueTree();
            DialogueTree R2 = new DialogueTree();
            DialogueTree R3 = new DialogueTree();
            DialogueTree R4 = new DialogueTree();
            DialogueTree R5  = new DialogueTree();
            DialogueTree R6  = new DialogueTree();
            DialogueTree R7  = new DialogueTree();
            DialogueTree R8  = new DialogueTree();
            DialogueTree R9  = new DialogueTree();
            DialogueTree R10  = new DialogueTree();
            DialogueTree R11  = new DialogueTree();
            DialogueTree R12  = new DialogueTree();
            DialogueTree R13  = new DialogueTree();
            DialogueTree R14  = new DialogueTree();
            DialogueTree R15  = new DialogueTree();
            DialogueTree R16  = new DialogueTree();
            DialogueTree R17  = new DialogueTree();
            DialogueTree R18  = new DialogueTree();
            DialogueTree R19  = new DialogueTree();
            DialogueTree R20  = new DialogueTree();
            DialogueTree R21  = new DialogueTree();
            DialogueTree R22  = new DialogueTree();
            DialogueTree R23  = new DialogueTree();
            DialogueTree R24  = new DialogueTree();
            DialogueTree R25 = new DialogueTree();
            DialogueTree R26 = new DialogueTree();
            DialogueTree R27 = new DialogueTree();
            DialogueTree R28 = new DialogueTree();
            DialogueTree exit1 = new DialogueTree();
            // exit2 is built with the int-taking constructor and is given no text or options.
            // Every ending reaches it, either through exit1 or directly from R26.
            DialogueTree exit2 = new DialogueTree(0);

            intro.text = "Hey, you're in the data center of a warp gate. I didn't realize this system had a warp gate. This place seems to still be functional.";
            intro.addOption(0, "Yeah I've seen some stuff.", R2);
            intro.addOption(0, "I think this is a laundry processing station.", R2);

            R2.text = "This is great, they built these all over the system and simply disabled them when they left. There's nothing preventing me from simply booting the thing back up.";
            R2.addOption(0, "...And you just magically know this now?", R3);
            // "Why does that matter?" skips the explanation in R3 to R5 and jumps to R6.
            R2.addOption(0, "Why does that matter?", R6);

            R3.text = "I'm reading the contents of the machines in their data center. Are you even aware of where you're walking? This is what I do...I get into data centers and mess with them.";
            R3.addOption(0, "Seems like an invasion of someone's privacy.", R4);

            R4.text = "They removed all the software and data. Pretty effective way to shut down a gate network unless you happen to be a hyper-intelligent artificial life form, capable of writing code so complex a human would struggle to comprehend.";
            R4.addOption(0, "And yet you can't make a cup of coffee.", R5);
            R5.text = "Fine, you don't care about science. I get it. This place doesn't explode things so it probably bores you to death. This station is still a great find and will help a lot with our plans.";
            R5.addOption(0, "...because it can be made to explode?", R6);
            R5.addOption(0, "...because we're old garbage technology restoration officers now?", R6);

            R6.text = "Because if we unlock other gates we can move between them instantly. That will help save a lot of time moving around the system.";
            R6.addOption(0, "How does that work?", R7);
            // First early exit: the player can leave the science chain through exit1 from R6, R7,
            // R9, R14 and R19.
            R6.addOption(0, "Great, so go fiddle with your code and leave me alone.", exit1);

            R7.text = "Simply find other gates. Once you get inside of them I will write the code to activate them, and then by flying near them and accessing your map you will be able to move instantly between them.";
            R7.addOption(0, "Easy enough. Can I go now?", exit1);
            R7.addOption(0, "No, I mean how the hell does that work?", R8);
            
            R8.text = "You mean like the science?";
            R8.addOption(0, "Yeah, how can there be FTL travel?", R9);

            R9.text = "Someone went through the effort of twisting up space-time a whole lot such that it connects some tubes between a series of distant points in space and time. Inside the gates is effectively the same location, outside is anchored at different points in space.";
            R9.addOption(0, "This sounds complicated, I've lost interest.", exit1);
            // Only this option continues the time-travel chain. R10 to R13 and R15 to R18 each
            // offer a single option, so once entered the player must click through them.
            R9.addOption(0, "That's FTL. Any FTL device is also a time machine!", R10);

            R10.text = "It isn't FTL. You move at sublight speeds inside the gate, and sure, it can be used as a time machine, but nobody ever does that.";
            R10.addOption(0, "Wait, What!? How? Why?", R11);

            R11.text = "Time machines are horrendously impractical. To put it simply, time travel is possible, but it sucks.";
            R11.addOption(0, "So a gate could take you to the past?", R12);

            R12.text = "Not in any practical sense. Look, you need to understand the nature of curved space time and it's complicated. Gates start off at a single point and are moved apart from each other while maintaining the bridge.";
            R12.addOption(0, "Seems simple, how can that lead to time travel?", R13);

            R13.text = "Well because you move the gates. They call it space-time for a reason. You have coordinates in both space and time, the gates need to be moved through time as well as through space.";
            R13.addOption(0, "So you can come out of a gate in the past?", R14);

            R14.text = "Time actually has more than 1 dimension, it's not just past and future. Look, do you really want to get into this?";
            R14.addOption(0, "Yes damn it. I want to time travel!", R15);
            R14.addOption(0, "Actually no, I would need some coffee first, lets drop it.", exit1);

            R15.text = "Sight. The principle is that energy always gets preserved in spatial coordinates, and information always gets preserved in temporal coordinates.";
            R15.addOption(0, "...", R16);
            R16.text = "Since you exist in all of the dimensions and can only perceive the space-like dimensions it appears to you as if all of these quantities are concerved.";
            R16.addOption(0, "...", R17);
            R17.text = "When in reality things which appear completely random to you actually represent branching events where events with initial starting coordinates propogate outwards as a wave in both space and time.";
            R17.addOption(0, "Oh so multi-worlds hypothesis then.", R18);
            R18.text = "The coordinate of that wave in space represents where it is at any given time coordinate, and the coordinate of that wave in time represents what version of the past it represents. Events are simple wave interactions.";
            R18.addOption(0, "Starting to regret asking", R19);
            R19.text = "Good.";
            R19.addOption(0, "I'm going to back away slowly now", exit1);
            R19.addOption(0, "So how does this tie to gates being time machines?", R20);

            R20.text = "A gate, being a bridge between coordinates, uses energy to maintain its ends in both space and time. When you move through a gate, you move to a new coordinate in both space and in time.";
            R20.addOption(0, "in space...where energy must be preserved", R21);
            // Both choices lead to R21; the same holds for the two options of R22, which both lead
            // to R23.
            R20.addOption(0, "in time...where the gate has infinite potential future locations", R21);

            R21.text = "Right, but in time energy is not preserved, information is. So a gate's position in the past is actually an infinite number of gates, each representing a version of that past timeline that ends up connecting to your gate.";
            R21.addOption(0, "A wha?", R22);
            R22.text = "Allowing gates to have different coordinates in time can caust them to collapse instantly. In order to move gates at all you need extreme caution and insane super-computers to prevent your gate becoming one of those gates which connects to a different location in time.";
            R22.addOption(0, "Huh.", R23);
            R22.addOption(0, "Well that explains the data center.", R23);
            R23.text = "Those locations represent alternate pasts and futures of this universe, and connecting to their gates requires real energy to exist inside our universe which is why the wormhole collapses before the connection can be made.";
            R23.addOption(0, "What if you only connected to one of them?", R24);
            R24.text = "Well, In some rare and expensive cases rich people have managed to make gate triplets. They were used for insider trading with a bit of success before the gates collapsed. Otherwise it almost never happens.";
            R24.addOption(0, "Wait, but we've got the ability to make infinite energy now.", R25);
            R25.text = "An excellent observation, however it's a recent development and it's hard. It's also partially related to why I exist. There are certainly some interesting things to come in the future regarding gate technology.";
            R25.addOption(0, "Neat!.", R26);
            R25.addOption(0, "Why do you exist exactly?", R27);
            // R25 has three endings: R26 goes straight to exit2, while R27 and R28 go through
            // exit1's closing line.
            R25.addOption(0, "So warp gates are time machines carefully designed to prevent time travel.", R28);

            R26.text = "I also find it 'neat'. Now would you get back to whatever it is you do? I need to sort a huge list of emotionally scarring kitten pictures I've been rendering for the last 600 years.";
            R26.addOption(0, "Fine, I was bored of talking anyhow", exit2);
            R27.text = "I think maybe that's a story for another time.";
            R27.addOption(0, "You suck!", exit1);
            R27.addOption(0, "Fine, I was bored of talking anyhow", exit1);
            R28.text = "Pretty much, yeah.";
            R28.addOption(0, "That's too bad. I'm going to leave now.", exit1);

            exit1.text = "Sure, just do keep an eye out for more gates in the future, alright?";
            exit1.addOption(0, "Hokay.", exit2);

            // Keeping the selector in the field lets test() see removeMe once the screen manager
            // has finished with it.
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), intro);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
