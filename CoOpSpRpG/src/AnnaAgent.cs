/*
 * Runs Anna's conversations as a small state machine keyed on favor, which is also the only state
 * she saves. startConvo calls conversationLoop, which picks one dialogue builder by favor. Each
 * builder assembles a DialogueTree graph and installs it as SCREEN_MANAGER.dialogue. Once that
 * dialogue is marked removeMe, finishConvo reads its opcode, which the builders set on the trees'
 * end nodes, and uses it to change the active quest list and favor, so the next startConvo can
 * pick a different builder. The builders only set opcodes 2 through 6, and finishConvo has a case
 * for each of them.
 */
using System.IO;
namespace CoOpSpRpG
{
	public class AnnaAgent : NPCAgent
	{
		/// <summary>
		/// Each value from 0 to 4 selects a builder in conversationLoop, and any other value falls
		/// to doInfiniteLoop. finishConvo only ever sets it to 1 or 3. writeData saves it as an
		/// Int32.
		/// </summary>
		public int favor = 0;

		/// <summary>
		/// A new Anna starts at favor 0, the first-meeting stage.
		/// </summary>
		public AnnaAgent()
		{
			name = "Anna";
			portraitSmall = "Anna";
			portraitLarge = "AnnaL";
			portraitTiny = "AnnaT";
		}
		/// <summary>
		/// Loads an Anna saved by writeData. The reader must already be past the "Anna" string that
		/// writeData writes first, because only favor and the trailing flag are read here. The
		/// portrait names are fixed, not loaded.
		/// </summary>
		public AnnaAgent(BinaryReader r)
		{
			name = "Anna";
			portraitSmall = "Anna";
			portraitLarge = "AnnaL";
			portraitTiny = "AnnaT";
			favor = r.ReadInt32();
			r.ReadBoolean();//no longer used adopted flag
		}

		/// <summary>
		/// Writes the type name, then favor, then a constant false so the layout still matches the
		/// ReadBoolean in the loading constructor.
		/// </summary>
		public override void writeData(BinaryWriter w)
		{
			w.Write("Anna");
			w.Write(favor);
			w.Write(false);
		}

		public override void startConvo()
		{
			conversationLoop();
		}
		/// <summary>
		/// Returns true when no dialogue is showing or the current one is marked removeMe; the
		/// opcode is applied in that same removeMe case. Opcode 2 adds FeedPiratesQuest, 3 and 6
		/// add KillSmallPirates, and 4, 5 and 6 move a named quest from stage 0 to 1.
		/// </summary>
		public override bool finishConvo(float elapsed)
		{
			// With no dialogue left, there is no opcode to apply.
			if (SCREEN_MANAGER.dialogue != null && SCREEN_MANAGER.dialogue.removeMe)
			{
				// The sources in this class are: the option node in doFirstEverConvo sets 2, opt51
				// sets 3, completeSmallOfferBig's close sets 4, the close nodes in the station
				// builders and doInfiniteLoop set 5, and opt64 sets 6.
				switch (SCREEN_MANAGER.dialogue.opcode)
				{
					// Every leaf of doFirstEverConvo is the opcode-2 node, refusals included, so a
					// finished first meeting moves favor from 0 to 1.
					case 2:
						PLAYER.currentGame.activeQuests.Add(new FeedPiratesQuest());
						favor = 1;
						break;
					case 3:
						// KillSmallPirates is skipped when a quest named bust_pirates is already
						// active, so a second copy isn't added. favor still becomes 3 either way.
						bool giveBuffs = true;
						foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
							if (quest.name == "bust_pirates")
								giveBuffs = false;
						if (giveBuffs)
							PLAYER.currentGame.activeQuests.Add(new KillSmallPirates());
						
						favor = 3;
						break;
					// Only a quest still at stage 0 moves to 1, so applying this opcode again
					// changes nothing. favor is left as it was, so the next conversation uses the
					// same builder.
					case 4:
						foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
							if (quest.name == "bust_pirates_2" && quest.stage == 0)
								quest.stage = 1;
						break;
					// This is the same stage step as opcode 4, but for bust_pirates_3. favor is
					// not touched, so the builder that produced it runs again next time; for
					// example, favor 3 keeps giving waitingSmallOfferstation.
					case 5:
						foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
							if (quest.name == "bust_pirates_3" && quest.stage == 0)
								quest.stage = 1;
						break;
					// Combines opcode 5's stage step with opcode 3's quest grant, but adds
					// KillSmallPirates without checking for bust_pirates. offerSmallUpgradeStation
					// only routes to opt64 when that check passed while its tree was being built.
					case 6:
						foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
							if (quest.name == "bust_pirates_3" && quest.stage == 0)
								quest.stage = 1;
						PLAYER.currentGame.activeQuests.Add(new KillSmallPirates());
						favor = 3;
						break;

				}
			}
			return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe;
		}

