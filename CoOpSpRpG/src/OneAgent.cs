/*
 * An NPC that acts as a tutorial guide through a small indexed table of conversations. startConvo
 * picks an index from tutorialStatus and nextConversation, runs that entry to put a dialogue into
 * SCREEN_MANAGER.dialogue, and remembers the index. finishConvo, polled while the dialogue closes,
 * runs the finisher at that same index, and the finishers set nextConversation to choose what is
 * said next time. Index 0 is the first talk, which adds the find-crew quest and moves on to 1, the
 * repeatable research explanation. Index 2 is used while tutorialStatus is 1. Only
 * nextConversation goes into the save.
 */
using System;
using System.Linq;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Tutorial guide. startConvo runs conversations[index] and finishConvo runs
    /// conversationFinishers[index] for the same index, so both arrays must stay the same length
    /// and order.
    /// </summary>
    public class OneAgent : NPCAgent
    {
        /// <summary>
        /// Filled by setupConversations in both constructors. Each entry builds one dialogue tree
        /// and stores it in SCREEN_MANAGER.dialogue.
        /// </summary>
        Action[] conversations;
        /// <summary>
        /// Entries change game state after a conversation: the quest list, or nextConversation.
        /// </summary>
        Action[] conversationFinishers;
        /// <summary>
        /// Saved with the game; selects the next conversation while tutorialStatus is 0.
        /// </summary>
        public int nextConversation;
        /// <summary>
        /// Not saved. It holds the index whose finisher finishConvo will run, and is set only in
        /// startConvo.
        /// </summary>
        int currentConversation;
        /// <summary>
        /// 0 follows nextConversation, 1 forces the tutorial conversation, and any other value
        /// starts nothing.
        /// </summary>
        public int tutorialStatus;

        /// <summary>
        /// nextConversation and tutorialStatus start at 0, so a new agent opens with the first talk
        /// at index 0.
        /// </summary>
        public OneAgent()
            : base()
        {
            this.name = "One";
            this.portraitSmall = "One";
            this.portraitLarge = "OneL";
            // Both constructors must call this. Without it the arrays stay null and startConvo's
            // call through them fails.
            setupConversations();
        }
        /// <summary>
        /// Loads a saved agent. tutorialStatus is not in the save, so it starts at 0 after loading.
        /// </summary>
        public OneAgent(BinaryReader r)
            : base()
        {
            this.name = "One";
            this.portraitSmall = "One";
            this.portraitLarge = "OneL";
            // Read after the loader has consumed the name string, matching writeData's order.
            nextConversation = r.ReadInt32();
            // Runs after the read, but the arrays do not depend on nextConversation, so the order
            // between the two does not matter.
            setupConversations();
        }
        void setupConversations()
        {
            // Indices here are the values stored in nextConversation and the saved file, so
            // reordering breaks existing saves.
            conversations = new Action[3];
            // Each method-group assignment binds to this instance, so the entries act on this
            // agent's own fields.
            conversations[0] = doSomethingConvo;
            conversations[1] = placeholderLoopConvo;
            conversations[2] = duringTutorialConvo;

            conversationFinishers = new Action[3];
            conversationFinishers[0] = doSomethingFinisher;
            conversationFinishers[1] = placeholderLoopFinisher;
            conversationFinishers[2] = duringTutorialFinisher;
        }

        /// <summary>
        /// Writes the name and then one int. tutorialStatus and currentConversation are not
        /// written.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write("One");
            w.Write(nextConversation);
        }

        /// <summary>
        /// For example, tutorialStatus 0 with nextConversation 1 builds the research loop, and
        /// tutorialStatus 1 builds index 2 whatever nextConversation holds.
        /// </summary>
        public override void startConvo()
        {
            switch (tutorialStatus)
            {
                case 0://convo choice 1
                    // Remembered so finishConvo runs the matching finisher even if
                    // nextConversation changes in between.
                    currentConversation = nextConversation;
                    // nextConversation must lie between 0 and 2, or the array access throws
                    // IndexOutOfRangeException.
                    conversations[nextConversation]();
                    break;
                case 1://convo 3
                    // Fixed at index 2. nextConversation is left alone here; the finisher sets it
                    // to 0 afterwards.
                    currentConversation = 2;
                    conversations[currentConversation]();
                    break;
                // No dialogue is created here, so finishConvo will see the previous dialogue, if
                // any, from SCREEN_MANAGER.
                default:
                    break;
            }
            
            
        }

        /// <summary>
        /// elapsed is not used. The return value tells the caller whether the conversation has
        /// ended.
        /// </summary>
        public override bool finishConvo(float elapsed)
        {
            // The finisher runs on every frame the closing dialogue is polled, until the caller
            // stops calling this method.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe)
            {
              // Runs the finisher that belongs to the conversation startConvo last recorded, not
              // the one nextConversation names now.
              conversationFinishers[currentConversation]();
            }
            return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe ? true : false;
        }

        /// <summary>
        /// A mostly linear explanation of cloning vats. All three root answers go to d1, and the
        /// only node with no options is d4_8.
        /// </summary>
        void doSomethingConvo()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Oh good you found me, and here I was worried I'd get to enjoy some quiet time.";
            DialogueTree d1 = new DialogueTree();
            d1.text = "I don't know. Why don't you use that charming personality of yours and go find some friends to bother?";
            t.addOption("Where should I go?", d1);
            t.addOption("What should I do?", d1);
            t.addOption("You created a mindless minion, now suggest something for me to do!", d1);
            DialogueTree d2 = new DialogueTree();

            d2.text = "You can show them your toys, they can fly around in your space ship, and if you really like them we can lobotomize them and wire their brains up in a jar next to yours.";
            d1.addOption("...", d2);

            
            DialogueTree d2_2 = new DialogueTree();
            d2_2.text = "Oh heavens yes, A nice small jar that I found laying around in the kitchen of my ship that you exploded. I believe it once held sandwiches or something.";
            DialogueTree d2_3 = new DialogueTree();
            d2_3.text = "Well it's a jar of pork sphincters now. Look, we need to have a cloning vat for every friend you make.";
            d2_2.addOption("Sandwiches don't come in jars!", d2_3);
            DialogueTree d2_4 = new DialogueTree();
            d2_4.text = "Let me break it down for you. You died trying to learn how to push a button. Have you died any times since then?";
            d2_3.addOption("Why?", d2_4);

            // "My brain is in a jar?" takes a two-node detour through d2_2 and d2_3 before it
            // rejoins d2_4. The other two answers go straight there.
            d2.addOption("My brain is in a jar?", d2_2);
            d2.addOption("Why would we lobotimize my friends?", d2_4);
            d2.addOption("Err, how's that jar part work exactly?", d2_4);

            DialogueTree d4_4 = new DialogueTree();
            d4_4.text = "You're still here bothering me because your brain controls your body remotely via a fancy cloning system. Do you think normal people can just die whenever they like?";
            d2_4.addOption("A few times.", d4_4);
            d2_4.addOption("No.", d4_4);
            d2_4.addOption("I dunno?", d4_4);
            DialogueTree d2_5 = new DialogueTree();
            d2_5.text = "They can't.";
            d4_4.addOption("I only know the things you tell me, so I assume I've been misinformed.", d2_5);
            d4_4.addOption("Eh, maybe?", d2_5);
            d4_4.addOption("It's not like I had a formal education on the subject.", d2_5);

            DialogueTree d4 = new DialogueTree();
            d4.text = "So assuming you go out there and make friends with someone, invite them onto your ship, and fly off to adventures with them, how long do you figure they'll last?";
            d2_5.addOption("Learn something new every day.", d4);
            d2_5.addOption("Darn, now I'm going to feel bad every time I explode one of them.", d4);
            d2_5.addOption("Well that sucks.", d4);
            DialogueTree d2_6 = new DialogueTree();
            d2_6.text = "I think we both know that by virtue of being your friend they'll be shot, blown up, sucked into space, or scattered across the side of an asteroid within the hour.";
            d4.addOption("I plan to only be friends with immortals.", d2_6);
            d4.addOption("Not long I suppose.", d2_6);
            DialogueTree d4_5 = new DialogueTree();
            d4_5.text = "Right, so in summary, no cloning vat = no friends playing on your ships with you.";
            d2_6.addOption("Those asteroids are tricky aren't they...", d4_5);
            d2_6.addOption("I resent your baseless presumption of my incompetence!", d4_5);
            d2_6.addOption("Eh, I just know how to have fun. That's all.",d4_5);
            DialogueTree d4_6 = new DialogueTree();
            d4_6.text = "We've got 6 cloning vats on this station. I repaired the one you are currently using, and another one can be easily repair with a bit of research.";
            d4_5.addOption("Aww..", d4_6);
            DialogueTree d4_7 = new DialogueTree();
            d4_7.text = "For every vat we repair you get another crew member. Anyone else you befriend will just have to wait here in the bar getting drunk while you have adventures.";
            d4_6.addOption("...", d4_7);
            // d4_8 is an empty node; choosing it ends the dialogue, and the finisher then gives
            // the quest.
            DialogueTree d4_8 = new DialogueTree();
            d4_7.addOption("Make friends, ask about research later. Got it.", d4_8);
            // Stored once every node is linked. Closing it later makes finishConvo run
            // doSomethingFinisher.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
        void doSomethingFinisher()
        {
            // Adds the find-crew quest that MarvAgent advances, and moves on to the research loop.
            PLAYER.currentGame.activeQuests.Add(new GoFindSomeCrew());
            // From now on, while tutorialStatus is 0, the research loop is the conversation that
            // starts.
            nextConversation = 1;
        }


        //first "loop conversation *if* we need it" gets into research question.
        void placeholderLoopConvo()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Are you still here?";
            DialogueTree d1 = new DialogueTree();
            // d1 has no text or options, so this is the only reply that ends the conversation
            // right away.
            t.addOption("Just leaving actually.", d1);

            DialogueTree d2 = new DialogueTree();
            d2.text = "Yeah, I was going to do a whole song and dance routine where I walked you through the research screen step by step but you know, couldn't be bothered.";
            t.addOption("You were going to explain the research screen to me.", d2);
            // Goes to the same empty d1, so backing out here also ends the conversation.
            d2.addOption("Oh I changed my mind, tell me later",d1);
            DialogueTree d3 = new DialogueTree();
            d3.text = "When you are out exploring you will often find data files that will allow us to unlock new technolgy. I'll need to decrypt it and research it first which costs resources.";
            d2.addOption("Great, so...maybe a summary?", d3);
            DialogueTree d3_2 = new DialogueTree();
            d3_2.text = "After sufficient resources have been spent, the research items will be unlocked. These can be anything from a new gun type to another cloning bay to increase your crew size.";
            d3.addOption("...",d3_2);
            DialogueTree d3_3 = new DialogueTree();
            // The key hint is read when the conversation is built, so it reflects the bindings at
            // that moment.
            d3_3.text = "You can access the research screen by pressing the " + CONFIG.keyBindings[KEYBINDS.SHOW_RESEARCH].tip + "key most of the time, or you can just click the little info box in the top right which says research.";
            d3_2.addOption("...",d3_3);
            DialogueTree d3_4 = new DialogueTree();
            d3_4.text = "Aaaand that's my summary of the research screen. Go away now.";
            d3_3.addOption("...",d3_4);

            // These options loop back to the root, so the only way out is "Just leaving".
            d3_4.addOption("Your summary sucked", t);
            d3_4.addOption("Didn't listen, I'll ask you again later.", t);
            d3_4.addOption("I'm feeling almost independent enough to try this strange new research screen on my own. Thanks!", t);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
        /// <summary>
        /// Builds a root, attaches the research branch to it through addResearchLoop, and then adds
        /// a leaving option that leads to an empty node.
        /// </summary>
        void coreDialogueLoop()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Are you still here?";

            // addResearchLoop adds an option on t and also links back to t, so the root must
            // already exist when it is called.
            addResearchLoop(t);

            DialogueTree d1 = new DialogueTree();
            t.addOption("Just leaving actually.", d1);
        }
        /// <summary>
        /// Attaches to any given root the same research explanation that placeholderLoopConvo
        /// builds inline. Every exit from it returns to that root.
        /// </summary>
        void addResearchLoop(DialogueTree tree)
        {
            DialogueTree d2 = new DialogueTree();
            d2.text = "Yeah, I was going to do a whole song and dance routine where I walked you through the research screen step by step but you know, couldn't be bothered.";
            tree.addOption("You were going to explain the research screen to me.", d2);
            // Back-edges to the caller's root make the research explanation repeatable from any
            // menu it is attached to.
            d2.addOption("Oh I changed my mind, tell me later", tree);
            DialogueTree d3 = new DialogueTree();
            d3.text = "When you are out exploring you will often find data files that will allow us to unlock new technolgy. I'll need to decrypt it and research it first which costs resources.";
            d2.addOption("Great, so...maybe a summary?", d3);
            DialogueTree d3_2 = new DialogueTree();
            d3_2.text = "After sufficient resources have been spent, the research items will be unlocked. These can be anything from a new gun type to another cloning bay to increase your crew size.";
            d3.addOption("...", d3_2);
            DialogueTree d3_3 = new DialogueTree();
            d3_3.text = "You can access the research screen by pressing the " + CONFIG.keyBindings[KEYBINDS.SHOW_RESEARCH].tip + "key most of the time, or you can just click the little info box in the top right which says research.";
            d3_2.addOption("...", d3_3);
            DialogueTree d3_4 = new DialogueTree();
            d3_4.text = "Aaaand that's my summary of the research screen. Go away now.";
            d3_3.addOption("...", d3_4);

            d3_4.addOption("Your summary sucked", tree);
            d3_4.addOption("Didn't listen, I'll ask you again later.", tree);
            d3_4.addOption("I'm feeling almost independent enough to try this strange new research screen on my own. Thanks!", tree);
            
        }
        /// <summary>
        /// Leaves nextConversation at 1, so while tutorialStatus is 0 every later talk repeats the
        /// research loop.
        /// </summary>
        void placeholderLoopFinisher()
        {
            nextConversation = 1;
        }
        /// <summary>
        /// Both replies lead to the empty d1, so either one closes the dialogue.
        /// </summary>
        void duringTutorialConvo()
        {
            DialogueTree t = new DialogueTree();
            t.text = "Aren't you supposed to be getting us a ship?";
            DialogueTree d1 = new DialogueTree();
            t.addOption("So the ship isn't in here? Ok, just checking.", d1);
            t.addOption("Yeah well I do what I want.", d1);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, t);
        }
        /// <summary>
        /// Runs after index 2 closes. tutorialStatus is not changed here, so while it stays 1,
        /// startConvo keeps choosing index 2.
        /// </summary>
        void duringTutorialFinisher()
        {
            // After the tutorial chat, the next normal conversation is the intro again.
            nextConversation = 0;
        }
    }
}
