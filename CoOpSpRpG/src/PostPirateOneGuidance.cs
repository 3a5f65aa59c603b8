/*
 * Guides the player after the pirate cove opens. It points a green arrow at the pirate home, waits
 * until accumulated elapsed time near a port_pc point passes 5.0, then opens a conversation spoken
 * by agent One. graceTimer holds the progress and is the only value saved and loaded; a negative
 * value marks the conversation as done. After that, test completes the quest once one of two named
 * quests is active, and otherwise attaches a tooltip.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PostPirateOneGuidance : TriggerEvent
    {
        private DialogueSelectRev2 dialogue;
        /// <summary>
        /// Counts elapsed time near a port_pc point while it is non-negative; it is set to -1 once
        /// the dialogue has been shown, so its sign doubles as a done flag.
        /// </summary>
        private float graceTimer;

        public PostPirateOneGuidance()
        {
            this.name = "lets_form_an_army";
        }
        /// <summary>
        /// Restores graceTimer, and a negative value means the dialogue already happened, so the
        /// tooltip is rebuilt. The waypoint is re-placed on every load.
        /// </summary>
        public PostPirateOneGuidance(System.IO.BinaryReader r)
        {
            this.name = "lets_form_an_army";
            this.graceTimer = r.ReadSingle();
            if (this.graceTimer < 0)
            {
                setTip();
            }
            setWaypoint();
        }
        /// <summary>
        /// Writes only graceTimer, matching what the reading constructor consumes.
        /// </summary>
        public override void writeData(System.IO.BinaryWriter w)
        {
            w.Write(this.graceTimer);
        }

        private void setTip()
        {
            this.tip = new ToolTip();
            this.tip.tip = "Moral crusade";
            this.tip.setDescription("Talk to people in pirates cove about their stance against the Seven Stars Coalition.");
        }
        /// <summary>
        /// Points the arrow at the last FriendlyPirateFaction found by exact type. The current
        /// world must contain one, since its homeGrid and homeSpot are read directly.
        /// </summary>
        private void setWaypoint()
        {
            FriendlyPirateFaction fpf = null;

            foreach (FactionControllerRev2 fc in PLAYER.currentWorld.factions)
            {
                if (fc.GetType() == typeof(FriendlyPirateFaction))
                {
                    fpf = fc as FriendlyPirateFaction;
                }
            }
            PLAYER.addGreenArrow(this.name,
                fpf.homeGrid, fpf.homeSpot, this);
        }
        /// <summary>
        /// While a dialogue is open, only its removeMe flag is checked. Otherwise every port_pc
        /// point of interest is scanned without a break, so each such point gets the arrow and the
        /// range checks.
        /// </summary>
        public override bool test(float elapsed)
        {
            if (this.dialogue != null)
            {
                if (this.dialogue.removeMe == true)
                {
                    // Clearing dialogue sends the next call back to the port scan, where the
                    // negative graceTimer leads to the quest and tooltip checks.
                    PLAYER.currentSession.unpause();
                    this.dialogue = null;
                    return true;
                }
            }
            else if (PLAYER.currentShip != null && PLAYER.currentSession.valuesOfInterest != null)
            {
                for (int a = 0; a < PLAYER.currentSession.valuesOfInterest.Length; a++)
                {
                    if (PLAYER.currentSession.valuesOfInterest[a] == "port_pc")
                    {
                        // The arrow is re-issued under this quest's name for the port point on
                        // every call in which that point is present.
                        PLAYER.addGreenArrow(this.name, PLAYER.currentSession.grid,
                            PLAYER.currentSession.pointsOfInterest[a], this);
                        if (Vector2.Distance(PLAYER.currentShip.position, PLAYER.currentSession.pointsOfInterest[a]) < 5000)
                        {
                            // The timer is not reset on leaving range, so time spent near the port
                            // adds up across visits. Example: at 0.016 per call, the 313th call in
                            // range brings it to about 5.008 and opens the dialogue.
                            if (this.graceTimer >= 0)
                            {
                                this.graceTimer += elapsed;
                                if (this.graceTimer > 5.0f)
                                {
                                    this.graceTimer = -1;
                                    doDialogue();
                                    // Once the dialogue has started, the arrow is pointed back at
                                    // the pirate home.
                                    this.setWaypoint();
                                }
                            }
                            else
                            {
                                // After the dialogue, the quest completes as soon as an active
                                // quest named "feed the rats" or "fancy pirate gathering" exists.
                                foreach (TriggerEvent te in PLAYER.currentGame.activeQuests)
                                {
                                    if (te.name == "feed the rats" || te.name == "fancy pirate gathering")
                                    {
                                        PLAYER.currentGame.completeQuest(this);
                                        return true;
                                    }
                                }
                                // Otherwise the tooltip is attached once; later calls find it set
                                // and fall through to return false.
                                if (this.tip == null)
                                {
                                    this.setTip();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Builds agent One's conversation, in which every branch ends at endingDialog; the pause
        /// set here is lifted by test when the window is removed.
        /// </summary>
        private void doDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree startingDialog = new DialogueTree();
            DialogueTree rudefulDialog = new DialogueTree();
            DialogueTree exhaustingDialog = new DialogueTree();
            DialogueTree exhaustingDialog2 = new DialogueTree();
            DialogueTree actualDialog = new DialogueTree();
            DialogueTree searcherDialog = new DialogueTree();
            DialogueTree payDialog = new DialogueTree();
            DialogueTree payDalog2 = new DialogueTree();
            DialogueTree payDalog3 = new DialogueTree();
            DialogueTree payDalog4 = new DialogueTree();
            DialogueTree payDalog43 = new DialogueTree();
            DialogueTree payDalog5 = new DialogueTree();
            DialogueTree payDalog6 = new DialogueTree();

            DialogueTree endingDialog = new DialogueTree();

            startingDialog.text = "Hey, so you're probably feeling pretty high and mighty about bringing a bunch of useless gold to these starving people out here.";
            
            startingDialog.addOption("uuh I suppose...", rudefulDialog);

            rudefulDialog.text = "Well don't forget that these people are armed to the teeth and pretty angry about their situation.";
            rudefulDialog.addOption("Maybe we could help them?", exhaustingDialog);
            rudefulDialog.addOption("Who cares? They sell guns!", exhaustingDialog2);
            exhaustingDialog.text = "Yeah, good luck with that. What they need is someone that would lead them against the Seven Stars Coalition and show them they can win that fight and, news flash, without our help they really can't.";
            exhaustingDialog.addOption("Like I said, we help them.", payDialog);
            payDialog.text = "They don't even like us. You wanna help them, be my guest, however I suggest you start off easy. Just take some of their crummy job requests in exchange for payment.";
            payDialog.addOption("Sure, or I could just ask if they want help.", payDalog2);
            payDalog2.text = "You really think they're going to take you seriously? Go ahead and try it. Why don't you just wander into a bar and start inviting people to join your war against the SSC.";
            payDalog2.addOption("Maybe I will.", payDalog3);
            payDalog3.text = "Yeah, sure, or you could partake in some mutually beneficial business arrangements until they don't dislike you so much anymore. Really it's up to you.";
            payDalog3.addOption("Ok.", endingDialog);
            exhaustingDialog2.text = "That's a very pedestrian way to look at it, but I have to respect the cold hearted logic of it. I'm guessing you could run some errands for them and they'd open up their shops for you.";
            exhaustingDialog2.addOption("That's assuming their shops are even closed.", actualDialog);
            actualDialog.text = "You're right, looks like they even trade in credits. Well lucky us. Just do try to avoid making friends with these people would you?";
            actualDialog.addOption("Why's that?", searcherDialog);
            searcherDialog.text = "It's just...they're so pathetic. Bunch of people starving to death out here will just slow us down in the long run.";
            searcherDialog.addOption("You know, they might be of use to us.", payDalog6);
            searcherDialog.addOption("I think we should help them.", exhaustingDialog);
            payDalog6.text = "These people are desperate cannibalistic refugees with old falling apart technology. They'd probably eat you before they would help you. We're practically gods to them. How could they help us?";
            payDalog6.addOption("Aren't you always trying to piss off those SSC guys", payDalog4);
            payDalog4.text = "I'm listening...";
            payDalog4.addOption("They might fight the SSC for us.", payDalog43);
            payDalog43.text = "AYou think these guys are going to fight our battles for us? Just because SSC goons are made of meat and these people are hungry doesn't mean these guys are up for a fight. I mean look at this place, they built a fortification to protect against other pirates, not against the SSC.";
            payDalog43.addOption("So they just need leadership.", payDalog5);
            payDalog5.text = "Hah, and I suppose you're going to provide it. Go ask them about it, I dare you. Should be good for a laugh.";
            payDalog5.addOption("Maybe I will.", endingDialog);
            // Spoken by agent "One".
            dialogue = new DialogueSelectRev2(PLAYER.currentGame.agentTracker.getAgent("One"), startingDialog);
            SCREEN_MANAGER.dialogue = this.dialogue;
        }
    }
}