		/// <summary>
		/// First meeting. All nodes are created up front and then linked with addOption, so one
		/// node can be shared by several parents; for example, opt3 is reached from both opt2 and
		/// opt16. Every exit, including each refusal, lands on the single option node.
		/// </summary>
		void doFirstEverConvo()
		{
			// RANDOM.Next(6) picks one of the six greetings in cases 0 to 5; for example, 4 gives
			// "Here to waste my time?".
			int blurb = RANDOM.Next(6);

			DialogueTree subtree = new DialogueTree();
			DialogueTree option = new DialogueTree();

			// This is the shared end node, and its opcode 2 is the value finishConvo's case 2 acts
			// on.
			option.opcode = 2;

			switch (blurb)
			{
				case 0:
					subtree.text = ("What do you want?");
					break;
				case 1:
					subtree.text = ("I see you're already strutting around like you own the place.");
					break;
				case 2:
					subtree.text = ("Can I help you leave sooner?");
					break;
				case 3:
					subtree.text = ("You better be staying out of trouble.");
					break;
				case 4:
					subtree.text = ("Here to waste my time?");
					break;
				case 5:
					subtree.text = ("You haven't touched anything have you?");
					break;
			}

			DialogueTree opt2 = new DialogueTree();
			DialogueTree opt3 = new DialogueTree();
			DialogueTree opt4 = new DialogueTree();
			DialogueTree opt5 = new DialogueTree();
			DialogueTree opt6 = new DialogueTree();
			DialogueTree opt7 = new DialogueTree();
			DialogueTree opt8 = new DialogueTree();
			DialogueTree opt9 = new DialogueTree();
			DialogueTree opt10 = new DialogueTree();
			DialogueTree opt11 = new DialogueTree();
			DialogueTree opt12 = new DialogueTree();
			DialogueTree opt13 = new DialogueTree();
			DialogueTree opt14 = new DialogueTree();
			DialogueTree opt15 = new DialogueTree();
			DialogueTree opt16 = new DialogueTree();

			subtree.addOption("Pretty nice little fort you've got here.", opt2);

			opt2.text = ("I'm watching you. Don't try anything stupid while you're here.");
			opt2.addOption("So where do you get some coffee around here?", opt16);
			opt2.addOption("I'm up to any challenge, no matter how unreasonable.", opt3);

			opt16.text = ("Did you try the bartender?");
			opt16.addOption("Is that a joke?", opt3);
			opt16.addOption("Oh alright, I'll try that.", option);

			opt3.text = ("I thought you were going to be leaving sooner. Is there some way I can help you finish your business here?");
			opt3.addOption("Hey, so I've got some questions.", opt4);
			opt3.addOption("Nope, just passing through.", option);

			opt4.text = ("Great. Unfortunately I'm far too busy to answer questions from people I don't like.");
			opt4.addOption("Too busy? You're sitting here drinking...is that rum?", opt5);
			opt4.addOption("Oh...well nevermind then.", option);

			opt5.text = ("It slightly resembles rum and yes, as you can clearly see the sky is dark, so it must be evening, which means unless you are here to deliver more rum, you are interfering with the important night shift business that I intend to be conducting all night long.");
			opt5.addOption("I could deliver rum...erm or snacks...or whatever...you remember I can cross the blockade right?", opt6);

			opt6.text = ("Huh...");
			opt6.addOption("huh?", opt7);

			opt7.text = ("...");
			opt7.addOption("...", opt8);

			// All three answers lead to opt9, so this choice does not change the outcome.
			opt8.text = ("...Okay weirdo. You wanna be friends and share stories and hang out and stuff?");
			opt8.addOption("Yes that sounds great", opt9);
			opt8.addOption("Actually I want answers but...", opt9);
			opt8.addOption("Not really...", opt9);

			opt9.text = ("Shut up. How about you go and do your fancy crossing the blockade thing and bring my people some food.");
			opt9.addOption("That sounds easy enough.", opt10);
			opt9.addOption("You shut up!...also that sounds easy enough.", opt10);

			opt10.text = ("Great, so we agree. You go away, and if we meet again you'll have something better for me to drink than this toilet wine, and then we'll be great buddies. Sound good?");
			opt10.addOption("I mean, typically a job like this pays more than friendship.", opt11);

			opt11.text = ("Fine, uuh...oh I know, you can have friendship. You bring us food, and friendship is yours to take.");
			opt11.addOption("I mean, wait are we in a loop here?", opt12);

			opt12.text = ("Shut up. Uhh, I mean no...friendship is the name we gave to the new warship we've been gluing together. I guess I see why that would be confusing. You like warships?");
			opt12.addOption("I pretty much live in them!", opt13);

			opt13.text = ("Oh you'll love this one then. It's got missiles and like...lasers or something I don't know look do you want the job?");
			opt13.addOption("Sure, I'll do it.", opt15);
			opt13.addOption("Sure, but why'd you name it friendship?", opt14);
			opt13.addOption("No, but if I change my mind I'll come back and we can have this exact conversation again.", option);

			opt14.text = ("Ugh, I know right? So we've got this genius tech named Gary but he's not right in the head and I swear to...wait, I said no answers until you finish the job.");
			opt14.addOption("Yeah okay.", opt15);

			opt15.text = ("Great, I love our little chats. Now if you don't mind it's getting late and I'm less than 500ml into tonight's agenda.");
			opt15.addOption("Goodbye.", option);

			// Assigning SCREEN_MANAGER.dialogue is what shows the tree, and finishConvo later
			// checks this same object.
			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}

