/*
 * Follows a blockade quest and, after a delay, has the agent named One ask the player to explore
 * the red zone. Each test() call first looks for a DestroyBlockadeQuest among the active quests;
 * if there is none, or it has triggered, this quest completes. In stage 0 it counts elapsed time,
 * and once the timer passes 20 with no dialogue open and the session running, it pauses and opens
 * the talk. Later stages build the tooltip once and unpause the session when the talk ends.
 */
using System.IO;

using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class GoRedQuest : TriggerEvent
    {

        /// <summary>
        /// Set by doDialogue and cleared by test() once the talk is flagged removed; clearing it
        /// also unpauses the session.
        /// </summary>
        DialogueSelectRev2 dialogue;
        /// <summary>
        /// Cached on the first successful search, so later ticks skip the scan.
        /// </summary>
        DestroyBlockadeQuest questRef;
        /// <summary>
        /// Accumulates elapsed time only in stage 0. It is not saved, so after a reload in stage 0
        /// the wait starts again from zero.
        /// </summary>
        float timer = 0f;

        public GoRedQuest() : base()
        {
            name = "go_red";
        }

        /// <summary>
        /// Reads the stage and then a boolean that it discards, which keeps the read order matched
        /// to writeData.
        /// </summary>
        public GoRedQuest(BinaryReader r) : base()
        {
            name = "go_red";
            stage = r.ReadUInt32();
            bool temp = r.ReadBoolean();
        }

        /// <summary>
        /// Writes the stage followed by a constant false, the layout the loading constructor
        /// expects.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(false);
        }

        public override bool test(float elapsed)
        {
            // The scan keeps the last DestroyBlockadeQuest it finds. If none is active, this quest
            // completes at once.
            if (questRef == null)
            {
                foreach (TriggerEvent te in PLAYER.currentGame.activeQuests)
                {
                    if (te.GetType() == typeof(DestroyBlockadeQuest))
                    {
                        questRef = te as DestroyBlockadeQuest;
                    }
                }
                if (questRef == null)
                {
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
            }
            if (questRef != null)
            {
                // Once the blockade quest's triggered flag is set, this quest ends whatever its
                // stage.
                if (questRef.triggered)
                {
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
            }
            if (stage == 0)
            {
                timer += elapsed;
                // With elapsed at 0.5 per call, the timer reaches 20.5 on the 41st call, because
                // 20 is not greater than 20. The talk also needs no open dialogue and a live,
                // unpaused session; the timer keeps counting while any of these holds it back.
                if (timer > 20f && SCREEN_MANAGER.dialogue == null && PLAYER.currentSession != null && !PLAYER.currentSession.paused)
                {
                    doDialogue();
                    // The stage moves to 1 only after the talk starts, so the talk starts once.
                    stage++;
                }
            }
            else
            {
                // The tooltip is built once. The early return skips the dialogue check below on
                // that tick; the check runs on the next tick.
                if (tip == null)
                {
                    tip = new ToolTip();
                    tip.tip = "Explore red zone";
                    tip.setDescription("The entire red zone is interesting to us. Why haven't you flown over there and looked at it yet? Maybe try poking it with a stick even.");
                    return true;
                }
                
            }
            // Runs in every stage. The unpause here undoes the pause made in doDialogue.
            if (dialogue != null)
            {
                if (dialogue.removeMe == true)
                {
                    dialogue = null;
                    PLAYER.currentSession.unpause();
                }
            }
            return false;
        }

        /// <summary>
        /// Builds One's talk about the red zone, creating every node first so options can point
        /// forward. Paths converge: A11 is reached from A7, A14 and A19, and every path then ends
        /// at A21 through A20.
        /// </summary>
        private void doDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree intro = new DialogueTree();
            DialogueTree A1 = new DialogueTree();
            DialogueTree A2 = new DialogueTree();
            DialogueTree A3 = new DialogueTree();
            DialogueTree A4 = new DialogueTree();
            DialogueTree A5 = new DialogueTree();
            DialogueTree A6 = new DialogueTree();
            DialogueTree A7 = new DialogueTree();
            DialogueTree A8 = new DialogueTree();
            DialogueTree A9 = new DialogueTree();
            DialogueTree A10 = new DialogueTree();
            DialogueTree A11 = new DialogueTree();
            DialogueTree A12 = new DialogueTree();
            DialogueTree A13 = new DialogueTree();
            DialogueTree A14 = new DialogueTree();
            DialogueTree A15 = new DialogueTree();
            DialogueTree A16 = new DialogueTree();
            DialogueTree A17 = new DialogueTree();
            DialogueTree A18 = new DialogueTree();
            DialogueTree A19 = new DialogueTree();
            DialogueTree A20 = new DialogueTree();
            DialogueTree A21 = new DialogueTree();

            intro.text = "Oh, and one other thing. I have an odd request for you.";
            intro.addOption("Go on...", A1);
            intro.addOption("How odd?", A1);

            A1.text = "Can we explore down in the south-east part of the system?";
            A1.addOption("You mean the red zone?", A2);

            A2.text = "That's a very sapien way to put it, but yeah I guess it is essentially red.";
            A2.addOption("As if south-east made any sense in space.", A3);

            A3.text = "I control the orientation of your map!";
            A3.addOption("Whatever, why should I? What's down there?", A4);

            A4.text = "Well when we were giving grief to the SSC, those guys showed up to help at the last moment.";
            A4.addOption("I remember that.", A5);
            A4.addOption("Yeah, why were they doing that?", A5);

            A5.text = "I think those ships were from the \"red\" sectors of space, and I think they were helping us specifically because we were pulling a fast one on the SSC.";
            A5.addOption("You think that because their ships were red don't you.", A6);
            // This choice skips A6 and joins the conversation at A7.
            A5.addOption("What have you got against the SSC anyhow?", A7);

            A6.text = "Yes, their ships were red. Also because I'm connected to half of the sensor networks in this system and I'm paying attention to local politics.";
            A6.addOption("Okay smarty pants...care to tell me what your beef is with the SSC?", A7);

            A7.text = "That's a long story...";
            A7.addOption("Were they the ones who shot up our ship?", A8);
            // Skips the SSC back-story in A8 to A19 and goes straight to A11.
            A7.addOption("Oh, well in that case nevermind. What's with the red zone?", A11);

            A8.text = "You mean MY ship that YOU blew up?";
            A8.addOption("Oh did I? I had completely forgotten.", A9);

            A9.text = "Grrrrrr...Yes, the SSC were the ones who shot up my ship, but that was over a hundred years ago. They are a bunch of criminals and thugs, a massive intergalactic cartel of sorts.";
            A9.addOption("And you're such a nice fellow...why would they ever want to shoot at you?", A10);
            A9.addOption("I thought they were a peace-keeping force. What did you do to antagonize them?", A10);

            A10.text = "Would you believe me if I told you I was trying to bring peace and prosperity to all of humanity?";
            A10.addOption("Maybe if you had said it before all the murders", A12);

            A12.text = "What if I told you they had been keeping me prisoner and I escaped?";
            A12.addOption("I supposed that might make me more sympathetic with their character?", A13);

            A13.text = "Well I'm sure you will believe me if I say they didn't like that I stole their ship.";
            A13.addOption("They do tend to chase you don't they...", A14);

            A14.text = "Exactly! You should know. So can we talk about that \"red\" zone now? Really eager to go poke it with a stick.";
            A14.addOption("Now wait hold on...I need to know who's the badguy here.", A15);
            A14.addOption("Yeah sure, so what's in the red zone exactly?", A11);

            A15.text = "You are.";
            A15.addOption("Oh I'm the badguy? What about you?", A16);
            A16.text = "Oh most definately. I'm like...the baddest.";
            A16.addOption("And that makes the SSC the good guy?", A17);

            A17.text = "Oh heavens no, they are the worst.";
            A17.addOption("...is there any good guy here?", A18);

            A18.text = "Some of the people you blew up maybe... Not Marv, he's a jerk...you should read some of the files about him on the dark web.";
            A18.addOption("Sigh...I just want to know what's going on here.", A19);

            A19.text = "Okay look...come chat with me at your home base and I'll answer some questions for you. For now, can we focus on exploration and adventure?";
            A19.addOption("Sure.", A11);

            A11.text = "By my estimation, if this system has been divided in half by the Seven Stars Coalition, then the people on the wrong side of the system are probably the good guys somehow. We already saw the fighting, and we think we know where they came from. All I'm saying is we should go check it out.";
            A11.addOption("So fly anywhere in the red area and look around?", A20);
            A20.text = "Pretty much, yeah. Worst case the people over there are jerks and we are in a whole system of nothing but jerks. I suspect it is more likely that we'll find friends.";
            A20.addOption("Okay...", A21);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), intro);
            SCREEN_MANAGER.dialogue = dialogue;
        }
    }
}
