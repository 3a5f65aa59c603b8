/*
 * Defines Zoey, a mechanic who joins the crew through a long intro conversation and carries an
 * engineer aura whose tier depends on level. startConvo picks the intro tree until adopted is set,
 * and after that a short chat with randomized lines. Adoption comes from an immediate action on
 * the final intro node, which sets adopted and canJoin and queues an alert. finishConvo only waits
 * for the dialogue window to close. writeData and the BinaryReader constructor keep adopted and
 * exp, in that order, after the leading name.
 */
using System;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Recruitable engineer. Adoption happens through the action on the final intro node.
    /// </summary>
    public class ZoeyAgent : NPCAgent
    {
        /// <summary>
        /// Drives which tree startConvo builds, and writeData saves it directly. Every assignment
        /// in this class sets canJoin to match it.
        /// </summary>
        bool adopted = false;

        public ZoeyAgent() : base()
        {
            name = "Zoey";
            portraitSmall = "Zoey";
            stayDuration = 5 * 60;
            makeTemplate();
        }

        public ZoeyAgent(BinaryReader r) : base()
        {
            name = "Zoey";
            portraitSmall = "Zoey";
            stayDuration = 5 * 60;
            
            // Read order must match writeData after the name: adopted, then exp.
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            // canJoin is not saved on its own. It is rebuilt from adopted so the two stay equal
            // after a load.
            canJoin = adopted;
            // Runs last, after the saved fields are read, so the template is built from the loaded
            // state.
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // The tier is level + 1 capped at 5, so level 0 gives tier 1 and any level from 4 up
            // gives tier 5.
            int tl = Math.Min((int)level + 1, 5);
            crewTemplate.heldUtility = new EngineerAura(5.0f, tl);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Zoey");
            w.Write(adopted);
            w.Write(exp);
        }

        /// <summary>
        /// Has no side effects. Adoption has already happened through the final node's action, so
        /// this only reports when the window is done.
        /// </summary>
        public override bool finishConvo(float elapsed)
        {
            return (SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe); // Just keep swimming until the convo window is closed.
        }

        public override void startConvo()
        {
            if (adopted)
            {
                convoLoop();
                return;
            }
            getIntroConvo();
        }

        /// <summary>
        /// Every path through this tree ends at final. The "No thanks" option still goes to accept,
        /// money and accept3 both lead on to amenities, and from amenities the chain is linear, so
        /// finishing the intro always runs the adoption action.
        /// </summary>
        private void getIntroConvo()
        {
            DialogueTree hello = new DialogueTree();
            DialogueTree accept = new DialogueTree();
            DialogueTree accept2 = new DialogueTree();
            DialogueTree accept3 = new DialogueTree();
            DialogueTree money = new DialogueTree();
            DialogueTree amenities = new DialogueTree();
            DialogueTree why_do = new DialogueTree();
            DialogueTree why_do2 = new DialogueTree();
            DialogueTree why_do3 = new DialogueTree();
            DialogueTree why_do4 = new DialogueTree();
            DialogueTree use_suite = new DialogueTree();
            DialogueTree even = new DialogueTree();
            DialogueTree even2 = new DialogueTree();
            DialogueTree uniform = new DialogueTree();
            DialogueTree uniform2 = new DialogueTree();
            DialogueTree final = new DialogueTree();
            DialogueTree nevermind = new DialogueTree();

            // Sets adopted and canJoin at once when the final node is shown.
            ResponseImmediateAction accepting = new ResponseImmediateAction(() => { adopted = true;
                                                                                    canJoin = true;
                                                                                    SCREEN_MANAGER.alerts.Enqueue("Crew unlocked: Zoey"); });

            hello.text = "Howdy! I'm looking for work if you could make use of a mechanic.";
            hello.addOption("I could always make use of a mechanic.", accept);
            hello.addOption("A mechanic huh, What's your specialty?", money);
            hello.addOption("No thanks, I don't want any more free labor or additional crew with interesting personalities.", accept);
            money.text = "I specialize in reactor engineering and maintenance. Nobody can manage excess heat production like" +
                " I can. If you can pay, I'm sure to be useful.";
            money.addOption("How much do you charge for your services?", amenities);
            money.addOption("Pay?", accept2);
            accept.text = "Oh, I don't work for free.";
            accept.addOption("Really?", accept2);
            accept2.text = "People don't generally work for free...";
            // This option only appears once Marv is in the agent tracker's unlocks.
            accept2.addOption("Marv does.", accept3, new DialogueConditions(() => { return PLAYER.currentGame.agentTracker.containsUnlock("Marv"); }));
            accept2.addOption("Oh...well how much do people generally pay?", amenities);
            accept3.text = "Who's Marv?";
            accept3.addOption("Uhh, nevermind. How much do you charge for your services?", amenities);
            amenities.text = "I suppose that would have to depend on the amenities. What do you offer for members of your crew other than payment?";
            amenities.addOption("Oh, we have all sorts of things.", why_do);
            why_do.text = "Like what?";
            why_do.addOption("Well we have a robot bartender.", why_do2);
            why_do2.text = "Hmmm.";
            why_do2.addOption("And, I guess we have this neat robot voice in our heads which tells us what to do.", why_do3);
            why_do3.text = "Oh no... My daddy told me to be cautious of folks like that.";
            why_do3.addOption("Oh, and we have this device which makes you immortal and replaces all of your things when you die.", why_do4);
            why_do4.text = "You have a WHAT?";
            why_do4.addOption("Also it just occurred to me, we don't actually do any work. We mostly just explore and goof off all the time.", use_suite);
            use_suite.text = "Now I'm convinced you are trying to pull a fast one on me somehow. How can any of that be true?";
            use_suite.addOption("Well you are welcome to fly around with us for a bit and find out.", even);
            even.text = "Uhhh...Hmmm....";
            even.addOption("It's your choice. We've got an empty suite for you on our space station.", even2);
            even2.text = "Wait, you are offering private accomodations?";
            even2.addOption("Of course. It has a queen size bed.", uniform);
            uniform.text = "Do I have to pay for a uniform or bring my own tools?";
            uniform.addOption("I actually don't even know where uniforms come from.", uniform2);
            uniform2.text = "...";
            uniform2.addOption("Did I say something wrong?", final);
            uniform2.addOption("...", final);
            final.text = "I accept your offer. It would be a pleasure to serve on your crew.";
            final.addOption("Neat! I'll introduce you to my spooky robot voice immediately.", nevermind);
            // The action belongs to final, so closing the window before that node leaves adopted
            // false, and startConvo shows the intro again next time.
            final.action = accepting;

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, hello);
        }

        void convoLoop()
        {
            DialogueTree hello = new DialogueTree();
            DialogueTree accept = new DialogueTree();
            DialogueTree nevermind = new DialogueTree();
            // The greeting and the reply are rolled separately, so any of the four greetings can
            // pair with any of the four replies, 16 combinations in all.
            switch (RANDOM.Next(4))
            {
                case 0:
                    hello.text = "Hiya captain!";
                    break;
                case 1:
                    hello.text = "How's it going?";
                    break;
                case 2:
                    hello.text = "Can I help somehow?";
                    break;
                case 3:
                    hello.text = "What needs fixing?";
                    break;
            }
            hello.addOption("How's life?", accept);
            hello.addOption("Nevermind.", nevermind);
            switch (RANDOM.Next(4))
            {
                case 0:
                    accept.text = "Everything's wonderful!";
                    break;
                case 1:
                    accept.text = "I've got my own private bathroom!";
                    break;
                case 2:
                    accept.text = "Living large cap'n!";
                    break;
                case 3:
                    accept.text = "I like puppies!";
                    break;
            }
            // A 10% chance to replace the random reply, and only when Bard is unlocked.
            if (PLAYER.currentGame.agentTracker.containsUnlock("Bard") && RANDOM.chance(0.10))
            {
                // Set after the switch so it overrides whichever reply was rolled. If it came
                // before the switch, the switch would overwrite it.
                accept.text = "Bard showed me a picture of puppies on the internet today. Did you know there are pictures of puppies on the internet?";
            }
            accept.addOption("That's great. Have a nice day.", nevermind);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, hello);
        }
    }
}