		/// <summary>
		/// Stage-1 reminder: the same six random greetings, then a fixed two-step exchange. Its end
		/// node is given no opcode, unlike doFirstEverConvo's, so nothing here moves favor off 1.
		/// </summary>
		void doWaitingForFood()
		{
			int blurb = RANDOM.Next(6);

			DialogueTree subtree = new DialogueTree();
			DialogueTree option = new DialogueTree();
			switch (blurb)
			{
				case 0:
					subtree.text = ("What do you want?");
					break;
				case 1:
					subtree.text = ("I see you're already strutting around like you own the place.");
					break;
				case 2:
					subtree.text = ("Can I help you leave sooner?");
					break;
				case 3:
					subtree.text = ("You better be staying out of trouble.");
					break;
				case 4:
					subtree.text = ("Here to waste my time?");
					break;
				case 5:
					subtree.text = ("You haven't touched anything have you?");
					break;
			}

			DialogueTree opt2 = new DialogueTree();
			DialogueTree opt3 = new DialogueTree();

			subtree.addOption("Hello again.", opt2);

			opt2.text = ("Are you here to deliver more drinks?");
			opt2.addOption("Uhh...not yet.", opt3);

			opt3.text = ("Then go away.");
			opt3.addOption("Okay.", option);

			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}

