/*
 * An NPC agent for the bard that offers a branching introduction until the player adopts him, then
 * only a short repeat talk, and that can join the crew once adopted. Both constructors set the
 * same display fields and end by building the crew template. The reader constructor restores the
 * adopted flag and experience in the order writeData emits them after its type tag. startConvo
 * picks a tree and hands it to SCREEN_MANAGER.dialogue, which finishConvo then polls to see
 * whether the talk is over. The dialogue actions always set adopted and canJoin together.
 */
using System.IO;
namespace CoOpSpRpG
{
	/// <summary>
	/// The bard joins the crew once adopted, which persists through save and load.
	/// </summary>
	public class BardAgent : NPCAgent
	{
		/// <summary>
		/// The only saved state of the bard besides exp. It decides which tree startConvo builds
		/// and is mirrored into canJoin.
		/// </summary>
		bool adopted = false;

		/// <summary>
		/// A new bard has adopted false, so his first conversation is the introduction.
		/// </summary>
		public BardAgent()
		{
			name = "Bard";
			portraitLarge = "Bard";
			stayDuration = 300;
			// makeTemplate is called last in both constructors, so the template reflects the
			// fields set above it.
			makeTemplate();
		}

		/// <summary>
		/// Field order must match writeData: adopted, then exp.
		/// </summary>
		public BardAgent(BinaryReader r)
		{
			name = "Bard";
			portraitLarge = "Bard";
			stayDuration = 300;
			adopted = r.ReadBoolean();
			exp = r.ReadUInt64();
			// canJoin is restored from adopted here; the dialogue actions set both.
			canJoin = adopted;
			makeTemplate();
		}

		/// <summary>
		/// Level 0 gives aura level 1, and any level of 4 or more is capped at 5.
		/// </summary>
		protected override void makeTemplate()
		{
			crewTemplate = new Crew();
			// The int cast comes before the +1, so a huge level could wrap before Min applies.
			int effectiveLevel = System.Math.Min((int)level+1, 5);
			crewTemplate.heldUtility = new ObservantAura(5,effectiveLevel);
			crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
		}

		public override void writeData(BinaryWriter w)
		{
			// The "Bard" tag is written ahead of the fields, but the reader constructor does not
			// read it. The loader must consume the tag before it calls BardAgent(BinaryReader).
			w.Write("Bard");
			w.Write(adopted);
			w.Write(exp);
		}

		public override bool finishConvo(float elapsed)
		{
			// The conversation counts as finished once no dialogue is open, or once the open one
			// is marked for removal. The dialogue assigned by startConvo is the one checked here.
			return SCREEN_MANAGER.dialogue == null || SCREEN_MANAGER.dialogue.removeMe;
		}

		/// <summary>
		/// Once adopted, only the short repeat conversation is offered.
		/// </summary>
		public override void startConvo()
		{
			if (adopted)
				convoLoop();
			else
				getIntroConvo();
		}

