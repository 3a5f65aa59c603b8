/*
 * Builds a randomly generated passenger agent who asks the player for a ride. The constructor
 * rolls a name, a reward (a blueprint the player lacks, or credits), a destination station
 * normally 2 to 14 sectors away, a credit value, personality numbers and the indices that fill in
 * its story text. startConvo drives dialogue in two stages: the first talk is a long introduction
 * built from the word lists, and later talks show a short accept prompt. finishConvo waits for the
 * dialogue to close and unpauses the session. If the closed dialogue carries opcode 1, it adds a
 * PassengerEscrow quest after the first talk or a ProceduralTaxiQuest after a later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;


namespace CoOpSpRpG
{
    public class GenericPassenger : NPCAgent
    {
        /// <summary>
        /// Words substituted for %other in the flavor templates; the index comes from
        /// convoRandomizer[2].
        /// </summary>
        static string[] others = { "mother", "father", "dad", "mom", "dog", "robot dog", "boyfriend", "girlfriend", "son", "daughter", "husband", "wife", "robot lover", "robot", "hair stylist",
                                  "neice", "friend", "guild leader", "brother", "sister",  "aunt", "unkle", "cat", "sentient botanical life partner", "gaming pc",
                                     "space lizard", "family brain crystal", "hair doner"};

        /// <summary>
        /// startDialogue picks one greeting at random each time it builds the introduction,
        /// independent of convoRandomizer.
        /// </summary>
        static string[] greetings = { "The registry shows you've got a ship, are you looking to take on passengers?",
                                        "Hi there, looking to take on passengers?",
                                        "Hey, think I could catch a ride?",
                                        "I'm trying to catch a ride, have you got some extra room on your ship?",
                                       "I would gladly pay you for transport on your ship.",
                                    "Don't suppose you're looking to take on passengers are you?",
                                 "You feel like making some cash by flying my sorry ass off this station?",
                                        "Hey, I think you might be my ticket out of this dump.",
                                    "I've got a transport job if you you're interested",
                                    "Care to do a bit of human transporting work? Only the legal variety of course.",
                                        "How would you like a new passenger on your ship?",
                                        "I can pay if you can take me where I need to go.",
                                        "By any chance are you running a taxi service?",
                                        "Lookin to take on passengers?",
                                        "Think you could give me a ride?",
                                        "You got space for a passenger?",
                                        "You got time to take me somewhere?"
                                    
                                    };
        /// <summary>
        /// Reasons why you want to move
        /// </summary>
        static string[] problem = {
                                      "this rash I've developed",
                                      "being broke all the time",
                                      "solving my crippling anxiety",
                                      "curing my boredom",
                                      "getting a job",
                                      "getting a better job",
                                      "getting out of this relationship i'm stuck in",
                                      "making some dinner",
                                      "finally curing my k-pop addiction",
                                      "this new parasite I've picked up",
                                      "ending the discrimination against sleep addicts",
                                      "waking from this advertisement hallucination",
                                      "finally scratching the itch on my virtual leg",
                                      "these alien worm babies in my stomach"
                                  };

        /// <summary>
        /// Fills the %qualifier token (not %qualify) via convoRandomizer[4]; only one flavor
        /// template contains it, the one about a job opening.
        /// </summary>
        static string[] qualify = {
                                      "horrible",
                                      "interesting",
                                      "opportune",
                                      "fortuitous",
                                      "recent"
                                  };
        /// <summary>
        /// Fills %have via convoRandomizer[1]; only the template about having something that
        /// requires travel uses it.
        /// </summary>
        static string[] have = {
                                      "baby",
                                      "family emergency",
                                      "work emergency",
                                      "mid life crisis",
                                      "tax audit",
                                      "short bout of insanity",
                                      "mid life crisis",
                                      "problem with some guy I need to shoot",
                                      "problem with some guys who want to shoot me",
                                    "nuclear electromagnetic flux induced cerebral expansion",
                                  };

        /// <summary>
        /// Fills %organ via convoRandomizer[5]; two flavor templates use it, both about a medical
        /// visit.
        /// </summary>
        static string[] organ = {
                                      "install my new robot liver",
                                      "install my new robot spleen",
                                      "replace the batteries in my spare brain",
                                      "fix my brain...thing...", 
                                      "reduce the amount of brain I could what with the thinking part of me", 
                                      "install a new hole in my head",
                                      "give me one of them fancy robot legs",
                                      "give me one of them fancy robot arms",
                                      "renew my presecription for ultra-heroin",
                                      "refill this big old bucket of pills for me",
                                      "put some sort of probe thing waaaay up inside of me",
                                      "take some pictures of my who's what you call it",
                                      "see if they have any replacement organs cheap enough for my health care plan",
                                      "remove some unwanted bits",
                                      "perform my annual hot air deflation",
                                      "add some parts...if you know what I mean.", 
                                      "shoot me with a big ol' lazer",
                                      "steal a bunch of my blood and yell at me for enjoying a beer every once in a while",
                                      "fix my vision with one of them computer eye balls",
                                      "do an ultrasound on the alien worm babies in my stomach"
                                  };
        
        /// <summary>
        /// Alright, what am I doing:
        /// </summary>
        static string[] flavor = {
                                     "I'm trying to get to the station where my %other lives.",
                                     "I'm trying to get to the station where my %other works.",
                                     "Trying to get to where my %other works to inquire about some %qualifier job opening.",
                                     "I'm on my way to visit my %other and see if I can figure out what to do about %problem.",
                                     "I'm trying to visit my %other, not too far from here.",
                                     "Finally got around to taking some time off to go and visit my %other",
                                     "I just badly need to escape this place. I've got my eyes on a new location.",
                                     "I'm having a %have that requires a bit of travel if you know what I mean.",
                                     "I go home bus slave. Mind your business.",
                                     "To the medical facility where they're going to %organ.",
                                     "God me an appointment with the doctor who's gonna %organ.",
                                     "My %other wants me to go, so I go. I don't ask questions.",
                                     "Well, %problem has become too much for me, so I'm leaving my %other forever to travel the galaxy.",
                                     "This station smells and I'm leaving. Don't much care where I go so I chose my destination by random.",
                                     "Time has come for me to see what can be done for %problem.",
                                     "Oh, there's this really neat place I have always wanted to see.",
                                     "Work. I just work and work and work. Hoping I might die some day what so I could stop with all the working."
                                 };

        
        
        /// <summary>
        /// Chooses the portrait set and is the only field besides name that writeData saves.
        /// </summary>
        public bool male;
        /// <summary>
        /// Set when the first conversation closes; after that, finishConvo treats an accepted
        /// dialogue as the taxi job rather than the escrow quest.
        /// </summary>
        public bool talked;
        /// <summary>
        /// Six indices into flavor, have, others, problem, qualify and organ, in that order, filled
        /// by pickRandomizers and read by startDialogue.
        /// </summary>
        int[] convoRandomizer;

        /// <summary>
        /// Rolled in [0, 0.1) at the end of the constructor; weighted three times in the credit
        /// formula.
        /// </summary>
        public float pyromania;
        /// <summary>
        /// Rolled in [0, 0.3).
        /// </summary>
        public float kleptomaina;
        /// <summary>
        /// Rolled as an integer from 600 to 1199.
        /// </summary>
        public float patience;
        /// <summary>
        /// Rolled in [2, 37).
        /// </summary>
        public float fancyPref;

        /// <summary>
        /// Sector of the chosen economy node; shown in the destination line and left at its default
        /// when the world has no economy nodes.
        /// </summary>
        public Point destinationGrid;
        public Vector2 destinationLocation;
        /// <summary>
        /// Id of the chosen node; the pick rejects a node whose id equals the player's current ship
        /// id.
        /// </summary>
        public ulong destinationID;
        /// <summary>
        /// Straight-line distance in sectors from the player's session grid to destinationGrid,
        /// e.g. 5 for grids (0,0) and (3,4).
        /// </summary>
        public float destDist;
        /// <summary>
        /// Phrase for the destination's station type, set by the switch in the constructor and used
        /// in the introduction's destination line.
        /// </summary>
        public string destDesc;
        /// <summary>
        /// Starts as blueprints and falls back to credits on a 20% roll, when no blueprint
        /// candidate remains, or when the destination is under 5 sectors away.
        /// </summary>
        public TaxiRewardType rewardType;

        /// <summary>
        /// Amount quoted in the credit-offer lines of both dialogues.
        /// </summary>
        public int creditValue;
        /// <summary>
        /// Meaningful only when rewardType stays blueprints; picked from research the player does
        /// not carry as a data chip.
        /// </summary>
        public uint researchRewardID;

        //credit value:
        const int baseValue = 200;
        /// <summary>
        /// Weights in the creditValue formula: baseValue, plus valuePerSector per sector of
        /// destDist, valuePerPreference per unit of fancyPref and valuePerAsshole per unit of
        /// pyromania*3 + kleptomaina.
        /// </summary>
        const int valuePerSector = 200;
        const int valuePerAsshole = 1000;
        const int valuePerPreference = 500;

        /// <summary>
        /// Takes the names already in use so the rolled name can avoid them; reads PLAYER, LOOTBAG
        /// and CHARACTER_DATA state while rolling the reward and destination.
        /// </summary>
        public GenericPassenger(List<string> usedNames) : base()
        {
            // Four times the 300 used by the named crew agents.
            stayDuration = 1200;

            talked = false;
            if (RANDOM.chance(AGENTBAG.defaultGirlNames.Length / AGENTBAG.defaultBoyNames.Length))
            {
                this.name = AGENTBAG.defaultGirlNames[RANDOM.Next(AGENTBAG.defaultGirlNames.Length)];
                while (AGENTBAG.defaultGirlNames.Length > usedNames.Count && usedNames.Contains(this.name)) this.name = AGENTBAG.defaultGirlNames[RANDOM.Next(AGENTBAG.defaultGirlNames.Length)];
                // Female passengers get the Gene3 portrait set and male ones Gene2; a reloaded
                // passenger uses the Passenger sets instead.
                portraitSmall = "Gene3";
                portraitLarge = "Gene3L";
                portraitTiny = "Gene3T";
                male = false;
            }
            else
            {
                this.name = AGENTBAG.defaultBoyNames[RANDOM.Next(AGENTBAG.defaultBoyNames.Length)];
                while (AGENTBAG.defaultBoyNames.Length > usedNames.Count && usedNames.Contains(this.name)) this.name = AGENTBAG.defaultBoyNames[RANDOM.Next(AGENTBAG.defaultBoyNames.Length)];
                portraitSmall = "Gene2";
                portraitLarge = "Gene2L";
                portraitTiny = "Gene2T";
                male = true;
            }

            rewardType = TaxiRewardType.blueprints;

            // One in five passengers offers credits outright; the rest try for a blueprint below.
            if (RANDOM.chance(0.2)) rewardType = TaxiRewardType.credits;

            if (rewardType == TaxiRewardType.blueprints)
            {
                List<uint> rewards = new List<uint>();
                // Candidates are the research ids in LOOTBAG category 27 that have no research
                // exclusion and are not already in the player's inventory as a data chip.
                foreach (uint research in LOOTBAG.researchCategories[27])
                {
                    if (CHARACTER_DATA.hasResearchExclusion(research)) continue;
                    bool good = true;

                    foreach (InventoryItem item in PLAYER.avatar.inventory)
                    {
                        if ((item != null) && (item.type == InventoryItemType.data_chip))
                        {
                            // Data chips are read as ResearchLoot and compared by lootId; one
                            // match is enough to drop the candidate.
                            if ((item as ResearchLoot).lootId == research)
                            {
                                good = false;
                                break;
                            }
                        }
                    }

                    if (good) rewards.Add(research);
                }

                // With no candidate left the passenger pays credits instead, so researchRewardID
                // is set only when a blueprint is offered.
                if (rewards.Count == 0) rewardType = TaxiRewardType.credits;
                else
                {
                    researchRewardID = rewards[RANDOM.Next(rewards.Count)];
                }
            }


            // Destination, distance, creditValue and destDesc are set only when the world has an
            // economy with at least one node; otherwise they keep their defaults.
            if (((PLAYER.currentWorld.economy != null) && (PLAYER.currentWorld.economy.nodes.Count > 0)))
            {
                EconomyNode n = PLAYER.currentWorld.economy.nodes[RANDOM.Next(PLAYER.currentWorld.economy.nodes.Count)];
                
                float dist = Vector2.Distance(new Vector2(n.grid.X, n.grid.Y), new Vector2(PLAYER.currentSession.grid.X, PLAYER.currentSession.grid.Y));
                
                int retries = 0;

                // Rerolls while the node's id equals the current ship's id or the distance is
                // outside 2 to 14 sectors; after 101 rerolls the loop stops and the last node is
                // used even if it fails these checks.
                while ((n.id == PLAYER.currentShip.id) || dist < 2 || dist > 14)
                {
                    n = PLAYER.currentWorld.economy.nodes[RANDOM.Next(PLAYER.currentWorld.economy.nodes.Count)];
                    dist = Vector2.Distance(new Vector2(n.grid.X, n.grid.Y), new Vector2(PLAYER.currentSession.grid.X, PLAYER.currentSession.grid.Y));

                    retries++;
                    if (retries > 100) break;
                }

                // Short trips never pay in blueprints: a node 4.5 sectors away forces credits even
                // if a blueprint was chosen above.
                if (dist < 5)
                {
                    rewardType = TaxiRewardType.credits;
                }

                destinationGrid = n.grid;
                destinationLocation = n.position;
                destinationID = n.id;
                destDist = dist;

                creditValue = (int)(baseValue + (destDist * valuePerSector) + (fancyPref * valuePerPreference) + ((pyromania * 3 + kleptomaina) * valuePerAsshole));

                // The station type picks the phrase for the destination line; all three mine types
                // read as a small asteroid and any unlisted type as a plain station.
                switch (n.type)
                {
                    case EconomicStationType.farm:
                        destDesc = "farming station"; break;
                    case EconomicStationType.mega_mall:
                        destDesc = "big economic hub"; break;
                    case EconomicStationType.independent_trade:
                        destDesc = "small trading hub"; break;
                    case EconomicStationType.electronics_lab:
                        destDesc = "science station"; break;
                    case EconomicStationType.factory:
                        destDesc = "factory station"; break;
                    case EconomicStationType.alloy_smelter:
                        destDesc = "smelting station"; break;
                    case EconomicStationType.smelter:
                        destDesc = "smelting station"; break;
                    case EconomicStationType.refinery:
                        destDesc = "refinery"; break;
                    case EconomicStationType.gold_mine:
                        destDesc = "small asteroid"; break;
                    case EconomicStationType.iron_mine:
                        destDesc = "small asteroid"; break;
                    case EconomicStationType.titanium_mine:
                        destDesc = "small asteroid"; break;
                    case EconomicStationType.shipyard:
                        destDesc = "shipyard"; break;
                    default:
                        destDesc = "station"; break;

                }
            }

            pyromania = (float)(RANDOM.NextDouble() * 0.1);
            kleptomaina = (float)(RANDOM.NextDouble() * 0.3);

            patience = RANDOM.Next(600) + 600; 

            fancyPref = ((float)RANDOM.NextDouble() * 35) + 2;

            // Must run before startDialogue, which indexes the word lists through convoRandomizer.
            pickRandomizers();
        }

        /// <summary>
        /// Restores only the name and sex; destination, reward and randomizers are not saved, so
        /// the randomizers are picked afresh here.
        /// </summary>
        public GenericPassenger(BinaryReader r)
            : base()
        {
            // Reads in the order writeData writes after its "Passenger" tag; the tag itself is not
            // read here, so the reader must already be past it.
            name = r.ReadString();
            male = r.ReadBoolean();

            pickRandomizers();

            if (male)
            {
                portraitSmall = "PassengerM";
                portraitLarge = "PassengerML";
            }
            else
            {
                portraitSmall = "PassengerF";
                portraitLarge = "PassengerFL";
            }
        }

        /// <summary>
        /// The type tag goes first, ahead of the fields the reading constructor consumes.
        /// </summary>
        public override void writeData(BinaryWriter w)
        {
            w.Write("Passenger");

            w.Write(name);
            w.Write(male);
        }

        /// <summary>
        /// Every passenger reports a quest.
        /// </summary>
        public override bool hasQuest()
        {
            return true;
        }

        /// <summary>
        /// Not saved, so after a reload the first startConvo again shows the full introduction.
        /// </summary>
        bool triggered = false;

        /// <summary>
        /// The first call builds the long introduction and later calls build the short accept
        /// prompt; each call replaces SCREEN_MANAGER.dialogue.
        /// </summary>
        public override void startConvo()
        {
            if (!triggered)
            {
                triggered = true;
                startDialogue();
            }
            else chooseDialogue();
        }

        /// <summary>
        /// Returns true once there is no dialogue or it is flagged removeMe; quest handling runs
        /// only in the second case and branches on whether this was the first conversation.
        /// </summary>
        public override bool finishConvo(float elapsed)
        {
            // Both dialogue builders pause the session, so it is resumed here when the dialogue
            // closes.
            if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe)
            {
                PLAYER.currentSession.unpause();

                if (talked)
                {
                    // Opcode 1 is the value given to the accepting node in chooseDialogue;
                    // accepting creates the taxi job, hides this agent and switches to ship
                    // navigation.
                    if (SCREEN_MANAGER.dialogue.opcode == 1)
                    {
                        ProceduralTaxiQuest q = new ProceduralTaxiQuest(this);
                        // Any exception from adding the quest is swallowed; the agent is still
                        // hidden and the screen still changes.
                        try
                        {
                            PLAYER.currentGame.activeQuests.Add(q);
                        }
                        catch
                        {
                            //problem adding
                        }
                        PLAYER.currentGame.agentTracker.hideAgent(this);
                        SCREEN_MANAGER.goto_screen("Ship Navigation");
                    }
                }
                else
                {
                    //this is their first convo
                    talked = true;

                    //did they get a quest?
                    if (SCREEN_MANAGER.dialogue.opcode == 1)
                    {
                        //problem passenger:
                        PassengerEscrow q = new PassengerEscrow(this);
                        // As above, a failure to add is ignored and the map screen still opens.
                        try
                        {
                            PLAYER.currentGame.activeQuests.Add(q);
                        }
                        catch
                        {
                            //problem adding
                        }

                        SCREEN_MANAGER.goto_screen("map");
                    }
                }
            }

            return ((SCREEN_MANAGER.dialogue == null) || ((SCREEN_MANAGER.dialogue != null) && (SCREEN_MANAGER.dialogue.removeMe)));
        }

        /// <summary>
        /// Indices are rolled once per object, so the story text stays fixed for the object's
        /// lifetime; the slot order must match the lookups in startDialogue.
        /// </summary>
        void pickRandomizers()
        {
            convoRandomizer = new int[6];

            convoRandomizer[0] = RANDOM.Next(flavor.Length);
            convoRandomizer[1] = RANDOM.Next(have.Length);
            convoRandomizer[2] = RANDOM.Next(others.Length);
            convoRandomizer[3] = RANDOM.Next(problem.Length);
            convoRandomizer[4] = RANDOM.Next(qualify.Length);
            convoRandomizer[5] = RANDOM.Next(organ.Length);
        }

        /// <summary>
        /// Short prompt for a passenger already talked to: the offer, then a risk warning, and only
        /// the warning's accept option reaches the opcode 1 node; every refusal leads to an empty
        /// node.
        /// </summary>
        void chooseDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree tree = new DialogueTree();
            DialogueTree no = new DialogueTree();
            DialogueTree check_credits = new DialogueTree();
            DialogueTree concurrence = new DialogueTree();
            concurrence.opcode = 1;

            // The prompt text follows rewardType, and only the credits case quotes creditValue.
            switch (rewardType)
            {
                case TaxiRewardType.credits:
                    tree.text = "<Transport this passenger in exchange for " + creditValue.ToString() + " credits?>";
                    break;
                case TaxiRewardType.blueprints:
                    tree.text = "<Transport this passenger in exchange for a random blueprint?>";
                    break;
                case TaxiRewardType.item:
                    tree.text = "<Transport this passenger in exchange for a rare item?>";
                    break;
            }

            tree.addOption("Accept.", check_credits);
            tree.addOption("Reject.", no);

            check_credits.text = "<Warning, you are inviting a stranger onto your ship. You might want to keep an eye on them.>";
            check_credits.addOption("I understand, accept mission.", concurrence);
            check_credits.addOption("Wait, there are risks? nevermind.", no);

            // DialogueSelectRev2 receives this agent along with the tree's root.
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree);
        }

        /// <summary>
        /// Builds the first-meeting chain of greeting, story, destination and offer; the opcode 1
        /// node is reached only through the "Let me check my map" options.
        /// </summary>
        void startDialogue()
        {
            PLAYER.currentSession.pause();

            DialogueTree tree = new DialogueTree();
            DialogueTree convo2 = new DialogueTree();
            DialogueTree convo3 = new DialogueTree();
            DialogueTree convo4 = new DialogueTree();
            DialogueTree convo5 = new DialogueTree();
            DialogueTree concurrence = new DialogueTree();
            concurrence.opcode = 1;
            DialogueTree no = new DialogueTree();

            tree.text = greetings[RANDOM.Next(greetings.Length)];
            tree.addOption("Where you headed?", convo2);
            tree.addOption("Sorry, not taking passengers.", no);

            // Each token is replaced wherever it appears and a template without it is left
            // unchanged; e.g. the "%other lives" template with convoRandomizer[2] pointing at
            // "cat" becomes "...where my cat lives."
            string initialDestText = flavor[convoRandomizer[0]];
            initialDestText = initialDestText.Replace("%have", have[convoRandomizer[1]]);
            initialDestText = initialDestText.Replace("%other", others[convoRandomizer[2]]);
            initialDestText = initialDestText.Replace("%problem", problem[convoRandomizer[3]]);
            initialDestText = initialDestText.Replace("%qualifier", qualify[convoRandomizer[4]]);
            initialDestText = initialDestText.Replace("%organ", organ[convoRandomizer[5]]);

            convo2.text = initialDestText;
            convo2.addOption("Where exactly?", convo3);
            // The distance goes through Math.Round, which rounds halves to even: 6.5 reads as 6
            // and 7.6 as 8 sectors.
            string destDetails = "My destination is a " + destDesc + " in sector " + destinationGrid.ToString() + " which is about " + (Math.Round(destDist)).ToString() + " sectors from here.";
            convo3.text = destDetails;
            convo3.addOption("And what's your offer?", convo4);
            convo3.addOption("That's way too far, sorry maybe next time.", no);
            
            // Credits lead straight to the map option, while blueprints add a branch that names
            // the blueprint.
            switch (rewardType)
            {
                case TaxiRewardType.credits:
                    convo4.text = "Well I can pay you of course. How does " + creditValue.ToString() + " credits sound?";
                    convo4.addOption("Let me check my map", concurrence);
                    break;
                case TaxiRewardType.blueprints:
                    convo4.text = "I don't have much cash, but I'm really good at hunting down rare blueprints. Maybe we could work out some sort of deal?";
                    convo4.addOption("Let me check my map", concurrence);
                    convo4.addOption("What type of blueprint have you got?", convo5);
                    // Names the blueprint from LOOTBAG.tips, else from the module's tip via
                    // TILEBAG, else uses a generic line; any exception from these lookups also
                    // yields the generic line.
                    try
                    {
                        if (LOOTBAG.tips.ContainsKey(researchRewardID))
                            convo5.text = "I can get you a " + LOOTBAG.tips[researchRewardID] + " blueprint. It should be one you don't have yet.";
                        else if (LOOTBAG.modules.ContainsKey(researchRewardID))
                            convo5.text = "I can get you a " + TILEBAG.getModule(LOOTBAG.modules[researchRewardID]).tip.tip + " blueprint. It should be one you don't have yet.";
                        else
                            convo5.text = "I can get you a blueprint that you don't already have. Maybe It'll be one you've been looking for, I dunno. No promises.";
                    }
                    catch
                    {
                        convo5.text = "I can get you a blueprint that you don't already have. Maybe It'll be one you've been looking for, I dunno. No promises.";

                    }
                    convo5.addOption("Let me check my map", concurrence);
                    convo5.addOption("Sorry, I think you've got the wrong guy.", no);
                    break;
                case TaxiRewardType.item:
                    convo4.text = "I've got a shiny gadget I can give you. Doesn't do me much good since I'm not the captain of a starship.";
                    break;
            }

            // Added for every reward type, after the type-specific options.
            convo4.addOption("Sorry, I think you've got the wrong guy.", no);

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, tree);
        }
    }
}