		void offerSmallUpgradeStation()
		{
			DialogueTree subtree = new DialogueTree();
			
			DialogueTree user = new DialogueTree();
			DialogueTree close = new DialogueTree();

			DialogueTree option = new DialogueTree();
			DialogueTree option2 = new DialogueTree();
			DialogueTree option3 = new DialogueTree();
			DialogueTree option4 = new DialogueTree();
			DialogueTree option5 = new DialogueTree();
			DialogueTree option6 = new DialogueTree();
			DialogueTree option7 = new DialogueTree();
			DialogueTree option8 = new DialogueTree();
			DialogueTree option9 = new DialogueTree();
			DialogueTree option10 = new DialogueTree();
			DialogueTree option11 = new DialogueTree();
			DialogueTree option12 = new DialogueTree();
			DialogueTree option13 = new DialogueTree();
			DialogueTree option14 = new DialogueTree();
			DialogueTree option15 = new DialogueTree();
			DialogueTree option23 = new DialogueTree();
			DialogueTree option26 = new DialogueTree();
			DialogueTree option28 = new DialogueTree();
			DialogueTree option29 = new DialogueTree();
			DialogueTree option30 = new DialogueTree();
			DialogueTree option31 = new DialogueTree();
			DialogueTree option33 = new DialogueTree();
			DialogueTree option35 = new DialogueTree();
			DialogueTree opt36 = new DialogueTree();
			DialogueTree opt37 = new DialogueTree();
			DialogueTree opt38 = new DialogueTree();
			DialogueTree opt39 = new DialogueTree();
			DialogueTree opt40 = new DialogueTree();
			DialogueTree opt41 = new DialogueTree();
			DialogueTree opt42 = new DialogueTree();
			DialogueTree opt43 = new DialogueTree();
			DialogueTree opt44 = new DialogueTree();
			DialogueTree opt45 = new DialogueTree();
			DialogueTree opt46 = new DialogueTree();
			DialogueTree opt47 = new DialogueTree();
			DialogueTree opt50 = new DialogueTree();
			DialogueTree opt51 = new DialogueTree();
			DialogueTree opt64 = new DialogueTree();

			close.opcode = 5;
			opt51.opcode = 3;

			opt64.opcode = 6;

			subtree.text = ("Have you tried bothering some of the other bar patrons? Unlike myself, many of them are polite reasonable people who don't want to be left alone.");
			subtree.addOption("About the shops here...", option);
			subtree.addOption("Maybe I can ask you a question or two?", opt36);
			subtree.addOption("I'm leaving now.", user);

			option.text = ("Something wrong with them?");
			option.addOption("I expect constantly increasing tech or I start posting on the forums.", option2);

			option2.text = ("The shops here are not for your benefit. What they sell is reserved for allies of the cove.");
			option2.addOption("Ahh, right. So what makes you an ally of the cove?", option3);

			option3.text = ("I don't know...uuh...go blow up...an enemy space station! Yes that's it.");
			option3.addOption("So...if I blow up space stations you will sell me stuff?", option4);

			option4.text = ("Yeah sure. Sounds like a reasonable arrangement.");
			option4.addOption("Does everyone go through this process?", option5);

			option5.text = ("Hah, yes, every random stranger who shows up after having crossed the blockade claiming to be an immortal god with an unlimited supply of warships and an unexplainable desire to help goes through this process.");
			// This is evaluated while the tree is built, so the branch offered depends on the
			// quests active when the conversation opens, not when it ends.
			bool close3 = true;
			
			foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
				if (quest.name == "bust_pirates")	
					close3 = false;
			// Both choices show the same text and differ only in their target: the patrol-ship
			// request when no bust_pirates quest is active, otherwise close.
			if (close3)
				option5.addOption("That seams reasonable I guess.", option6);
			else
				option5.addOption("That seams reasonable I guess.", close);

			option6.text = ("Hey, on second thought, if you're so eager to do insane things to win my favor, why don't you go pick a fight or two with some of the other factions' patrol ships.");
			option6.addOption("Hmm, sounds like something I'd do.", option7);

			option7.text = ("Use Friend-ship if you like, or don't. I don't care. Just make sure they know that people coming from our little hideout are bloodthirsty and not afraid to die in a gunfight. That would make my life significantly easier.");
			option7.addOption("Anyone in particular you want attacked?", option11);

			option11.text = ("Nope, just any of the smaller patrol ships. Bonus points if you say something really sassy while they are blowing you up.");
			option11.addOption("Sassy, okay noted.", option8);

			option8.text = ("Great talk. I'm sure you won't come back alive, but if you do we'll be such good friends. I can almost feel your anticipation. Go along now.");
			option8.addOption("Okay.", opt64);

			opt36.text = ("That was one question. I'll allow two total.");
			opt36.addOption("I understand the people here are mostly economic refugees?", option9);
			opt36.addOption("You wanna join forces against the SSC?", option26);
			opt36.addOption("Have you found a place to buy coffee around here?", option35);

			option9.text = ("We're not refugees, this is our home, we were born here.");
			option9.addOption("Economic...outcasts?", option10);

			option10.text = ("No, we've been trapped here, not really kicked out of anywhere.");
			option10.addOption("Economic...prisoners?", option12);

			option12.text = ("Look, I see what you're getting at. What's your point?");
			option12.addOption("SSC kinda seems like the badguy, what's the deal?", option13);

			option13.text = ("I wish it was that simple.");
			option13.addOption("SSC built the blockade right?", option14);

			option14.text = ("No, we built the blockade.");
			option14.addOption("That sounds like a dumb thing to do.", option15);

			option15.text = ("Yup, can't disagree. But the jobs were gone when terraforming ended. SSC offered work, many took it.");
			option15.addOption("Why not move somewhere else?", option23);

			option26.text = ("Uuh, no. That's dumb. Also join forces with who? with you?");
			option26.addOption("Aren't you sick of living behind the blockade they built?", option28);

			option28.text = ("Yeah well you see, that's sort of the core issue right there. SSC ordered and funded the blockade, but they didn't exactly build it. We built it.");
			option28.addOption("Why would you do that?", option29);

			option29.text = ("When terraforming stopped everyone was immediately out of work. There was no blockade project at first, they just let things sit, waited until local geography had divided us into varying degrees of desperate.");
			option29.addOption("...", option23);

			option35.text = ("Coffee? I wish. Since the blockade went up we have a hard enough time buying corn syrup.");
			option35.addOption("Damnit. What rotten luck.", option33);

			option33.text = ("Yeah, I guess when terraforming stopped everyone was immediately out of work. SSC didn't put the blockade up immediately, they waited until local geography had divided us into different economic classes.");
			option33.addOption("I meant the lack of coffee but do go on...", option23);

			option23.text = ("The rich and the well off moved themselves to the more productive belts and set up camp. SSC goons had use for them I suppose.");
			option23.addOption("And the rest?", option30);

			option30.text = ("We set up camp where we worked, which means here. These asteroid dust clouds absorb almost all of the useful EM radiation and leave behind a little infared which means solar power sucks and crops don't grow.");
			option30.addOption("How does that lead to blockade?", option31);

			option31.text = ("Slowly, over multiple generations. My parents saw it go up, and their parents were the generation that spent the last of their savings importing food when our exports were no longer worth anything.");
			option31.addOption("Seems like quite the project", opt37);

			opt37.text = ("Yes, and for a long time the blockade construction was the only job anyone had around here. It really created a lot of internal division and conflict. Our friends and family were building a prison for us.");
			opt37.addOption("Did you work on it?", opt38);

			opt38.text = ("No, I had a small ship at the time and I spent a good deal of effort trying to punish people for trying to earn the credits to feed their families.");
			opt38.addOption("Sounds like gratifying work", opt39);

			opt39.text = ("Yeah. Anyways, I'm not that person anymore.");
			opt39.addOption("Seems like when you stop fighting, they win.", opt40);
			opt39.addOption("I understand why you would give up.", opt41);

			opt40.text = ("When I had any fight left in me, it wasn't any different than it is now. Us versus our own kind. The SSC turned us against each other so effectively there was never any hope of fixing the real problem.");
			opt40.addOption("So lets unite the people with friendship!", opt42);

			opt41.text = ("It wasn't a fight I could win. I eventually realized that the real battle had been lost generations ago and all I was doing was making a bad situation worse. That's why now I just try to help people if I can. Which usually means shooting people like you (no offense).");
			opt41.addOption("So lets unite the people with friendship!", opt42);

			opt42.text = ("Sigh...I know you can't grasp the complexity of this situation because you're clearly a crazy person...but these feuds have gone on so long that the clans are trapped. The only possible resolution must come from obliteration of one faction.");
			opt42.addOption("Ahh, no I meant use friend-ship to blow up your enemies...Like all of them.", opt43);

			opt43.text = ("You...Well I guess I deserved that one. Ha Ha, funny. Now please go away again, your plan is stupid.");
			opt43.addOption("Stupid plans have always worked for me...", opt44);

			opt44.text = ("Well great, here's an idea then: Take friend-ship, paint some scary stuff on it (or lots of little hearts for all I care), and go show our enemies how bloodthirsty pirates' cove fighters are!");
			opt44.addOption("Ohh exciting, and then you pay me?", opt45);

			opt45.text = ("I...You'll be dead.");
			opt45.addOption("So?", opt46);

			opt46.text = ("Well since you'll be dead, I'll pay whatever you like!");
			opt46.addOption("Yay I want 20,000 credits!", opt47);

			opt47.text = ("20,000 credits! To have all of my enemies vanquished, my reputation as a helpless passifist cleared, and your irritation removed? what a bargain!");
			opt47.addOption("Yep, problem solved. it's a deal.", opt50);

			opt50.text = ("I'm speechless. I've never met anyone so willing to get blown up before. Honestly if you come back alive I might even start being nice to you.");
			opt50.addOption("Ooh, I'm going to remember you said that.", opt51);

			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}

