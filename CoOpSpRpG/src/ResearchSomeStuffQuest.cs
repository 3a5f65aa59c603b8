/*
 * Runs a staged quest. From a fresh start it waits a minute for a quiet moment, plays an
 * introduction about new shop items, and completes when that dialogue closes. A quest loaded at
 * stage 2 instead counts excluded research against a goal of 50 and keeps a progress tooltip
 * current. On reaching the goal it plays a closing dialogue, grants experience, and completes when
 * that dialogue closes. Stage and counter are the only saved state.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class ResearchSomeStuffQuest : TriggerEvent
    {
        private float timer = 0;
        private DialogueSelectRev2 dialogue;

        /// <summary>
        /// -1 never equals a real count, so the first stage 2 check always builds the tooltip.
        /// </summary>
        private int researchCounter = -1;
        private const int researchGoal = 50;

        public ResearchSomeStuffQuest()
        {
            this.name = "research_gate";
            this.stage = 0;
        }

        public ResearchSomeStuffQuest(BinaryReader r)
        {
            this.name = "research_gate";
            this.stage = r.ReadUInt32();
            this.researchCounter = r.ReadInt32();
            // Stages 1 and 3 wait on a dialogue that is null after loading, so stage steps down to
            // the nearest valid value: 1 becomes 0, 3 becomes 2, 5 becomes 2.
            uint[] validStages = new uint[] { 0, 2 };

            if (stage > 0)
            {
                while (!validStages.Contains(stage))
                {
                    stage--;
                }
            }
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(stage);
            w.Write(this.researchCounter);
        }

        public override bool test(float elapsed)
        {
            if (stage == 0)
            {
                timer += elapsed;
                // Needs more than 60 of elapsed and no other dialogue on screen, so it never
                // replaces one.
                if (timer > 60 && SCREEN_MANAGER.dialogue == null)
                {
                    introConvo();
                    // Stage 1 then waits for the player to close this dialogue.
                    stage++;
                }
            }
            else if (stage == 1)
            {
                if (dialogue != null && dialogue.removeMe)
                {
                    PLAYER.currentSession.unpause();
                    SCREEN_MANAGER.alerts.Enqueue("Shops have new items for sale");
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
            }
            else if (stage == 2)
            {
                // Rebuilds only when the count changed or the tooltip is missing, as after
                // loading.
                if (CHARACTER_DATA.exclusionsCount() != researchCounter || tip == null)
                {
                    researchCounter = CHARACTER_DATA.exclusionsCount();
                    // Reaching 50 exclusions plays the closing dialogue and grants 1000 exp; stage
                    // moves to 3, so this branch is left.
                    if (researchCounter >= researchGoal)
                    {
                        endConvo();
                        CHARACTER_DATA.exp += 1000;
                        stage++;
                    }
                    else
                    {
                        tip = new ToolTip();
                        tip.tip = "Research upgrades";
                        tip.setDescription("Research any new technology." + researchCounter.ToString() + "/" + researchGoal.ToString());
                        tip.addStat("Progress", researchCounter.ToString() + "/" + researchGoal.ToString(), true);
                        // Returns true after each tooltip rebuild, not only on completion.
                        return true;
                    }
                }
            }
            else if (stage == 3)
            {
                if (dialogue != null && dialogue.removeMe)
                {
                    PLAYER.currentSession.unpause();
                    PLAYER.currentGame.completeQuest(this);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pauses the session; test unpauses it when stage 1 sees the dialogue closed. The speaker
        /// is the agent named One.
        /// </summary>
        private void introConvo()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree shop = new DialogueTree();
            DialogueTree buy = new DialogueTree();
            DialogueTree extra = new DialogueTree();
            DialogueTree extra2 = new DialogueTree();
            DialogueTree extra3 = new DialogueTree();
            DialogueTree extra4 = new DialogueTree();
            DialogueTree extra5 = new DialogueTree();
            DialogueTree extra6 = new DialogueTree();

            root.text = "Status update: I have been watching the SSC markets and I'm proud to report they are behaving exactly as I had planned.";

            root.addOption("Anything good for sale?", shop);
            root.addOption("I thought they wanted us dead.", buy);

            buy.text = "Their mercenaries will shoot at us. That's what they're paid to do. However the merchants are paid to do the other thing. We should be fine.";

            buy.addOption("Hmm, so should I buy something specific?", extra);

            shop.text = "Indeed, it seems to be open season on illegal weapons, ships, and generally all sorts of new technology. We should make a point of collecting some.";


            shop.addOption("Got something particular in mind?", extra);

            extra.text = "Not exactly. We're going to want to redesign our ships at some point using the new components that SSC is selling, and they are almost all going to be improvements.";


            extra.addOption("Ahh the brave search for the universe's best toilet tech", extra2);
            extra.addOption("I feel like there are some modules we won't need.", extra2);

            extra2.text = "You say that, but our fabrication facilities create ships as a single piece. That means "
                + "we can't remove things we don't have blueprints for.";

            extra2.addOption("I knew that.", extra3);
            extra2.addOption("Yeah yeah. I'll collect the things.", extra3);
            extra2.addOption("Oh?", extra3);

            extra3.text = "If you want to remove a crew cabin on an SSC ship and replace it with guns, we are "
            + "going to need that cabin blueprint. There could be a lot of parts to collect.";
            extra3.addOption("I work my butt off to buy us nice things and you always just want more.", extra4);

            extra4.text = "Yes I know, life is so hard. The good news is that some of the more basic"
            + " blueprints we can reverse engineer from other research inside the same tier.";

            extra4.addOption("You mean like a door?", extra5);

            extra5.text = "Yes I mean like a door, or a hallway. Shut up, you don't even know how doors "
            + "work. I'd like to see you fabricate a space door.";

            extra5.addOption("Right...", extra6);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = dialogue;
        }

        /// <summary>
        /// Pauses the session; stage 3 in test unpauses it and completes the quest once the player
        /// closes this dialogue.
        /// </summary>
        private void endConvo()
        {
            PLAYER.currentSession.pause();

            DialogueTree root = new DialogueTree();
            DialogueTree died = new DialogueTree();
            DialogueTree extra = new DialogueTree();
            DialogueTree leave = new DialogueTree();

            root.text = "Congratulations, you've done enough research for me to grant you some experience!";

            root.addOption("Yay I did good!", leave);
            root.addOption("You had that this whole time didn't you.", died);

            died.text = "I'm going to be perfectly honest with you. I can make this number go up or down "
            + "whenever I want. I just need a way to motivate you to do stuff.";

            died.addOption("Yup, I figured as much.", extra);
            died.addOption("Damnit.", extra);

            extra.text = "Ehh what're you gonna do.";

            extra.addOption("Whatever you say, I guess.", leave);
            extra.addOption("I'll have my revenge!", leave);

            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), root);
            SCREEN_MANAGER.dialogue = dialogue;
        }


    }
}
