/*
 * An NPC that offers assassination jobs through a branching dialogue and remembers which targets
 * it has already handed out. startConvo builds the dialogue tree and pauses the session, and
 * finishConvo is then polled until the dialogue window closes. Once the window flags its removal,
 * finishConvo unpauses, and if the accept option was chosen it draws a fresh target name, records
 * it, adds an AssasinationQuest and switches to the ship navigation screen. The offersQuest flag
 * and the target list are saved by writeData and restored by the BinaryReader constructor in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace CoOpSpRpG
{
    public class ShadyDealer : NPCAgent
    {
        private static string[] noQuest = { "I think you should look elsewhere.", // The universal no quest text.
            "Well good luck with that.",
            "Aren't we all?",
            "Go away.",
            "I got nothing for you.",
            "Well you can keep looking somewhere else.",
            "And you haven't found any. Move along.",
            "Not my problem."};

        /// <summary>
        /// hitsOffered picks the dialogue branch in startDialogue: zero gives the long first-time
        /// exchange, anything higher the short one. Neither counter is written by writeData, so a
        /// loaded dealer starts both at zero, and hitsPerformed is not changed anywhere in this
        /// class.
        /// </summary>
        public int hitsPerformed = 0;
        public int hitsOffered = 0;
        /// <summary>
        /// Target names this dealer has already assigned; finishConvo checks it to avoid repeats,
        /// and it makes up most of the saved data.
        /// </summary>
        public List<string> targetNames;

        /// <summary>
        /// When false, the job offer shows a random noQuest line with no path to acceptance, and
        /// hasQuest reports false.
        /// </summary>
        public bool offersQuest = true;

        public ShadyDealer()
            : base()
        {
            stayDuration = 1200;
            name = "Shady Dealer";
            targetNames = new List<string>();
            portraitSmall = "Gene";
            portraitLarge = "GeneL";
        }

        /// <summary>
        /// Layout is name, offersQuest, target count as Int32, each name, then a trailing bool; the
        /// reader constructor consumes everything after the name in that order, so any field added
        /// here must be read there at the same position.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write(name);
            w.Write(offersQuest);
            w.Write(targetNames.Count);
            foreach (string s in targetNames)
            {
                w.Write(s);
            }
            w.Write(false); // This code here is in case we want to make hits that recur after a time by just flipping this bool.
        }

        /// <summary>
        /// Expects r to be positioned just past the name string that writeData puts first, since
        /// reading starts at offersQuest; the name is set to the fixed value rather than read.
        /// </summary>
        public ShadyDealer(BinaryReader r)
            :base()
        {
            stayDuration = 1200;
            portraitSmall = "Gene";
            portraitLarge = "GeneL";
            name = "Shady Dealer";
            offersQuest = r.ReadBoolean();
            int count = r.ReadInt32();
            targetNames = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                targetNames.Add(r.ReadString());
            }
            r.ReadBoolean(); // Redundant here. Don't want it messing up TargetClearEvent.
        }

        public override bool hasQuest()
        {
            return offersQuest;
        }

        public override void startConvo()
        {
            startDialogue();
        }

        public override bool finishConvo(float elapsed)
        {
            // Acts only once the dialogue window has flagged itself for removal; while it is still
            // open, this call just returns false.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe)
            {
                // Undoes the pause from startDialogue, whichever option closed the window.
                PLAYER.currentSession.unpause();
                if (SCREEN_MANAGER.dialogue.opcode == CE.dialogueOptions.ACCEPT_MISSION)
                {
                    // Assasinate.
                    String newTarg = AGENTBAG.defaultBadguyNames[RANDOM.Next(AGENTBAG.defaultBadguyNames.Length)];
                    // Redraws until the name is one this dealer has not already assigned, so each
                    // target name is used once while unused names remain.
                    while (targetNames.Contains(newTarg) && AGENTBAG.defaultBadguyNames.Any(n => !targetNames.Contains(n)))
                    {
                        // Example: with names A, B and C and targetNames holding A and B, draws of
                        // A or B repeat until C comes up; once all three are used, the condition
                        // fails at once and a repeated name is accepted.
                        newTarg = AGENTBAG.defaultBadguyNames[RANDOM.Next(AGENTBAG.defaultBadguyNames.Length)];
                    }
                    // The counter rises and the name is recorded before the quest is added, so
                    // both stay updated even if the Add throws and is swallowed below.
                    hitsOffered++;
                    targetNames.Add(newTarg);
                    AssasinationQuest q = new AssasinationQuest(newTarg);
                    try
                    {
                        PLAYER.currentGame.activeQuests.Add(q);
                    }
                    catch (Exception ) { }

                    // Reached whether or not the quest was added.
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
            }
            return (SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe); // Just keep swimming until the convo window is closed.
        }

        /// <summary>
        /// Pairs with finishConvo, which lifts the pause taken here; the tree is rebuilt on every
        /// call from offersQuest and hitsOffered. Every accepting path ends at jobaccept, whose
        /// ACCEPT_MISSION opcode is what finishConvo checks, and every decline leads to nevermind,
        /// which has no text or options.
        /// </summary>
        void startDialogue()
        {
            PLAYER.currentSession.pause();
            DialogueTree start = new DialogueTree();
            DialogueTree joboffer = new DialogueTree();

            DialogueTree jobdefer = new DialogueTree();
            DialogueTree jobdefer2 = new DialogueTree();
            DialogueTree jobdefer3 = new DialogueTree();

            DialogueTree jobaccept = new DialogueTree();
            jobaccept.opcode = CE.dialogueOptions.ACCEPT_MISSION;
            DialogueTree nevermind = new DialogueTree();

            start.text = "What do you want?";
            start.addOption("I'm looking for some work.", joboffer);
            start.addOption("Nevermind.", nevermind);
            if (offersQuest)
            {
                joboffer.text = "I got something that needs doing if you're up for it.";
                if (hitsOffered == 0)
                {
                    joboffer.addOption("That's the sort of thing I do.", jobdefer);
                    joboffer.addOption("Nevermind.", nevermind);

                    jobdefer.text = "I need you to kill a guy. Is that the sort of thing you do?";
                    jobdefer.addOption("Oh, all the time actually.", jobdefer2);
                    jobdefer.addOption("Nevermind.", nevermind);

                    jobdefer2.text = "Yeah whatever smartass. I'm wiring you the instructions.";
                    jobdefer2.addOption("Accept.", jobaccept);
                    // Leads to jobdefer3, which still offers acceptance, so this option only adds
                    // an extra exchange.
                    jobdefer2.addOption("Uhh, did you say Zero?", jobdefer3);
                    jobdefer2.addOption("Reject.", nevermind);

                    jobdefer3.text = "Huh? Are you talking to me? Sorry, my hearing implant must be acting up. I've got to go now.";
                    jobdefer3.addOption("Oh right, I guess I Accept.", jobaccept);
                    jobdefer3.addOption("Reject.", nevermind);
                }
                else
                {
                    joboffer.addOption("Just wire me the target's info.", jobaccept);
                    joboffer.addOption("Nevermind.", nevermind);
                }
            }
            else
            {
                // Declines with one of the eight noQuest lines, picked by RANDOM.Next with the
                // array length.
                joboffer.text = noQuest[RANDOM.Next(noQuest.Length)];
                joboffer.addOption("...", nevermind);
            }

            // finishConvo later polls this object through SCREEN_MANAGER.dialogue.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, start);
        }
    }
}
