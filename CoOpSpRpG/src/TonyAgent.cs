/*
 * Defines Tony, a crew member the player recruits by talking to him. A fresh agent shows the long
 * intro tree from getIntroConvo. When that dialogue closes, finishConvo marks him adopted, lets
 * him join the crew and adds two quests. From then on startConvo only builds the short convoLoop
 * tree. writeData and the BinaryReader constructor carry the adopted state and exp across a save,
 * and both constructors call makeTemplate so crewTemplate is built for each instance. Every
 * assignment in this class sets adopted and the inherited canJoin together, so the two stay equal.
 */
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Recruitable crew member. He is adopted by finishing his intro conversation.
    /// </summary>
    public class TonyAgent : NPCAgent
    {
        /// <summary>
        /// Decides which tree startConvo builds and guards the quest hand-out in finishConvo.
        /// writeData never writes it directly; it is saved through canJoin, which always matches
        /// it.
        /// </summary>
        bool adopted = false;

        /// <summary>
        /// Used for a new agent. adopted stays false, so his first conversation is always the
        /// intro.
        /// </summary>
        public TonyAgent() : base()
        {
            name = "Tony";
            portraitSmall = "Rich";
            portraitLarge = "RichL";
            portraitTiny = "RichT";

            stayDuration = 5 * 60;
            // Builds crewTemplate for this instance. Tony's template does not depend on exp, so
            // building it before any exp is set gives the same result as building it later.
            makeTemplate();
        }

        /// <summary>
        /// Used when loading. The stream must already be positioned just past the name string that
        /// writeData puts first, and it is left positioned just after exp.
        /// </summary>
        public TonyAgent(BinaryReader r) : base()
        {
            name = "Tony";
            portraitSmall = "Rich";
            portraitLarge = "RichL";
            portraitTiny = "RichT";
            stayDuration = 5 * 60;

            // The save stores canJoin, and canJoin is always set equal to adopted, so this reads
            // back the same flag.
            adopted = r.ReadBoolean();
            // exp is read back even though Tony's template does not use it, so the stored value
            // comes through a save and load unchanged.
            exp = r.ReadUInt64();
            canJoin = adopted;
            makeTemplate();
        }

        public override void writeData(BinaryWriter w)
        {
            // The name leads the record, followed by the join flag and exp. The reader constructor
            // expects only the flag and exp.
            w.Write("Tony");
            w.Write(canJoin);
            // exp is written as an 8-byte unsigned value, which matches the ReadUInt64 in the
            // reader constructor.
            w.Write(exp);
        }

        /// <summary>
        /// Tony's template has no level scaling: the utility and shirt are the same at any exp.
        /// </summary>
        protected override void makeTemplate()
        {
            // Builds a new Crew on every call, so calling makeTemplate again replaces the previous
            // template instead of changing it.
            crewTemplate = new Crew();
            crewTemplate.heldUtility = new AbsorbShotSpeed(5.0f);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }

        public override bool finishConvo(float elapsed)
        {
            // Closing the intro dialogue in any way adopts him. The !adopted guard means the two
            // quests are added only once.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe && !adopted)
            {
                adopted = true;
                // Setting canJoin here makes him available as crew at once, without waiting for a
                // reload. On a reload the reader constructor restores it from the saved flag.
                canJoin = true;
                // The quests are added only on this one transition. Loading a save where adopted
                // is true restores the flag through the reader constructor but does not add the
                // quests again.
                PLAYER.currentGame.activeQuests.Add(new HiggsHomecomingQuest());
                PLAYER.currentGame.activeQuests.Add(new TonyAdoptionQuest());
            }
            // Keeps returning false until the dialogue window is gone or marked for removal.
            return (SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe); // Just keep swimming until the convo window is closed.
        }

        public override void startConvo()
        {
            // After adoption only the short loop plays; the intro is never repeated.
            if (adopted)
            {
                convoLoop();
                return;
            }
            getIntroConvo();
        }

        /// <summary>
        /// The exchange after adoption: three nodes chained start, adopts, leave, with no action or
        /// opcode. Closing it changes no state, because the !adopted guard in finishConvo is
        /// already false.
        /// </summary>
        private void convoLoop()
        {
            DialogueTree start = new DialogueTree();
            DialogueTree adopts = new DialogueTree();
            DialogueTree leave = new DialogueTree();
            start.text = "What?";
            adopts.text = "Who?";
            start.addOption("Hi...", adopts);
            adopts.addOption("Nevermind.", leave);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, start);
        }

        /// <summary>
        /// Builds the intro as one long chain. Where a node offers several options, they all point
        /// to the same next node, so the player's choice only changes the line they say, never the
        /// path. The tree has no action or opcode; adoption comes from finishConvo once the window
        /// is closed.
        /// </summary>
        private void getIntroConvo()
        {
            DialogueTree hello = new DialogueTree();
            DialogueTree what = new DialogueTree();
            DialogueTree coffee = new DialogueTree();

            DialogueTree firstcup = new DialogueTree();
            DialogueTree story = new DialogueTree();
            DialogueTree story2 = new DialogueTree();

            DialogueTree lonely = new DialogueTree();
            DialogueTree lonely2 = new DialogueTree();
            DialogueTree lonely3 = new DialogueTree();
            DialogueTree lonely4 = new DialogueTree();
            DialogueTree lonely3_2 = new DialogueTree();

            DialogueTree cohort = new DialogueTree();
            DialogueTree cohort2 = new DialogueTree();
            DialogueTree cohort3 = new DialogueTree();
            DialogueTree cohort4 = new DialogueTree();

            DialogueTree correct_sum = new DialogueTree();
            DialogueTree boat = new DialogueTree();
            DialogueTree favor = new DialogueTree();
            DialogueTree nap = new DialogueTree();
            DialogueTree aww = new DialogueTree();
            DialogueTree accept = new DialogueTree();

            hello.text = "Oh, is that you again?";
            hello.addOption("Yup just, wait what?", what);
            hello.addOption("I'm actually someone completely new.", what);
            what.text = "Pff, I've heard that one before. I suppose you're here for the coffee this time as well?";
            what.addOption("Look, I don't know who you think I am but...coffee sounds nice actually.", coffee);
            what.addOption("I am indeed here for the coffee.", coffee);
            what.addOption("Actually I went through a gate...", coffee);
            coffee.text = "Well you're out of luck. Finished the last bag a month ago." +
                " Of course you, bein' a figment of my imagination probably couldn't care less." +
                " Just here to give me a hard time I imagine.";
            coffee.addOption("Hmm, I don't suppose you'd lie to your own imagination.", firstcup);
            coffee.addOption("Are you messing with me?", firstcup);
            firstcup.text = "Of course not, that's silly. Hmm, I wonder if I've left that carbon monoxide sensor off again," +
                " I do recall the damn beeping has driven me mad. Crazy imaginary friends here for a cup of Joe I'm the one needs to wake up!";
            firstcup.addOption("So, uhh, what are you doing out here in the middle of nowhere?", story);
            firstcup.addOption("I'm actually quite real...though carbon monoxide is nasty business.", story);
            story.text = "Well, let me tell you a story I've told a thousand times now. It starts off with me clicking on something" +
                " I likely shouldn't have. Damn computer was screamin' bloody hell but I just had to know what was out there.";
            story.addOption("Hmm, yes. Do go on.", story2);
            story.addOption("Yeah that sounds familiar.", story2);
            story2.text = "Turns out this place is a bit of a one way trip, got stranded out here. Next thing I know" +
                " I'm living off an endless supply of coffee beans and potatoes. Lotta good they did me.";
            story2.addOption("Wow, that's horrible, the potatoes were no good to eat?", lonely);
            lonely.text = "I said lotta good. You listening? ...Own imagination can't keep up, really gotta check that sensor...the coffee and food," +
                " it kept me alive and got me high! I almost invented a way to get home.";
            lonely.addOption("Ahh, you were't being glib then.", lonely2);
            lonely.addOption("Did I mention I'm real? I feel like that was overlooked.", lonely2);
            lonely2.text = "Ahh, times were good. I had all the privacy and stimulants I needed, the notes" +
                " of some fairly intelligent corpses. Lots of abandoned ships to fiddle with. A guy can get some good" +
                " work done in those conditions you know.";
            lonely2.addOption("You don't seem very productive right now.", lonely3);
            lonely3.text = "Yeah well...Coffee's all ran out. Been a slippery sliding down hill ever since. You're the funniest" +
                " lookin' hallucination yet. You want a tomato?";
            lonely3.addOption("No thanks.", lonely3_2);
            lonely3.addOption("I thought you said potatoes.", lonely4);
            lonely4.text = "I know what I said!";
            lonely4.addOption("...", lonely3_2);
            lonely3_2.text = "Yup, this place is a dead end. Just about everyone who comes out here gets stuck and spends their last" +
                " days starvin to death trying to finish the work of the first guy who got stuck. Least' I gather from their notes.";
            lonely3_2.addOption("Trying to make some engine?", cohort);
            cohort.text = "No way! You can't make an engine. I tried that. Idiot idea you got there. Trick is to repair the existing" +
                " engine! Thing's a Higgs Accumulator coil, makes a ship go faster, would get us home if the damn thing worked.";
            cohort.addOption("Did you try pointing a repair gun at it?", cohort2);
            cohort2.text = "A repair whatnow? I've been trying to wrap my mind around advanced particle physics so I can mill parts" +
                " out of scrap and...look you say some strange things for a person who don't exist...you gonna start making sense?";
            cohort2.addOption("I'm real. Damn it I'm a real person. I'm stuck here too.", cohort3);
            cohort3.text = "...";
            cohort3.addOption("You need me to dance around or something to convince you?", cohort4);
            cohort4.text = "...If you're real...tell me what's the square root of 4 is.";
            // Both answers lead to correct_sum, so this question has no failing branch.
            cohort4.addOption("Two.", (correct_sum));
            cohort4.addOption("Sixteen.", (correct_sum));
            correct_sum.text = "Well hot damn. I stopped being able to do math days ago, you really must be real." +
                " You didn't bring a really fast ship with you did you?";
            correct_sum.addOption("No...", boat);
            correct_sum.addOption("Maybe like...normal fast.", boat);
            boat.text = "Darn, I suppose you'll end up eating me then. I sure hope you have more luck with that infernal space drive than I did.";
            boat.addOption("Well I do have a repair gun.", favor);
            favor.text = "Hey look, do old Tony a favor now would you?";
            favor.addOption("A what, a favor?", nap);
            nap.text = "ZZZzzzZzzzzzz....";
            nap.addOption("Did you just fall asleep?", aww);
            aww.text = "Zzzz...<snort>...Zzz...";
            // Both closing options lead to accept, the last node built in this tree.
            aww.addOption("Damn it!", accept);
            aww.addOption("Okay...", accept);

            // Also puts you in a crew!

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, hello);
        }
    }
}