		/// <summary>
		/// Stage-3 reminder. Only the shops path carries an opcode (5 on close), which advances a
		/// stage-0 bust_pirates_3 quest without changing favor. Nevermind ends at user.
		/// </summary>
		void waitingSmallOfferstation()
		{
			DialogueTree subtree = new DialogueTree();
			DialogueTree user = new DialogueTree();

			DialogueTree close = new DialogueTree();
			close.opcode = 5;

			DialogueTree option = new DialogueTree();
			DialogueTree option2 = new DialogueTree();
			DialogueTree option3 = new DialogueTree();
			DialogueTree option4 = new DialogueTree();
			DialogueTree option5 = new DialogueTree();

			subtree.text = ("Aren't you supposed to be out dying in glorious combat for whatever my cause happens to be?");
			subtree.addOption("About the shops here...", option);
			subtree.addOption("Nevermind", user);

			option.text = ("Something wrong with them?");
			option.addOption("I expect constantly increasing tech or I start posting on the forums.", option2);

			option2.text = ("The shops here are not for your benefit. What they sell is reserved for allies of the cove.");
			option2.addOption("Ahh, right. So what makes you an ally of the cove?", option3);

			option3.text = ("I don't know...uuh...go blow up...an enemy space station! Yes that's it.");
			option3.addOption("So...if I blow up space stations you will sell me stuff?", option4);

			option4.text = ("Yeah sure. Sounds like a reasonable arrangement.");
			option4.addOption("Does everyone go through this process?", option5);

			option5.text = ("Hah, yes, every random stranger who shows up after having crossed the blockade claiming to be an immortal god with an unlimited supply of warships and an unexplainable desire to help goes through this process.");
			option5.addOption("That seams reasonable I guess.", close);

			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}
		/// <summary>
		/// Payout scene. conversationLoop shows it only after it has already completed the quest
		/// and added the credits. It is linear apart from the choices at option3 and option6, which
		/// all lead to the same node, and it ends at close with opcode 4, which advances a stage-0
		/// bust_pirates_2 quest.
		/// </summary>
		void completeSmallOfferBig()
		{
			DialogueTree subtree = new DialogueTree();
			DialogueTree close = new DialogueTree();

			close.opcode = 4;

			DialogueTree option = new DialogueTree();
			DialogueTree option2 = new DialogueTree();
			DialogueTree option3 = new DialogueTree();
			DialogueTree option4 = new DialogueTree();
			DialogueTree option5 = new DialogueTree();
			DialogueTree option6 = new DialogueTree();
			DialogueTree option7 = new DialogueTree();
			DialogueTree option8 = new DialogueTree();
			DialogueTree option9 = new DialogueTree();
			

			subtree.text = ("My god you're still alive.");
			subtree.addOption("Wow, you too. What a coincidence!", option);

			option.text = ("You know, when I received reports that you had destroyed a single one of those ships I threw a small party.");
			option.addOption("And I wasn't invited?", option2);

			option2.text = ("We honestly didn't expect you to destroy even one ship, so news of the second and third and so on...well lets just say I have quite the hangover.");
			option2.addOption("I once knew of a certain caffinated beverage which helped with that", option3);

			option3.text = ("But seriously, how did you not die?");
			option3.addOption("I may have died a time or two...", option4);
			option3.addOption("As I always say: If at first you fail to survive, try, try again.", option4);

			option4.text = ("Do you ever find that people just ignore the things you say because they don't make any sense?");
			option4.addOption("This has been a chronic problem for me.", option5);

			option5.text = ("Well regardless, I'm transferring the promised credits. You have earned them, and many more. In fact...");
			option5.addOption("In fact?", option6);

			option6.text = ("...Think you can keep a secret from Gary?");
			option6.addOption("I can hardly recall who Gary is!", option7);
			option6.addOption("Oh that's easy.", option7);
			option6.addOption("What? No way, me and Gary are like brothers.", option7);

			option7.text = ("I have secretly stolen the notes from Gary's latest project for a salvaged Seven Stars Coalition battlecruiser.");
			option7.addOption("Well Gary doesn't need to know that you gave me that!", option8);
			option8.text = ("Gave you nothing. You are going to earn it by blowing up more ships for me. I want you blowing up those guys's ships until they run out of ships, these blueprints are just a bribe.");
			option8.addOption("Okay, I'm familiar with the process.", option9);

			option9.text = ("Great. But seriously, don't tell Gary, this thing is a badass warship with zero hearts drawn on it and I want to keep it that way.");
			option9.addOption("Yeah yeah.", close);

			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}
		/// <summary>
		/// Fallback for favor 4 without an active bust_pirates quest, and for any favor outside 0
		/// to 4. It always offers Nevermind.
		/// </summary>
		void doInfiniteLoop()
		{
			DialogueTree subtree = new DialogueTree();
			DialogueTree user = new DialogueTree();

			DialogueTree close = new DialogueTree();
			close.opcode = 5;

			subtree.text = ("Uhh hi.");
			subtree.addOption("Nevermind", user);

			// Each active bust_pirates_3 quest still at stage 0 adds one shops branch ending at
			// opcode 5. With none, Nevermind is the only choice, so once the quest advances this
			// tree shrinks to that.
			foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
				if (quest.name == "bust_pirates_3" && quest.stage == 0)
				{
					

					DialogueTree option = new DialogueTree();
					DialogueTree option2 = new DialogueTree();
					DialogueTree option3 = new DialogueTree();
					DialogueTree option4 = new DialogueTree();
					DialogueTree option5 = new DialogueTree();

					subtree.addOption("About the shops here...", option);

					option.text = ("Something wrong with them?");
					option.addOption("I expect constantly increasing tech or I start posting on the forums.", option2);

					option2.text = ("The shops here are not for your benefit. What they sell is reserved for allies of the cove.");
					option2.addOption("Ahh, right. So what makes you an ally of the cove?", option3);

					option3.text = ("I don't know...uuh...go blow up...an enemy space station! Yes that's it.");
					option3.addOption("So...if I blow up space stations you will sell me stuff?", option4);

					option4.text = ("Yeah sure. Sounds like a reasonable arrangement.");
					option4.addOption("Does everyone go through this process?", option5);

					option5.text = ("Hah, yes, every random stranger who shows up after having crossed the blockade claiming to be an immortal god with an unlimited supply of warships and an unexplainable desire to help goes through this process.");
					option5.addOption("That seams reasonable I guess.", close);
				}

			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}

		/// <summary>
		/// Dispatches on favor, and every branch builds and installs exactly one dialogue.
		/// </summary>
		void conversationLoop()
		{
			if (favor == 0)
				doFirstEverConvo();
			else if (favor == 1)
				doWaitingForFood();
			else if (favor == 2)
				offerSmallUpgradeStation();
			else if (favor == 3)
				waitingSmallOfferstation();
			else if (favor == 4)
			{
				// bail stays true unless a bust_pirates quest is found, in which case
				// doInfiniteLoop runs instead of the payout.
				bool bail = true;
				foreach (TriggerEvent quest in PLAYER.currentGame.activeQuests)
					if (quest.name == "bust_pirates")
					{
						// The payout happens when the conversation opens, before the dialogue is
						// shown: the quest is completed and 20,000 credits are added right away.
						// The break stops at the first match, so one call pays once even if
						// several quests share the name.
						PLAYER.currentGame.completeQuest(quest);
						CHARACTER_DATA.credits += 20000;
						completeSmallOfferBig();
						bail = false;
						break;
					}
				if (bail)
					doInfiniteLoop();
			}
			else
				doInfiniteLoop();
		}
	}
}
