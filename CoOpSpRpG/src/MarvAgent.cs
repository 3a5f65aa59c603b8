/*
 * An NPC who starts as an unrecruited passenger. startConvo builds a long intro dialogue until he
 * has been adopted, and a short greeting after that. finishConvo polls the shared
 * SCREEN_MANAGER.dialogue, and when the intro closes it sets adopted and canJoin, registers him
 * with the game's agent tracker, advances find_crew quests and may add a cloning reminder.
 * lastConvo is set when a dialogue is built and read when it finishes, which links those two
 * steps. Experience in exp maps to a level through a logarithmic curve, and the level sets how
 * many drones his pilot aura holds. adopted and exp are the only saved state: writeData writes
 * them and the BinaryReader constructor reads them back in the same order.
 */
using System;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Recruitable passenger. The intro conversation adopts him into the crew once it closes;
    /// afterwards he only loops a short greeting.
    /// </summary>
    public class MarvAgent : NPCAgent
    {

        /// <summary>
        /// Saved flag. Once it is true, startConvo picks the greeting loop instead of the intro,
        /// and the loading constructor copies it into canJoin.
        /// </summary>
        private bool adopted = false;
        /// <summary>
        /// Not saved, so on a loaded agent it stays 0 until a conversation starts. The intro sets
        /// it to 1 and the greeting sets it to 2, and only 1 leads to adoption in finishConvo.
        /// </summary>
        private int lastConvo;
        /// <summary>
        /// The level getter also computes levelupAt with this base, so level 1 begins at levelCost
        /// whatever the base is. The base only changes how far apart the later levels are: each one
        /// needs this factor more exp than the last.
        /// </summary>
        static float expExponentBase = 1.2f;
        /// <summary>
        /// The exp at which level 1 begins, fed into the level formula as the reference point.
        /// </summary>
        private const ulong levelCost = 5000;
        /// <summary>
        /// Public and saved as an unsigned 64-bit value. The level, and through it the aura's drone
        /// count, is derived from exp rather than stored.
        /// </summary>
        public ulong exp = 0;
        /// <summary>
        /// Level 0 until exp reaches levelCost, then +1 for each factor of 1.2. log_1.2(5000) is
        /// about 46.7, so exp 5000 gives floor(46.7 - 45.7) = 1 and exp 6000 gives 2. When exp is
        /// 0, Log returns negative infinity and Max clamps the result to 0.
        /// </summary>
        public uint level { get { double levelupAt = Math.Log(levelCost, expExponentBase); return (uint)Math.Max(Math.Floor(Math.Log((double)exp, expExponentBase) - (levelupAt - 1)), 0); } }
        /// <summary>
        /// A fresh agent has adopted false and exp 0, so the level is 0 and the aura gets a single
        /// drone.
        /// </summary>
        public MarvAgent()
            : base()
        {
            // These identity fields are set identically in both constructors; a change to one
            // should be copied to the other.
            this.name = "Marv";
            this.portraitSmall = "Marv";
            this.portraitLarge = "MarvL";
            this.portraitTiny = "MarvT";
            stayDuration = 300;
            // The crew template depends on level, so it is built only after exp is known. In this
            // constructor exp is still 0.
            this.makeTemplate();

        }
        /// <summary>
        /// Loads a saved agent. Reading begins at the adopted flag, so the caller must already have
        /// consumed the "Marv" string that writeData puts first.
        /// </summary>
        public MarvAgent(BinaryReader r)
            : base()
        {
            this.name = "Marv";
            this.portraitSmall = "Marv";
            this.portraitLarge = "MarvL";
            this.portraitTiny = "MarvT";
            stayDuration = 300;
            //Here we use the binary reader to fill in the appropriate info and write it to our character.
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            // A loaded, already recruited Marv can join straight away without repeating the intro.
            this.canJoin = adopted;
            // Rebuilt after exp is read so the aura's drone count matches the saved level.
            this.makeTemplate();
        }
        protected override void makeTemplate()
        {
            // A new Crew is made on each call, so calling this again after exp changes replaces
            // the whole template. In this class it is called only from the two constructors, so a
            // later rise in exp reaches the aura only through another call.
            crewTemplate = new Crew();
            // The drone count is level + 1, capped at 5, so it reaches the cap at level 4.
            int perceptionDrone = Math.Min((int)level + 1, 5);
            // For example, exp 0 gives level 0 and one drone, exp 6000 gives level 2 and three
            // drones, and any level of 4 or more gives five.
            crewTemplate.heldUtility = new PilotSpecialistAura(5f, perceptionDrone);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
        }
        /// <summary>
        /// Field order here is the save format that the BinaryReader constructor reads back.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            // The name string goes first. This class's loading constructor does not read it, so it
            // is there for whatever reads the save before that constructor runs.
            w.Write("Marv");
            // The bool and ulong must stay in this order to match the reads in the BinaryReader
            // constructor.
            w.Write(adopted);
            w.Write(exp);
        }


        /// <summary>
        /// elapsed is not used. The method reports whether the conversation is over, and on a
        /// closing intro it also records the adoption and updates quests.
        /// </summary>
        public override bool finishConvo(float elapsed)
        {
            // lastConvo == 1 means the closed dialogue was the intro. Every exit from the intro
            // tree ends the conversation, so closing it at any point counts as adoption.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe && lastConvo == 1)
            {
                // Setting both flags together keeps them in step, the same pairing the loading
                // constructor makes from the saved value.
                adopted = true;
                canJoin = true;
                // PLAYER.currentGame is used here before the null check below, so this path needs
                // a running game.
                PLAYER.currentGame.agentTracker.adoptAgent(name);
                // Stays false when there is no running game, no quest list or no quest named
                // find_crew.
                bool questAdvanced = false;
                if (PLAYER.currentGame != null && PLAYER.currentGame.activeQuests != null)
                {
                    // The loop changes only each quest's stage field and never the list itself, so
                    // the foreach enumeration stays valid.
                    foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
                    {
                        // Every active find_crew quest advances one stage, not only the first one
                        // found.
                        if (quest.name == "find_crew")
                        {
                            // Raised by one per call. The stage value itself is read by code
                            // outside this class.
                            quest.stage++;
                            questAdvanced = true;
                        }
                    }
                }
                // With no cloning vats there is nowhere to put him, so a reminder quest is added.
                // It is told whether find_crew was advanced.
                if (CHARACTER_DATA.maxCrew == 0)
                {
                    // Added after the foreach has ended, so activeQuests is not changed while it
                    // is being enumerated.
                    PLAYER.currentGame.activeQuests.Add(new CloningReminder(questAdvanced));
                }
            }
            // Reports completion when the dialogue is gone or closing.
            return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe ? true : false;
        }

        /// <summary>
        /// Picks the dialogue by adopted. Both builders set lastConvo before they store a new
        /// dialogue in SCREEN_MANAGER.dialogue.
        /// </summary>
        public override void startConvo()
        {
            // Once adopted is true it never goes back to false in this class, so he keeps using
            // the greeting loop.
            if (adopted)
            {
                convoLoop();
            }
            else
            {
                getIntroConvo();
            }
        }
        /// <summary>
        /// A three-step greeting: "Hi." with two replies that both lead to "...", which has one
        /// reply leading to an empty node.
        /// </summary>
        void convoLoop()
        {
            // Marks this as the repeat chat so finishConvo does not adopt him again.
            lastConvo = 2;
            DialogueTree t2 = new DialogueTree();
            t2.text = "Hi.";
            DialogueTree d2_1 = new DialogueTree();
            d2_1.text = "...";
            // Has no text and no options, so choosing the final "..." ends the greeting.
            DialogueTree d2_2 = new DialogueTree();

            // Both replies point at the same node, so which one the player picks makes no
            // difference.
            t2.addOption("Hi...", d2_1);
            t2.addOption("Oh, hi.", d2_1);

            d2_1.addOption("...", d2_2);

            // finishConvo later polls this stored dialogue, and with lastConvo at 2 the close
            // changes nothing.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t2);
        }
        /// <summary>
        /// The root offers three openings (hostile, uniform and coffee). Each one works its way to
        /// d3_2_2, and from there a single story line leads to the deal. The only node with no
        /// options is d1.
        /// </summary>
        private void getIntroConvo()
        {
            // Read by finishConvo: closing this tree is what triggers adoption.
            lastConvo = 1;
            // Its three options are added far apart: the hostile one right after d1_2, the uniform
            // one after d2, and the coffee one after d1_3's options.
            DialogueTree t = new DialogueTree();
            t.text = "I haven't seen that uniform before, you from around here?";
            DialogueTree d1 = new DialogueTree();
            // Nodes are linked out of declaration order, and several nodes are shared, so branches
            // merge toward d3_2_2 and the final deal.
            DialogueTree d1_2 = new DialogueTree(); //dismissal option
            d1_2.text = "Nope, not interested, just ignore me. Sorry I asked.";
            //dismissal fork
            t.addOption("What's it to you?", d1_2);
            DialogueTree d1_3 = new DialogueTree();
            d1_3.text = "Just trying to make conversation, not looking to start a fight, you're clearly not in the mood so please accept my apologies.";
            d1_2.addOption("You seem interested.", d1_3);
            d1_2.addOption("Ignore you?", d1_3);

            DialogueTree d2 = new DialogueTree();
            d2.text = "Ahh, a zealot, those are pretty rare around these parts. May I ask what it represents?";
            // The uniform branch runs d2, d2_2, d2_3, d2_4, then to d3_2_2 directly or by way of
            // d2_4_2.
            t.addOption("Oh this? I was born in it.",d2);

            DialogueTree d2_2 = new DialogueTree();
            d2_2.text = "Yes, well usually they carry some meaning beyond the name tag portion, which seems to be missing from yours...My name's Marv by the way.";
            d2.addOption("My uniform?", d2_2);
            DialogueTree d2_3 = new DialogueTree();
            d2_3.text = "oh, that is... I'm going to change the subject now.";
            d2_2.addOption("I was literally born wearing this outfit.", d2_3);
            d2_2.addOption("I suppose something to do with the color grey...", d2_3);

            DialogueTree d2_4 = new DialogueTree();
            d2_4.text = "So, you seem like the ship owning type. Any chance you're looking for passengers? Crew? Stowaways? I'm not a freeloader.";
            d2_3.addOption("...", d2_4);

            DialogueTree d2_5 = new DialogueTree();
            d2_5.text = "Well it's just, you seemed like the ship owning type. Any chance you're looking to take someone on?";
            
            DialogueTree d2_4_2 = new DialogueTree();
            d2_4_2.text = "This star system is full of jerks and weirdos, but you don't seem to fit in. I'll take my chances. Couldn't be worse than my current lot in life.";
            DialogueTree d2_3_2 = new DialogueTree();
            d2_3_2.text = "Coffee? Ugh, you aren't some sort of smuggler are you?";
            // Two of d1_3's replies go to d2_5 and one crosses into the coffee branch at d2_3_2,
            // so the hostile opening can end up on either route.
            d1_3.addOption("I'm sorry, do continue.", d2_5);
            d1_3.addOption("Do you know where I can get some coffee around here?", d2_3_2);
            d1_3.addOption("No need to apologize, what's up?", d2_5);
            // The coffee opening lands on the same node that d1_3's coffee reply reaches, and from
            // there it runs d2_4_1, d2_2_1, d2_2_2 and d2_1_3.
            t.addOption("Whatever, does this place serve coffee?", d2_3_2);

            DialogueTree d2_4_1 = new DialogueTree();
            d2_4_1.text = "Well I don't know why else you would be looking for the stuff, but I'm certain you won't find any here.";
            d2_3_2.addOption("No, I just like coffee.", d2_4_1);
            
            DialogueTree d2_2_1 = new DialogueTree();
            d2_2_1.text = "Uhh, pretty standard tavern + inn sort of arrangement. I think the owner lives here and rents out rooms to local work crews and travelling merchants.";
            d2_4_1.addOption("The hell is the purpose of this place?", d2_2_1);

            DialogueTree d2_2_2 = new DialogueTree();
            d2_2_2.text = "hey, you can ask the bartender. I don't recall seeing any.";
            d2_2_1.addOption("And they don't have coffee?",d2_2_2);

            DialogueTree d2_1_3 = new DialogueTree();
            d2_1_3.text = "Now if you don't mind I'm going to get back to this useless app thing. I gotta find a ride and this damn app is giving me no end of trouble.";
            d2_2_2.addOption("...",d2_1_3);

            DialogueTree d2_1 = new DialogueTree();
            d2_1.text = "Yeah, it is supposed to get me a ride, but nobody uses it and I'm locked out of the free message boards where all the pilots are.";
            DialogueTree d2_1_2 = new DialogueTree();
            d2_1_2.text = "Wow, you're very foreward. Who are you working for? I think I might pass if you don't mind.";
            // d2_1 offers only this crew invitation, so the app detour through it still arrives at
            // d2_1_2.
            d2_1.addOption("Well then, join my crew!", d2_1_2);
            d2_1_3.addOption("No need for that, you can join my crew.", d2_1_2);
            d2_1_3.addOption("Ride sharing is for jerks, join my crew.", d2_1_2);
            // "An app?" is the only reply on d2_1_3 that does not go straight to d2_1_2. It passes
            // through d2_1 first and then rejoins.
            d2_1_3.addOption("An app?", d2_1);

            DialogueTree d3 = new DialogueTree();
            d3.text = "I'm looking for a specific type of ship to not take rides on, and yours is setting off some warning bells.";
            DialogueTree d3_2 = new DialogueTree();
            d3_2.text = "Did you just say \"coerce\" parenthetically?";
            DialogueTree d3_3 = new DialogueTree();
            d3_3.text = "Alright, sell me on the idea.";
            // The three replies split into d3, d3_2 and d3_3. Each of these offers the same single
            // line back to d3_4, so the split affects only the text shown.
            d2_1_2.addOption("Just because my ship doesn't have coffee?", d3);
            d2_1_2.addOption("(Coerce)", d3_2);
            d2_1_2.addOption("I'm not associated with any faction", d3_3);
            DialogueTree d3_4 = new DialogueTree();
            d3_4.text = "Ehh, I suppose I can work with that. Aren't you at all curious why I need a ride?";
            d3.addOption("Look, I've got a ship with lots of guns, but no friends, We should at least discuss it.",d3_4);
            d3_2.addOption("Look, I've got a ship with lots of guns, but no friends, We should at least discuss it.", d3_4);
            d3_3.addOption("Look, I've got a ship with lots of guns, but no friends, We should at least discuss it.", d3_4);

            DialogueTree d3_2_2 = new DialogueTree();
            d3_2_2.text = "Alright, let me run this by you. I'm kind of in a bind here.";
            d2_4_2.addOption("Well, I do have some room.", d3_2_2);
            // d2_4 and d2_5 get the same three options with the same targets, so the uniform and
            // apology routes merge at this point.
            d2_4.addOption("You don't care what business I'm in?", d2_4_2);
            d2_4.addOption("I am the ship owning type.", d3_2_2);
            d2_4.addOption("How do you know I'm not following the commands of some macabre homocidal artificial intelligence?", d2_4_2);
            d2_5.addOption("You don't care what business I'm in?", d2_4_2);
            d2_5.addOption("I am the ship owning type.", d3_2_2);
            d2_5.addOption("How do you know I'm not following the commands of some macabre homocidal artificial intelligence?", d2_4_2);

            // All three answers go to d3_2_2; the choice changes nothing but the line the player
            // picks.
            d3_4.addOption("A bit, yes.", d3_2_2);
            d3_4.addOption("I would have asked sooner or later.", d3_2_2);
            d3_4.addOption("If you never told me I would have just made something up to imagine.", d3_2_2);

            DialogueTree d3_5 = new DialogueTree();
            d3_5.text = "I was running a delivery of some very important cargo, and I was attacked by some friendly neighborhood pirates.";
            // From d3_2_2 on, the story runs as a chain with the nodes in declaration order, and
            // most nodes have one "..." option.
            d3_2_2.addOption("...", d3_5);
            DialogueTree d3_5_2 = new DialogueTree();
            d3_5_2.text = "The cargo is lost now, along with my ship, so there isn't much point mentioning it, but losing that cargo has put me into an unfavorable situation.";
            d3_5.addOption("...", d3_5_2);
            DialogueTree d3_5_3 = new DialogueTree();
            d3_5_3.text = "Well, this unfavorable situation is of the being hunted down by corporate lackeys variety. Also the being stranded on a podunk station variety.";
            d3_5_2.addOption("I lost some stuff once.", d3_5_3);
            DialogueTree d3_5_4 = new DialogueTree();
            d3_5_4.text = "That's just the thing, there aren't a lot of places I can go. Delivering that shipment would have made things right, but by now I suspect I don't have a home to go back to.";
            d3_5_3.addOption("so where are you trying to go next?", d3_5_4);
            DialogueTree d3_5_5 = new DialogueTree();
            d3_5_5.text = "It's a bit difficult to catch a ride without a destination, if you know what I mean.";
            d3_5_4.addOption("...", d3_5_5);
            DialogueTree d3_5_6 = new DialogueTree();
            d3_5_6.text = "Right...money. About that.";
            d3_5_5.addOption("Seems like someone would do it for enough money.", d3_5_6);
            DialogueTree d3_5_7 = new DialogueTree();
            d3_5_7.text = "Alright I'll level with you, because you don't strike me as the type who was sent here to kill me.";
            d3_5_6.addOption("No money either?", d3_5_7);
            DialogueTree d3_5_8 = new DialogueTree();
            d3_5_8.text = "If you had Seven stars coalition goons hunting you down, and you were trapped in a some podunk tavern with no ship and no money, what would you do?";
            d3_5_7.addOption("...", d3_5_8);
            DialogueTree d3_5_9 = new DialogueTree();
            d3_5_9.text = "I don't know if I can offer much of a value proposition to you, but you can see my motivations. Anywhere is better than here.";
            // All three answers lead to d3_5_9, so the story cannot branch here.
            d3_5_8.addOption("I'd probably have some coffee and think it over a bit.", d3_5_9);
            d3_5_8.addOption("I suppose I'd look to join up with someone like me.", d3_5_9);
            d3_5_8.addOption("Alright, yeah I get it.", d3_5_9);
            DialogueTree d3_5_10 = new DialogueTree();
            d3_5_10.text = "How so?";
            // d3_5_9 has two exits: this detour through d3_5_10 and d3_5_11, or the direct deal
            // option added further down. Both end at d3_5_12.
            d3_5_9.addOption("Our meeting seems oddly convenient.", d3_5_10);
            DialogueTree d3_5_11 = new DialogueTree();
            d3_5_11.text = "That's not something that happens to normal people. Is that happening to you?";
            d3_5_10.addOption("Tell me, were you guided here by a strange robot voice?", d3_5_11);

            
            DialogueTree d3_5_12 = new DialogueTree();
            d3_5_12.text = "That easy?";
            d3_5_9.addOption("Alright, then it's a deal!", d3_5_12);
            // The detour rejoins the direct route here, so every path passes through d3_5_13 and
            // d3_5_14 on its way to d1.
            d3_5_11.addOption("No, just testing. Alright, then it's a deal!", d3_5_12);

            DialogueTree d3_5_13 = new DialogueTree();
            d3_5_13.text = "Excellent, I'll grab my stuff?";
            d3_5_12.addOption("Well I do need the help, and our goals align well enough, why not?", d3_5_13);
            DialogueTree d3_5_14 = new DialogueTree();
            d3_5_14.text = "I promise not to be a hassle, I don't normally ask for favors and I intend to earn my keep. Thanks for this.";
            d3_5_13.addOption("Yup, mine is the only ship docked at the station.", d3_5_14);
            // d1 has no text or options, so picking any of these ends the dialogue, which then
            // fires adoption in finishConvo.
            d3_5_14.addOption("Well, save your thanks for after you find out...you know nevermind lets go.", d1);
            d3_5_14.addOption("Oh we're going to have a good old time, I'm sure of it.", d1);
            d3_5_14.addOption("I think I'm going to enjoy delegating for a change.", d1);

            // The root is stored only after every node is linked. lastConvo was set to 1 at the
            // start of this method, so finishConvo treats this dialogue's close as the intro.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
    }
}
