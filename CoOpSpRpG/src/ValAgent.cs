/*
 * Defines Vaal, a crew member who joins through her intro conversation and whose gunnery aura
 * grows with experience. level turns exp into a level on a geometric scale, and makeTemplate turns
 * that level into an aura tier from 1 to 5. The template therefore reflects exp only as it was
 * when makeTemplate last ran. Adoption comes from an immediate action on the accept2 node of the
 * intro tree; finishConvo only waits for the window to close. writeData and the BinaryReader
 * constructor save and restore adopted and exp, in that order, after a leading name.
 */
using System;
using System.IO;

namespace CoOpSpRpG
{
    /// <summary>
    /// Recruitable gunnery crew member. Her aura tier grows with exp.
    /// </summary>
    public class ValAgent : NPCAgent
    {
        public int stage = 0;
        /// <summary>
        /// Chooses between the intro and the short loop in startConvo, and writeData saves it
        /// directly. canJoin is set to match it.
        /// </summary>
        bool adopted = false;

        public ulong exp = 0;
        /// <summary>
        /// The exp needed for level 1. Together with expExponentBase it sets where the geometric
        /// level scale starts.
        /// </summary>
        const ulong levelCost = 5000;
        static float expExponentBase = 1.2f;

        /// <summary>
        /// Each level needs 1.2 times more exp than the one before, and 5000 exp is level 1. offset
        /// = log1.2(5000) ≈ 46.7, so level = floor(log1.2(exp) - 45.7). For example, exp 5000 gives
        /// 1, and about 4167 or less gives 0. For exp 0 the log is negative infinity, and Max
        /// clamps the result to 0.
        /// </summary>
        public uint level
        {
            get
            {
                // Recomputed on every read of level and never cached, so a change to levelCost or
                // expExponentBase applies from the next read.
                double offset = Math.Log(levelCost, expExponentBase);
                // Worked example: exp 10000 gives log1.2 ≈ 50.52, minus 45.72 ≈ 4.80, floor 4.
                // Multiplying exp by 1.2 adds one level, so about 12000 exp reaches level 5.
                return (uint)Math.Max(Math.Floor(Math.Log(exp, expExponentBase) - (offset - 1)), 0);
            }
        }

        public ValAgent() : base()
        {
            name = "Vaal";
            portraitSmall = "Val";
            portraitLarge = "ValL";
            portraitTiny = "ValT";

            stayDuration = 5 * 60;
            // exp is 0 here, so level is 0 and the aura starts at tier 1.
            makeTemplate();
        }

        public ValAgent(BinaryReader r) : base()
        {
            name = "Vaal";
            portraitSmall = "Val";
            portraitLarge = "ValL";
            portraitTiny = "ValT";
            stayDuration = 5 * 60;
            
            // The read order (adopted, then exp) must match writeData after the leading name.
            adopted = r.ReadBoolean();
            exp = r.ReadUInt64();
            canJoin = adopted;
            // Must come after the exp read. level is derived from exp, so calling makeTemplate
            // earlier would always build a tier 1 aura.
            makeTemplate();
        }

        protected override void makeTemplate()
        {
            crewTemplate = new Crew();
            // The tier is level + 1, capped at 5. That means level 4 and above, about 10400 exp or
            // more, all get tier 5.
            int tl = Math.Min((int)level + 1, 5);
            // For example, exp 5000 gives level 1 and so a tier 2 aura.
            crewTemplate.heldUtility = new GunnerySpecialistAura(5.0f, tl);
            crewTemplate.vanityItem = new Shirt(vanityItemType.red_shirt);
            crewTemplate.heldItem = new Gun(10f, GunSpawnFlags.force_pistol);
            crewTemplate.heldArmor = new CrewArmor(10f, ArmorSpawnFlags.no_EVA);
            // This and the next assignment replace the values the CrewArmor constructor gave this
            // armor.
            crewTemplate.heldArmor.healthRegen = 255;
            crewTemplate.heldArmor.damageReduction = 2000;
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write("Vaal");
            w.Write(adopted);
            w.Write(exp);
        }

        /// <summary>
        /// Only reports when the window is done. Adoption has already happened through the accept2
        /// action, so nothing is applied here.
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

        private void getIntroConvo()
        {
            DialogueTree hello = new DialogueTree();
            DialogueTree why = new DialogueTree();
            DialogueTree asking = new DialogueTree();
            DialogueTree x = new DialogueTree();
            DialogueTree accept = new DialogueTree();
            DialogueTree valid = new DialogueTree();
            DialogueTree accept2 = new DialogueTree();
            DialogueTree accept3 = new DialogueTree();
            // This runs when the accept2 node is reached, so adoption does not wait for the window
            // to close.
            ResponseImmediateAction accepting = new ResponseImmediateAction(() => { adopted = true;
                                                                                    canJoin = true;
                                                                                    SCREEN_MANAGER.alerts.Enqueue("Crew unlocked: Vaal"); });

            hello.text = "Hey, you the guy who ran a solo attack on Budd's complex?"; 
            hello.addOption("Yeah that was me.", why);
            hello.addOption("Uhhhhh...Who's asking?", asking);
            why.text = "Why'd you do that?";
            why.addOption("I was offered a reward", x);
            why.addOption("He pissed me off", x);
            why.addOption("Unprovoked random violence is my M.O.", x);
            asking.text = "I'm asking. Why'd you do that?";
            asking.addOption("I was offered a reward", x);
            asking.addOption("He pissed me off", x);
            asking.addOption("Unprovoked random violence is my M.O.", x);
            x.text = "Unbelievable. Are you planning to do it again?";
            x.addOption("Oh yes, many times.", accept);
            x.addOption("I may do other...similar things.", accept);
            x.addOption("I never explode the same place twice, that's my rule.", accept);
            accept.text = "Well I absolutely insist that you allow me to join your crew immediately.";
            accept.addOption("Oh wow, that's a big commitment.", valid);
            accept.addOption("And who are you exactly?", valid);
            accept.addOption("Sure, why not.", accept2);
            valid.text = "Name is Vaal. I fight for the thrill of fighting, except lately it seems people 'round here" +
                " just want to drink themselves into oblivion instead of fighting themselves into it. If your ship is headed towards a fight or in any direction away from this dump" +
                " then I'm going to be on it, I won't take no for an answer.";
            valid.addOption("Well I can hardly argue with that.", accept2);
            valid.addOption("In that case, welcome aboard!", accept2);
            valid.addOption("And if I say no?", accept2);
            accept2.text = "So it is agreed. I'm gathering my thing now.";
            accept2.addOption("Well alright then.", accept3);
            accept2.action = accepting;

            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, hello);
        }


        /// <summary>
        /// The conversation after adoption. Both routes end at the empty nevermind node and change
        /// no state.
        /// </summary>
        void convoLoop()
        {
            DialogueTree hello = new DialogueTree();
            DialogueTree reject = new DialogueTree();
            DialogueTree nevermind = new DialogueTree();
            hello.text = "What?";
            reject.text = "Go away.";
            hello.addOption("Hi...", reject);
            hello.addOption("Nevermind.", nevermind);
            reject.addOption("...", nevermind);
            SCREEN_MANAGER.dialogue = new DialogueSelectRev2(this, hello);
        }
    }
}