		void getIntroConvo()
		{
			// Every node is created before any text or option is set, so an option can point at a
			// node that is filled in further down.
			DialogueTree subtree = new DialogueTree();
			DialogueTree subtree2 = new DialogueTree();
			DialogueTree subtree3 = new DialogueTree();
			DialogueTree subtree4 = new DialogueTree();
			DialogueTree subtree5 = new DialogueTree();
			DialogueTree subtree6 = new DialogueTree();
			DialogueTree subtree7 = new DialogueTree();
			DialogueTree subtree8 = new DialogueTree();
			DialogueTree subtree9 = new DialogueTree();
			DialogueTree subtree10 = new DialogueTree();
			DialogueTree subtree11 = new DialogueTree();
			DialogueTree subtree12 = new DialogueTree();
			DialogueTree subtree13 = new DialogueTree();
			DialogueTree subtree14 = new DialogueTree();
			DialogueTree subtree15 = new DialogueTree();
			DialogueTree subtree16 = new DialogueTree();
			DialogueTree subtree17 = new DialogueTree();
			DialogueTree subtree18 = new DialogueTree();
			DialogueTree subtree19 = new DialogueTree();

			DialogueTree subtree20 = new DialogueTree();

			subtree.text = ("Woah, nice jacket!");
			subtree.addOption("How did you get into this bar?", subtree2);

			subtree2.text = ("Hey, it's chill. I was here for the party. I guess I kinda passed out or something. Did we hang out last night? I can't remember your name.");
			subtree2.addOption("Who threw a party?", subtree3);

			subtree3.text = ("I don't know, I just got an invite from Zoey. Some nerd owns a station and is having a party, figured I'd drop by and score some free beer, know what I mean?");
			subtree3.addOption("Some nerd?", subtree4);

			subtree4.text = ("Right? What type of person owns their own space station? Hey, have you seen the water bottles? I think I kinda over-did it last night.");
			subtree4.addOption("I'm the nerd who owns this space station", subtree5);

			subtree5.text = ("Oohh....");
			subtree5.addOption("...", subtree6);

			subtree6.text = ("Right on! So how do you know Zoey?");
			subtree6.addOption("Have you been sleeping in here?", subtree7);

			subtree7.text = ("I dunno man. I guess so. Just since the party.");
			subtree7.addOption("And when was that? a week ago?", subtree8);

			subtree8.text = ("Yeah, but it's cool. I mean, if you don't mind. I take care of myself, do my own dishes and laundry, I try to help out whenever I can.");
			subtree8.addOption("You can't just live in my bar forever...", subtree9);

			subtree9.text = ("I know, man I totally get it. I'm just looking for a place to crash for a few days while I get back on my feet.");
			subtree9.addOption("back on your feet?", subtree10);

			subtree10.text = ("Yeah, like, until I can find work or...whatever");
			subtree10.addOption("and what exactly do you do for work?", subtree11);

			subtree11.text = ("Well, I've sort of been doing applications and stuff. Economy is in the dumps right now so, it isn't easy.");
			subtree11.addOption("name one place you have applied for work at", subtree12);

			subtree12.text = ("...");
			subtree12.addOption("...yeah I thought so", subtree13);

			subtree13.text = ("It's hard man! Nobody wants a ship sensor technician unless they are doing high-end military stuff, and they don't hire civilians like me.");
			subtree13.addOption("That's not my problem!", subtree14);
			// The talk forks only here. "That's not my problem!" leads through subtree14, 15, 18
			// and 20, and the other option leads through subtree16 and 17. Each path passes an
			// adopting node before reaching subtree19.
			subtree13.addOption("Are you any good at it?", subtree16);

			subtree16.text = ("Oh yeah, the best. I was great at sensor equipment. It comes naturally to me. I just don't do paperwork very well.");
			subtree16.addOption("well if I catch you in here again I'm going to put you to work on a ship", subtree17);

			subtree17.text = ("Wait, you mean like a job? That pays money?.");
			subtree17.addOption("I wouldn't count on it", subtree19);
			// Runs on reaching this node, so adoption happens even if the dialogue is then closed
			// early.
			subtree17.action = new ResponseImmediateAction(()=>
				{
					adopted = true;
					canJoin = true;
					SCREEN_MANAGER.alerts.Enqueue("Crew unlocked: Bard");
				});
			subtree14.text = ("Okay, that's fair but...");
			subtree14.addOption("but what?",subtree15);

			subtree15.text = ("But...I don't really have anywhere to go right now");
			subtree15.addOption("Ugh...look, I can't have you living on my couch forever, get your stuff together",subtree18);

			subtree18.text = ("I'm on it! I'm going to get out of your hair, won't even be an issue I promise.");
			subtree18.addOption("if you aren't gone next time I come into this bar I'm going to put you to work",subtree20);

			subtree20.text = ("Absolutely! We're on the same page. It's your station. Thanks for understanding!");
			subtree20.addOption("...", subtree19);
			// The other branch unlocks the bard the same way, so both endings of the intro adopt
			// him.
			subtree20.action = new ResponseImmediateAction(()=>
				{
					adopted = true;
					canJoin = true;
					SCREEN_MANAGER.alerts.Enqueue("Crew unlocked: Bard");
				});
			// This replaces whatever dialogue SCREEN_MANAGER held, and finishConvo then watches
			// the new one.
			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}

		void convoLoop()
		{
			DialogueTree subtree = new DialogueTree();
			subtree.text = ("Oh hi, what's up?");
			DialogueTree response1 = new DialogueTree();
			response1.text = ("No, still looking.");
			DialogueTree response2 = new DialogueTree();
			// Both options end at response2. Asking about the job shows response1 first.
			subtree.addOption("Did you get a job yet?",response1);
			subtree.addOption("Nevermind.",response2);
			response1.addOption("...", response2);
			SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, subtree);
		}
	}
}
